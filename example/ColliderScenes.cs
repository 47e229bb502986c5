// The "Colliders" scene: each pair of ODE colliders side by side, stepped by the engine: shapes
// resting on the ground, on static shapes, on a mesh block and on a terrain, a sled held up by
// rays, and a trigger a ball falls through.
using System;
using System.Collections.Generic;
using Okay;
using Okay.Colliders;
using Okay.Colliders.Terrain;
using Okay.Colliders.Trimesh;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>A static shape: its collider for the trigger pass and its ODE collider, no body.</summary>
    public static TODECollider StaticCollider<TCollider, TODECollider>(string name, Vector3 position, Action<TCollider> shape)
        where TCollider : Collider where TODECollider : ODECollider
    {
        var go = new GameObject(name);
        go.transform.position = position;
        shape(go.AddComponent<TCollider>());
        return go.AddComponent<TODECollider>();
    }

    /// <summary>A torus body (ring radius 0.5, tube radius 0.1) around its local z axis.</summary>
    public static GameObject TorusPrefab() => BodyPrefab<SphereCollider, ODETorusCollider>("Torus", _ => { });

    /// <summary>A body whose collider is the mesh, its trigger box the mesh bounds.</summary>
    public static GameObject MeshPrefab(Mesh mesh)
    {
        var go = BodyPrefab<BoxCollider, ODEMeshCollider>("Mesh", b => (b.center, b.size) = (mesh.bounds.center, mesh.bounds.size));
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        return go;
    }

    /// <summary>A flat box body held up by four rays of that length pointing down from its corners.</summary>
    public static GameObject SledPrefab(float length)
    {
        var sled = BoxPrefab(new Vector3(1, 0.2f, 1));
        sled.name = "Sled";
        foreach (var corner in new[] { new Vector3(-0.4f, 0, -0.4f), new Vector3(0.4f, 0, -0.4f), new Vector3(-0.4f, 0, 0.4f), new Vector3(0.4f, 0, 0.4f) })
        {
            var ray = new GameObject("Ray");
            ray.transform.SetParent(sled.transform, false);
            (ray.transform.localPosition, ray.transform.localRotation) = (corner, Quaternion.Euler(90, 0, 0));
            var box = ray.AddComponent<BoxCollider>();
            (box.center, box.size) = (new Vector3(0, 0, length / 2), new Vector3(0.1f, 0.1f, length));
            ray.AddComponent<Rigidbody>();
            ray.AddComponent<ODERayCollider>().length = length;
        }
        return sled;
    }

    /// <summary>A unit cube mesh, its faces wound outwards.</summary>
    public static Mesh CubeMesh()
    {
        var v = new List<Vector3>();
        var t = new List<int>();
        for (int k = 0; k < 3; k++)
            for (int s = -1; s <= 1; s += 2)
            {
                Vector3 n = Vector3.zero, u = Vector3.zero, w = Vector3.zero;
                (n[k], u[(k + 1) % 3], w[(k + 2) % 3]) = (s * 0.5f, s * 0.5f, 0.5f);
                t.AddRange(new[] { v.Count, v.Count + 1, v.Count + 2, v.Count, v.Count + 2, v.Count + 3 });
                v.AddRange(new[] { n - u - w, n + u - w, n + u + w, n - u + w });
            }
        return new Mesh { name = "Cube", vertices = v.ToArray(), triangles = t.ToArray() };
    }

    /// <summary>A grey height map of that size, its value at each pixel (x, y).</summary>
    public static Texture2D HeightMap(int size, Func<int, int, float> value)
    {
        var pixels = new Color[size * size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
                pixels[y * size + x] = new Color(value(x, y), value(x, y), value(x, y), 1);
        var texture = new Texture2D(size, size);
        texture.SetPixels(pixels);
        return texture;
    }

    /// <summary>
    /// Terrain data as the editor makes it, a height map in a layer then "Create Heights": 16 m by 16 m,
    /// 8 by 8 pixels, a plateau 1 high for x below 8, rising by 1 every 2 m beyond.
    /// </summary>
    public static ODETerrainData HillsData()
    {
        var data = ScriptableObject.CreateInstance<ODETerrainData>();
        (data.name, data.length) = ("Hills_Data", 16);
        var heightMap = HeightMap(8, (x, y) => x < 5 ? 0.25f : 0.25f + (x - 4) * 0.25f);
        data.layers = new List<ODETerrainData.TerrainLayer>
        {
            new ODETerrainData.TerrainLayer { name = "Hills", heightMap = heightMap, singleChannel = true, startHeight = 0, verticalScale = 4 },
        };
        data.CreateHeights(null);
        return data;
    }

    /// <summary>A mesh block: a cube mesh scaled to that size, the scale reset into its collider.</summary>
    public static ODEMeshCollider MeshBlock(Vector3 position, Vector3 size, bool isStatic)
    {
        var block = new GameObject("Mesh Block") { isStatic = isStatic };
        (block.transform.position, block.transform.localScale) = (position, size);
        block.AddComponent<BoxCollider>();
        block.AddComponent<MeshFilter>().sharedMesh = CubeMesh();
        block.AddComponent<ODEResetScale>();
        return block.AddComponent<ODEMeshCollider>();
    }

    /// <summary>A terrain: its trigger box the data's bounds, and its render mesh from "Create Meshes".</summary>
    public static ODETerrainCollider Terrain(ODETerrainData data, Vector3 position)
    {
        var terrain = StaticCollider<BoxCollider, ODETerrainCollider>(data.name, position, b => (b.center, b.size) = (data.GetBBCenter(), data.GetBBSize()));
        terrain.terrainData = data;
        terrain.gameObject.AddComponent<MeshFilter>().sharedMesh = data.CreateMeshes(null)[0];
        return terrain;
    }

    static GameObject Drop(GameObject prefab, string name, float x, float y, float z, Quaternion? rotation = null)
    {
        var go = UnityEngine.Object.Instantiate(prefab, new Vector3(x, y, z), rotation ?? Quaternion.identity);
        go.name = name;
        return go;
    }

    static void Colliders()
    {
        Engine();
        Ground();
        var flat = Quaternion.Euler(90, 0, 0);

        // On the ground: sphere, box, torus, a mesh cube scaled 0.8, a sled on its rays.
        Drop(SpherePrefab(0.5f), "Sphere on ground", 0, 2, 0);
        Drop(BoxPrefab(new Vector3(1, 0.4f, 1)), "Box on ground", 3, 2, 0);
        Drop(TorusPrefab(), "Torus on ground", 6, 2, 0, flat);
        Drop(MeshPrefab(CubeMesh()), "Mesh on ground", 9, 2, 0).transform.localScale = Vector3.one * 0.8f;
        Drop(SledPrefab(0.5f), "Sled on ground", 12, 2, 0);

        // On static shapes: a sphere on a sphere, a sphere on a box, a sphere on a ring's tube, a torus
        // on a box, a box on a box, sleds on a box and on a sphere.
        StaticCollider<SphereCollider, ODESphereCollider>("Static Sphere", new Vector3(0, 3, 5), c => c.radius = 0.5f);
        Drop(SpherePrefab(0.3f), "Sphere on sphere", 0, 5, 5);
        StaticCollider<BoxCollider, ODEBoxCollider>("Table", new Vector3(3, 0.5f, 5), _ => { });
        Drop(SpherePrefab(0.3f), "Sphere on box", 3, 3, 5);
        StaticCollider<SphereCollider, ODETorusCollider>("Ring", new Vector3(6, 1, 5), _ => { }).transform.rotation = flat;
        Drop(SpherePrefab(0.5f), "Sphere on tube", 6.5f, 3, 5);
        StaticCollider<BoxCollider, ODEBoxCollider>("Stand", new Vector3(9, 0.5f, 5), c => c.size = new Vector3(2, 1, 2));
        Drop(TorusPrefab(), "Torus on box", 9, 3, 5, flat);
        StaticCollider<BoxCollider, ODEBoxCollider>("Box Under", new Vector3(12, 2, 5), _ => { });
        Drop(BoxPrefab(Vector3.one * 0.5f), "Box on box", 12, 4, 5);
        StaticCollider<BoxCollider, ODEBoxCollider>("Sled Table", new Vector3(0, 0.5f, -5), _ => { });
        Drop(SledPrefab(0.5f), "Sled on box", 0, 3, -5);
        StaticCollider<SphereCollider, ODESphereCollider>("Big Sphere", new Vector3(4, 0, -5), c => c.radius = 2);
        Drop(SledPrefab(0.5f), "Sled on sphere", 4, 4, -5);

        // On a static mesh block 1 high: box, sphere, sled, torus.
        MeshBlock(new Vector3(6, 0.5f, 10), new Vector3(16, 1, 4), true);
        Drop(BoxPrefab(Vector3.one), "Box on mesh", 0, 3, 10);
        Drop(SpherePrefab(0.5f), "Sphere on mesh", 3, 3, 10);
        Drop(SledPrefab(0.5f), "Sled on mesh", 6, 3, 10);
        Drop(TorusPrefab(), "Torus on mesh", 9, 3, 10, flat);

        // On a terrain whose plateau is 1 high: box, sphere, sled.
        Terrain(HillsData(), new Vector3(-1, 0, 14));
        Drop(BoxPrefab(new Vector3(1, 0.4f, 1)), "Box on terrain", 1, 3, 18);
        Drop(SpherePrefab(0.5f), "Sphere on terrain", 3.5f, 3, 18);
        Drop(SledPrefab(0.5f), "Sled on terrain", 6, 3, 24);

        // A trigger 1 m high at y = 6, and a ball falling through it.
        var trigger = StaticCollider<BoxCollider, ODEBoxCollider>("Trigger", new Vector3(15, 6, 0), _ => { }).gameObject.AddComponent<ODETrigger>();
        foreach (var (e, what) in new[] { (trigger.onTriggerEnterEvent, "enters"), (trigger.onTriggerExitEvent, "leaves") })
            e.AddListener((c, g) => Debug.Log($"{c.name} {what} the trigger at y = {c.transform.position.y:f2}"));
        Drop(SpherePrefab(0.3f), "Ball through trigger", 15, 8, 0);
    }
}
