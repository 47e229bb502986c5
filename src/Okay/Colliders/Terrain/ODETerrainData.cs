using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Okay.Colliders.Terrain
{
	/// <summary>
	/// Shared heightmap asset. Heights live in a separate ODETerrainHeights asset loaded from
	/// Resources by name.
	/// </summary>
	[CreateAssetMenu]
	public class ODETerrainData : ScriptableObject, IHasUserGuideText, ICreateAssets, IFixReferences
	{
		[System.Serializable]
		public class TerrainLayer
		{
			public string name;
			public Texture2D heightMap;
			public bool singleChannel;
			public float startHeight = 1;
			public float verticalScale = 10;
			public Mode mode = Mode.Set;

			[OkayReadOnly]
			[Tooltip("should be more than 255, use analyse button")]
			public int differentHeights = 0;

			public enum Mode
			{
				Set = 0,
				Min = 1,
				None = 2
			}
		}

		public List<TerrainLayer> layers;

		[Header("Pixels")]
		[Range(0, 10)]
		public int mipLevel = 0;
		[OkayReadOnly]
		[Tooltip("textureWidth = layers[0].heightMap.width >> mipLevel")]
		public int textureWidth = 512;
		[OkayReadOnly]
		[Tooltip("textureHeight = layers[0].heightMap.height >> mipLevel")]
		public int textureHeight = 512;
		[Tooltip("nodeLength = length / textureWidth")]
		[OkayReadOnly]
		public float nodeLength = 0;
		[OkayReadOnly]
		public float nodeUvLength = 0;

		[Header("Lengths")]
		public float length = 512;

		[Header("Heights")]
		ODETerrainHeights terrainHeights = null;

		[OkayReadOnly]
		[Tooltip("From layers")]
		public float minHeight = 0;
		[OkayReadOnly]
		[Tooltip("From layers")]
		public float maxHeight = 0;

		[Header("Skirt")]
		public bool doSkirt = false;
		[RequiresCondition("doSkirt", true)]
		public float skirtHeight = 0;

		[Header("Mesh")]
		public int NumMeshes = 0;

		public string GetUserGuideText()
		{
			return
				"<b>ODE Terrain Data</b> to be used by a<b>ODE Terrain Collider</b>.\n" +
				"ODE Terrain Data contains all triangles information in an optimised way.\n" +
				"It is a ScriptableObject (belongs to the Unity project, not the scene) and can be used by many instances of ODE Terrain.\n\n" +

				"ODE Terrain Data can be constructed from textures.\n" +
				"Layers are used to create smoother and more detailed terrains than would have been allowed using only one 8-bit per component RGB texture.\n\n" +

				"1.It is first created using Tools/ODE/Create ODE Terrain Data.\n" +
				"2.Assign textures in levels.\n" +
				"3.Press Create Heights.\n" +
				"4.Press Create Meshes.\n\n" +

				"Then you can assign the ODE Terrain Data to a ODE Terrain in a scene, " +
				"and also use generated meshes in the scene.";
		}

		/// <summary>
		/// Counts the distinct pixel colours of each layer at the chosen mip level, giving a
		/// measure of its height resolution.
		/// </summary>
		public void Analyse()
		{
			foreach (var l in layers) {
				Color[] c = l.heightMap.GetPixels(mipLevel);
				HashSet<Color> hs = new HashSet<Color>();
				int tW = l.heightMap.width >> mipLevel;
				int tH = l.heightMap.height >> mipLevel;
				for (int y = 0; y < tH; y++)
					for (int x = 0; x < tW; x++) {
						Color v = c[y * tW + x];
						hs.Add(v);
					}
				l.differentHeights = hs.Count;
			}
		}

		public Vector3 GetBBCenter()
		{
			return new Vector3(length / 2, (maxHeight + minHeight) / 2, length / 2);
		}

		public Vector3 GetBBSize()
		{
			return new Vector3(length, maxHeight - minHeight, length);
		}

		private float[] Heights {
			get { return terrainHeights.heights; }
			set { terrainHeights.heights = value; }
		}

		public float GetHeight(int x, int y)
		{
			// Wraps indices so the terrain tiles. Adding five widths keeps the modulo non-negative
			// for indices down to minus five widths; example with width 512: x = -1 reads column
			// 511.
			uint x2 = (uint)((x + textureWidth * 5) % textureWidth);
			uint y2 = (uint)((y + textureHeight * 5) % textureHeight);
			return Heights[y2 * textureWidth + x2];
		}

		/// <summary>
		/// Interpolates on the same triangle split used by the collider: fx + fz &lt; 1 is the
		/// a,b,c triangle, otherwise the b,c,d triangle anchored at the far corner. Input is in
		/// terrain local units.
		/// </summary>
		public float GetHeight(float x, float z)
		{
			// Share the height between two triangles
			int ix = Mathf.FloorToInt(x / nodeLength);
			int iy = Mathf.FloorToInt(z / nodeLength);
			float fx = (x - ix * nodeLength) / nodeLength;
			float fz = (z - iy * nodeLength) / nodeLength;
			float n, a;
			if (fx + fz < 1) {
				a = GetHeight(ix, iy);
				n = a + (GetHeight(ix + 1, iy) - a) * fx + (GetHeight(ix, iy + 1) - a) * fz;
			} else {
				a = GetHeight(ix + 1, iy + 1);
				n = a + (GetHeight(ix + 1, iy) - a) * (1 - fz) + (GetHeight(ix, iy + 1) - a) * (1 - fx);
			}
			return n;
		}

		private string TerrainHeightsResourcesName {
			// Example: an asset named Hills_Data loads Resources/Hills_Heights.
			get { return name.Replace("_Data", "") + "_Heights"; }
		}

		void LoadExistingHeights(bool errorIfDoesNotExist)
		{
			terrainHeights = Resources.Load<ODETerrainHeights>(TerrainHeightsResourcesName);
			OkayLogger.LogVerbose(OkayLogger.LogType.FixTerrainData,
				"LoadExistingHeights Play Mode \"" + TerrainHeightsResourcesName + "\"", this);
			if (!terrainHeights && errorIfDoesNotExist) {
				OkayLogger.LogWarning(OkayLogger.LogType.FixTerrainData, "Could not load heights !", this);
			}
		}

		Vector3 GetVertex(int i, int j)
		{
			return new Vector3(i * nodeLength, GetHeight(i, j), j * nodeLength);
		}

		Vector2 GetUV(int i, int j)
		{
			return new Vector2(i * nodeUvLength, j * nodeUvLength);
		}

		/// <summary>
		/// Central differences over neighbouring vertices; the wrap in GetHeight makes edge indices
		/// valid.
		/// </summary>
		Vector3 GetNormal(int i, int j)
		{
			Vector3 hor = GetVertex(i + 1, j) - GetVertex(i - 1, j);
			Vector3 ver = GetVertex(i, j + 1) - GetVertex(i, j - 1);
			return Vector3.Cross(ver, hor).normalized;
		}

		public void FixReferences()
		{
			if (!terrainHeights) {
				LoadExistingHeights(true);
			}
		}
	}
}
