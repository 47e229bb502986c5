/*
 * Forwards a SwitchCamera_ call to the CameraManager on this object or its children, looked up on
 * each access.
 */
using UnityEngine;

namespace Okay.Demos {
   public class CameraManagerProxy : MonoBehaviour {
      CameraManager CameraManager {
         get {
            var cameraManager = gameObject.GetComponentInChildren<CameraManager>();
            Debug.Assert(cameraManager);
            return cameraManager;
         }
      }

      public void SwitchCamera_() => CameraManager.SwitchCamera();
   }
}
