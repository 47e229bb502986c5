/*
 * Asset listing scene entries, each with a display name, a scene name, a button colour, a vehicle
 * colour, and ode and physX flags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Okay.Demos {
   [CreateAssetMenu]
   public class GotoSceneSettings : ScriptableObject {
      [System.Serializable]
      public struct SceneNameAndParameter {
         /// <summary>
         /// FormerlySerializedAs keeps values saved under the older field name Name.
         /// </summary>
         [FormerlySerializedAs("Name")] public string name;
         public string sceneName;
         public Color buttonColor;
         public ODEAppSettings.VehicleColor vehicleColor;
         public bool ode,
            physX;
      }

      public List<SceneNameAndParameter> sceneNameAndParameters = new List<SceneNameAndParameter>();
   }
}
