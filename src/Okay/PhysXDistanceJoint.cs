/*
 * On each physics step, turns the object so its forward axis faces the joint's far anchor while a
 * connected body exists.
 */
using UnityEngine;

namespace Okay
{
[RequireComponent(typeof(ConfigurableJoint))]
public class PhysXDistanceJoint : MonoBehaviour
{
    [ContextMenu("Look At Anchor")]
    void FixedUpdate()
    {
        ConfigurableJoint c = gameObject.GetComponent<ConfigurableJoint>();
        if (c.connectedBody)
        {
            transform.LookAt(c.GetDistantAnchor());
        }
    }
}
}
