/*
 * Extra opaque named colours, built anew on every read: a light pink (1, 0.8, 0.8) and an orange
 * (1, 0.5, 0).
 */
using UnityEngine;

namespace Okay
{
    public static class OkayColors
    {
        public static Color pink
        {
            get
            {
                return new Color(1f, 0.8f, 0.8f, 1f);
            }
        }

        public static Color orange
        {
            get
            {
                return new Color(1f, 0.5f, 0f, 1f);
            }
        }
    }
}
