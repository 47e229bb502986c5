/*
 * Physics tests for the ODE colliders. Most build a scene through the Scenes helpers (engine,
 * ground, static colliders, body prefabs), drop bodies with Drop, advance simulated seconds with
 * TestScene.Run and check with AssertRests that each body settled at the height its shape and
 * support give. Others build mesh or terrain data directly and check its numbers, or watch trigger
 * events and the sliding and bouncing that combined surface parameters produce.
 */
using System.Collections.Generic;
using System.Linq;
using Okay.Colliders;
using Okay.Colliders.Terrain;
using Okay.Colliders.Trimesh;
using UnityEngine;
using Xunit;

namespace Okay.Tests
{
    public class ColliderTests
    {
        /// <summary>
        /// Pitches 90° about x, which turns local forward (0, 0, 1) to straight down; the first
        /// test checks that a torus dropped with it ends with forward pointing down.
        /// </summary>
        static readonly Quaternion Flat = Quaternion.Euler(90, 0, 0);

        /// <summary>
        /// Places a copy of the prefab at (x, y, z) with the given rotation, or identity when none
        /// is given, and returns its transform for later checks.
        /// </summary>
        static Transform Drop(GameObject prefab, float x, float y, float z, Quaternion? rotation = null) =>
            Object.Instantiate(prefab, new Vector3(x, y, z), rotation ?? Quaternion.identity).transform;

        /// <summary>
        /// The window reaches 1 cm below the expected centre height but only 5 mm above it, leaving
        /// more room for sinking into the support than for hovering over it.
        /// </summary>
        static void AssertRests(float y, params Transform[] bodies) =>
            Assert.All(bodies, b => Assert.InRange(b.position.y, y - 0.01f, y + 0.005f));

        [Fact]
        public void EachShapeRestsOnTheGroundAtItsHeight()
        {
            Transform sphere = null, box = null, torus = null, mesh = null, sled = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                sphere = Drop(Scenes.SpherePrefab(0.5f), 0, 2, 0);
                box = Drop(Scenes.BoxPrefab(new Vector3(1, 0.4f, 1)), 3, 2, 0);
                torus = Drop(Scenes.TorusPrefab(), 6, 2, 0, Flat);
                mesh = Drop(Scenes.MeshPrefab(Scenes.CubeMesh()), 9, 2, 0);
                mesh.localScale = Vector3.one * 0.8f;
                sled = Drop(Scenes.SledPrefab(0.5f), 12, 2, 0);
            });
            TestScene.Run(4);
            // Each expected height is the distance from centre to bottom: radius 0.5 for the
            // sphere, half the box's 0.4 height, 0.1 for the flat torus, 0.4 for the cube mesh
            // scaled by 0.8, and 0.5 for the sled.
            AssertRests(0.5f, sphere);
            AssertRests(0.2f, box);
            AssertRests(0.1f, torus);
            AssertRests(0.4f, mesh);
            AssertRests(0.5f, sled);
            Assert.Equal(1, Vector3.Dot(torus.forward, Vector3.down), 3);
        }

        [Fact]
        public void ShapesRestOnStaticShapes()
        {
            Transform onSphere = null, onBox = null, onTube = null, torus = null, sledOnBox = null, sledOnSphere = null, box = null;
            ODETorusCollider ring = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                Scenes.StaticCollider<SphereCollider, ODESphereCollider>("Sphere", new Vector3(0, 3, 0), c => c.radius = 0.5f);
                onSphere = Drop(Scenes.SpherePrefab(0.3f), 0, 5, 0);
                Scenes.StaticCollider<BoxCollider, ODEBoxCollider>("Table", new Vector3(3, 0.5f, 0), _ => { });
                onBox = Drop(Scenes.SpherePrefab(0.3f), 3, 3, 0);
                ring = Scenes.StaticCollider<SphereCollider, ODETorusCollider>("Ring", new Vector3(6, 1, 0), _ => { });
                (ring.transform.rotation, ring.generateMesh) = (Flat, false);
                // The sphere falls half a metre off the ring's centre and is expected to rest at
                // 1.6, 0.6 above the ring.
                onTube = Drop(Scenes.SpherePrefab(0.5f), 6.5f, 3, 0);
                Scenes.StaticCollider<BoxCollider, ODEBoxCollider>("Stand", new Vector3(9, 0.5f, 0), c => c.size = new Vector3(2, 1, 2));
                torus = Drop(Scenes.TorusPrefab(), 9, 3, 0, Flat);
                Scenes.StaticCollider<BoxCollider, ODEBoxCollider>("Sled Table", new Vector3(12, 0.5f, 0), _ => { });
                sledOnBox = Drop(Scenes.SledPrefab(0.5f), 12, 3, 0);
                Scenes.StaticCollider<SphereCollider, ODESphereCollider>("Big Sphere", new Vector3(16, 0, 0), c => c.radius = 2);
                sledOnSphere = Drop(Scenes.SledPrefab(0.5f), 16, 4, 0);
                Scenes.StaticCollider<BoxCollider, ODEBoxCollider>("Box Under", new Vector3(20, 2, 0), _ => { });
                box = Drop(Scenes.BoxPrefab(Vector3.one * 0.5f), 20, 4, 0);
            });
            TestScene.Run(4);
            // Each height adds the body's own half height to the top of its support: the sphere at
            // y 3 with radius 0.5 tops out at 3.5, plus 0.3 gives 3.8; the table's top at 1 gives
            // 1.3 for the 0.3 sphere, 1.5 for the sled, and 1.1 for the torus on the stand.
            AssertRests(3.8f, onSphere);
            AssertRests(1.3f, onBox);
            AssertRests(1.6f, onTube);
            AssertRests(1.1f, torus);
            AssertRests(1.5f, sledOnBox);
            // On the radius-2 sphere the sled settles where the sphere's surface stands at sqrt(4
            // - 0.32) ≈ 1.918, a point whose squared horizontal distance from the top is 0.32;
            // plus 0.5 gives about 2.418.
            AssertRests(Mathf.Sqrt(4 - 0.32f) + 0.5f, sledOnSphere);
            // A top at 2.5 for the box under, plus half of the dropped box's 0.5, gives 2.75.
            AssertRests(2.75f, box);
            // The menu's Generate SharedMesh gives the ring, which has no mesh filter, its 40 x 20 vertices.
            ring.GenerateSharedMesh();
            Assert.Equal(800, ring.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        }

        [Fact]
        public void AStaticScaledMeshHoldsBoxesSpheresSledsAndToruses()
        {
            Transform box = null, sphere = null, sled = null, torus = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                // The static mesh block spans y 0 to 1, so the unit box and the two bodies of half
                // height 0.5 rest at 1.5 and the flat torus at 1.1.
                Scenes.MeshBlock(new Vector3(6, 0.5f, 0), new Vector3(16, 1, 4), true);
                box = Drop(Scenes.BoxPrefab(Vector3.one), 0, 3, 0);
                sphere = Drop(Scenes.SpherePrefab(0.5f), 3, 3, 0);
                sled = Drop(Scenes.SledPrefab(0.5f), 6, 3, 0);
                torus = Drop(Scenes.TorusPrefab(), 9, 3, 0, Flat);
            });
            TestScene.Run(4);
            AssertRests(1.5f, box, sphere, sled);
            AssertRests(1.1f, torus);
        }

        [Fact]
        public void ABoxRestsEdgeOnOnTheCrossedEdgeOfABox()
        {
            Transform box = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                // Rolling the ridge 45° about z puts one of its edges uppermost along z, and the
                // dropped box, pitched 45° about x, hangs an edge down along x, so the two edges
                // cross.
                Scenes.StaticCollider<BoxCollider, ODEBoxCollider>("Ridge", new Vector3(0, 1, 0), _ => { }).transform.rotation = Quaternion.Euler(0, 0, 45);
                box = Drop(Scenes.BoxPrefab(Vector3.one), 0, 3, 0, Quaternion.Euler(45, 0, 0));
            });
            TestScene.Run(2);
            // With unit boxes each edge lies sqrt(2) / 2 from its centre: 1 + sqrt(2) / 2 for the
            // ridge's top edge, plus sqrt(2) / 2 more up to the dropped box's centre.
            AssertRests(1 + Mathf.Sqrt(2), box);
        }

        [Fact]
        public void AScaledMeshRestsOnAScaledMesh()
        {
            Transform cube = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.MeshBlock(new Vector3(0, 1, 0), new Vector3(4, 2, 4), true);
                cube = Drop(Scenes.MeshPrefab(Scenes.CubeMesh()), 0, 4, 0);
                cube.localScale = Vector3.one * 0.5f;
            });
            TestScene.Run(3);
            // The block's top is at 2, and the cube mesh scaled to 0.5 has its centre 0.25 above
            // its bottom, giving 2.25.
            AssertRests(2.25f, cube);
        }

        [Fact]
        public void ABoxRestsOnALargeMeshWhereEveryTriangleIsACandidate()
        {
            // A 460 x 460 grid 1 m apart: 211,600 vertices and 421,362 triangles, all of them
            // candidates; the box lands on the far corner, whose vertex indices pass 65535.
            const int n = 460;
            var vertices = new Vector3[n * n];
            var triangles = new List<int>();
            for (int z = 0; z < n; z++)
                for (int x = 0; x < n; x++)
                {
                    // Vertex index is z * n + x; each cell whose far corner is (x, z) adds two
                    // triangles sharing the diagonal from (x, z) to (x - 1, z - 1), for (n - 1)² *
                    // 2 in all.
                    vertices[z * n + x] = new Vector3(x, 0, z);
                    if (x > 0 && z > 0)
                        triangles.AddRange(new[] { z * n + x, (z - 1) * n + x, (z - 1) * n + x - 1, z * n + x, (z - 1) * n + x - 1, z * n + x - 1 });
                }
            var data = ScriptableObject.CreateInstance<ODEMeshData>();
            (data.mesh, data.removeDuplicateVertices) = (new Mesh { vertices = vertices, triangles = triangles.ToArray() }, false);
            data.CreateFromMesh(null);
            Transform box = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                // The box collider spans x and z from 0 to 460 and y from -1 to 0, so its top lies
                // on the grid at y 0.
                var floor = Scenes.StaticCollider<BoxCollider, ODEMeshCollider>("Floor", Vector3.zero, b => (b.center, b.size) = (new Vector3(n / 2, -0.5f, n / 2), new Vector3(n, 1, n)));
                (floor.data, floor.algo) = (data, ODEMeshData.GetTouchedPrimitivesTechnique.ReturnAllTriangles);
                // Dropped at 457.5, inside the far corner cell, with its bottom 0.1 above the
                // grid, which is why 0.2 s is run.
                box = Drop(Scenes.BoxPrefab(Vector3.one), n - 2.5f, 0.6f, n - 2.5f);
            });
            TestScene.Run(0.2f);
            AssertRests(0.5f, box);
        }

        [Fact]
        public void SpheresAtOnePointPartAndStayOnTheGround()
        {
            Transform a = null, b = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                a = Drop(Scenes.SpherePrefab(0.3f), 0, 2, 0);
                b = Drop(Scenes.SpherePrefab(0.3f), 0, 2, 0);
            });
            TestScene.Run(2);
            AssertRests(0.3f, a, b);
            // More than 0.6 apart is two radii of 0.3, so the spheres no longer overlap.
            Assert.True(Vector3.Distance(a.position, b.position) > 0.6f);
        }

        [Fact]
        public void CreateHeightsAndCreateMeshesFollowTheLayersAndTheTooltips()
        {
            var data = ScriptableObject.CreateInstance<ODETerrainData>();
            (data.name, data.length, data.mipLevel, data.doSkirt, data.skirtHeight, data.NumMeshes) = ("Steps_Data", 32, 1, true, 0.5f, 2);
            data.layers = new List<ODETerrainData.TerrainLayer>
            {
                // The red channel, 0..1 along x, gives heights 1..5.
                new ODETerrainData.TerrainLayer { heightMap = Scenes.HeightMap(16, (x, y) => x / 15f), singleChannel = true, startHeight = 1, verticalScale = 4 },
                // The mean of red, green and blue caps the heights at 1 + 0.5 * 4 = 3.
                new ODETerrainData.TerrainLayer { heightMap = Scenes.HeightMap(16, (x, y) => 0.5f), startHeight = 1, verticalScale = 4, mode = ODETerrainData.TerrainLayer.Mode.Min },
                new ODETerrainData.TerrainLayer { heightMap = Scenes.HeightMap(16, (x, y) => 0), mode = ODETerrainData.TerrainLayer.Mode.None },
            };
            data.CreateHeights(null);
            // With mip level 1 the 16-pixel maps become 8 by 8 nodes, so a node spans 32 / 8 = 4 m
            // and 1 / 8 of the uv range.
            Assert.Equal((8, 8, 4f, 0.125f), (data.textureWidth, data.textureHeight, data.nodeLength, data.nodeUvLength));
            // Mip level 1 averages 2 by 2 pixels: column 0 holds x = 0 and 1.
            Assert.Equal(1 + 0.5f / 15 * 4, data.GetHeight(0, 3), 4);
            Assert.Equal(1 + 2.5f / 15 * 4, data.GetHeight(1, 3), 4);
            // Column 7 would give 1 + 14.5 / 15 * 4 ≈ 4.87 from the first layer, so the Min
            // layer's 3 wins; the None layer's zero map changes nothing.
            Assert.Equal(3, data.GetHeight(7, 3), 4);
            // Heights grow with x, so the lowest is column 0 and the highest is the cap of 3.
            Assert.Equal((data.GetHeight(0, 0), 3f), (data.minHeight, data.maxHeight));
            // World x 5 is node 5 / 4 = 1.25, a quarter of the way from column 1 to column 2.
            Assert.Equal(data.GetHeight(1, 0) + (data.GetHeight(2, 0) - data.GetHeight(1, 0)) * 0.25f, data.GetHeight(5f, 0f), 4);

            var meshes = data.CreateMeshes(null);
            // NumMeshes 2 splits the terrain into 2 by 2 meshes, each 4 nodes or 16 m across.
            Assert.Equal(4, meshes.Count);
            // The second: 5 by 5 vertices from x = 16 (column 4), then the skirt: the 16 border vertices 0.5 lower.
            var vertices = meshes[1].vertices;
            Assert.Equal(25 + 16, vertices.Length);
            Assert.Equal(new Vector3(16, data.GetHeight(4, 0), 0), vertices[0]);
            Assert.Equal(vertices[0] - new Vector3(0, 0.5f, 0), vertices[25]);
            // x 16 is half of the 32 m length, so its u is 0.5.
            Assert.Equal(new Vector2(0.5f, 0), meshes[1].uv[0]);
            // Four by four cells of two triangles each, plus two triangles per skirt segment for
            // the 16 border vertices, at three indices a triangle.
            Assert.Equal((4 * 4 * 2 + 16 * 2) * 3, meshes[1].triangles.Length);
            // On the slope of the first, the surface faces as its given normals, and the skirt faces out.
            var mesh = meshes[0];
            var given = mesh.normals;
            mesh.RecalculateNormals();
            // Vertex 6 is row 1, column 1 of the 5-wide grid, inside the mesh, where the given
            // normal agrees with the recalculated one.
            Assert.True(Vector3.Dot(given[6], mesh.normals[6]) > 0.99f);
            // Vertex 25, the first skirt vertex, sits below vertex 0 on the z = 0 edge, so facing
            // out means a normal toward -z.
            Assert.True(mesh.normals[25].z < -0.5f);
        }

        [Fact]
        public void ATerrainHoldsBoxesSpheresAndSleds()
        {
            Transform box = null, sphere = null, sled = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                Scenes.Terrain(Scenes.HillsData(), new Vector3(-1, 0, 0));
                box = Drop(Scenes.BoxPrefab(new Vector3(1, 0.4f, 1)), 1, 3, 4);
                sphere = Drop(Scenes.SpherePrefab(0.5f), 3.5f, 3, 4);
                sled = Drop(Scenes.SledPrefab(0.5f), 6, 3, 10);
            });
            TestScene.Run(4);
            // Both heights put the terrain surface at y 1 under all three bodies: 0.2 for the box,
            // 0.5 for the sphere and the sled.
            AssertRests(1.2f, box);
            AssertRests(1.5f, sphere, sled);
        }

        [Fact]
        public void ATriggerReportsABodyEnteringStayingAndLeaving()
        {
            Transform ball = null;
            var events = new List<(string, float)>();
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                var trigger = Scenes.StaticCollider<BoxCollider, ODEBoxCollider>("Trigger", new Vector3(0, 6, 0), _ => { }).gameObject.AddComponent<ODETrigger>();
                trigger.onTriggerEnterEvent.AddListener((c, g) => events.Add(("enter", c.transform.position.y)));
                trigger.onTriggerStayEvent.AddListener((c, g) => events.Add(("stay", c.transform.position.y)));
                trigger.onTriggerExitEvent.AddListener((c, g) => events.Add(("exit", c.transform.position.y)));
                ball = Drop(Scenes.SpherePrefab(0.3f), 0, 8, 0);
            });
            TestScene.Run(3);
            var kinds = events.Select(e => e.Item1).ToList();
            Assert.Equal("enter", kinds.First());
            Assert.Equal("exit", kinds.Last());
            // Every event between the first and the last is a stay.
            Assert.Equal(kinds.Count - 2, kinds.Count(k => k == "stay"));
            Assert.True(kinds.Count > 5);
            // It reaches the trigger from above, leaves below it, and passes through unhindered to the ground.
            Assert.InRange(events.First().Item2, 6.5f, 6.9f);
            // The ranges fit a unit trigger spanning 5.5 to 6.5: the ball's bottom meets its top
            // with the centre at 6.8, and its top leaves the bottom with the centre at 5.2.
            Assert.InRange(events.Last().Item2, 5.0f, 5.5f);
            AssertRests(0.3f, ball);
        }

        [Fact]
        public void CollidersWithDifferentSurfaceParametersCombineThem()
        {
            // Builds surface parameters with one priority for both friction and penetration,
            // applies the test's changes, then calls OnValidate, which derives values such as the
            // cfm1, cfm2 and rollCFM checked below.
            ODESurfaceParameters Material(int priority, System.Action<ODESurfaceParameters> set)
            {
                var p = ScriptableObject.CreateInstance<ODESurfaceParameters>();
                p.friction.priority = p.penetration.priority = priority;
                set(p);
                p.OnValidate();
                return p;
            }
            // Ice (mu 0) wins over the ground's default (mu 5) with a higher priority and is averaged
            // with it (mu 2.5) with the same; the bouncy ball's bounce 1 wins over the default 0.1.
            var ice = Material(20, p => p.friction.mu = 0);
            var iceTie = Material(10, p => p.friction.mu = 0);
            var bouncy = Material(20, p => (p.penetration.bounce, p.penetration.bounce_vel) = (1, 0));
            // Without the user's spring and damping, the friction and rolling rows take the cfm0 set by hand.
            var soft = Material(10, p => (p.penetration.springAndDamping.userEnabled, p.penetration.cfm0) = (false, 0.01f));
            Assert.Equal(new[] { 0.01f, 0.01f, 0.01f }, new[] { soft.penetration.cfm1, soft.penetration.cfm2, soft.penetration.rollCFM });
            ODERigidbody onIce = null, onIceTie = null, bouncing = null, plain = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                var box = Scenes.BoxPrefab(new Vector3(1, 0.4f, 1));
                onIce = Drop(box, 0, 0.2f, 0).GetComponent<ODERigidbody>();
                onIce.GetComponent<ODECollider>().surfaceParameters = ice;
                onIceTie = Drop(box, 0, 0.2f, 5).GetComponent<ODERigidbody>();
                onIceTie.GetComponent<ODECollider>().surfaceParameters = iceTie;
                bouncing = Drop(Scenes.SpherePrefab(0.3f), 10, 3, 0).GetComponent<ODERigidbody>();
                bouncing.GetComponent<ODECollider>().surfaceParameters = bouncy;
                plain = Drop(Scenes.SpherePrefab(0.3f), 10, 3, 5).GetComponent<ODERigidbody>();
            });
            TestScene.Run(0.1f);
            // After 0.1 s on the ground both boxes are pushed to 2 m/s along x, and the 150 frames
            // below run their slides.
            onIce.velocities.current.linear = onIceTie.velocities.current.linear = new Vector3(2, 0, 0);
            float highest = 0, highestPlain = 0;
            for (int i = 0; i < 150; i++)
            {
                Host.Frame();
                // Heights count only while a ball moves up, so the fall from 3 is left out and
                // each maximum is the top of a rebound.
                if (bouncing.velocities.current.linear.y > 0) highest = Mathf.Max(highest, bouncing.transform.position.y);
                if (plain.velocities.current.linear.y > 0) highestPlain = Mathf.Max(highestPlain, plain.transform.position.y);
            }
            // With mu 0 winning, the box on ice keeps its 2 m/s.
            Assert.Equal(2, onIce.velocities.current.linear.x, 2);
            Assert.Equal(0, onIceTie.velocities.current.linear.x, 3);
            // The slide stops in v² / (2 mu g) = 4 / (2 * 2.5 * 9.81) = 0.08 m.
            Assert.InRange(onIceTie.transform.position.x, 0.06f, 0.11f);
            Assert.True(highest > 1.5f, $"bouncy ball rose to {highest}");
            // The plain ball rests with its centre at 0.3, so below 0.4 it rebounds by less than
            // 0.1 m.
            Assert.True(highestPlain < 0.4f, $"plain ball rose to {highestPlain}");
        }
    }
}
