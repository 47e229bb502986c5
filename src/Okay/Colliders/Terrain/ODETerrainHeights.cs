/*
 * Holds the flat height grid as its own asset, hidden from the inspector.
 */
using UnityEngine;

namespace Okay.Colliders.Terrain {
    public class ODETerrainHeights : ScriptableObject {
        [HideInInspector] public float[] heights;
    }
}
