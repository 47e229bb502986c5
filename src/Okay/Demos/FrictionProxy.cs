/*
 * Exposes the force of the Demo_Friction on this object or its children as a settable property,
 * resolving the component on each access.
 */
using UnityEngine;

namespace Okay.Demos {
   /// <summary>
   /// Prefabs.
   /// </summary>
   public class FrictionProxy : MonoBehaviour {
      // Append underscore to avoid Unity repair
      Demo_Friction Demo_Friction {
         get {
            var frictionScene = gameObject.GetComponentInChildren<Demo_Friction>();
            Debug.Assert(frictionScene);
            return frictionScene;
         }
      }

      public float force {
         get => Demo_Friction.force;
         set => Demo_Friction.force = value;
      }
   }
}
