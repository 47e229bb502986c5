/*
 * Holds a scene description string in a serialized field.
 */
using UnityEngine;

namespace Okay.Demos {
   public class SceneDescription : MonoBehaviour {
      public string description = "Scene description here to be used by AutoHelp";
   }
}
