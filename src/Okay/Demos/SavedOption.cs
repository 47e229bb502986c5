/*
 * Reads and writes a boolean under optionName in PlayerPrefs, stored as 1 or 0; an unset key reads
 * as false.
 */
using UnityEngine;

namespace Okay.Demos {
   public class SavedOption : MonoBehaviour {
      public string optionName = "DrawBodyMasses";

      public bool Value {
         get => GetValue(optionName);
         set => PlayerPrefs.SetInt(optionName, value? 1:0);
      }

      public static bool GetValue(string inOptionName) => PlayerPrefs.GetInt(inOptionName, 0)!=0;
   }
}
