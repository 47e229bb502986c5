/*
 * Asks for InputsModifiers and DrawMasses components to be added to this object in Awake.
 */
using UnityEngine;

namespace Okay.Demos
{
    public class Utils : MonoBehaviour
    {
        private void Awake()
        {
            gameObject.TryAddComponent<InputsModifiers>();
            gameObject.TryAddComponent<DrawMasses>();
        }
    }
}
