/*
 * Positions the rider on the bike from a three-component input value. Six right-side poses are
 * mirrored into left-side ones. Each pose, made of a position and Euler angles, is blended in
 * three stages: left to right by x, down to up by y, then back, center or front by z. The result
 * is pushed into a joint every frame.
 */
using Okay.Joints;
using System;
using UnityEngine;

namespace Motocross
{
  public class Biker : MonoBehaviour
  {
    [Serializable]
    public struct Key
    {
      public Vector3 pos;
      public Vector3 euler;
      /// <summary>
      /// Builds the left-side pose from a right-side one through Okay.MirrorX.
      /// </summary>
      public static Key CreateMirror(Key key)
      {
        Key newKey = new Key();
        newKey.pos = Okay.MirrorX.MirrorPos(key.pos);
        newKey.euler = Okay.MirrorX.MirrorEuler(key.euler);
        return newKey;
      }
      /// <summary>
      /// Maps joy from [-1, 1] onto a lerp factor in [0, 1]. For example, joy -1 gives keyA, 0
      /// gives the midpoint, and 1 gives keyB. Vector3.Lerp clamps outside that range.
      /// </summary>
      public static Key CreateKey(Key keyA, Key keyB, float joy)
      {
        float l = (joy + 1) / 2;

        Key newKey = new Key();
        newKey.pos = Vector3.Lerp(keyA.pos, keyB.pos, l);
        // Euler angles are blended component by component, not as rotations.
        newKey.euler = Vector3.Lerp(keyA.euler, keyB.euler, l);
        return newKey;
      }
      /// <summary>
      /// Three-point blend around keyC. Positive joy moves toward keyB and negative joy toward
      /// keyA. For example, joy -0.5 lies halfway between keyC and keyA.
      /// </summary>
      public static Key CreateKey(Key keyA, Key keyC, Key keyB, float joy)
      {
        if (joy >= 0)
        {
          Key newKey = new Key();
          newKey.pos = Vector3.Lerp(keyC.pos, keyB.pos, joy);
          newKey.euler = Vector3.Lerp(keyC.euler, keyB.euler, joy);
          return newKey;
        }
        else
        {
          Key newKey = new Key();
          newKey.pos = Vector3.Lerp(keyC.pos, keyA.pos, -joy);
          newKey.euler = Vector3.Lerp(keyC.euler, keyA.euler, -joy);
          return newKey;
        }
      }
    }

    public Key rightDownBack = new Key() { pos = new Vector3(0.15f, -0.1f, -0.45f), euler = new Vector3(20, 0, -10) };
    public Key rightUpBack = new Key() { pos = new Vector3(0.15f, 0.4f, -0.45f), euler = new Vector3(20, 0, -10) };
    public Key rightDownCenter = new Key() { pos = new Vector3(0.15f, -0.1f, 0.0f), euler = new Vector3(0, 0, -10) };
    public Key rightUpCenter = new Key() { pos = new Vector3(0.15f, 0.4f, 0.0f), euler = new Vector3(0, 0, -10) };
    public Key rightDownFront = new Key() { pos = new Vector3(0.15f, -0.1f, 0.35f), euler = new Vector3(0, 0, -10) };
    public Key rightUpFront = new Key() { pos = new Vector3(0.15f, 0.4f, 0.35f), euler = new Vector3(0, 0, -10) };

    /// <summary>
    /// Each left pose is mirrored again on every access and is not cached.
    /// </summary>
    private Key LeftDownBack
    {
      get { return Key.CreateMirror(rightDownBack); }
    }
    private Key LeftUpBack
    {
      get { return Key.CreateMirror(rightUpBack); }
    }
    private Key LeftDownCenter
    {
      get { return Key.CreateMirror(rightDownCenter); }
    }
    private Key LeftUpCenter
    {
      get { return Key.CreateMirror(rightUpCenter); }
    }
    private Key LeftDownFront
    {
      get { return Key.CreateMirror(rightDownFront); }
    }
    private Key LeftUpFront
    {
      get { return Key.CreateMirror(rightUpFront); }
    }

    protected BikerControls _bikerControls;

    protected virtual void Awake()
    {
      _bikerControls = new BikerControls();
    }

    protected virtual void OnEnable()
    {
      _bikerControls.Enable();
    }

    protected virtual void OnDisable()
    {
      _bikerControls.Disable();
    }

    /// <summary>
    /// Reads the current Vector3 of the biker position input action. It is virtual so that
    /// subclasses can supply another source.
    /// </summary>
    protected virtual Vector3 Position
    {
      get { return _bikerControls.biker.position.ReadValue<Vector3>(); }
    }


    public ODEConfigurableJoint bikerOnBike;

    public virtual void Update()
    {
      Vector3 position = Position;

      // The inner calls blend left to right by x at the down and up heights. The outer call then
      // blends down to up by y.
      Key keyBack = Key.CreateKey(Key.CreateKey(LeftDownBack, rightDownBack, position.x),
        Key.CreateKey(LeftUpBack, rightUpBack, position.x),
        position.y);

      Key keyCenter = Key.CreateKey(Key.CreateKey(LeftDownCenter, rightDownCenter, position.x),
        Key.CreateKey(LeftUpCenter, rightUpCenter, position.x),
        position.y);

      Key keyFront = Key.CreateKey(Key.CreateKey(LeftDownFront, rightDownFront, position.x),
        Key.CreateKey(LeftUpFront, rightUpFront, position.x),
        position.y);

      // Positive z blends toward the front set and negative z toward the back set.
      Key key = Key.CreateKey(keyBack, keyCenter, keyFront, position.z);

      // Both the position and the angles are negated before they go to the joint.
      bikerOnBike.Set(-key.pos, -key.euler);
    }
  }
}
