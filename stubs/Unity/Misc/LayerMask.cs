// Stand-in for UnityEngine.LayerMask (Unity is not on this machine): Unity's built-in layer names plus names the host sets.
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_names = new string[32];
        static LayerMask()
        {
            s_names[0] = "Default"; s_names[1] = "TransparentFX"; s_names[2] = "Ignore Raycast"; s_names[4] = "Water"; s_names[5] = "UI";
        }

        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        // Host side: names a project layer, as the project's Tags and Layers settings would.
        public static void SetLayerName(int layer, string name) => s_names[layer] = name;


        public static int NameToLayer(string layerName)
        {
            if (!string.IsNullOrEmpty(layerName))
                for (int i = 0; i < 32; i++) if (s_names[i] == layerName) return i;
            return -1;
        }

    }
}
