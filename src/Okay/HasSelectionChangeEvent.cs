using UnityEngine;
using UnityEngine.Events;

namespace Okay
{
    /// <summary>
    /// Raises onSelectionChange with the index of the page shown, e.g. once a switcher has shown
    /// another page.
    /// </summary>
    public class HasSelectionChangeEvent : MonoBehaviour
    {
        public UnityEvent<int> onSelectionChange = new UnityEvent<int>();
    }
}
