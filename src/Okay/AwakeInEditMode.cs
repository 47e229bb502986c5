/*
 * Abstract base class that makes subclasses implement a public Awake.
 */
using UnityEngine;

namespace Okay
{
    public abstract class AwakeInEditMode : MonoBehaviour
    {
        public abstract void Awake();
    }
}
