/*
 * Base class that creates BackStartControls in Awake and enables or disables them with the
 * component; overriding classes must call the base methods.
 */
using UnityEngine;

namespace Okay.Demos {
   public abstract class HasBackStart : MonoBehaviour {
      protected BackStartControls _backStartControls;

      protected virtual void Awake() {
         _backStartControls = new BackStartControls();
      }

      protected virtual void OnEnable() {
         _backStartControls.Enable();
      }

      protected virtual void OnDisable() {
         _backStartControls.Disable();
      }
   }
}
