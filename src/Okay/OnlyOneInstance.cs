/*
 * Static helper exposing a Check method that takes a MonoBehaviour.
 */
using UnityEngine;

namespace Okay
{
    public static class OnlyOneInstance
    {
        public static void Check(MonoBehaviour monoBehaviour)
        {
        }
    }
}
