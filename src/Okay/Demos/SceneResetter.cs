/*
 * After waitFrames frames, records the pose and velocities of every ODE rigidbody and every
 * non-kinematic PhysX rigidbody under this object. On the Back action it broadcasts ResetScene and
 * ResetCamera down the hierarchy. Its own ResetScene receives that broadcast and writes the
 * recorded states back, so any child with a ResetScene method resets at the same time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Okay.Demos {
   public class SceneResetter : HasBackStart {
      public List<InitialState> initialStates = new List<InitialState>();
      public List<InitialStateX> initialStateXs = new List<InitialStateX>();
      public int waitFrames = 1;
      
      /// <summary>
      /// Waiting lets other components finish setup first; with waitFrames 0 the snapshot happens
      /// immediately, and inactive children are included.
      /// </summary>
      private IEnumerator Start() {
         for (int i = 0; i < waitFrames; i++) {
            yield return null;
         }

         var odeRigidbodies = gameObject.GetComponentsInChildren<ODERigidbody>(true);
         foreach (var odeRigidbody in odeRigidbodies) {
            var initialState = new InitialState();
            initialState.Init(odeRigidbody);
            initialStates.Add(initialState);
         }
         
         var rigidbodies =
            new List<Rigidbody>(gameObject.GetComponentsInChildren<Rigidbody>(true).Where((rb)=>!rb.isKinematic));
         foreach (var rigidbody in rigidbodies) {
            var initialState = new InitialStateX();
            initialState.Init(rigidbody);
            initialStateXs.Add(initialState);
         }
      }

      void Update() {
         // If Back is pressed before the snapshot is taken, the lists are empty and no bodies are
         // restored.
         if (_backStartControls.backstart.back.WasPressedThisFrameU()) {
            // The broadcast reaches this object and its children; DontRequireReceiver avoids
            // errors when no component handles the message.
            BroadcastMessage("ResetScene", SendMessageOptions.DontRequireReceiver);
            BroadcastMessage("ResetCamera", SendMessageOptions.DontRequireReceiver);
         }
      }

      [Serializable]
      public struct InitialState {
         public ODERigidbody rigidbody;
         public Vector3 position;
         public Quaternion rotation;
         public ODERigidbody.Velocities velocities;
      
         public void Init(ODERigidbody b) {
            rigidbody = b;
            position = b.transform.position;
            rotation = b.transform.rotation;
            velocities = b.velocities;
         }

         public void Restore() {
            rigidbody.transform.position = position;
            rigidbody.transform.rotation = rotation;
            rigidbody.velocities = velocities;
            rigidbody.IsAwake = true;
         }
      }
      
      [Serializable]
      public struct InitialStateX {
         public Rigidbody rigidbody;
         public Vector3 position;
         public Quaternion rotation;
         public Vector3 velocity;
         public Vector3 angularVelocity;
      
         public void Init(Rigidbody b) {
            rigidbody = b;
            position = b.transform.position;
            rotation = b.transform.rotation;
            velocity = b.velocity;
            angularVelocity = b.angularVelocity;
         }

         public void Restore() {
            rigidbody.transform.position = position;
            rigidbody.transform.rotation = rotation;
            rigidbody.velocity = velocity;
            rigidbody.angularVelocity = angularVelocity;
         }
      }

      /// <summary>
      /// The entries are structs, but Restore only writes through the stored rigidbody reference,
      /// so iterating over copies is enough.
      /// </summary>
      public void ResetScene() {
         // Restoring must not happen while the ODE engine is inside its fixed update.
         Debug.Assert(!ODEEngine.Instance.IsFixedUpdating);
         foreach (var entry in initialStates) {
            entry.Restore();
         }

         foreach (var entry in initialStateXs) {
            entry.Restore();
         }
      }
   }
}
