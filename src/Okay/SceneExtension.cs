using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Okay
{
    public static class SceneExtension
    {
        public static Scene GetActiveScene() => SceneManager.GetActiveScene();

        /// <summary>Every component of the scene that is a T, optionally on inactive objects too.</summary>
        public static List<T> GetAllComponents<T>(this Scene scene, bool includeInactive)
        {
            var result = new List<T>();
            foreach (var root in scene.GetRootGameObjects())
                result.AddRange(root.GetComponentsInChildren<T>(includeInactive));
            return result;
        }
    }
}
