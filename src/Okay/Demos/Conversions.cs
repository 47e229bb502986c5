/*
 * Static vector helpers: LH_YUP swaps the y and z components, and Euler maps hpr to (-y, 90 - x,
 * z).
 */
using UnityEngine;

namespace Okay.Demos {
   public static class Conversions {
      public static Vector3 LH_YUP(Vector3 rh_zup) {
         return new Vector3(rh_zup.x, rh_zup.z, rh_zup.y);
      }

      public static Vector3 Euler(Vector3 hpr) {
         return new Vector3(-hpr.y, -hpr.x + 90f, hpr.z);
      }
   }
}
