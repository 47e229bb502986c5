/*
 * Adds DropTorus_, DropCapsule_ and DropCompound_ forwarders to the inherited ones, resolving the
 * DropStuffController on this object or its children at each call.
 */
using UnityEngine;

namespace Okay.Demos {
   /// <summary>
   /// Prefabs.
   /// </summary>
   public class DropStuffProxy : DropBallProxy {
      // Append underscore to avoid Unity repair
      DropStuffController DropStuffController {
         get {
            var dropStuffController = gameObject.GetComponentInChildren<DropStuffController>();
            Debug.Assert(dropStuffController);
            return dropStuffController;
         }
      }
      
      public void DropTorus_() => DropStuffController.DropTorus();
      public void DropCapsule_() => DropStuffController.DropCapsule();
      public void DropCompound_() => DropStuffController.DropCompound();
   }
}
