/*
 * Wrappers under the FindObjectsOfType and FindObjectOfType names that forward to Unity's
 * FindObjectsByType and FindFirstObjectByType.
 */
using UnityEngine;

namespace Okay
{
    public static class ObjectExtension
    {
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Unsorted, so array order is unspecified.
            return Object.FindObjectsByType<T>(FindObjectsSortMode.None);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Object.FindFirstObjectByType<T>();
        }
    }
}
