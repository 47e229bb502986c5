/*
 * Checks and corrects the alignment of transforms on the rig through two serialized lists of
 * constraints: matching positions and matching axes. Awake only asserts that every constraint
 * holds. The editor context menus let a user run the same checks, or force each constraint to hold
 * by moving or rotating its first transform to match the second.
 */
using Okay;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Motocross
{
  public class BikeVerify : MonoBehaviour
  {
    /// <summary>
    /// Verify only asserts and changes nothing. Enforce changes transform a so that it matches b.
    /// </summary>
    public interface IConstraint
    {
      void Verify();
      void Enforce();
    }

    [Serializable]
    public class PositionsMustMatch : IConstraint
    {
      public Transform a;
      public Transform b;

      public void Verify()
      {
        // The tolerance is 1e-05 in the comparison of world positions.
        Debug.Assert(a.position.IsEqualTo(b.position, 1e-05f),
          string.Format("position of {0} does not match {1} ({2:f5}))({3:f5})", a.name, b.name, a.position, b.position),
          a);
      }

      public void Enforce()
      {
        // Only a's world position changes, and its rotation is kept.
        a.position = b.position;
      }
    }

    [Serializable]
    public class AxisMustMatch : IConstraint
    {
      public AxisDescription a;
      public AxisDescription b;

      public void Verify()
      {
        Debug.Assert(a.GetAxis().IsEqualTo(b.GetAxis(), 1e-05f),
        string.Format("axis {0} of {1} does not match axis {2} of {3}({4:f5}))({5:f5})", a.axis, a.transform_.name, b.axis, b.transform_.name, a.GetAxis(), b.GetAxis()),
        a.transform_);
      }

      public void Enforce()
      {
        // For negative axes the direction from b is flipped, so that the named axis of a points
        // along b's axis. An Axis value not listed here leaves a unchanged.
        switch (a.axis)
        {
          case Axis.X: a.transform_.right = b.GetAxis(); break;
          case Axis.Y: a.transform_.up = b.GetAxis(); break;
          case Axis.Z: a.transform_.forward = b.GetAxis(); break;
          case Axis.NegativeX: a.transform_.right = -b.GetAxis(); break;
          case Axis.NegativeY: a.transform_.up = -b.GetAxis(); break;
          case Axis.NegativeZ: a.transform_.forward = -b.GetAxis(); break;
        }
      }
    }

    public List<PositionsMustMatch> positionsMustMatch = new List<PositionsMustMatch>();
    public List<AxisMustMatch> axisMustMatch = new List<AxisMustMatch>();

    void Awake()
    {
      // Runs at Awake, so a mismatch is reported as soon as the object loads.
      Verify();
    }

    [ContextMenu("Okay Verify")]
    void Verify()
    {
      foreach (var constraint in positionsMustMatch)
      {
        constraint.Verify();
      }

      foreach (var constraint in axisMustMatch)
      {
        constraint.Verify();
      }
    }

    [ContextMenu("Okay Enforce")]
    void Enforce()
    {
      // Positions are enforced first, then axes. An axis change rotates a but does not move it.
      foreach (var constraint in positionsMustMatch)
      {
        constraint.Enforce();
      }

      foreach (var constraint in axisMustMatch)
      {
        constraint.Enforce();
      }
    }
  }
}
