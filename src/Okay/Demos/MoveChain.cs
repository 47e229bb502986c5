using UnityEngine;

namespace Okay.Demos {
   // very rough thing to move chains to excite it a bit.
   public class MoveChain : MonoBehaviour {
      public float baseForce = 20F;
      public float maxForce = 30F;
      public float speed = 3F;

      float _angle = 0F;

      void FixedUpdate() {
         // Vertical force swings between baseForce - maxForce and baseForce + maxForce, here -10
         // to 50.
         var force = new Vector3(0,maxForce*Mathf.Sin(_angle)+baseForce,0);
         // normally in a scene you won't have both but since we test both it's easier this way. 
         var odeRb = gameObject.GetComponentInParent<ODERigidbody>();
         if (odeRb && !odeRb.isKinematic) {
            odeRb.AddForce(force);
         }
         var physxRb = gameObject.GetComponentInParent<Rigidbody>();
         if (physxRb && !physxRb.isKinematic) {
            physxRb.AddForce(force);
         }

         // Phase advances by speed radians per second of fixed time.
         _angle += speed * Time.fixedDeltaTime;
      }
   }
}
