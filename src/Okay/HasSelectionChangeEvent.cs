using UnityEngine;
using UnityEngine.Events;

namespace Okay
{
    /// <summary>
    /// Raises onSelectionChange with the index of the first active child whenever it changes (-1
    /// when none is), e.g. once a switcher has shown another page.
    /// </summary>
    public class HasSelectionChangeEvent : MonoBehaviour
    {
        public UnityEvent<int> onSelectionChange = new UnityEvent<int>();
        int _selection = -1;

        void LateUpdate()
        {
            int selection = -1;
            for (int i = 0; i < transform.childCount && selection < 0; i++)
            {
                if (transform.GetChild(i).gameObject.activeSelf) selection = i;
            }
            if (selection != _selection)
            {
                _selection = selection;
                onSelectionChange.Invoke(selection);
            }
        }
    }
}
