// Stand-in for UnityEngine.LayerMask (Unity is not on this machine): layer names the host sets.
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_names = new string[32];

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
