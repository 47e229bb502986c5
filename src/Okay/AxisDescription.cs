using System;
using UnityEngine;

namespace Okay
{
    /// <summary>
    /// An axis of a transform, in world space.
    /// </summary>
    [Serializable]
    public class AxisDescription
    {
        public Transform transform_;

        public Axis axis = Axis.NOTSET;

        public bool IsValid() => transform_ != null && axis != Axis.NOTSET;

        public Vector3 GetAxis() => transform_.GetAxis(axis);
    }
}
