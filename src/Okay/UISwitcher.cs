/*
 * Shows only the child at the chosen index, hides its siblings and reports the index through
 * onSelectionChange. On Start, the first child is shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Okay
{
    public class UISwitcher : HasSelectionChangeEvent
    {
        [HideInInspector]
        public Transform previousActiveTransform = null;

        public void SetActiveUIIndex(int index)
        {
            // This returns early on a destroyed switcher. An out-of-range index hides every child
            // but still fires the event.
            if (this && transform)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(i == index);
                }
                onSelectionChange.Invoke(index);
            }
        }

        public void Start()
        {
            SetActiveUIIndex(0);
        }
    }
}
