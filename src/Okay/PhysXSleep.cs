using UnityEngine;

namespace Okay
{
public class PhysXSleep : MonoBehaviour
{
    public float sleepThreshold = 0.0001f;
    // Start is called before the first frame update
    void Start()
    {
        // A threshold below the default keeps slow bodies awake longer.
        gameObject.GetComponent<Rigidbody>().sleepThreshold = sleepThreshold;
    }
}
}
