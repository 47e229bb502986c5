/*
 * Checks ODEMass arithmetic without a scene against closed formulas: boxes, spheres, capsules, the
 * parallel-axis shift and the sum of two masses. It then checks mass set up through PhysX mass
 * behaviours, a Unity inertia tensor and a hand-entered ODERigidbody mass in running scenes.
 */
using UnityEngine;
using Xunit;

namespace Okay.Tests
{
    public class MassTests
    {
        [Fact]
        public void ShapesFollowTheirFormulas()
        {
            var m = new ODEMass();
            m.SetBox(2, new Vector3(1, 2, 3));
            // Density 2 times volume 1 × 2 × 3 gives 12; I[0,0] = m/12 × (2² + 3²) = 13, and
            // I[2,2] = m/12 × (1² + 2²) = 5.
            Assert.Equal(12, m.mass, 4);
            Assert.Equal(12 / 12f * (4 + 9), m.I[0, 0], 4);
            Assert.Equal(12 / 12f * (1 + 4), m.I[2, 2], 4);

            m.SetSphere(1, 0.5f);
            // Density 1 and radius 0.5 give 4/3 π 0.5³ ≈ 0.524, and each diagonal term is 2/5 m
            // r².
            Assert.Equal(4f / 3f * Mathf.PI * 0.125f, m.mass, 4);
            Assert.Equal(0.4f * m.mass * 0.25f, m.I[1, 1], 5);

            m.SetCapsulePhysXTotal(3, 0.5f, 3);
            Assert.Equal(3, m.mass, 4);
            // A total of 3, with y expected as the long axis, gives less inertia about y than
            // about x.
            Assert.True(m.I[1, 1] < m.I[0, 0]);
            Assert.True(m.IsValid());
        }

        [Fact]
        public void TranslateAddsTheParallelAxisTerm()
        {
            var m = new ODEMass();
            m.SetBoxTotal(2, Vector3.one);
            float i0 = m.I[1, 1];
            // Moving 2 kg by 3 along x adds m d² = 2 × 9 = 18 about y, but nothing about x.
            m.Translate(new Vector3(3, 0, 0));
            Assert.Equal(new Vector3(3, 0, 0), m.cog);
            Assert.Equal(i0 + 2 * 9, m.I[1, 1], 3);
            Assert.Equal(i0, m.I[0, 0], 4);
        }

        [Fact]
        public void AddedMassesShareTheirCentre()
        {
            var a = new ODEMass();
            a.SetBoxTotal(1, Vector3.one);
            var b = new ODEMass();
            b.SetBoxTotal(3, Vector3.one);
            b.Translate(new Vector3(0, 0, 4));
            // 1 at the origin plus 3 at z 4 gives a total of 4, with the centre at (3 × 4) / 4 =
            // 3.
            a.Add(b);
            Assert.Equal(4, a.mass, 4);
            Assert.Equal(3, a.cog.z, 4);
            Assert.True(a.IsValid());
        }

        [Fact]
        public void APhysXCapsuleWeighsItsFinalMassAndAUnityTensorTurnsIntoTheMass()
        {
            Rigidbody body = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                var capsule = new GameObject("Capsule");
                capsule.AddComponent<CapsuleCollider>();
                body = capsule.AddComponent<Rigidbody>();
                var massBehaviour = capsule.AddComponent<MassBehaviourPhysX>();
                (massBehaviour.computeMode, massBehaviour.value) = (MassBehaviourBase.ComputeMode.ValueIsFinalMass, 3);
                capsule.AddComponent<SumPhysXMassBehaviours>();
            });
            TestScene.Run(0.1f);
            // SumPhysXMassBehaviours has written the behaviour's final mass of 3 into the
            // Rigidbody.
            Assert.Equal(3, body.mass, 4);
            // Turned a quarter about y, the tensor R D Rᵀ swaps its x and z terms.
            (body.inertiaTensor, body.inertiaTensorRotation) = (new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0));
            var m = new ODEMass();
            m.SetFromRigidBody(body);
            Assert.Equal(3, m.I[0, 0], 4);
            Assert.Equal(1, m.I[2, 2], 4);
            Assert.Equal(0, m.I[0, 2], 4);
            Assert.Equal(0, m.I[2, 0], 4);
        }

        [Fact]
        public void HandEnteredMassFallsAndAZeroSummedMassFallsFromWhereItWas()
        {
            ODERigidbody manual = null, zero = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                manual = Object.Instantiate(Scenes.SpherePrefab(0.5f), new Vector3(0, 5, 0), Quaternion.identity).GetComponent<ODERigidbody>();
                manual.rbAtCog.massFromAttachedMassBehaviours = false;
                // Mass is entered by hand with attached behaviours ignored, and the inertia is the
                // identity.
                manual.Mass = new ODEMass { mass = 1, I = Matrix4x4.Rotate(Quaternion.identity) }; // as the inspector holds it
                zero = Object.Instantiate(Scenes.SpherePrefab(0.5f), new Vector3(2, 5, 0), Quaternion.identity).GetComponent<ODERigidbody>();
                zero.GetComponent<MassBehaviourODE>().value = 0;
            });
            TestScene.Run(0.5f);
            // Both bodies free-fall over half a second, about 1.23 down from 5 to roughly 3.77;
            // the zero-mass one also keeps its x of 2.
            Assert.InRange(manual.transform.position.y, 3.5f, 4);
            Assert.Equal(2, zero.transform.position.x);
            Assert.InRange(zero.transform.position.y, 3.5f, 4);
        }
    }
}
