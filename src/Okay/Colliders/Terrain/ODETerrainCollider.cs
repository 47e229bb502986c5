/*
 * Collides a heightmap terrain against box, sphere and ray colliders, testing only the grid cells
 * under the other collider's bounds. CollideDelegate picks a routine from the other collider's
 * typeName. Each routine maps that collider's bounds into terrain cells with GetMinMax and tries
 * TestDeepPenetration first. Otherwise it splits each cell into two world-space triangles with
 * GetTwoTriangles and passes them to the mesh collider's triangle tests. InitAfterResetScales must
 * run before any collision so that _worldScale and its inverse match the ODEResetScale component.
 */
using Okay.Colliders.Trimesh;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace Okay.Colliders.Terrain
{
	[RequireComponent(typeof(BoxCollider))]
	public class ODETerrainCollider : ODECollider
	{
		public ODETerrainData terrainData;

		/// <summary>
		/// Scale applied to heightmap points before the transform. It stays at one unless an
		/// ODEResetScale component supplies WorldScale.
		/// </summary>
		private Vector3 _worldScale = Vector3.one;
		private Vector3 _inverseWorldScale = Vector3.one;

		public override string GetUserGuideText()
		{
			return base.GetUserGuideText() + "\n\n<b>ODE Terrain Collider</b> uses <b>ODE Terrain Data</b>.";
		}

		public override void InitAfterResetScales()
		{
			base.InitAfterResetScales();
			ODEResetScale rs = gameObject.GetComponent<ODEResetScale>();
			if (rs)
				_worldScale = rs.WorldScale;
			// Component-wise reciprocal, used to bring other colliders' bounds back into unscaled
			// heightmap space; a zero scale component gives infinity here.
			_inverseWorldScale = new Vector3(1 / _worldScale.x, 1 / _worldScale.y, 1 / _worldScale.z);
		}

		public override void Awake()
		{
			base.Awake();
			typeName = "ODETerrainCollider";
		}

		public override Collide CollideDelegate(ODECollider other)
		{
			// Each lambda casts both arguments, so a must be this terrain and b the matched
			// collider type; any other type name gives null.
			switch (other.typeName) {
			case "ODEBoxCollider":
				return (a, b, contactGeoms) => ((ODETerrainCollider)a).CollideWithBox((ODEBoxCollider)b, contactGeoms);
			case "ODESphereCollider":
				return (a, b, contactGeoms) => ((ODETerrainCollider)a).CollideWithSphere((ODESphereCollider)b, contactGeoms);
			case "ODERayCollider":
				return (a, b, contactGeoms) => ((ODETerrainCollider)a).CollideWithRay((ODERayCollider)b, contactGeoms);
			}
			return null;
		}

		/// <summary>
		/// Packs the low 8 bits of each index into one ushort, x high and z low: x = 258, z = 3
		/// gives (2 &lt;&lt; 8) + 3 = 515, so indices 256 apart share an id.
		/// </summary>
		private ushort GetId(int x, int z)
		{
			return (ushort)(((x & 255) << 8) + (z & 255));
		}

		/// <summary>
		/// Corners a (x,z), b (x+1,z), c (x,z+1) and d (x+1,z+1) are scaled, then moved to world
		/// space. The left triangle is a, c, b and the right is b, c, d, so both share the b–c edge
		/// and wind the same way.
		/// </summary>
		unsafe void GetTwoTriangles(int x, int z, float3 *dvl, float3 *dvr)
		{
			Vector3 a, b, c, d;
			float nl = terrainData.nodeLength;

			// Get 4 points corresponding to 2 triangles (along descending diagonale)
			a = transform.TransformPoint(Vector3.Scale(new Vector3(x * nl, terrainData.GetHeight(x, z), z * nl), _worldScale));
			b = transform.TransformPoint(Vector3.Scale(new Vector3((x + 1) * nl, terrainData.GetHeight(x + 1, z), z * nl), _worldScale));
			c = transform.TransformPoint(Vector3.Scale(new Vector3(x * nl, terrainData.GetHeight(x, z + 1), (z + 1) * nl), _worldScale));
			d = transform.TransformPoint(Vector3.Scale(new Vector3((x + 1) * nl, terrainData.GetHeight(x + 1, z + 1), (z + 1) * nl), _worldScale));

			// Give them to caller
			*(dvl) = a;
			*(dvl + 1) = c;
			*(dvl + 2) = b;
			*(dvr) = b;
			*(dvr + 1) = c;
			*(dvr + 2) = d;
		}

		/// <summary>
		/// Uses the same four corners as GetTwoTriangles, written as one quad in the order a, c, d,
		/// b around the cell.
		/// </summary>
		unsafe void GetOneQuad(int x, int z, float3 *quad)
		{
			Vector3 a, b, c, d;
			float nl = terrainData.nodeLength;

			// Get 4 points corresponding to 2 triangles (along descending diagonale)
			a = transform.TransformPoint(Vector3.Scale(new Vector3(x * nl, terrainData.GetHeight(x, z), z * nl), _worldScale));
			b = transform.TransformPoint(Vector3.Scale(new Vector3((x + 1) * nl, terrainData.GetHeight(x + 1, z), z * nl), _worldScale));
			c = transform.TransformPoint(Vector3.Scale(new Vector3(x * nl, terrainData.GetHeight(x, z + 1), (z + 1) * nl), _worldScale));
			d = transform.TransformPoint(Vector3.Scale(new Vector3((x + 1) * nl, terrainData.GetHeight(x + 1, z + 1), (z + 1) * nl), _worldScale));

			// Give them to caller
			*(quad) = a;
			*(quad + 1) = c;
			*(quad + 2) = d;
			*(quad + 3) = b;
		}

		unsafe void CollideTerrainUnitSphere(ODESphereCollider sphere, int x, int z, ODEContactGeomList contactGeoms)
		{
			// Create temp data
			float3* tri = stackalloc float3[2 * 3];
			float3* tri2 = tri + 3;
			ODEContactGeom* triContacts = stackalloc ODEContactGeom[2];
			// Depths start at zero, so a triangle the test leaves untouched is dropped by the
			// depth > 0 filter below.
			triContacts->depth = 0;
			triContacts[1].depth = 0;

			// Get 4 points corresponding to 2 triangles (along descending diagonale)
			GetTwoTriangles(x, z, tri, tri2);

			// Test these two triangles individually
			ODEMeshCollider.ODEMeshColliderSphere_Job.dCollideTriangleSphere(
				tri,
				sphere.transform.position,
				sphere.radius,
				triContacts);
			ODEMeshCollider.ODEMeshColliderSphere_Job.dCollideTriangleSphere(
				tri2,
				sphere.transform.position,
				sphere.radius,
				triContacts + 1);

			// Merge actual contact points
			for (int i = 0; i < 2; i++)
				if (triContacts[i].depth > 0) {
					ODEMergeContactsJob.TryAdd(contactGeoms.list, triContacts[i]);
				}
		}

		/// <summary>
		/// bestR1 and contactGeom are carried by ref across every cell, so the triangles of all
		/// cells compete for one kept contact; the return is the sum of both triangle results.
		/// </summary>
		unsafe int CollideTerrainUnitRay(ODERayCollider.ODERay ray, int x, int z, ref float bestR1,
			ref ODEContactGeom contactGeom)
		{
			// Create temp data
			float3* tri = stackalloc float3[2 * 3];
			float3* tri2 = tri + 3;

			// Get 4 points corresponding to 2 triangles (along descending diagonale)
			GetTwoTriangles(x, z, tri, tri2);

			// Test these two triangles individually
			int existingContactCount = 0;
			existingContactCount +=
				ODEMeshCollider.CollideTriangleWithRay(tri[0], tri[1], tri[2], ray, ref bestR1, ref contactGeom);
			existingContactCount +=
				ODEMeshCollider.CollideTriangleWithRay(tri2[0], tri2[1], tri2[2], ray, ref bestR1, ref contactGeom);
			return existingContactCount;
		}

		unsafe private void CollideTerrainUnitBox(int x, int z, ODEMeshCollider.ODEMeshColliderBox_Job cData)
		{
			float3* tri = stackalloc float3[2 * 3];
			float3* tri2 = tri + 3;
			GetTwoTriangles(x, z, tri, tri2);

			// Each half of the cell is tested on its own, passed index 0 and then 1.
			cData.TestCollisionForSingleTriangle(tri, 0);
			cData.TestCollisionForSingleTriangle(tri2, 1);
		}

		void GetMinMax(ODECollider b, out ODEBounds bounds, out int nMinX, out int nMaxX, out int nMinZ, out int nMaxZ)
		{
			// Bounds are taken in the terrain's local, unscaled space, so dividing by nodeLength
			// gives cell indices directly.
			bounds = b.GetBounds(transform.worldToLocalMatrix, _inverseWorldScale);
			float nl = terrainData.nodeLength;
			nMinX = Mathf.FloorToInt(bounds.min.x / nl);
			// The max side adds one because the loops use an exclusive upper bound. With
			// nodeLength 2, min.x 3.1 and max.x 5 give cells 1 and 2, which cover 2 to 6.
			nMaxX = Mathf.FloorToInt(bounds.max.x / nl) + 1;
			nMinZ = Mathf.FloorToInt(bounds.min.z / nl);
			nMaxZ = Mathf.FloorToInt(bounds.max.z / nl) + 1;
		}

		/// <summary>
		/// Returns the world height at a world x,z using only the transform's position; rotation
		/// and scale are not applied here.
		/// </summary>
		public float GetHeight(float x, float z)
		{
			x -= transform.position.x;
			z -= transform.position.z;
			return terrainData.GetHeight(x, z) + transform.position.y;
		}

		private bool TestDeepPenetration(ODECollider b, Bounds bounds, ODEContactGeomList contactGeoms)
		{
			// Compares the terrain height at the bounds centre with the centre itself, both in
			// local unscaled units.
			float deltaHeight = terrainData.GetHeight(bounds.center.x, bounds.center.z) - bounds.center.y;
			if (deltaHeight > 0)
			{
				ODEContactGeom deepContact = new ODEContactGeom();
				// Depth is half the gap plus half the bounds height, times the vertical world
				// scale: a gap of 1 with size.y 2 and scale 1 gives 1.5.
				deepContact.depth = (deltaHeight + bounds.size.y) * 0.5f * _worldScale.y;
				deepContact.pos = b.transform.position;
				deepContact.normal = transform.up;
				contactGeoms.Add(deepContact);
				// This single deep contact replaces all per-triangle tests, and callers return 1
				// at once.
				return true;
			}
			return false;
		}

		/// <summary>
		/// Cell range of the latest sphere test. Only CollideWithSphere writes these; the box and
		/// ray paths use locals.
		/// </summary>
		private int _nMinX;
		private int _nMaxX;
		private int _nMinZ;
		private int _nMaxZ;

		private int CollideWithSphere(ODESphereCollider sphereGeom, ODEContactGeomList contactGeoms)
		{
			ODEBounds bounds;
			GetMinMax(sphereGeom, out bounds, out _nMinX, out _nMaxX, out _nMinZ, out _nMaxZ);
            
			if(TestDeepPenetration(sphereGeom, bounds, contactGeoms))
				return 1;

			for (int x = _nMinX; x < _nMaxX; x++)
				for (int z = _nMinZ; z < _nMaxZ; z++) {
					CollideTerrainUnitSphere(sphereGeom, x, z, contactGeoms);
				}

			// Reports everything the list holds after merging, not only what this call added.
			return contactGeoms.Count;
		}

		private int CollideWithBox(ODEBoxCollider boxGeom, ODEContactGeomList contactGeoms)
		{
			ODEBounds bounds;
			int nMinX, nMaxX, nMinZ, nMaxZ;
			GetMinMax(boxGeom, out bounds, out nMinX, out nMaxX, out nMinZ, out nMaxZ);
            
			if (TestDeepPenetration(boxGeom, bounds, contactGeoms))
				return 1;

			ODEMeshCollider.ODEMeshColliderBox_Job cData = new ODEMeshCollider.ODEMeshColliderBox_Job();
			cData.SetupInitialContext(boxGeom);
			// cData.list points at the caller's list before any triangle is tested.
			cData.list = contactGeoms.list;
            
			for (int x = nMinX; x < nMaxX; x++)
				for (int z = nMinZ; z < nMaxZ; z++) {
					CollideTerrainUnitBox(x, z, cData);
				}

			return contactGeoms.Count;
		}

		private int CollideWithRay(ODERayCollider rayGeom, ODEContactGeomList contactGeoms)
		{
			ODEBounds bounds;
			int nMinX, nMaxX, nMinZ, nMaxZ;
			GetMinMax(rayGeom, out bounds, out nMinX, out nMaxX, out nMinZ, out nMaxZ);

			if (TestDeepPenetration(rayGeom, bounds, contactGeoms))
				return 1;

			ODERayCollider.ODERay ray = rayGeom.GetRay();
			int num_contacts = 0;
			// Starts at float.MaxValue, so there is no distance limit before the first hit.
			float bestR1 = float.MaxValue;
			ODEContactGeom bestContact = new ODEContactGeom();

			for (int x = nMinX; x < nMaxX; x++)
				for (int z = nMinZ; z < nMaxZ; z++) {
					num_contacts += CollideTerrainUnitRay(ray, x, z, ref bestR1, ref bestContact);
				}

			// Only the one kept contact is added, so a hit reports 1 however many triangles were
			// crossed.
			if (num_contacts > 0) {
				contactGeoms.Add(bestContact);
				num_contacts = 1;
			}
			return num_contacts;
		}
	}
}
