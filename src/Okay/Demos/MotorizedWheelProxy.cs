/*
 * Exposes IsON and Angle of the MotorizedWheelController on this object or its children as
 * settable properties, resolving the component on each access.
 */
using UnityEngine;

namespace Okay.Demos {
   public class MotorizedWheelProxy : MonoBehaviour {
      MotorizedWheelController MotorizedWheelController {
         get {
            var motorizedWheelController = gameObject.GetComponentInChildren<MotorizedWheelController>();
            Debug.Assert(motorizedWheelController);
            return motorizedWheelController;
         }
      }

      public bool IsON {
         get => MotorizedWheelController.IsON;
         set => MotorizedWheelController.IsON = value;
      }

      [Range(-85,85)] 
      public float Angle {
         get => MotorizedWheelController.Angle;
         set => MotorizedWheelController.Angle = value;
      }
   }
}
