/*
 * Records a transform's pose relative to a limb transform and can later snap the transform back to
 * that pose. Both steps are editor context-menu actions. Match Limb only acts after Manual Start
 * has stored the offsets.
 */
using UnityEngine;
using Okay;

namespace Motocross
{
  public class RagdollLimb : MonoBehaviour
  {
    [UnityEngine.Serialization.FormerlySerializedAs("rb")]
    public ODERigidbody odeRigidbody;
    public Transform limb;
    [OkayReadOnly]
    public Vector3 localPosition; // as in 'localPosition' in inspector
    [OkayReadOnly]
    public Quaternion localRotation; // as in 'localRotation' in inspector

    [HideInInspector]
    public bool manuallyStarted;

    [ContextMenu("Okay Manual Start")]
    void ManualStart()
    {
      // Stores the offset in the limb's local space, so that it stays valid when the limb moves or
      // rotates.
      localPosition = limb.InverseTransformPoint(transform.position);
      // The limb's inverse rotation times this rotation gives the rotation relative to the limb.
      // MatchLimb reverses this with limb.rotation times localRotation.
      localRotation = Quaternion.Inverse(limb.rotation) * transform.rotation;
      manuallyStarted = true;
    }

    [ContextMenu("Okay Match Limb")]
    void MatchLimb()
    {
      // Asserts and then does nothing if no offset has been recorded yet.
      Debug.Assert(manuallyStarted, this);

      if (manuallyStarted)
      {
        transform.position = limb.TransformPoint(localPosition);
        transform.rotation = limb.rotation * localRotation;
      }
    }

    void OnEnable()
    {
      Debug.Log("RagdollLimb OnEnable " + transform.name);
    }

    public void SayWhoYouAre()
    {
      Debug.Log("RagdollLimb SayWhoYouAre " + transform.name);
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
  }
}
