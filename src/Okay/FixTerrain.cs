/*
 * Re-links the assigned terrain data's references on Awake and again whenever the active scene
 * changes, logging each attempt before forwarding the call to the terrain data.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Okay.Colliders.Terrain;

using Unity.Mathematics;

namespace Okay
{
	public class FixTerrain : AwakeInEditMode, IActiveSceneChanged,ICreateAssets,IFixReferences
	{
		public ODETerrainData terrainData;

		void IActiveSceneChanged.OnActiveSceneChanged_PlayMode(Scene scene0, Scene scene1)
		{
			this.FixReferences();
		}

		public void FixReferences()
		{
			OkayLogger.LogVerbose(OkayLogger.LogType.FixTerrain | OkayLogger.LogType.OnSceneChanged, "FixReferences", this);
			// Unity's implicit bool check skips both an unassigned field and a destroyed asset.
			if (terrainData)
			{
				terrainData.FixReferences();
			}
		}

		public override void Awake()
		{
			this.FixReferences();
		}

	} // FixTerrain
}
