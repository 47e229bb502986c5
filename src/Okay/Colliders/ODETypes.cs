/*
 * Defines the contact record the colliders exchange and a Burst job that collects contacts into a
 * list. ODEContactGeom holds position, normal, depth and the ids of the touched geometry; it sorts
 * deepest first, can be negated to flip its normal, and can estimate how its point moves under
 * relative spin. ODEMergeContactsJob copies the positive-depth slots of a native array into a
 * native list, optionally merging entries whose position and normal nearly match.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace Okay.Colliders
{
    [System.Serializable]
    public struct ODEContactGeom : System.IComparable<ODEContactGeom>
    {
        public Vector3 pos;    // contact position
        /// <summary>
        /// The int fields pad each Vector3, and the depth, out to 16 bytes.
        /// </summary>
        int _pad0;
        public Vector3 normal; // normal vector
        int _pad1;
        public float depth;    // penetration depth
        int _pad2;
        public int side1, side2; // id of geometry touched

        public int CompareTo(ODEContactGeom other)
        {
            // Negating the comparison sorts deepest first: depths 0.01 and 0.03 order as 0.03,
            // then 0.01.
            return -depth.CompareTo(other.depth);
        }

        /// <summary>
        /// At least one body must be non-null; if b0 is null the bodies are swapped, and a null b1
        /// counts as static. The offset from b0's position is rotated by -rho radians about the
        /// relative angular velocity axis. Example: rho of 0.1 turns it by about -5.73 degrees.
        /// With zero relative spin the position is returned unchanged.
        /// </summary>
        public Vector3 GetPosAfterRollingFriction(ODERigidbody b0, ODERigidbody b1, float rho)
        {
            if (b0 == null)
            {
                b0 = b1;
                b1 = null;
            }

            Vector3 contact = pos;

            Vector3 delta = contact - b0.transform.position;

            Vector3 dw = b0.velocities.current.angular;
            if (b1 != null)
                dw -= b1.velocities.current.angular;

            float dwLen = dw.magnitude;

            if (dwLen > 0.0f)
            {
                Quaternion rot = Quaternion.AngleAxis(-rho * Mathf.Rad2Deg, dw / dwLen);

                delta = rot * delta;

                contact = delta + b0.transform.position;
            }

            return contact;
        }

        public override string ToString()
        {
            // Depth is scaled by 1000 for display, so 0.0025 prints as 2.500 mm.
            return string.Format(
                "pos {0} normal {1} depth {2:f3} mm (side1 {3})",
                pos.ToString("g3"),
                normal.ToString("g3"),
                depth * 1000.0f,
                side1
            );
        }

        /// <summary>
        /// Takes the struct by value, so only the returned copy has its normal flipped.
        /// </summary>
        public static ODEContactGeom operator -(ODEContactGeom g1)
        {
            g1.normal = -g1.normal;
            return g1;
        }
    }


    [BurstCompile]
    public partial struct ODEMergeContactsJob : IJob
    {
        public NativeArray<ODEContactGeom> contactGeomsParallelArray;
        public NativeList<ODEContactGeom> list;
        public bool checkForDuplicate;
        public int maxContacts;

        /// <summary>
        /// Compared against squared distance, so positions closer than about 3.45e-4 units count as
        /// equal.
        /// </summary>
        const float EPSILON = math.EPSILON;

        /// <summary>
        /// Appends the slots that hold a contact (depth &gt; 0) to the list, merging duplicates when
        /// checkForDuplicate is set, up to maxContacts in the list (0: no limit).
        /// </summary>
        public void Execute()
        {
            // Slots are kept in array order. Entries already in the list count toward maxContacts,
            // and merged duplicates do not grow the list.
            for (int i = 0; i < contactGeomsParallelArray.Length; i++)
            {
                if (maxContacts > 0 && list.Length >= maxContacts)
                    break;
                ODEContactGeom contactGeom = contactGeomsParallelArray[i];
                // A depth of zero or less marks a slot that holds no contact.
                if (contactGeom.depth <= 0)
                    continue;
                if (checkForDuplicate)
                    TryAdd(list, contactGeom);
                else
                    list.Add(contactGeom);
            }
        }

        /// <summary>
        /// Scans the whole list for each new contact. Normals match when the absolute value of
        /// their dot product is about 1, so opposite normals match too. On a match the existing
        /// position and normal are kept and only the depth is raised: an entry at 0.01 becomes 0.02
        /// when a matching 0.02 contact arrives.
        /// </summary>
        public static void TryAdd(NativeList<ODEContactGeom> list, ODEContactGeom currentContactGeom)
        {
            bool foundSimilarContact = false;

            for (int i = 0; i < list.Length; i++)
            {
                float3 delta = currentContactGeom.pos - list[i].pos;

                bool arePositionsEqual = math.dot(delta, delta) < EPSILON;

                if (arePositionsEqual)
                {
                    float dist = 1 - math.abs(math.dot(currentContactGeom.normal, list[i].normal));
                    bool areNormalsEqual = dist < EPSILON;

                    if (areNormalsEqual)
                    {
                        if (currentContactGeom.depth > list[i].depth)
                        {
                            {
                                ODEContactGeom temp = list[i];
                                temp.depth = currentContactGeom.depth; // replace with the biggest
                                list[i] = temp;
                            }
                        }

                        foundSimilarContact = true;
                        break;
                    }
                }
            }
            if (!foundSimilarContact)
            {
                list.Add(currentContactGeom);
            }
        }
    }
}
