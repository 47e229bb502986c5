/*
 * Editor tool that scatters trees as children of this object. Each tree lands at a random point in
 * the XZ box between min and max, set on the terrain height there, and uses a random prefab from
 * the list. Clear destroys every child, so it removes the spawned trees along with any other
 * children.
 */
using Okay;
using Okay.Colliders.Terrain;
using System.Collections.Generic;
using UnityEngine;

namespace Motocross
{
  public class Vegetation : MonoBehaviour
  {
    [UnityEngine.Serialization.FormerlySerializedAs("colliders")]
    public ODETerrainCollider terrain;
    public int numTrees = 100;
    public List<GameObject> prefabs;

    public Vector3 min;
    public Vector3 max;

    [ContextMenu("Spawn Trees")]
    public void SpawnTree()
    {
      for (int i = 0; i < numTrees; i++)
      {
        // min.y and max.y are ignored; the height comes from the terrain.
        Vector3 v = new Vector3(Random.Range(min.x, max.x), 0, Random.Range(min.z, max.z));

        v.y = terrain.GetHeight(v.x, v.z);

        // The integer Random.Range excludes its upper bound, so the index stays valid. An empty
        // list makes this indexing throw.
        var prefab = prefabs[Random.Range(0, prefabs.Count)];

        Object.Instantiate(prefab,
            v,
            Quaternion.identity,
            transform);
      }
    }

    [ContextMenu("Clear Trees")]
    public void Clear()
    {
      transform.DestroyImmediateAllChildren();
    }
  }
}
