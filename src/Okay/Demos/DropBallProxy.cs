/*
 * Exposes DropBox_, DropSphere_ and DropClear_ methods that forward to the DropBallController on
 * this object or its children, found again on every call.
 */
using UnityEngine;

namespace Okay.Demos {
   /// <summary>
   /// Prefabs.
   /// </summary>
   public class DropBallProxy : MonoBehaviour {
      // Append underscore to avoid Unity repair
      DropBallController DropBallController {
         get {
            var dropBallController = gameObject.GetComponentInChildren<DropBallController>();
            Debug.Assert(dropBallController);
            return dropBallController;
         }
      }
      

      public void DropBox_() => DropBallController.DropBox();
      public void DropSphere_() => DropBallController.DropSphere();
      public void DropClear_() => DropBallController.DropClear();
   }
}
