// Stand-in for UnityEngine's renderers, Material, Shader and Texture2D (Unity is not on this machine): they hold their values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            if (!s_shaders.TryGetValue(name, out var s)) s_shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        Material m_Material;
        [NonSerialized] bool m_Instanced;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => m_Material; set { m_Material = value; m_Instanced = false; } }

        // The first read copies the shared material, and the renderer keeps that copy, as Unity.
        public Material material
        {
            get
            {
                if (!m_Instanced && m_Material != null) { m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" }; m_Instanced = true; }
                return m_Material;
            }
            set { m_Material = value; m_Instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
    }

    public sealed class LineRenderer : Renderer
    {
        // Two points, (0, 0, 0) and (0, 0, 1), as a new LineRenderer has.
        Vector3[] m_Positions = { Vector3.zero, Vector3.forward };

        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get => m_Positions.Length;
            set { var p = m_Positions; Array.Resize(ref p, Math.Max(0, value)); m_Positions = p; }
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
    }

    public class Texture2D : Object
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height) { this.width = width; this.height = height; m_Pixels = new Color[width * height]; }

        public int width { get; private set; }
        public int height { get; private set; }

        // Row by row from the bottom left, as Unity.
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the texture.");
            colors.CopyTo(m_Pixels, 0);
        }

        // Mip level n is width >> n by height >> n (at least 1), each texel the mean of its 2x2 block one level up.
        public Color[] GetPixels(int miplevel = 0)
        {
            Color[] c = (Color[])m_Pixels.Clone();
            int w = width, h = height;
            for (int level = 0; level < miplevel; level++)
            {
                int w2 = Math.Max(1, w >> 1), h2 = Math.Max(1, h >> 1);
                var d = new Color[w2 * h2];
                for (int y = 0; y < h2; y++)
                    for (int x = 0; x < w2; x++)
                    {
                        float r = 0, g = 0, b = 0, a = 0;
                        for (int j = 0; j < 2; j++)
                            for (int i = 0; i < 2; i++)
                            {
                                Color s = c[Math.Min(2 * y + j, h - 1) * w + Math.Min(2 * x + i, w - 1)];
                                r += s.r; g += s.g; b += s.b; a += s.a;
                            }
                        d[y * w2 + x] = new Color(r / 4, g / 4, b / 4, a / 4);
                    }
                c = d; w = w2; h = h2;
            }
            return c;
        }
    }
}

namespace UnityEngine.Rendering
{
    // src imports this namespace; nothing in it is called.
    public enum IndexFormat { UInt16, UInt32 }
}
