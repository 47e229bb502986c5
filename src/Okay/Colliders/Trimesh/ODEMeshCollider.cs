/*
 * Collides a triangle mesh against box, sphere, plane, ray and other mesh colliders and fills an
 * ODEContactGeomList with contacts. CollideDelegate picks a lambda from the other collider's
 * typeName. The box, mesh and sphere paths first cull triangles: the other shape's bounds are
 * expressed in the mesh's unscaled local space and passed to a GetTouchedPrimitives job, which
 * returns candidate triangle indices. Those indices go to a Burst job, either a separating-axis
 * box test with clipping or a parallel per-triangle sphere test followed by a merge job. When
 * multithreaded, the job is scheduled, its handle is registered with ODEEngine and the call
 * returns 0. Plane and ray tests run on the calling thread over every vertex or triangle.
 * InitAfterResetScales must run before any collision, and OnDestroy completes the engine's pending
 * jobs before it frees the jobs' native arrays.
 */
using System;
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace Okay.Colliders.Trimesh
{
    /// <summary>
    /// Unity adds a BoxCollider alongside this component; SetColliderBoxSizeAndCenter fits that box
    /// to the mesh data's bounds.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class ODEMeshCollider : ODECollider
    {
        /// <summary>
        /// When this is left unassigned and the object has a MeshFilter, Awake builds it from the
        /// shared mesh. For static objects InitAfterResetScales replaces it with a copy whose
        /// vertices are already in world space.
        /// </summary>
        [Tooltip("If null, then it will be generated at runtime from MeshFilter if any")]
        public ODEMeshData data;

        /// <summary>
        /// Per-axis scale applied to raw vertices before the transform. It starts at one and is
        /// multiplied by ODEResetScale.WorldScale during init. It is internal so that another
        /// mesh's box job can read it when this mesh is treated as a box.
        /// </summary>
        internal Vector3 worldScale = Vector3.one;
        /// <summary>
        /// Per-axis reciprocal of worldScale, set in InitAfterResetScales. Bounds of other
        /// colliders are multiplied by it so that they line up with the unscaled vertices in data.
        /// </summary>
        private Vector3 _inverseWorldScale = Vector3.one;
        /// <summary>
        /// Copied from gameObject.isStatic at init. When true, data.vertices already hold world
        /// positions, so the collision paths and the jobs skip the scale-and-transform step.
        /// </summary>
        bool _transformBakedIntoVertices;
        /// <summary>
        /// Culling strategy passed to data.GetTouchedPrimitives on every box, mesh and sphere
        /// collision.
        /// </summary>
        public ODEMeshData.GetTouchedPrimitivesTechnique algo = ODEMeshData.GetTouchedPrimitivesTechnique.TestIndividualTriangles;
        /// <summary>
        /// When true and the contact list is not immediate, the box and sphere jobs are scheduled
        /// on worker threads instead of being run inline.
        /// </summary>
        public bool multiThreading = true;
        /// <summary>
        /// The job structs are kept as fields so their persistent triangle and vertex arrays live
        /// from Init to Dispose. Every collision call overwrites their per-call fields before use.
        /// </summary>
        ODEMeshColliderBox_Job _box_job;
        ODEMeshColliderSphere_Job _sphere_job;
        ODEMergeContactsJob _mergeContacts_job;


        /// <summary>
        /// Appends this collider's line to the base guide text, separated by a blank line.
        /// </summary>
        public override string GetUserGuideText()
        {
            return base.GetUserGuideText() + "\n\n<b>ODE Trimesh Collider</b> uses <b>ODE Trimesh Data</b>.";
        }

        /// <summary>
        /// The order of steps matters here. Scale comes first so that the inverse and any baked
        /// vertices use it. The data may then be swapped for a baked copy. The culling structure is
        /// initialised from the final data together with the original vertex array. Last, the jobs
        /// copy the final geometry into native arrays. Example: a reset scale of (2, 1, 1) gives
        /// worldScale (2, 1, 1) and inverse (0.5, 1, 1).
        /// </summary>
        public override void InitAfterResetScales()
        {
            base.InitAfterResetScales();
            // Without an ODEResetScale component the scale stays at whatever worldScale held,
            // initially one.
            ODEResetScale rscale = gameObject.GetComponent<ODEResetScale>();
            if (rscale)
            {
                // Multiplies component-wise in place, so scales from earlier calls are compounded
                // rather than replaced.
                worldScale.Scale(rscale.WorldScale);
            }
            // A zero scale component gives an infinite reciprocal here.
            _inverseWorldScale = new Vector3(1.0f / worldScale.x, 1.0f / worldScale.y, 1.0f / worldScale.z);
            // Only static objects bake their transform. Non-static objects keep local vertices and
            // transform them on every collision, so they can move.
            _transformBakedIntoVertices = gameObject.isStatic;
            // Holds the pre-bake vertex array, because data may be replaced below and
            // InitGetTouchedPrimitives receives both arrays.
            var originalVertices = data.vertices;

            if (_transformBakedIntoVertices)
            {
                // Instantiate clones the ScriptableObject, so the baked world positions are
                // written to the copy and the shared asset keeps its local vertices.
                var newdata = Instantiate(data);
                newdata.vertices = new Vector3[data.vertices.Length];
                newdata.triangles = new ODEMeshData.Triangle[data.triangles.Length];
                newdata.CreateGetTouchedPrimitives();

                for (int i = 0; i < data.vertices.Length; ++i)
                {
                    // Scales first, then applies the full local-to-world transform, which also
                    // carries the transform's own scale. Example: vertex (1, 0, 0) with worldScale
                    // (2, 1, 1) becomes (2, 0, 0) before it is transformed. This matches the
                    // per-collision formula used by the unbaked paths.
                    newdata.vertices[i] = transform.TransformPoint(Vector3.Scale(data.vertices[i], worldScale));
                }
                // The triangles are copied unchanged because vertex order is preserved, so the
                // indices still point at the same corners.
                for (int i = 0; i < data.triangles.Length; ++i)
                {
                    newdata.triangles[i] = data.triangles[i];
                }
                // From here on every path reads the baked copy.
                data = newdata;
            }
            
            data.InitGetTouchedPrimitives(data, originalVertices);

            // Each job allocates and copies triangles and vertices only on its first Init. A later
            // call with different data leaves the job's copies unchanged.
            _sphere_job.Init(data);
            _box_job.Init(data);

        }

        /// <summary>
        /// Other colliders' CollideDelegate switches use typeName to choose a pair routine. The
        /// mesh data is generated only when none was assigned and a MeshFilter is present.
        /// Otherwise data stays null, and the box, mesh and sphere paths return early.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            typeName = "ODEMeshCollider";
            if (!data && gameObject.GetComponent<MeshFilter>())
            {
                data = ScriptableObject.CreateInstance<ODEMeshData>();
                data.mesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
                data.CreateFromMesh(null);
            }
        }


        /// <summary>
        /// Each lambda casts its first argument to this class and its second to the matched
        /// collider type. An unlisted type name yields null, meaning this pair has no routine here.
        /// </summary>
        public override Collide CollideDelegate(ODECollider other)
        {
            switch (other.typeName)
            {
                case "ODEBoxCollider":
                    return (ODECollider a, ODECollider b, ODEContactGeomList contactGeoms) => ((ODEMeshCollider)a).CollideWithBox((ODEBoxCollider)b, contactGeoms);
                case "ODESphereCollider":
                    return (ODECollider a, ODECollider b, ODEContactGeomList contactGeoms) => ((ODEMeshCollider)a).CollideWithSphere((ODESphereCollider)b, contactGeoms);
                case "ODEPlaneCollider":
                    return (ODECollider a, ODECollider b, ODEContactGeomList contactGeoms) => ((ODEMeshCollider)a).CollideWithPlane((ODEPlaneCollider)b, contactGeoms);
                case "ODERayCollider":
                    return (ODECollider a, ODECollider b, ODEContactGeomList contactGeoms) => ((ODEMeshCollider)a).CollideWithRay((ODERayCollider)b, contactGeoms);
                // Mesh against mesh reuses the box path: the other mesh is handled as its scaled,
                // oriented bounding box, not its triangles.
                case "ODEMeshCollider":
                    return (ODECollider a, ODECollider b, ODEContactGeomList contactGeoms) => ((ODEMeshCollider)a).CollideWithBox((ODEMeshCollider)b, contactGeoms);
            }
            return null;
        }


        /// <summary>
        /// Editor context-menu command. It does nothing without a BoxCollider, and it leaves the
        /// box untouched when data is null.
        /// </summary>
        [ContextMenu("Okay Set Collider Box Size And Center")]
        public void SetColliderBoxSizeAndCenter()
        {
            BoxCollider col = gameObject.GetComponent<BoxCollider>();
            if (col == null)
                return;
            
            if (data != null)
            {
                // data.bounds is in the mesh's own local space, which is also the space of
                // BoxCollider.center and size, so the values are copied directly.
                col.center = ((Bounds)data.bounds).center;
                col.size = ((Bounds)data.bounds).size;
            }
        }

        /// <summary>
        /// Returns a fresh culling job for the current algorithm. Callers set its bounds and
        /// execute it synchronously before reading Count and keys.
        /// </summary>
        ODEMeshData.GetTouchedPrimitives_Job GetTouchedPrimitives()
        {
            return data.GetTouchedPrimitives(algo);
        }

        /// <summary>
        /// Scheduled box and sphere jobs read the native arrays freed below, so every pending
        /// fixed-update job is completed first. This step is skipped when no engine exists.
        /// </summary>
        void OnDestroy()
        {
            if (ODEEngine.Exists)
            {
                Unity.Jobs.JobHandle.CompleteAll(ODEEngine.Instance.fixedUpdate_jobHandles.AsArray());
            }
            // Both Dispose calls do nothing if Init never ran, because they check IsCreated first.
            _sphere_job.Dispose();
            _box_job.Dispose();
            
            if (data != null)
            {
                // Frees the culling data built by InitGetTouchedPrimitives.
                data.DisposeGetTouchedPrimitives();
            }
        }

        /// <summary>
        /// Culls triangles against the box's bounds, then runs the SAT box job on the survivors. It
        /// returns contactGeoms.Count when run inline, which is the list's total and not only this
        /// call's additions. It returns 0 when the job is scheduled.
        /// </summary>
        private int CollideWithBox(ODEBoxCollider boxGeom, ODEContactGeomList contactGeoms)
        {
            if (!data)
            {
                return 0;
            }

            // The box's bounds are taken into the mesh's local space and divided by worldScale, so
            // they share a frame with the unscaled vertices the culling job tests.
            ODEBounds bds = new ODEBounds(boxGeom.GetBounds(transform.worldToLocalMatrix, _inverseWorldScale));
            ODEMeshData.GetTouchedPrimitives_Job task = GetTouchedPrimitives();
            task.SetColliderBoundsInTrimeshSpace(bds);
            // The cull runs synchronously on this thread, so Count and the keys are ready on the
            // next line.
            task.Execute();

            int count = task.Count;
            if (count > 0)
            {
                // The candidate triangle indices are stored in the collision's own keys buffer, so
                // a scheduled job reads a buffer owned by this collision.
                _box_job.keys = task.GetKeys(contactGeoms.collision.keys);
                _box_job.transformBakedIntoVertices = _transformBakedIntoVertices;

                // The job appends contacts straight into the caller's native list.
                _box_job.list = contactGeoms.list;

                // The matrix and scale are copied only when vertices are still local; baked
                // vertices need neither.
                if (!_transformBakedIntoVertices)
                {
                    _box_job.worldScale = worldScale;
                    _box_job.localToWorldMatrix = transform.localToWorldMatrix;
                }

                // Captures the box's matrix and half size now and resets the best depth, so the
                // job does not read the box's transform later.
                _box_job.SetupInitialContext(boxGeom);

                // Scheduling needs both a non-immediate list and multithreading enabled; otherwise
                // the job runs to completion before this method returns.
                if (!contactGeoms.immediate && multiThreading)
                {
                    ODEEngine engine = ODEEngine.Instance;

                    Debug.Assert(contactGeoms.collision != null, "_contactGeoms.collision is null", this);
                    JobHandle jobHandle = _box_job.Schedule();
                    // The handle is added to the engine's list, which OnDestroy and the engine
                    // complete.
                    engine.fixedUpdate_jobHandles.Add(ref jobHandle);
                    engine.OneJobScheduled(0.5f);
                    // The collision is queued with the engine so its contacts can be read once the
                    // job has finished; that is why this path returns 0.
                    engine.fixedUpdate_collisions.Add(contactGeoms.collision);
                    return 0;
                }
                else
                {
                    _box_job.Execute();
                }
            }

            return contactGeoms.Count;
        }

        #region collider-collider functions
        /// <summary>
        /// Bounds of this mesh's local bounds box, scaled by its world scale, in another mesh's space. The eight corners pass
        /// through worldToTriMesh * localToWorld, and the result is scaled by the caller's inverse
        /// world scale.
        /// </summary>
        public override Bounds GetBounds(Matrix4x4 worldToTriMesh, Vector3 inverseWorldScale)
        {
            // transform my bounds into their bounds
            Matrix4x4 mat = worldToTriMesh * transform.localToWorldMatrix;
            // Starts inverted so that the first corner sets both the minimum and the maximum.
            Vector3 minv = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 maxv = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Bounds bds = data.bounds;
            // The scaled size; times ±0.5 below it gives the half extents. Size (2, 4, 6)
            // gives corner offsets (±1, ±2, ±3).
            Vector3 size = Vector3.Scale(bds.size, worldScale);
            // The bounds center is scaled and then mapped through both transforms into the other
            // mesh's local space.
            Vector3 pos = mat.MultiplyPoint(Vector3.Scale(bds.center, worldScale));
            // The loops visit the offsets -0.5 and +0.5 on each axis, giving the box's 8 corners;
            // both steps are exact in float.
            for (float z = -0.5f; z <= 0.5f; z += 1.0f)
            {
                for (float y = -0.5f; y <= 0.5f; y += 1.0f)
                {
                    for (float x = -0.5f; x <= 0.5f; x += 1.0f)
                    {
                        // MultiplyVector applies rotation and scale without translation, so each
                        // offset is added to the already-translated center.
                        Vector3 rtm_ws_vtx_pos = pos + mat.MultiplyVector(new Vector3(size.x * x, size.y * y, size.z * z));
                        minv = Vector3.Min(minv, rtm_ws_vtx_pos);
                        maxv = Vector3.Max(maxv, rtm_ws_vtx_pos);
                    }
                }
            }

            // The axis-aligned box around the 8 transformed corners can be larger than the rotated
            // box itself.
            bds = new ODEBounds(minv, maxv);
            // our bounds are in trimesh space scaled by reciprocal of world scales
            bds.center = Vector3.Scale(bds.center, inverseWorldScale);
            // Example: extents (3, 1, 1) with inverse scale (0.5, 1, 1) become (1.5, 1, 1).
            // Scaling center and extents this way is the same as dividing every corner by the
            // caller's scale.
            bds.extents = Vector3.Scale(bds.extents, inverseWorldScale);
            return bds;

        }

        /// <summary>
        /// this mesh collider vs mesh collider box
        /// </summary>
        int CollideWithBox(ODEMeshCollider mesh, ODEContactGeomList contactGeoms)
        {
            // Same pipeline as the box overload; only the initial context differs, taking its box
            // from the other mesh's scaled bounds.
            if (data == null)
            {
                return 0;
            }

            // intersect object's local axis-aligned bounding box w/ our mesh bounding box
            // transform into trimesh space to make this intersection test easier
            // remember this is collide(this,other) and not the other way around so treat data as A and other data as B

            ODEBounds bds = new ODEBounds(mesh.GetBounds(transform.worldToLocalMatrix, _inverseWorldScale));

            // This culls with the other mesh's transformed bounds and never looks at its
            // triangles.
            ODEMeshData.GetTouchedPrimitives_Job task = GetTouchedPrimitives();
            task.SetColliderBoundsInTrimeshSpace(bds);
            task.Execute();

            int count = task.Count;
            if (count > 0)
            {
                _box_job.keys = task.GetKeys(contactGeoms.collision.keys);
                _box_job.transformBakedIntoVertices = _transformBakedIntoVertices;

                _box_job.list = contactGeoms.list;
                
                if (!_transformBakedIntoVertices)
                {
                    _box_job.worldScale = worldScale;
                    _box_job.localToWorldMatrix = transform.localToWorldMatrix;
                }

                // Builds the box from the other mesh's bounds center and size, each multiplied by
                // that mesh's worldScale.
                _box_job.SetupInitialContext(mesh);

                if (!contactGeoms.immediate && multiThreading)
                {
                    Debug.Assert(contactGeoms.collision != null, "_contactGeoms.collision is null", this);
                    ODEEngine engine = ODEEngine.Instance;
                    JobHandle jobHandle = _box_job.Schedule();
                    engine.fixedUpdate_jobHandles.Add(ref jobHandle);
                    engine.OneJobScheduled(0.5f);
                    engine.fixedUpdate_collisions.Add(contactGeoms.collision);
                    return 0;
                }
                else
                {
                    _box_job.Execute();
                }
            }

            // Returns the list's total count inline, or 0 above when scheduled.
            return contactGeoms.Count;
        }

        /// <summary>
        /// this mesh collider vs plane collider
        /// </summary>
        int CollideWithPlane(ODEPlaneCollider planeGeom, ODEContactGeomList contactGeoms)
        {
            // Tests every vertex with no culling and no check on data, adding one contact per
            // vertex on or below the plane. It returns only the number added by this call.
            int numc = 0;
            // Captured once because the plane's matrix is the same for every vertex.
            Matrix4x4 plane_world_to_local = planeGeom.transform.worldToLocalMatrix;

            for (int i = 0; i < data.vertices.Length; ++i)
            {
                // Vertices are put in world space the same way as in the jobs: the stored value
                // when baked, otherwise scaled and then transformed.
                Vector3 vertex = _transformBakedIntoVertices ? data.vertices[i] : transform.TransformPoint(Vector3.Scale(data.vertices[i], worldScale));
                // The plane's inverse matrix includes its scale, so depth is measured in the
                // plane's local y units.
                Vector3 local = plane_world_to_local.MultiplyPoint(vertex);

                float depth = -local.y; // penetration below the plane

                // A vertex exactly on the plane counts and produces a contact of depth 0.
                if (depth >= 0.0f)
                {
                    ODEContactGeom contactGeom = new ODEContactGeom();
                    contactGeom.pos = vertex;
                    // Every contact from this routine shares the same normal, the reverse of the
                    // plane's up direction.
                    contactGeom.normal = -planeGeom.transform.up;
                    contactGeom.depth = depth;
                    contactGeoms.Add(contactGeom);

                    numc++;
                }
            }

            // For example, a mesh with 3 vertices below the plane adds 3 contacts and returns 3.
            return numc;
        }

        /// <summary>
        /// Finds where the segment from origin to end crosses the front face of ABC. A hit counts
        /// only if it is nearer than bestR1 (a fraction of the segment); it then overwrites contactGeom
        /// and returns 1. depth is the segment length past the hit, as in the other ray tests.
        /// </summary>
        public static int CollideTriangleWithRay(Vector3 A, Vector3 B, Vector3 C, ODERayCollider.ODERay ray, ref float bestR1, ref ODEContactGeom contactGeom)
        {
            // The face normal follows the winding A, B, C. A zero-area triangle gives a zero cross
            // product, which Normalize leaves at zero; the dot product below is then 0 and the
            // triangle is rejected.
            Vector3 N;
            {
                N = Vector3.Cross(B - A, C - A);
                N.Normalize();
            }

            // is the plane answering the query?
            {
                // a well-defined ray-plane intersection test
                float baseNDotRVec = Vector3.Dot(N, ray.end - ray.origin);
                // ray is parallel to plane or faces away from it
                if (baseNDotRVec >= 0f)
                {
                    // Only a segment travelling against N can hit, so back faces and edge-on
                    // triangles are skipped.
                    return 0;
                }
                // lineA is the hit's fraction along the segment. Example: origin (0, 5, 0), end
                // (0, -5, 0), plane y = 0 with N up: the dot products are -5 and -10, so lineA =
                // 0.5, the midpoint.
                float lineA = Vector3.Dot(N, A - ray.origin) / baseNDotRVec;
                // Rejects hits behind the origin or past the end of the segment.
                if (lineA < 0f || lineA > 1f)
                {
                    return 0;
                }

                // The test is strictly nearer, so of two hits at the same distance the first
                // triangle tested keeps the contact.
                if (lineA >= bestR1)
                {
                    return 0;
                }

                Vector3 intersectPt = ray.origin + (ray.end - ray.origin) * lineA;

                // The point-in-triangle test uses area ratios. Each sub-triangle from the hit
                // point to an edge is divided by the full area. Inside points give ratios that sum
                // to 1, and outside points give a larger sum.
                float areaABC = Vector3.Cross(B - A, C - A).magnitude * 0.5f;
                float areaPBC = Vector3.Cross(B - intersectPt, C - intersectPt).magnitude / (2.0f * areaABC);
                // A ratio above 1 already proves the point lies outside, so the remaining work is
                // skipped.
                if (areaPBC > 1.0f)
                {
                    return 0;
                }
                float areaPCA = Vector3.Cross(C - intersectPt, A - intersectPt).magnitude / (2.0f * areaABC);
                if (areaPCA > 1.0f)
                {
                    return 0;
                }
                float areaPAB = Vector3.Cross(A - intersectPt, B - intersectPt).magnitude / (2.0f * areaABC);
                if (areaPAB > 1.0f)
                {
                    return 0;
                }
                float sumZeroToOne = areaPBC + areaPCA + areaPAB;
                // A tolerance of 1e-4 accepts points on edges and corners despite rounding.
                // Example: a hit exactly at A gives ratios 1, 0 and 0.
                if (sumZeroToOne < 0.9999f || sumZeroToOne > 1.0001f)
                {
                    return 0;
                }

                // Recording the fraction makes later triangles compete against this hit.
                bestR1 = lineA;
                contactGeom.pos = intersectPt;
                contactGeom.normal = N;
                // Example: a segment of length 10 hit at lineA 0.5 gets depth 5.
                contactGeom.depth = (1 - lineA) * (ray.end - ray.origin).magnitude; // length - distance

            }

            return 1;
        }

        /// <summary>
        /// this mesh collider vs ray collider
        /// </summary>
        unsafe int CollideWithRay(ODERayCollider rayGeom, ODEContactGeomList contactGeoms)
        {
            // Brute-force ray test over all triangles with no culling. It adds at most one
            // contact, for the nearest front-face hit.
            int numc = 0;
            // One world position per vertex.
            Vector3[] worldSpaceVertices = new Vector3[data.vertices.Length];

            for (int i = 0; i < data.vertices.Length; ++i)
            {
                // All vertices are put in world space once, because triangles share vertices.
                worldSpaceVertices[i] = _transformBakedIntoVertices ? data.vertices[i] : transform.TransformPoint(Vector3.Scale(data.vertices[i], worldScale));
            }
            ODERayCollider.ODERay ray = rayGeom.GetRay();
            // Starting at MaxValue lets any hit inside the segment become the first best hit.
            float bestR1 = float.MaxValue;
            // Each improving hit overwrites this single geom, so after the loop it holds the
            // nearest hit.
            ODEContactGeom contactGeom = new ODEContactGeom();

            for (int i = 0; i < data.triangles.Length; ++i)
            {
                ODEMeshData.Triangle tri = data.triangles[i];
                Vector3 A = worldSpaceVertices[tri.i0];
                Vector3 B = worldSpaceVertices[tri.i1];
                Vector3 C = worldSpaceVertices[tri.i2];
                // numc counts how many times the best hit improved, not how many triangles were
                // hit.
                numc += CollideTriangleWithRay(A, B, C, ray, ref bestR1, ref contactGeom);
            }

            // only append the triangle face if ray passed through the face
            if (numc > 0)
            {
                // Only the nearest hit is added, and the count is clamped to 1 to match.
                contactGeoms.Add(contactGeom);
                numc = 1; // because there should only be one intersection point
            }

            return numc;
        }

        /// <summary>
        /// this mesh collider vs sphere collider
        /// </summary>
        int CollideWithSphere(ODESphereCollider sphereGeom, ODEContactGeomList contactGeoms)
        {
            // Culls with the sphere's bounds, then gives each candidate triangle its own contact
            // slot in a parallel job. A merge job then moves the filled slots into the list. It
            // returns 0 when scheduled, otherwise the list's total count.
            if (!data)
            {
                return 0;
            }

            // The sphere's bounds are brought into the mesh's unscaled local space, as in the box
            // path.
            ODEBounds bds = new ODEBounds(sphereGeom.GetBounds(transform.worldToLocalMatrix, _inverseWorldScale));
            ODEMeshData.GetTouchedPrimitives_Job task = GetTouchedPrimitives();
            task.SetColliderBoundsInTrimeshSpace(bds);
            task.Execute();

            int count = task.Count;
            if (count > 0)
            {
                // keys and the parallel array are both indexed 0..count-1, so slot i belongs to
                // the triangle keys[i].
                _sphere_job.keys = task.GetKeys(contactGeoms.collision.keys);
                // One slot per candidate triangle lets parallel Execute calls write without
                // sharing memory.
                _sphere_job.contactGeomsParallelArray = contactGeoms.collision.GetContactGeomsParallelArray(count);

                // The merge job reads the same array that the sphere job fills.
                _mergeContacts_job.contactGeomsParallelArray = _sphere_job.contactGeomsParallelArray;
                _sphere_job.transformBakedIntoVertices = _transformBakedIntoVertices;
                // The merge job writes the final contacts into the caller's list.
                _mergeContacts_job.list = contactGeoms.list;
                _mergeContacts_job.checkForDuplicate = true;
                _mergeContacts_job.maxContacts = 0;

                if (!_transformBakedIntoVertices)
                {
                    _sphere_job.worldScale = worldScale;
                    _sphere_job.localToWorldMatrix = transform.localToWorldMatrix;
                }

                // The sphere's world position and radius are captured now, so a scheduled job does
                // not read the transform later.
                _sphere_job.sphereGeom_pos = sphereGeom.transform.position;
                _sphere_job.sphereGeom_radius = sphereGeom.radius;

                if (!contactGeoms.immediate && multiThreading)
                {
                    Debug.Assert(contactGeoms.collision != null, "_contactGeoms.collision is null", this);
                    
                    //
                    // kick off job
                    //
                    ODEEngine engine = ODEEngine.Instance;

                    // Triangles are processed in batches of 4 indices. The merge job depends on
                    // this handle, so it starts only after every slot is written.
                    JobHandle sphereJobHandle = _sphere_job.Schedule(count, 4);
                    JobHandle mergeJobHandle = _mergeContacts_job.Schedule(sphereJobHandle);
                    // Only the merge handle is registered; completing it also completes the sphere
                    // job it depends on.
                    engine.fixedUpdate_jobHandles.Add(ref mergeJobHandle);
                    engine.OneJobScheduled(0.5f);

                    engine.fixedUpdate_collisions.Add(contactGeoms.collision);
                    return 0;
                }
                else
                {
                    // The inline path runs the same two steps in the same order: every slot first,
                    // then the merge.
                    for(int i = 0; i < count; ++i)
                        _sphere_job.Execute(i);
                    _mergeContacts_job.Execute();

                }

                // Returns the list's total, which may include contacts added before this call.
                return contactGeoms.Count;
            }
            else
                return contactGeoms.Count;
        }

        #endregion


        /// <summary>
        ///  Job for ODEMeshCollider collide with ODEBoxgeom
        /// </summary>
        [BurstCompile]
        public struct ODEMeshColliderBox_Job : IJob
        {
            /// <summary>
            /// triangles and vertices
            /// </summary>
            [ReadOnly]
            NativeArray<ODEMeshData.Triangle> triangles;
            /// <summary>
            /// Vertex positions as float3, copied once in Init. They are local unless the transform
            /// was baked.
            /// </summary>
            [ReadOnly]
            NativeArray<float3> vertices;

            /// <summary>
            /// index of triangles from GetTouchedPrimitives_Job that intersect AABB of ODEBoxGeom
            /// </summary>
            [ReadOnly]
            public NativeArray<int> keys;

            /// <summary>
            /// output contact geoms list, final list after bool Execute()
            /// </summary>
            public NativeList<ODEContactGeom> list;

            /// <summary>
            /// is transform baked into mesh collider vertices
            /// </summary>
            public bool transformBakedIntoVertices;

            /// <summary>
            /// only read if transformBakedIntoVertices is false - includes the world.local.scale of mesh collider, empty object that contains the ode mesh geom
            /// </summary>
            public float3 worldScale;  

            /// <summary>
            /// only need this if transformBakedIntoVertices is false
            /// </summary>
            public float4x4 localToWorldMatrix;

            /// <summary>
            /// The box's local-to-world matrix. Columns 0 to 2 are the box axes as stored in the
            /// matrix, and column 3 is the box center in world space.
            /// </summary>
            private Matrix4x4 m_mHullBoxRot;
            /// <summary>
            /// Half of the box size along each of its local axes.
            /// </summary>
            private Vector3 m_vBoxHalfSize;
            /// <summary>
            /// Candidate contact normal for the current triangle: the normal of the shallowest
            /// overlapping axis found so far.
            /// </summary>
            private Vector3 m_vBestNormal;
            private float m_fBestDepth;
            /// <summary>
            /// Which axis won. 0 means none, 1 is the triangle normal, 2 to 4 are box faces x, y
            /// and z, and 5 to 13 are the cross products of a box axis with a triangle edge,
            /// numbered 5 + 3 * boxAxis + edge.
            /// </summary>
            private int m_iBestAxis;
            /// <summary>
            /// Reset to -1 for each triangle and set only on the early-exit paths, to the number of
            /// the axis that separated the shapes.
            /// </summary>
            private int m_iExitAxis;
            /// <summary>
            /// Triangle edges and normal, shared between the axis tests and the clipping step: E0 =
            /// v1 - v0, E1 = v2 - v0, E2 = v2 - v1, N = E0 x E1, left unnormalized.
            /// </summary>
            private Vector3	m_vE0, m_vE1, m_vE2, m_vN;
            /// <summary>
            /// Single-precision machine epsilon (2 to the power -23), used as the squared-length
            /// threshold for degenerate edge axes.
            /// </summary>
            private const float Epsilon = 1.1920929e-07f;


            /// <summary>
            /// initializae scene geometry data for burst that is constant
            /// </summary>
            public void Init(ODEMeshData data)
            {
                // Only the first call allocates. Persistent arrays live until Dispose, across any
                // number of frames and schedules.
                if (!triangles.IsCreated)
                {
                    triangles = new NativeArray<ODEMeshData.Triangle>(data.triangles, Allocator.Persistent);
                    Debug.Assert(!vertices.IsCreated);
                    // Vertices are converted element by element from Vector3 to float3.
                    vertices = new NativeArray<float3>(data.vertices.Length, Allocator.Persistent);
                    for (int i = 0; i < data.vertices.Length; ++i)
                    {
                        vertices[i] = data.vertices[i];
                    }
                }
            }

            /// <summary>
            /// Call before destroying owner ODEMeshCollider - there's no dependancy attached
            /// </summary>
            public void Dispose()
            {
                // After disposal IsCreated is false, so a second call does nothing.
                if (triangles.IsCreated)
                {
                    triangles.Dispose();
                    Debug.Assert(vertices.IsCreated);
                    vertices.Dispose();
                }
            }

            /// <summary>
            /// Prepares the shared state for one box collision: the box's world matrix and half
            /// size, and a best depth of infinity.
            /// </summary>
            public void SetupInitialContext(ODEBoxCollider boxGeom)
            {
                m_mHullBoxRot = boxGeom.transform.localToWorldMatrix;

                // Only the size field is halved here; any scale in the transform is carried by the
                // matrix columns.
                m_vBoxHalfSize = boxGeom.size * 0.5f;

                m_fBestDepth = float.PositiveInfinity;
                m_vBestNormal = Vector3.zero;
            }

            /// <summary>
            /// Prepares another mesh as a box. Its half size is its bounds size times its
            /// worldScale, halved. Its center is its bounds center in world space, not its
            /// transform origin.
            /// </summary>
            public void SetupInitialContext(ODEMeshCollider mesh)
            {
                m_mHullBoxRot = mesh.transform.localToWorldMatrix; // rotation local to world in ODE
                Bounds meshbds = mesh.data.bounds;
                m_vBoxHalfSize = Vector3.Scale(meshbds.size, mesh.worldScale) * 0.5f;
                
                // Example: a bounds center of (0, 1, 0) with worldScale (2, 2, 2) is transformed
                // from (0, 2, 0), so the box sits where the scaled mesh is.
                m_mHullBoxRot.SetColumn3(3, mesh.transform.TransformPoint(Vector3.Scale(meshbds.center, mesh.worldScale)));
                // center of bounds space need to map into world space because in our new world the mesh is the box

                m_fBestDepth = float.PositiveInfinity;
                m_vBestNormal = Vector3.zero;
            }

            /// <summary>
            /// The plane is stored as (normal, w), so a point's signed distance is normal · p + w.
            /// </summary>
            private Vector4 ConstructPlane(Vector3 normal, float distance)
            {
                return new Vector4(normal.x, normal.y, normal.z, distance);
            }

            /// <summary>
            /// triangle plane normal we know can never be zero length -non-degenerate
            /// </summary>
            private static float PointPlaneDistance(Vector4 plane, Vector3 point)
            {
                // A positive result means the point is on the kept side during clipping.
                return plane.x * point.x + plane.y * point.y + plane.z * point.z + plane.w;
            }

            /// <summary>
            /// box test against a new triangle in world space
            /// </summary>
            unsafe public void TestCollisionForSingleTriangle(float3* dv, int triIndex)
            {
                // The pointer must refer to three consecutive world-space vertices, as
                // FetchTriangle writes them.
                _cldTestOneTriangle(dv[0], dv[1], dv[2], triIndex);
            }

            /// <summary>
            /// Triangle-normal axis. fp0 is N · (v0 - boxCenter) and fR is the box's radius
            /// projected on N. Their sum is how far the box's lowest point along N lies behind the
            /// triangle's plane. A negative sum means the box is entirely in front, so the shapes
            /// are separated.
            /// </summary>
            private bool _cldTestNormal(float fp0, float fR, Vector3 vNormal, int iAxis)
            {
                float fDepth = fR + fp0;

                // Only the front side separates here. A box wholly behind the plane still passes,
                // with a large depth.
                if (fDepth < 0.0f) {
                    return false;
                }

                // N is unnormalized, so the depth is divided by its length to give world units.
                // Example: |N| = 2 with a raw depth of 0.4 gives 0.2.
                float fLength = vNormal.magnitude;

                if (fLength > 0.0f) {
                    float fInvLength = 1.0f / fLength;
                    fDepth *= fInvLength;

                    // A candidate replaces the best only when it is strictly shallower, so earlier
                    // axes win ties.
                    if (fDepth < m_fBestDepth) {
                        m_vBestNormal = -vNormal * fInvLength;
                        m_iBestAxis = iAxis;
                        m_fBestDepth = fDepth;
                    }
                }

                return true;
            }

            /// <summary>
            /// Box-face axis. It compares the triangle's projection interval [min, max] with the
            /// box interval [-fR, fR]. fDepth1 is the overlap through the positive face and fDepth2
            /// through the negative face, and the smaller one sets the normal's sign.
            /// </summary>
            private bool _cldTestFace(float fp0, float fp1, float fp2, float fR, float fD, Vector3 vNormal, int iAxis)
            {
                // Nested comparisons pick the minimum and maximum of the three projected vertices
                // without a loop.
                float fMin, fMax;
                if (fp0 < fp1) {
                    if (fp0 < fp2) {
                        fMin = fp0;
                    } else {
                        fMin = fp2;
                    }
                } else {
                    if (fp1 < fp2) {
                        fMin = fp1;
                    } else {
                        fMin = fp2;
                    }
                }

                if (fp0 > fp1) {
                    if (fp0 > fp2) {
                        fMax = fp0;
                    } else {
                        fMax = fp2;
                    }
                } else {
                    if (fp1 > fp2) {
                        fMax = fp1;
                    } else {
                        fMax = fp2;
                    }
                }

                // Example: fR = 1 with a triangle spanning [0.7, 3] gives fDepth1 = 0.3 and
                // fDepth2 = 4, so the depth is 0.3 along +axis.
                float fDepth1 = fR - fMin;
                float fDepth2 = fMax + fR;

                // Either overlap being negative means the intervals are disjoint, so this face
                // axis separates the shapes.
                if (fDepth1 < 0.0f || fDepth2 < 0.0f) {
                    return false;
                }

                float fDepth = 0.0f;

                // When the overlap through the negative face is smaller, the normal is flipped to
                // point the other way.
                if (fDepth1 > fDepth2) {
                    fDepth = fDepth2;
                    vNormal = -vNormal;
                    fD = -fD;
                } else {
                    fDepth = fDepth1;
                }

                if (fDepth < m_fBestDepth) {
                    m_vBestNormal = vNormal;
                    m_iBestAxis = iAxis;
                    m_fBestDepth = fDepth;
                }

                return true;
            }

            /// <summary>
            /// Cross-product axis: box axis times a triangle edge. Along this axis two of the
            /// triangle's vertices project to the same value, so only two projections are passed
            /// in.
            /// </summary>
            private bool _cldTestEdge(float fp0, float fp1, float fR, float fD, Vector3 vNormal, int iAxis)
            {
                float l = Vector3.Dot(vNormal, vNormal);
                // A nearly parallel box axis and edge give a near-zero cross product. That axis is
                // skipped, and the test counts as not separating.
                if (l <= Epsilon) {
                    // Degenerate axes are penalized in SAT
                    return true;
                }

                // The same interval overlap as the face test, but with two triangle values.
                float fMin, fMax;
                if (fp0 < fp1) {
                    fMin = fp0;
                    fMax = fp1;
                } else {
                    fMin = fp1;
                    fMax = fp0;
                }

                float fDepth1 = fR - fMin;
                float fDepth2 = fMax + fR;

                if (fDepth1 < 0.0f || fDepth2 < 0.0f) {
                    return false;
                }

                float fDepth = 0.0f;
                if (fDepth1 > fDepth2) {
                    fDepth = fDepth2;
                    vNormal = -vNormal;
                    fD = -fD;
                } else {
                    fDepth = fDepth1;
                }

                // The axis is unnormalized, so the depth is divided by its length before it is
                // compared.
                float fLength = vNormal.magnitude;

                if (fLength > 0.0f) {
                    float fInvLength = 1.0f / fLength;
                    fDepth *= fInvLength;
                    fD *= fInvLength;

                    // An edge axis must be more than 1.5 times shallower to win. Example: with a
                    // face depth of 0.3, an edge depth of 0.25 scales to 0.375 and loses, while
                    // 0.15 scales to 0.225 and wins.
                    if (fDepth * 1.5f < m_fBestDepth) {
                        m_vBestNormal = vNormal * fInvLength;
                        m_iBestAxis = iAxis;
                        m_fBestDepth = fDepth;
                    }
                }
                return true;

            }

            /// <summary>
            /// Runs the 13 separating-axis tests in order: triangle normal, 3 box faces, then 9
            /// box-axis by edge crosses. It stops at the first separating axis. On success the
            /// m_vBest* fields hold the shallowest axis, which _cldClipping then uses.
            /// </summary>
            private bool _cldTestSeparatingAxes(Vector3 v0, Vector3 v1, Vector3 v2)
            {
                // The best-axis state is reset for each triangle, because one job instance tests
                // many triangles in sequence.
                m_iBestAxis = 0;
                m_iExitAxis = -1;
                m_fBestDepth = float.PositiveInfinity;
                m_vE0 = v1 - v0;
                m_vE1 = v2 - v0;
                // E2 = (v2 - v0) - (v1 - v0) = v2 - v1, the third edge.
                m_vE2 = m_vE1 - m_vE0;
                m_vN = Vector3.Cross(m_vE0, m_vE1);

                float fLength = m_vN.magnitude;
                // A zero-area triangle has no normal and yields no contact.
                if (fLength == 0.0f) {
                    return false;
                }

                Vector3 vBoxX = m_mHullBoxRot.GetColumn3(0);
                Vector3 vBoxY = m_mHullBoxRot.GetColumn3(1);
                Vector3 vBoxZ = m_mHullBoxRot.GetColumn3(2);

                float fb0 = m_vBoxHalfSize[0];
                float fb1 = m_vBoxHalfSize[1];
                float fb2 = m_vBoxHalfSize[2];

                // Projections are taken relative to the box center, so the box interval on each
                // axis is symmetric, [-r, r].
                Vector3 vD = v0 - m_mHullBoxRot.GetColumn3(3);
                Vector3 vN = m_vN;
                float fNlen = Vector3.Dot(vN, vD);
                float fp0 = fNlen;
                float fp1 = fNlen;
                float fp2 = fNlen;

                // The box's radius along N is the sum of each half size times the absolute cosine
                // between N and that box axis.
                float fR = fb0 * Mathf.Abs(Vector3.Dot(m_vN, vBoxX))
                         + fb1 * Mathf.Abs(Vector3.Dot(m_vN, vBoxY))
                         + fb2 * Mathf.Abs(Vector3.Dot(m_vN, vBoxZ));

                if (!_cldTestNormal(fNlen, fR, vN, 1)) {
                    m_iExitAxis = 1;
                    return false;
                }

                //	Normal: box x-axis
                vN = vBoxX;
                // This value is passed to the axis tests as fD, which they adjust but do not use
                // for the depth.
                float fInvLen = Vector3.Dot(vN, m_vN) / fLength;
                fNlen = Vector3.Dot(vN, vD);
                fp0 = fNlen;
                // Each vertex's projection is v0's projection plus its edge offset along the axis.
                fp1 = fNlen + Vector3.Dot(vBoxX, m_vE0);
                fp2 = fNlen + Vector3.Dot(vBoxX, m_vE1);
                // Along its own axis the box's radius is exactly its half size.
                fR = fb0;

                if (!_cldTestFace(fp0, fp1, fp2, fR, fInvLen, vN, 2)) {
                    m_iExitAxis = 2;
                    return false;
                }
                //	Normal: box y-axis
                vN = vBoxY;
                fInvLen = Vector3.Dot(vN, m_vN) / fLength;
                fNlen = Vector3.Dot(vN, vD);
                fp0 = fNlen;
                fp1 = fNlen + Vector3.Dot(vBoxY, m_vE0);
                fp2 = fNlen + Vector3.Dot(vBoxY, m_vE1);
                fR = fb1;

                if (!_cldTestFace(fp0, fp1, fp2, fR, fInvLen, vN, 3)) {
                    m_iExitAxis = 3;
                    return false;
                }

                //	Normal: box z-axis
                vN = vBoxZ;
                fInvLen = Vector3.Dot(vN, m_vN) / fLength;
                fNlen = Vector3.Dot(vN, vD);
                fp0 = fNlen;
                fp1 = fNlen + Vector3.Dot(vBoxZ, m_vE0);
                fp2 = fNlen + Vector3.Dot(vBoxZ, m_vE1);
                fR = fb2;

                if (!_cldTestFace(fp0, fp1, fp2, fR, fInvLen, vN, 4)) {
                    m_iExitAxis = 4;
                    return false;
                }

                //	Normal: box x-axis ^ e0
                vN = Vector3.Cross(vBoxX, m_vE0);
                // The axes 5 to 13 follow the numbering box axis * 3 + edge + 5, which
                // _cldClipping decodes.
                fInvLen = Vector3.Dot(vN, m_vN) / fLength;
                fNlen = Vector3.Dot(vN, vD);
                fp0 = fNlen;
                fp1 = fNlen;
                // By the scalar triple product, (X x E0) · E1 = X · N. So v2's projection is v0's
                // plus X · N, while v1 projects like v0 because E0 lies along the axis's edge.
                fp2 = fNlen + Vector3.Dot(vBoxX, m_vN);
                // The box's radius on X x E is the sum of the other two half sizes, each times |E|
                // projected on the third axis. Example: for X, Y's half size pairs with |Z · E|
                // and Z's with |Y · E|.
                fR = fb1 * Mathf.Abs(Vector3.Dot(vBoxZ, m_vE0))
                   + fb2 * Mathf.Abs(Vector3.Dot(vBoxY, m_vE0));
                if (!_cldTestEdge(fp0, fp2, fR, fInvLen, vN, 5)) {
                    m_iExitAxis = 5;
                    return false;
                }

                //	Normal: box x-axis ^ e1
                vN = Vector3.Cross(vBoxX, m_vE1);
                fInvLen = Vector3.Dot(vN, m_vN) / fLength;
                fNlen = Vector3.Dot(vN, vD);
                fp0 = fNlen;
                // (X x E1) · E0 = -X · N, so v1 is offset by -X · N while v2 projects like v0.
                fp1 = fNlen - Vector3.Dot(vBoxX, m_vN);
                fp2 = fNlen;
                fR = fb1 * Mathf.Abs(Vector3.Dot(vBoxZ, m_vE1))
                   + fb2 * Mathf.Abs(Vector3.Dot(vBoxY, m_vE1));
                if (!_cldTestEdge(fp0, fp1, fR, fInvLen, vN, 6)) {
                    m_iExitAxis = 6;
                    return false;
                }
                //	Normal: box x-axis ^ e2
                vN = Vector3.Cross(vBoxX, m_vE2);
                fInvLen = Vector3.Dot(vN, m_vN) / fLength;
                fNlen = Vector3.Dot(vN, vD);
                fp0 = fNlen;
                // For E2 both v1 and v2 are offset by -X · N, so either one gives the second
                // projection.
                fp1 = fNlen - Vector3.Dot(vBoxX, m_vN);
                fp2 = fNlen - Vector3.Dot(vBoxX, m_vN);
                fR = fb1 * Mathf.Abs(Vector3.Dot(vBoxZ, m_vE2))
                   + fb2 * Mathf.Abs(Vector3.Dot(vBoxY, m_vE2));
                if (!_cldTestEdge(fp0, fp1, fR, fInvLen, vN, 7)) {
                    m_iExitAxis = 7;
                    return false;
                }

                //	Normal: box y-axis ^ e0
                vN = Vector3.Cross(vBoxY, m_vE0);
                fInvLen = Vector3.Dot(vN, m_vN) / fLength;
                fNlen = Vector3.Dot(vN, vD);
                fp0 = fNlen;
                fp1 = fNlen;
                fp2 = fNlen + Vector3.Dot(vBoxY, m_vN);
                fR = fb0 * Mathf.Abs(Vector3.Dot(vBoxZ, m_vE0))
                   + fb2 * Mathf.Abs(Vector3.Dot(vBoxX, m_vE0));
                if (!_cldTestEdge(fp0, fp2, fR, fInvLen, vN, 8)) {
                    m_iExitAxis = 8;
                    return false;
                }

                //	Normal: box y-axis ^ e1
                vN = Vector3.Cross(vBoxY, m_vE1);
                fInvLen = Vector3.Dot(vN, m_vN) / fLength;
                fNlen = Vector3.Dot(vN, vD);
                fp0 = fNlen;
                fp1 = fNlen - Vector3.Dot(vBoxY, m_vN);
                fp2 = fNlen;
                fR = fb0 * Mathf.Abs(Vector3.Dot(vBoxZ, m_vE1))
                   + fb2 * Mathf.Abs(Vector3.Dot(vBoxX, m_vE1));
                if (!_cldTestEdge(fp0, fp1, fR, fInvLen, vN, 9)) {
                    m_iExitAxis = 9;
                    return false;
                }

                //	Normal: box y-axis ^ e2
                vN = Vector3.Cross(vBoxY, m_vE2);
                fInvLen = Vector3.Dot(vN, m_vN) / fLength;
                fNlen = Vector3.Dot(vN, vD);
                fp0 = fNlen;
                fp1 = fNlen - Vector3.Dot(vBoxY, m_vN);
                fp2 = fNlen - Vector3.Dot(vBoxY, m_vN);
                fR = fb0 * Mathf.Abs(Vector3.Dot(vBoxZ, m_vE2))
                   + fb2 * Mathf.Abs(Vector3.Dot(vBoxX, m_vE2));
                if (!_cldTestEdge(fp0, fp1, fR, fInvLen, vN, 10)) {
                    m_iExitAxis = 10;
                    return false;
                }

                //	Normal: box z-axis ^ e0
                vN = Vector3.Cross(vBoxZ, m_vE0);
                fInvLen = Vector3.Dot(vN, m_vN) / fLength;
                fNlen = Vector3.Dot(vN, vD);
                fp0 = fNlen;
                fp1 = fNlen;
                fp2 = fNlen + Vector3.Dot(vBoxZ, m_vN);
                fR = fb0 * Mathf.Abs(Vector3.Dot(vBoxY, m_vE0))
                   + fb1 * Mathf.Abs(Vector3.Dot(vBoxX, m_vE0));
                if (!_cldTestEdge(fp0, fp2, fR, fInvLen, vN, 11)) {
                    m_iExitAxis = 11;
                    return false;
                }

                //	Normal: box z-axis ^ e1
                vN = Vector3.Cross(vBoxZ, m_vE1);
                fInvLen = Vector3.Dot(vN, m_vN) / fLength;
                fNlen = Vector3.Dot(vN, vD);
                fp0 = fNlen;
                fp1 = fNlen - Vector3.Dot(vBoxZ, m_vN);
                fp2 = fNlen;
                fR = fb0 * Mathf.Abs(Vector3.Dot(vBoxY, m_vE1))
                   + fb1 * Mathf.Abs(Vector3.Dot(vBoxX, m_vE1));
                if (!_cldTestEdge(fp0, fp1, fR, fInvLen, vN, 12)) {
                    m_iExitAxis = 12;
                    return false;
                }

                //	Normal: box z-axis ^ e2
                vN = Vector3.Cross(vBoxZ, m_vE2);
                fInvLen = Vector3.Dot(vN, m_vN) / fLength;
                fNlen = Vector3.Dot(vN, vD);
                fp0 = fNlen;
                fp1 = fNlen - Vector3.Dot(vBoxZ, m_vN);
                fp2 = fNlen - Vector3.Dot(vBoxZ, m_vN);
                fR = fb0 * Mathf.Abs(Vector3.Dot(vBoxY, m_vE2))
                     + fb1 * Mathf.Abs(Vector3.Dot(vBoxX, m_vE2));
                if (!_cldTestEdge(fp0, fp1, fR, fInvLen, vN, 13)) {
                    m_iExitAxis = 13;
                    return false;
                }

                // Reaching this point means no axis separated the shapes, so the best fields
                // describe a contact.
                return true;
            }

            /// <summary>
            /// Turns the winning axis into contacts. For the triangle normal it clips the
            /// most-facing box face to the triangle's prism. For a box face it clips the triangle
            /// to that face's side slabs. For an edge cross it uses one midpoint between the
            /// closest points of the two edges.
            /// </summary>
            private unsafe void _cldClipping(Vector3 v0, Vector3 v1, Vector3 v2, int triIndex)
            {
                switch (m_iBestAxis) {
                    case 1: {
                            // Undoes the sign applied in _cldTestNormal, giving the unit triangle
                            // normal N / |N|.
                            Vector3 vN = -m_vBestNormal;
                            // Multiplying by the transpose expresses the normal along the box's
                            // own axes.
                            Vector3 vNworld = m_mHullBoxRot.MultiplyVectorByTranspose(vN);
                            Vector3 vAbsNworld = vNworld.GetAbs3();
                            int iStart, iMid, iEnd;

                            // iStart becomes the box axis most aligned with the triangle normal,
                            // and the other two axes span that face. Example: local normal (0.1,
                            // 0.9, 0.2) gives iStart 1, iMid 0, iEnd 2.
                            if (vAbsNworld[1] > vAbsNworld[0]) {
                                if (vAbsNworld[1] > vAbsNworld[2]) {
                                    iMid = 0; iStart = 1; iEnd = 2;
                                } else {
                                    iMid = 0; iEnd = 1; iStart = 2;
                                }
                            } else {
                                if (vAbsNworld[0] > vAbsNworld[2]) {
                                    iStart = 0; iMid = 1; iEnd = 2;
                                } else {
                                    iMid = 0; iEnd = 1; iStart = 2;
                                }
                            }

                            Vector3 contactOrigin;
                            Vector3 vBoxAxisStart = m_mHullBoxRot.GetColumn3(iStart);
                            // The face chosen is the one on the far side along -N, the side that
                            // reaches deepest behind the triangle. Its center is stored relative
                            // to v0.
                            if (vNworld[iStart] > 0.0f) {
                                contactOrigin = (m_mHullBoxRot.GetColumn3(3) - v0) - m_vBoxHalfSize[iStart] * vBoxAxisStart;
                            } else {
                                contactOrigin = (m_mHullBoxRot.GetColumn3(3) - v0) + m_vBoxHalfSize[iStart] * vBoxAxisStart;
                            }

                            // The four corners of that face, relative to v0, in winding order for
                            // clipping.
                            Vector3* avBoxQuad = stackalloc Vector3[4];
                            Vector3 vBoxAxisMid = m_mHullBoxRot.GetColumn3(iMid);
                            Vector3 vBoxAxisEnd = m_mHullBoxRot.GetColumn3(iEnd);
                            for (int i = 0; i < 3; ++i) {
                                avBoxQuad[0][i] = contactOrigin[i] + m_vBoxHalfSize[iMid] * vBoxAxisMid[i] - m_vBoxHalfSize[iEnd] * vBoxAxisEnd[i];
                                avBoxQuad[1][i] = contactOrigin[i] - m_vBoxHalfSize[iMid] * vBoxAxisMid[i] - m_vBoxHalfSize[iEnd] * vBoxAxisEnd[i];
                                avBoxQuad[2][i] = contactOrigin[i] - m_vBoxHalfSize[iMid] * vBoxAxisMid[i] + m_vBoxHalfSize[iEnd] * vBoxAxisEnd[i];
                                avBoxQuad[3][i] = contactOrigin[i] + m_vBoxHalfSize[iMid] * vBoxAxisMid[i] + m_vBoxHalfSize[iEnd] * vBoxAxisEnd[i];
                            }

                            // Nine slots suffice: four corners plus at most one extra point per
                            // clipping plane over four planes is at most 8.
                            Vector3* avClippedPts = stackalloc Vector3[9];
                            Vector3* avOut = stackalloc Vector3[9];
                            for (int i = 0; i < 9; ++i) {
                                avClippedPts[i] = Vector3.zero;
                                avOut[i] = Vector3.zero;
                            }

                            Vector4 plPlane;
                            int nPts;

                            {
                                Vector3 N;
                                N = -m_vN;
                                N.Normalize();
                                // The first plane keeps corners behind the triangle's plane, where
                                // -N · p >= 0.
                                plPlane = ConstructPlane(N, 0.0f);

                                _cldClipPolyToPlane(avBoxQuad, 4, avClippedPts, out nPts, plPlane);
                            }
                            {
                                Vector3 N, vTemp;
                                vTemp = v1 - v0;
                                // N x E0 gives the inward side of edge v0 to v1; the plane passes
                                // through v0, the origin here, so w is 0.
                                N = Vector3.Cross(m_vN, vTemp);
                                N.Normalize();
                                plPlane = ConstructPlane(N, 0.0f);

                                // Each clip reads one buffer and writes the other, alternating so
                                // that input and output never overlap.
                                _cldClipPolyToPlane(avClippedPts, nPts, avOut, out nPts, plPlane);
                            }

                            {
                                Vector3 vTemp;
                                vTemp = v2 - v1;
                                Vector3 N = Vector3.Cross(m_vN, vTemp);
                                N.Normalize();

                                vTemp = v0 - v2;
                                // Edge v1 to v2 does not pass through v0. The offset (v0 - v2) · N
                                // places the plane through v2, since points are relative to v0.
                                plPlane = ConstructPlane(N, Vector3.Dot(vTemp, N));
                                _cldClipPolyToPlane(avOut, nPts, avClippedPts, out nPts, plPlane);
                            }

                            {
                                Vector3 N, vTemp;
                                vTemp = v0 - v2;
                                N = Vector3.Cross(m_vN, vTemp);
                                N.Normalize();
                                plPlane = ConstructPlane(N, 0.0f);
                                // After this fourth clip the surviving points lie both behind the
                                // triangle's plane and inside its edges.
                                _cldClipPolyToPlane(avClippedPts, nPts, avOut, out nPts, plPlane);
                            }

                            for (int i = 0; i < nPts; i++) {
                                // vN · p is the signed height above the triangle's plane. Points
                                // behind it are negative, and any positive height is clamped to
                                // zero depth.
                                float fDep = Vector3.Dot(vN, avOut[i]);
                                if (fDep > 0.0f) {
                                    fDep = 0.0f;
                                }

                                // Points were relative to v0, so v0 is added back to get world
                                // positions.
                                Vector3 vPos = avOut[i] + v0;
                                GenerateContact(triIndex, vPos, m_vBestNormal, -fDep, m_iExitAxis);
                            }

                            break;
                        }

                    case 2:
                    case 3:
                    case 4: {
                            // For a face axis the best normal is the box axis with the sign chosen
                            // in _cldTestFace.
                            Vector3 vN = m_vBestNormal;

                            // Pick the two box axes other than the best face axis
                            int ii = m_iBestAxis - 2;
                            // Example: best axis 3, the y face, gives ii = 1 and side axes 0 and
                            // 2.
                            int iNumAxis1 = 0;
                            int iNumAxis2 = 0;
                            if (ii == 0) {
                                iNumAxis1 = 1;
                                iNumAxis2 = 2;
                            } else if (ii == 1) {
                                iNumAxis1 = 0;
                                iNumAxis2 = 2;
                            } else {
                                iNumAxis1 = 0;
                                iNumAxis2 = 1;
                            }

                            // Make the triangle's vertex coordinates relative to the box center
                            // so that the edge/edge test will work if they are not close to zero.
                            Vector3 v0ToBoxC = v0 - m_mHullBoxRot.GetColumn3(3);
                            Vector3 v1ToBoxC = v1 - m_mHullBoxRot.GetColumn3(3);
                            Vector3 v2ToBoxC = v2 - m_mHullBoxRot.GetColumn3(3);

                            // Up to 3 triangle vertices plus 5 clipping planes gives at most 8
                            // points, within the 9 slots.
                            Vector3* vBestFace = stackalloc Vector3[3];
                            vBestFace[0] = v0ToBoxC;
                            vBestFace[1] = v1ToBoxC;
                            vBestFace[2] = v2ToBoxC;

                            Vector3* avClippedPts = stackalloc Vector3[9];
                            Vector3* avOut = stackalloc Vector3[9];
                            for (int i = 0; i < 9; ++i) {
                                avClippedPts[i] = Vector3.zero;
                                avOut[i] = Vector3.zero;
                            }

                            int nPts;
                            Vector3 vTemp;
                            Vector4 plPlane;
                            vTemp = -vN;
                            // Keeps triangle points with vN · p <= half size, at or below the
                            // chosen face.
                            plPlane = ConstructPlane(vTemp, m_vBoxHalfSize[ii]);
                            _cldClipPolyToPlane(vBestFace, 3, avClippedPts, out nPts, plPlane);

                            // The next four planes keep points inside the box's slab along each
                            // side axis, where -h <= axis · p <= h.
                            vTemp = m_mHullBoxRot.GetColumn3(iNumAxis1);
                            plPlane = ConstructPlane(vTemp, m_vBoxHalfSize[iNumAxis1]);
                            _cldClipPolyToPlane(avClippedPts, nPts, avOut, out nPts, plPlane);
                            vTemp = -m_mHullBoxRot.GetColumn3(iNumAxis1);
                            plPlane = ConstructPlane(vTemp, m_vBoxHalfSize[iNumAxis1]);
                            _cldClipPolyToPlane(avOut, nPts, avClippedPts, out nPts, plPlane);
                            vTemp = m_mHullBoxRot.GetColumn3(iNumAxis2);
                            plPlane = ConstructPlane(vTemp, m_vBoxHalfSize[iNumAxis2]);
                            _cldClipPolyToPlane(avClippedPts, nPts, avOut, out nPts, plPlane);
                            vTemp = -m_mHullBoxRot.GetColumn3(iNumAxis2);
                            plPlane = ConstructPlane(vTemp, m_vBoxHalfSize[iNumAxis2]);
                            _cldClipPolyToPlane(avOut, nPts, avClippedPts, out nPts, plPlane);

                            for (int i = 0; i < nPts; i++) {
                                // Depth is how far below the face each point lies. Example: half
                                // size 1 and vN · p = 0.8 give depth 0.2.
                                float fDep = Vector3.Dot(vN, avClippedPts[i]) - m_vBoxHalfSize[ii];
                                if (fDep > 0.0f) {
                                    fDep = 0.0f;
                                }

                                // The box center is added back, giving world positions.
                                vTemp = avClippedPts[i] + m_mHullBoxRot.GetColumn3(3);
                                GenerateContact(triIndex, vTemp, m_vBestNormal, -fDep, m_iExitAxis);
                            }
                            break;
                        }
                        // Axes 5 to 13 are edge-edge contacts; each produces one contact at the
                        // best depth.
                        default: {
                            // Edge-edge case: start from the box corner lying on the side of the best normal
                            Vector3 vPntA = m_mHullBoxRot.GetColumn3(3);
                            for (int i = 0; i < 3; ++i) {
                                // Moves to the box corner furthest along the best normal by adding
                                // plus or minus each half size along each axis.
                                Vector3 vBoxAxis = m_mHullBoxRot.GetColumn(i);
                                float fSign = Vector3.Dot(m_vBestNormal, vBoxAxis) > 0.0f ? 1.0f : -1.0f;
                                vPntA += fSign * m_vBoxHalfSize[i] * vBoxAxis;
                            }

                            // triangle edge belonging to the best axis
                            int iEdge = (m_iBestAxis - 5) % 3;
                            Vector3 vPntB;
                            Vector3 vTriEdge;
                            // Each triangle edge is paired with a point on it: v0 for E0, v2 for
                            // E1 (the line through v0 and v2), and v1 for E2.
                            if (iEdge == 0) {
                                vPntB = v0;
                                vTriEdge = m_vE0;
                            } else if (iEdge == 1) {
                                vPntB = v2;
                                vTriEdge = m_vE1;
                            } else {
                                vPntB = v1;
                                vTriEdge = m_vE2;
                            }
                            // The triangle edge is normalized, so its line parameter below is in
                            // world units.
                            vTriEdge.Normalize();

                            // box axis belonging to the best axis
                            int iBoxAxis = (m_iBestAxis - 5) / 3;
                            // Example: best axis 9 gives edge (9 - 5) % 3 = 1 and box axis (9 - 5)
                            // / 3 = 1, so E1 with the box's y axis.
                            Vector3 vBoxEdge = m_mHullBoxRot.GetColumn3(iBoxAxis);

                            float fsx, fsy;
                            // The boolean result is ignored; parallel lines leave both parameters
                            // at 0, keeping the start points.
                            _cldClosestPointOnTwoLines(vPntA, vBoxEdge, vPntB, vTriEdge, out fsx, out fsy);

                            //	Shove values along the lines
                            vPntA += vBoxEdge * fsx;
                            // Each point is slid to its closest approach along its own line.
                            vPntB += vTriEdge * fsy;

                            // meet contact
                            Vector3 vTemp = vPntA + vPntB;
                            // The contact is the midpoint between the two closest points.
                            vTemp *= 0.5f;

                            // The depth comes from the axis test, not from the distance between
                            // the two points.
                            GenerateContact(triIndex, vTemp, m_vBestNormal, m_fBestDepth, m_iExitAxis);
                            break;
                        }
                }
            }

            /// <summary>
            /// The per-triangle entry point: it runs the axis tests, then clipping only if no axis
            /// separated the shapes.
            /// </summary>
            private void _cldTestOneTriangle(Vector3 v0, Vector3 v1, Vector3 v2, int triIndex)
            {
                if (!_cldTestSeparatingAxes(v0, v1, v2)) {
                    // SAT uses short-circuiting so _cldTestSeparatingAxes does not always return updated value of m_iExitAxis
                    return;
                }

                // Best axis 0 means no test recorded a depth, so there is nothing to clip.
                if (m_iBestAxis == 0) {
                    return;
                }

                _cldClipping(v0, v1, v2, triIndex);
            }

            /// <summary>
            /// Polygon clipping: it walks each edge from a to b, starting with the closing edge
            /// (last to first). The caller must size avArrayOut to hold the result, and an empty
            /// input gives an empty output.
            /// </summary>
            internal static unsafe void _cldClipPolyToPlane(Vector3* avArrayIn, int ctIn, Vector3* avArrayOut, out int ctOut, Vector4 plPlane)
            {
                ctOut = 0;

                // ctIn - 1 and 0 make the first edge the closing edge; a then follows b around the
                // polygon.
                for (int a = ctIn - 1, b = 0; b < ctIn; a = b, b++) {
                    float fDist1 = PointPlaneDistance(plPlane, avArrayIn[a]);
                    float fDist2 = PointPlaneDistance(plPlane, avArrayIn[b]);

                    // The start of each edge is kept when it is on or in front of the plane, so
                    // points exactly on the plane survive.
                    if (fDist1 >= 0.0f) {
                        avArrayOut[ctOut] = avArrayIn[a];
                        ctOut++;
                    }

                    // A crossing point is added only for a strict sign change, so an endpoint on
                    // the plane does not also add a duplicate crossing point.
                    if ((fDist1 > 0.0f && fDist2 < 0.0f) || (fDist1 < 0.0f && fDist2 > 0.0f)) {
                        Vector3 vDiff = avArrayIn[a] - avArrayIn[b];
                        // Example: distances 2 and -1 give a point two thirds of the way from a to
                        // b.
                        Vector3 vPt = avArrayIn[a] - (vDiff * fDist1 / (fDist1 - fDist2));
                        avArrayOut[ctOut] = vPt;
                        ctOut++;
                    }
                }
            }

            /// <summary>
            /// Finds line parameters s and t minimizing |(P1 + s * D1) - (P2 + t * D2)|. It returns
            /// false and sets both to zero when the lines are parallel.
            /// </summary>
            internal static bool _cldClosestPointOnTwoLines(Vector3 vPoint1, Vector3 vLenVec1, Vector3 vPoint2, Vector3 vLenVec2, out float fvalue1, out float fvalue2)
            {
                // assumes normalized vLenVec1 and vLenVec2

                Vector3 vDiff = vPoint2 - vPoint1;
                // Only for unit directions does this dot product equal the cosine used in the
                // formulas below.
                float fCosAng = Vector3.Dot(vLenVec1, vLenVec2);
                float fp = Vector3.Dot(vLenVec1, vDiff);
                float fq = -Vector3.Dot(vLenVec2, vDiff);

                // For unit directions the denominator is sin squared; it is 0 when the lines are
                // parallel.
                float fDenom = 1.0f - fCosAng * fCosAng;

                if (fDenom > 0.0f) {
                    fDenom = 1.0f / fDenom;
                    // Example: perpendicular unit lines have a cosine of 0, so s = D1 · (P2 - P1)
                    // and t = -D2 · (P2 - P1).
                    fvalue1 = (fp + fCosAng * fq) * fDenom;
                    fvalue2 = (fCosAng * fp + fq) * fDenom;
                    return true;
                } else {
                    fvalue1 = 0.0f;
                    fvalue2 = 0.0f;
                    return false;
                }
            }

            /// <summary>
            /// The normal is flipped before storing, side1 records the triangle index, and side2
            /// records the axis argument.
            /// </summary>
            private void GenerateContact(
                int TriIndex, Vector3 in_ContactPos, Vector3 in_Normal,
                float in_Depth, int iExitAxis)
            {
                ODEContactGeom geom = new ODEContactGeom()
                {
                    pos = in_ContactPos,
                    normal = -in_Normal,
                    depth = in_Depth,
                    side1 = TriIndex, 
                    side2 = iExitAxis // remember this is the axis used to determine depth, useful for identifying the contact normal cluster
                };

                // TryAdd receives the geom and decides whether it enters the list.
                ODEMergeContactsJob.TryAdd(list, geom);
            }

            /// <summary>
            /// Gathers one triangle's three vertices into dv and, when needed, puts them into world
            /// space.
            /// </summary>
            [BurstCompile]
            unsafe void FetchTriangle(int triangleIndex, float3* dv)
            {
                var t = triangles[triangleIndex];
                dv[0] = vertices[t.i0];
                dv[1] = vertices[t.i1];
                dv[2] = vertices[t.i2];

                // Unbaked vertices get the same scale-then-matrix treatment as the main-thread
                // TransformPoint(Vector3.Scale(...)) paths.
                if (!transformBakedIntoVertices)
                {
                    dv[0] = math.mul(localToWorldMatrix, new float4(dv[0] * worldScale, 1)).xyz;
                    dv[1] = math.mul(localToWorldMatrix, new float4(dv[1] * worldScale, 1)).xyz;
                    dv[2] = math.mul(localToWorldMatrix, new float4(dv[2] * worldScale, 1)).xyz;
                }
            }

            /// <summary>
            /// Tests each candidate triangle in sequence. Best-axis state is reset for each
            /// triangle, and contacts accumulate in list.
            /// </summary>
            [BurstCompile]
            public unsafe void Execute()
            {
                // One three-vertex stack buffer is reused for every triangle in the loop.
                float3* dv = stackalloc float3[3];
                for (int iter = 0; iter < keys.Length; ++iter)
                {
                    int triIndex = keys[iter];
                    FetchTriangle(triIndex, dv);
                    TestCollisionForSingleTriangle(dv, triIndex);
                }
            }
        }

        /// <summary>
        /// Job that collides ODEMeshCollider with ODESphereGeom
        /// </summary>
        [BurstCompile]
        public struct ODEMeshColliderSphere_Job : IJobParallelFor
        {
            /// <summary>
            /// triangles and vertices
            /// </summary>
            [ReadOnly]
            NativeArray<ODEMeshData.Triangle> _triangles;
            /// <summary>
            /// Local or baked vertex positions, copied once in Init, as in the box job.
            /// </summary>
            [ReadOnly]
            NativeArray<float3> _vertices;

            /// <summary>
            /// index of triangles from GetTouchedPrimitives_Job that intersect AABB of the sphere
            /// </summary>
            [ReadOnly]
            public NativeArray<int> keys;

            /// <summary>
            /// output contact geom array, parallel array is used to sync these between threads
            /// </summary>
            public NativeArray<ODEContactGeom> contactGeomsParallelArray;

            /// <summary>
            /// transform baked into mesh collider vertices
            /// </summary>
            public bool transformBakedIntoVertices;
            
            /// <summary>
            /// only read if transformBakedIntoVertices is false - includes the world.local.scale of mesh collider, empty object that contains the ode mesh geom
            /// </summary>
            public float3 worldScale;  

            /// <summary>
            /// only need this if transformBakedIntoVertices is false
            /// </summary>
            public float4x4 localToWorldMatrix;

            /// <summary>
            /// Used to collide a triangle against the Sphere
            /// </summary>
            public float3 sphereGeom_pos;
            /// <summary>
            /// Used as given, with no scaling applied inside the job.
            /// </summary>
            public float sphereGeom_radius;

            /// <summary>
            /// initializae scene geometry data for burst that is constant
            /// </summary>
            public void Init(ODEMeshData data)
            {
                // Allocates and copies only on the first call; the arrays persist until Dispose.
                if (!_triangles.IsCreated)
                {
                    _triangles = new NativeArray<ODEMeshData.Triangle>(data.triangles, Allocator.Persistent);
                    Debug.Assert(!_vertices.IsCreated);
                    _vertices = new NativeArray<float3>(data.vertices.Length, Allocator.Persistent);
                    for (int i = 0; i < data.vertices.Length; ++i)
                    {
                        _vertices[i] = data.vertices[i];
                    }
                }
            }

            /// <summary>
            /// Call before destroying owner ODEMeshCollider - there's no dependancy attached
            /// </summary>
            public void Dispose()
            {
                // Frees both arrays together, and does nothing if Init never ran.
                if (_triangles.IsCreated)
                {
                    _triangles.Dispose();
                    Debug.Assert(_vertices.IsCreated);
                    _vertices.Dispose();
                }
            }

            /// <summary>
            /// fetch a triangle from mesh data and transform into world space if transform isn't already baked into vertices
            /// </summary>
            unsafe void FetchTriangle(int triangleIndex, float3* dv)
            {
                // The vertex indices come from the triangle struct, so a key must be a valid
                // triangle index.
                var t = _triangles[triangleIndex];
                dv[0] = _vertices[t.i0];
                dv[1] = _vertices[t.i1];
                dv[2] = _vertices[t.i2];

                // Same conversion as the box job, so both paths see the same world positions.
                if (!transformBakedIntoVertices)
                {
                    dv[0] = math.mul(localToWorldMatrix, new float4(dv[0] * worldScale, 1)).xyz;
                    dv[1] = math.mul(localToWorldMatrix, new float4(dv[1] * worldScale, 1)).xyz;
                    dv[2] = math.mul(localToWorldMatrix, new float4(dv[2] * worldScale, 1)).xyz;
                }
            }
                        
            /// <summary>
            /// Job for a single triangle to collide with sphere in triangle's sphere collider.
            /// </summary>
            [BurstCompile]
            unsafe public void Execute(int index)
            {
                // index is the parallel-for slot and keys maps it to the mesh triangle, so slot
                // and triangle stay paired for the merge job.
                int triIndex = keys[index];
                float3* dv = stackalloc float3[3];
                FetchTriangle(triIndex, dv);

                unsafe
                {
                    // Each invocation writes only its own slot, so parallel workers never touch
                    // the same element.
                    ODEContactGeom* contactGeomPtr = ((ODEContactGeom*)contactGeomsParallelArray.GetUnsafePtr()) + index;
                    // side1 is set even when the test below returns without a contact, and the
                    // slot's other fields are then left as they were.
                    contactGeomPtr->side1 = triIndex; //pass ODEMeshData's triangle index eventually to ODEContactGeom.side1, so we know which triangle the sphere hit in the collision event
                    // Fills pos, normal, depth and side2 only when the sphere touches the
                    // triangle's front side.
                    dCollideTriangleSphere(dv, sphereGeom_pos, sphereGeom_radius, contactGeomPtr);
                }

            }
            #region core collision math functions


            /// <summary>
            /// returns position of center of sphere projected onto triangle (@dist), barycentric u, v for determining if pos is inside triangle, and sphere's penetration distance denoted by return bool
            /// </summary>
            static bool GetContactData(float3 center, float radius, float3 origin, float3 edge0, float3 edge1, out float dist, out float u, out float v)
            {
                // Finds the closest point on the triangle origin + u * edge0 + v * edge1 to the
                // sphere center by minimizing the squared distance. Before normalization, u and v
                // are scaled by the determinant, and each sign region picks an edge or corner of
                // the triangle.
                float3 kDiff = origin - center;
                float fA00 = math.dot(edge0, edge0);
                float fA01 = math.dot(edge0, edge1);
                float fA11 = math.dot(edge1, edge1);
                float fB0 = math.dot(kDiff, edge0);
                float fB1 = math.dot(kDiff, edge1);
                float fC = math.dot(kDiff, kDiff);
                // Determinant of the 2x2 system. Degenerate triangles have 0 here, which only the
                // interior case handles explicitly.
                float fDet = math.abs(fA00 * fA11 - fA01 * fA01);
                u = fA01 * fB1 - fA11 * fB0;
                v = fA01 * fB0 - fA00 * fB1;
                float fSqrDist; // this is really sqr distance at this point

                // u + v <= det means the unconstrained minimum is on the near side of the edge
                // opposite the origin.
                if (u + v <= fDet)
                {
                    if (u < 0.0f)
                    {
                        // Region 4 is past the origin corner, so the closest point lies on one of
                        // the two edges that meet at the origin.
                        if (v < 0.0f) // region 4
                        {
                            if (fB0 < 0.0f)
                            {
                                v = 0.0f;
                                // When the projection along edge0 runs past its end, the closest
                                // point is that edge's far corner, u = 1.
                                if (-fB0 >= fA00)
                                {
                                    u = 1.0f;
                                    fSqrDist = fA00 + 2.0f * fB0 + fC;
                                }
                                else
                                {
                                    // A clamped parameter gives the squared distance in closed
                                    // form, fB0 * u + fC.
                                    u = -fB0 / fA00;
                                    fSqrDist = fB0 * u + fC;
                                }
                            }
                            else
                            {
                                u = 0.0f;
                                if (fB1 >= 0.0f)
                                {
                                    v = 0.0f;
                                    fSqrDist = fC;
                                }
                                else if (-fB1 >= fA11)
                                {
                                    v = 1.0f;
                                    fSqrDist = fA11 + 2.0f * fB1 + fC;
                                }
                                else
                                {
                                    v = -fB1 / fA11;
                                    fSqrDist = fB1 * v + fC;
                                }
                            }
                        }
                        else // region 3
                        {
                            // Region 3 lies outside the edge0 = 0 side, so the closest point is on
                            // the edge along edge1.
                            u = 0.0f;
                            if (fB1 >= 0.0f)
                            {
                                v = 0.0f;
                                fSqrDist = fC;
                            }
                            else if (-fB1 >= fA11)
                            {
                                v = 1.0f;
                                fSqrDist = fA11 + 2.0f * fB1 + fC;
                            }
                            else
                            {
                                v = -fB1 / fA11;
                                fSqrDist = fB1 * v + fC;
                            }
                        }
                    }
                    else if (v < 0.0f)
                    {  // region 5
                        // Region 5 lies outside the v = 0 side, so the closest point is on the
                        // edge along edge0.
                        v = 0.0f;
                        if (fB0 >= 0.0f)
                        {
                            u = 0.0f;
                            fSqrDist = fC;
                        }
                        else if (-fB0 >= fA00)
                        {
                            u = 1.0f;
                            fSqrDist = fA00 + 2.0f * fB0 + fC;
                        }
                        else
                        {
                            u = -fB0 / fA00;
                            fSqrDist = fB0 * u + fC;
                        }
                    }
                    else
                    {  // region 0 project straight normal through plane
                       // minimum at interior point
                        if (fDet == 0.0f)
                        {
                            // A zero-area triangle reports infinite distance, so the test returns
                            // false.
                            u = 0.0f;
                            v = 0.0f;
                            fSqrDist = float.PositiveInfinity;
                        }
                        else
                        {
                            float fInvDet = 1.0f / fDet;
                            u *= fInvDet;
                            v *= fInvDet;
                            // Evaluates the quadratic distance at the interior minimum found by
                            // dividing by the determinant.
                            fSqrDist = u * (fA00 * u + fA01 * v + 2.0f * fB0) + v * (fA01 * u + fA11 * v + 2.0f * fB1) + fC;
                        }
                    }
                }
                else
                {
                    // These regions lie past the edge u + v = 1, so the closest point is on that
                    // edge or at one of its corners.
                    float fTmp0, fTmp1, fNumer, fDenom;

                    if (u < 0.0f) // region 2
                    {
                        // fTmp0 and fTmp1 compare the slope toward each corner to pick the closer
                        // edge.
                        fTmp0 = fA01 + fB0;
                        fTmp1 = fA11 + fB1;
                        if (fTmp1 > fTmp0)
                        {
                            fNumer = fTmp1 - fTmp0;
                            // This is the squared length of edge1 - edge0, the edge opposite the
                            // origin.
                            fDenom = fA00 - 2.0f * fA01 + fA11;
                            if (fNumer >= fDenom)
                            {
                                u = 1.0f;
                                v = 0.0f;
                                fSqrDist = fA00 + 2.0f * fB0 + fC;
                            }
                            else
                            {
                                // The point is interior to the far edge, with u + v = 1.
                                u = fNumer / fDenom;
                                v = 1.0f - u;
                                fSqrDist = u * (fA00 * u + fA01 * v + 2.0f * fB0) + v * (fA01 * u + fA11 * v + 2.0f * fB1) + fC;
                            }
                        }
                        else
                        {
                            u = 0.0f;
                            if (fTmp1 <= 0.0f)
                            {
                                v = 1.0f;
                                fSqrDist = fA11 + 2.0f * fB1 + fC;
                            }
                            else if (fB1 >= 0.0f)
                            {
                                v = 0.0f;
                                fSqrDist = fC;
                            }
                            else
                            {
                                v = -fB1 / fA11;
                                fSqrDist = fB1 * v + fC;
                            }
                        }
                    }
                    else if (v < 0.0f) // region 6
                    {
                        // Mirrors region 2 with the two edges swapped.
                        fTmp0 = fA01 + fB1;
                        fTmp1 = fA00 + fB0;
                        if (fTmp1 > fTmp0)
                        {
                            fNumer = fTmp1 - fTmp0;
                            fDenom = fA00 - 2.0f * fA01 + fA11;
                            if (fNumer >= fDenom)
                            {
                                v = 1.0f;
                                u = 0.0f;
                                fSqrDist = fA11 + 2.0f * fB1 + fC;
                            }
                            else
                            {
                                v = fNumer / fDenom;
                                u = 1.0f - v;
                                fSqrDist = u * (fA00 * u + fA01 * v + 2.0f * fB0) + v * (fA01 * u + fA11 * v + 2.0f * fB1) + fC;
                            }
                        }
                        else
                        {
                            v = 0.0f;
                            if (fTmp1 <= 0.0f)
                            {
                                u = 1.0f;
                                fSqrDist = fA00 + 2.0f * fB0 + fC;
                            }
                            else if (fB0 >= 0.0f)
                            {
                                u = 0.0f;
                                fSqrDist = fC;
                            }
                            else
                            {
                                u = -fB0 / fA00;
                                fSqrDist = fB0 * u + fC;
                            }
                        }
                    }
                    else // region 1
                    {
                        // Region 1 is beyond the far edge between its corners, so the far edge is
                        // parameterized directly.
                        fNumer = fA11 + fB1 - fA01 - fB0;
                        if (fNumer <= 0.0f)
                        {
                            u = 0.0f;
                            v = 1.0f;
                            fSqrDist = fA11 + 2.0f * fB1 + fC;
                        }
                        else
                        {
                            fDenom = fA00 - 2.0f * fA01 + fA11;
                            if (fNumer >= fDenom)
                            {
                                u = 1.0f;
                                v = 0.0f;
                                fSqrDist = fA00 + 2.0f * fB0 + fC;
                            }
                            else
                            {
                                u = fNumer / fDenom;
                                v = 1.0f - u;
                                fSqrDist = u * (fA00 * u + fA01 * v + 2.0f * fB0) + v * (fA01 * u + fA11 * v + 2.0f * fB1) + fC;
                            }
                        }
                    }
                }

                // Taking the absolute value keeps a tiny negative rounding result away from sqrt.
                dist = math.sqrt(math.abs(fSqrDist));
                // On contact, dist becomes the penetration depth. Example: a center 0.3 above the
                // triangle's interior with radius 0.5 gives true and dist 0.2.
                if (dist <= radius)
                {
                    dist = radius - dist;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// return penetration depth to triangle and position vs sphere, using barycentric coordinates.
            /// </summary>
            public static unsafe void dCollideTriangleSphere(float3* dv, float3 sphereGeom_pos, float sphereGeom_radius, ODEContactGeom *contactGeomPtr)
            {
                // Collides one world-space triangle with a sphere and writes a contact only for a
                // front-side touch. Its depth is the penetration times the cosine between the
                // center offset and the normal.
                float3 sphereCenter = sphereGeom_pos;

                float3 dv1 = *dv;
                float3 dv2 = dv[1];
                float3 dv3 = dv[2];

                // The edges run from dv1, so u and v from GetContactData weight dv2 and dv3.
                float3 e1 = dv2 - dv1;
                float3 e2 = dv3 - dv1;
                
                // Calculate Surface Normal of Triangle
                float3 triNormal = math.cross(e1, e2);
                float m = math.length(triNormal);

                // A zero-length cross product means zero area; no contact is written.
                if (m == 0.0f) // degenerate triangle
                    return;

                // The normal is unit length from here on, so d and dcos are true distances and
                // cosines.
                triNormal /= m;

                // only accept collision with front facing triangles
                float d = math.dot(triNormal, sphereCenter) - math.dot(triNormal, dv1);
                // A center behind the plane, on the side opposite the winding normal, gives no
                // contact.
                if (d < 0)
                {
                    return;
                }
                
                float sdist;
                float u;
                float v;
                
                // A miss leaves the slot's other fields as they were.
                if (!GetContactData(sphereCenter, sphereGeom_radius, dv1, e1, e2, out sdist, out u, out v))
                {
                    return;
                }

                if (sdist < 0.0f)
                {
                    return;
                }

                // The remaining barycentric weight goes to dv1.
                float sb = 1 - u - v;
                float3 at;
                // at is the closest point on the triangle, rebuilt from the barycentric weights.
                at.x = sb * dv1.x + u * dv2.x + v * dv3.x;
                at.y = sb * dv1.y + u * dv2.y + v * dv3.y;
                at.z = sb * dv1.z + u * dv2.z + v * dv3.z;

                // compute a signed shortest distance from sphere to triangle
                float3 diff;
                diff.x = sphereCenter.x - at.x;
                diff.y = sphereCenter.y - at.y;
                diff.z = sphereCenter.z - at.z;
                // nl is the distance from the center to the closest point.
                float nl = math.sqrt(math.dot(diff, diff));

                // is there a collision?
                float dcos = math.dot(diff, triNormal) / nl;
                // A negative cosine means the offset points behind the face, so no contact is
                // written.
                if (dcos < 0.0f) {
                    return;
                }


                contactGeomPtr->pos = at;
                contactGeomPtr->normal = triNormal;
                // Example: a center straight above the interior has dcos 1, so depth equals the
                // penetration. Near an edge at 45 degrees, dcos is about 0.707 and the depth
                // shrinks to match.
                contactGeomPtr->depth = sdist * dcos;
                // The contact carries no axis number.
                contactGeomPtr->side2 = -1; // default
            }
            #endregion
        }
    }
}
