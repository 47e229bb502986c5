/*
 * Holds a tiled height grid built from layered height-map textures. It answers height queries for
 * ODETerrainCollider and builds render meshes from the same grid. CreateHeights must run first: it
 * sets the grid size, nodeLength and nodeUvLength, fills the heights and their min and max, and
 * saves them through the editor hook. FixReferences loads the heights from Resources by a name
 * derived from the asset name. Integer GetHeight wraps indices, and the float overload
 * interpolates over the same two triangles per cell that the collider tests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Okay.Colliders.Terrain
{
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
		/// Counts the distinct colours of each layer at mipLevel, indexing the pixels row by row
		/// with that mip's width.
		/// </summary>
		public void Analyse()
		{
			foreach (var l in layers) {
				Color[] c = l.heightMap.GetPixels(mipLevel);
				HashSet<Color> distinctColors = new HashSet<Color>();
				int tW = l.heightMap.width >> mipLevel;
				int tH = l.heightMap.height >> mipLevel;
				for (int y = 0; y < tH; y++)
					for (int x = 0; x < tW; x++) {
						distinctColors.Add(c[y * tW + x]);
					}
				l.differentHeights = distinctColors.Count;
			}
		}

		public Vector3 GetBBCenter()
		{
			// Box over the length-by-length footprint, starting at the grid origin, and over the
			// height range.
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
			// Adding five grid widths before the modulo keeps indices down to minus five widths
			// non-negative, so the grid tiles: with width 512, x = -1 gives 511 and x = 512 gives
			// 0.
			uint wrappedX = (uint)((x + textureWidth * 5) % textureWidth);
			uint wrappedY = (uint)((y + textureHeight * 5) % textureHeight);
			return Heights[wrappedY * textureWidth + wrappedX];
		}

		/// <summary>
		/// Splits each cell along the collider's diagonal. If fx + fz &lt; 1 the point lies in the
		/// triangle based at (ix, iy), otherwise in the one based at (ix+1, iy+1). With nodeLength
		/// 1 at (0.25, 0.5), fx + fz = 0.75, so height = h00 + (h10 - h00)·0.25 + (h01 - h00)·0.5.
		/// </summary>
		public float GetHeight(float x, float z)
		{
			// Share the height between two triangles
			int ix = Mathf.FloorToInt(x / nodeLength);
			int iy = Mathf.FloorToInt(z / nodeLength);
			float fx = (x - ix * nodeLength) / nodeLength;
			float fz = (z - iy * nodeLength) / nodeLength;
			float height, a;
			if (fx + fz < 1) {
				a = GetHeight(ix, iy);
				height = a + (GetHeight(ix + 1, iy) - a) * fx + (GetHeight(ix, iy + 1) - a) * fz;
			} else {
				a = GetHeight(ix + 1, iy + 1);
				height = a + (GetHeight(ix + 1, iy) - a) * (1 - fz) + (GetHeight(ix, iy + 1) - a) * (1 - fx);
			}
			return height;
		}

		private string TerrainHeightsResourcesName {
			// An asset named Foo_Data gives Foo_Heights; every occurrence of _Data is removed.
			get { return name.Replace("_Data", "") + "_Heights"; }
		}

		void LoadExistingHeights(bool errorIfDoesNotExist)
		{
			// Resources.Load finds the asset by name under a Resources folder, where CreateHeights
			// saves it.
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

		Vector3 GetNormal(int i, int j)
		{
			// Central differences over the neighbours at i±1 and j±1. Cross(ver, hor) points up on
			// a flat grid, and the wrapping in GetHeight lets border vertices read the opposite
			// edge.
			Vector3 hor = GetVertex(i + 1, j) - GetVertex(i - 1, j);
			Vector3 ver = GetVertex(i, j + 1) - GetVertex(i, j - 1);
			return Vector3.Cross(ver, hor).normalized;
		}

		/// <summary>
		/// "Create Heights": each layer's height map at mipLevel gives startHeight + value * verticalScale
		/// (value: the red channel, or the mean of red, green and blue); Set overwrites, Min keeps the
		/// lower height, None is skipped. The editor saves the heights where LoadExistingHeights finds them.
		/// </summary>
		public void CreateHeights(IEditorFunctionalities editorFunctionalities)
		{
			// Only the first layer sets the grid size. Every other active layer's mip must have at
			// least as many pixels, because it is read by the same flat index.
			textureWidth = layers[0].heightMap.width >> mipLevel;
			textureHeight = layers[0].heightMap.height >> mipLevel;
			nodeLength = length / textureWidth;
			nodeUvLength = 1f / textureWidth;
			var heights = new float[textureWidth * textureHeight];
			bool first = true;
			foreach (var l in layers.Where(l => l.mode != TerrainLayer.Mode.None)) {
				Color[] c = l.heightMap.GetPixels(mipLevel);
				for (int i = 0; i < heights.Length; i++) {
					// startHeight 1, verticalScale 10 and a red value of 0.5 in single-channel
					// mode give 6.
					float h = l.startHeight + (l.singleChannel ? c[i].r : (c[i].r + c[i].g + c[i].b) / 3) * l.verticalScale;
					// The first active layer writes directly even in Min mode, because there is
					// nothing yet to compare against.
					heights[i] = l.mode == TerrainLayer.Mode.Min && !first ? Mathf.Min(heights[i], h) : h;
				}
				first = false;
			}
			terrainHeights = CreateInstance<ODETerrainHeights>();
			terrainHeights.name = TerrainHeightsResourcesName;
			Heights = heights;
			minHeight = heights.Min();
			maxHeight = heights.Max();
			// Saved under Assets/Resources so that LoadExistingHeights finds it by name; with no
			// editor hook nothing is saved.
			editorFunctionalities?.CreateAsset(terrainHeights, "Assets/Resources/" + TerrainHeightsResourcesName + ".asset");
		}

		/// <summary>
		/// "Create Meshes": NumMeshes by NumMeshes render meshes (at least one) on the collider's
		/// triangles, and with doSkirt a border lowered by skirtHeight around each.
		/// </summary>
		public List<Mesh> CreateMeshes(IEditorFunctionalities editorFunctionalities)
		{
			var meshes = new List<Mesh>();
			int n = Mathf.Max(1, NumMeshes);
			for (int mz = 0; mz < n; mz++)
				for (int mx = 0; mx < n; mx++) {
					// Integer division makes tile edges meet exactly: width 512 and n = 3 give
					// starts 0, 170 and 341 with widths 170, 171 and 171.
					int x0 = mx * textureWidth / n, z0 = mz * textureHeight / n;
					int w = (mx + 1) * textureWidth / n - x0, h = (mz + 1) * textureHeight / n - z0;
					var v = new List<Vector3>();
					var uv = new List<Vector2>();
					var nv = new List<Vector3>();
					var t = new List<int>();
					// Each tile has (w+1) by (h+1) vertices, so it shares its edge row and column
					// with its neighbour. The last tile reads index textureWidth, which GetHeight
					// wraps to 0.
					for (int j = 0; j <= h; j++)
						for (int i = 0; i <= w; i++) {
							v.Add(GetVertex(x0 + i, z0 + j));
							uv.Add(GetUV(x0 + i, z0 + j));
							nv.Add(GetNormal(x0 + i, z0 + j));
						}
					for (int j = 0; j < h; j++)
						for (int i = 0; i < w; i++) {
							// a and b lie on one row and c and d on the row above, in the same a,
							// c, b / b, c, d order as the collider's triangles.
							int a = j * (w + 1) + i, b = a + 1, c = a + w + 1, d = c + 1;
							t.AddRange(new[] { a, c, b, b, c, d });
						}
					if (doSkirt) {
						// The border counterclockwise seen from above, each vertex copied skirtHeight lower.
						var ring = new List<int>();
						// The loops go along the bottom row, up the right column, back along the
						// top row and down the left column. Each loop stops one short, so each
						// corner appears once.
						for (int i = 0; i < w; i++) ring.Add(i);
						for (int j = 0; j < h; j++) ring.Add(j * (w + 1) + w);
						for (int i = w; i > 0; i--) ring.Add(h * (w + 1) + i);
						for (int j = h; j > 0; j--) ring.Add(j * (w + 1));
						int low = v.Count;
						foreach (int r in ring) {
							v.Add(v[r] - new Vector3(0, skirtHeight, 0));
							uv.Add(uv[r]);
							nv.Add(nv[r]);
						}
						for (int k = 0; k < ring.Count; k++) {
							int k1 = (k + 1) % ring.Count;
							// Two triangles per border edge join the top pair to the lowered pair;
							// k1 wraps to 0 so the last edge closes the loop.
							t.AddRange(new[] { ring[k], ring[k1], low + k, ring[k1], low + k1, low + k });
						}
					}
					// 32-bit indices let a tile exceed 65535 vertices; a single 512 by 512 tile
					// has 513·513 = 263169.
					var mesh = new Mesh { name = name + "_Mesh_" + mx + "_" + mz, indexFormat = IndexFormat.UInt32 };
					mesh.vertices = v.ToArray();
					mesh.uv = uv.ToArray();
					mesh.normals = nv.ToArray();
					mesh.triangles = t.ToArray();
					editorFunctionalities?.CreateAsset(mesh, "Assets/" + mesh.name + ".asset");
					meshes.Add(mesh);
				}
			return meshes;
		}

		public void FixReferences()
		{
			// Runs only when no heights are in memory, so heights just built by CreateHeights are
			// kept as they are.
			if (!terrainHeights) {
				LoadExistingHeights(true);
			}
		}
	}
}
