/*
 * Asks each component on this object and its children that implements IHasRefreshUI to refresh,
 * either at once or 0.2 seconds later through a coroutine.
 */
using System.Collections;
using UnityEngine;

namespace Okay
{
    public class UIRefresher : MonoBehaviour
    {
        public void RefreshAllDelayed()
        {
            StartCoroutine(RefreshAllCoroutine());
        }

        IEnumerator RefreshAllCoroutine()
        {
            // WaitForSeconds uses scaled time, so while timeScale is 0 the delayed refresh waits.
            yield return new WaitForSeconds(0.2f);
            RefreshAll();
        }

        public void RefreshAll()
        {
            // By default, inactive children are skipped and are not refreshed.
            MonoBehaviour[] components = gameObject.GetComponentsInChildren<MonoBehaviour>();
            foreach (MonoBehaviour component in components)
            {
                (component as IHasRefreshUI)?.RefreshUI();
            }
        }
    }
}
