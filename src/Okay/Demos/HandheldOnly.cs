/*
 * Keeps this object active only on handheld devices, checked once at Start.
 */
using UnityEngine;

namespace Okay.Demos {
   public class HandheldOnly : MonoBehaviour {
      void Start() {
         gameObject.SetActive(SystemInfo.deviceType == DeviceType.Handheld);
      }
   }
}
