/*
 * Extends the drop demo with capsules, tori, a fixed-size sphere and compounds, and randomises
 * spawned shapes. CreateInstance gives each axis a random scale and a spawn position jittered by
 * randomPos. Each Drop method then reshapes that result for its primitive before adding it to
 * bodies. Here the default-shape action drops a box, and unlike the base class, nothing is dropped
 * at start.
 */
using UnityEngine;

namespace Okay.Demos {
   /// <summary>
   /// Prefabs
   /// </summary>
   public class DropStuffController : DropBallController {
      [Tooltip("Random position for spawn shape components")]
      [Range(0,2)]
      public float randomPos = 1.0f;
      public GameObject capsulePrefab;
      public GameObject torusPrefab;
      public GameObject compoundPrefab;
      
      protected override System.Collections.IEnumerator Start() {
         yield return null; // waiting for one frame to make sure everyone in the scene is awake and initialized.
      }

      /// <summary>
      /// x and z vary by up to plus or minus randomRange, but y varies only upward, so shapes never
      /// spawn below the spawn point; a range of 0 returns the spawn point itself.
      /// </summary>
      Vector3 GetRandomSpawnPos(float randomRange) {
         return spawnPoint.transform.position + new Vector3(Random.Range(-randomRange, randomRange),
            Random.Range(0, randomRange), Random.Range(-randomRange, randomRange));
      }

      protected override GameObject CreateInstance(GameObject prefab, string instanceName, float randomRange, out Vector3 sides) {
         var instance = Instantiate(prefab, transform);
         instance.name = instanceName;
         // Each side is Random.value * 0.5 + 0.1; for example, 0.4 gives 0.3, so no side falls
         // below 0.1.
         sides = new Vector3(Random.value * .5f + .1f, Random.value * .5f + .1f, Random.value * .5f + .1f);
         instance.transform.localScale = sides;
         instance.transform.position = GetRandomSpawnPos(randomRange);
         instance.transform.rotation = Random.rotation;
         return instance;
      }

      protected override void SpawnThings() {
         base.SpawnThings();
         
         if (_dropStuffControls.drop.capsule.WasPressedThisFrameU()) {
            DropCapsule();
         }

         if (_dropStuffControls.drop.compound.WasPressedThisFrameU()) {
            DropCompound();
         }

         if (_dropStuffControls.drop.torus.WasPressedThisFrameU()) {
            DropTorus();
         }
         
         if (_dropStuffControls.drop.sphereU.WasPressedThisFrameU()) {
            DropSphereU();
         }
      }
      
      public override void DropBox() {
         var go = CreateInstance(boxPrefab, "Box "+NumBodies, randomPos, out var sides);
         bodies.Add(go);
      }

      public override void DropSphere() {
         var go = CreateInstance(spherePrefab, "Sphere "+NumBodies, randomPos, out var sides);
         // Only the x side is kept, so the sphere is scaled evenly.
         var diameter = sides.x;
         go.transform.localScale = new Vector3(diameter, diameter, diameter);
         OkayLogger.LogVerbose(OkayLogger.LogType.LogEventFunctions, "Finished setting sphere...", this);
         bodies.Add(go);
      }

      protected override void DropDefaultShape() {
         DropBox();
      }
      
      public void DropCapsule() {
         // scale should be diameter and height - but they come out of CreateInstance as xyz
         var go = CreateInstance(capsulePrefab, "Capsule "+NumBodies, randomPos, out var sides);
         float diameter = sides.x;
         // Height is the mean of the z and x sides; for example, 0.2 and 0.4 give 0.3, and the y
         // side is unused.
         float height = (sides.z+sides.x) * 0.5f;
         go.GetComponent<CapsuleBase>().SetLengthAndDiameter(height, diameter);
         bodies.Add(go);
      }

      public void DropTorus() {
         // A range of 0 places the torus exactly at the spawn point, and its rotation and scale
         // are then reset.
         var go = CreateInstance(torusPrefab, "Torus "+NumBodies, 0, out var sides);
         go.transform.rotation = Quaternion.identity;
         go.transform.localScale = Vector3.one;
         // we stick it flat to be predictable.
         bodies.Add(go);
      }

      void DropSphereU() {
         // Spawns at the spawn point, and its random scale is then replaced by a fixed 0.6
         // diameter.
         var go = CreateInstance(spherePrefab, "Sphere " + NumBodies, 0, out var sides);
         // not messin' with sizes...
         const float diameter = .6f;
         go.transform.localScale = new Vector3(diameter, diameter, diameter);
         go.transform.rotation = Quaternion.identity;
         bodies.Add(go);
      }
      
      /// <summary>
      /// Removes and returns the newest entry; it would throw on an empty list, but DropCompound
      /// calls it right after each Drop has added one.
      /// </summary>
      GameObject PopBody() {
         var body = bodies[^1];
         bodies.RemoveAt(bodies.Count-1);
         return body;
      }
      /// <summary>
      /// Drops a sphere, a capsule and a box, takes each back out of bodies, and parents it to a
      /// new compound instance. Init runs only after all three are attached. Only the compound is
      /// tracked, so DropClear destroys its children along with it.
      /// </summary>
      public void DropCompound() {
         var compound = Instantiate(compoundPrefab, transform);
         DropSphere();
         PopBody().transform.parent = compound.transform;
         DropCapsule();
         PopBody().transform.parent = compound.transform;
         DropBox();
         PopBody().transform.parent = compound.transform;
         compound.GetComponent<CompoundBase>().Init();
         bodies.Add(compound);
      }
   }
}
