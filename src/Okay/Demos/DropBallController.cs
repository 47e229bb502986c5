/*
 * Spawns prefab boxes and spheres under this object in response to drop input actions. Every
 * instance is recorded in bodies, and the Back action destroys them all. DropStuffControls is
 * created in Awake and enabled or disabled together with the base class's BackStartControls.
 * Subclasses change placement through CreateInstance and add shapes through SpawnThings. One frame
 * after start, a single sphere is dropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Okay.Demos {
   /// <summary>
   /// Prefabs
   /// </summary>
   public class DropBallController : HasBackStart {
      [OkayDescription("Press <b>Back</b> to clear the scene.")]   
      protected DropStuffControls _dropStuffControls;
      public List<GameObject> bodies = new List<GameObject>();
      public GameObject spawnPoint;
      public GameObject boxPrefab;
      public GameObject spherePrefab;

      /// <summary>
      /// Also numbers instance names, so numbering restarts at 0 after DropClear.
      /// </summary>
      protected int NumBodies => bodies.Count;

      protected override void Awake() {
         base.Awake();
         _dropStuffControls = new DropStuffControls();
      }

      protected override void OnEnable() {
         base.OnEnable();
         _dropStuffControls.Enable();
      }

      protected override void OnDisable() {
         base.OnDisable();
         _dropStuffControls.Disable();
      }

      /// <summary>
      /// randomRange is ignored here: every instance gets a uniform 0.28 scale, returned through
      /// sides, at the spawn point with no rotation.
      /// </summary>
      protected virtual GameObject CreateInstance(GameObject prefab, string instanceName, float randomRange, out Vector3 sides) {
         var instance = Instantiate(prefab, transform);
         instance.name = instanceName;
         const float size = .28f;
         sides = new Vector3(size, size, size);
         instance.transform.localScale = sides;
         instance.transform.position = spawnPoint.transform.position;
         instance.transform.rotation = Quaternion.identity;
         return instance;
      }

      protected virtual IEnumerator Start() {
         yield return null; // waiting for one frame to make sure everyone in the scene is awake and initialized.
         DropSphere();
      }

      protected void Update() {
         SpawnThings();
      }

      protected virtual void SpawnThings() {
         if (_dropStuffControls.drop.box.WasPressedThisFrameU()) {
            DropBox();
         }

         if (_dropStuffControls.drop.sphere.WasPressedThisFrameU()) {
            DropSphere();
         }

         if (_dropStuffControls.drop.defaultShape.WasPressedThisFrameU()) {
            DropDefaultShape();
         }
         
         // Back is read from the base class's controls, so base.Awake and base.OnEnable must run
         // first.
         if (_backStartControls.backstart.back.WasPressedThisFrame()) {
            DropClear();
         }
      }

      public virtual void DropBox() {
         var go = CreateInstance(boxPrefab, "Box " + NumBodies, 0, out var sides);
         bodies.Add(go);
      }

      public virtual void DropSphere() {
         var go = CreateInstance(spherePrefab, "Sphere " + NumBodies, 0, out var sides);
         bodies.Add(go);
      }

      protected virtual void DropDefaultShape() {
         DropSphere();
      }

      /// <summary>
      /// Destroy takes effect at the end of the frame, but the list is emptied at once, so the next
      /// drop is named from 0.
      /// </summary>
      public void DropClear() {
         foreach (var body in bodies) {
            Destroy(body);
         }
         bodies.Clear();
      }
   }
}
