using System;
using UnityEngine;

namespace Okay.Joints
{
    /// <summary>
    /// Limit and motor of one joint axis: low stop = stop - clearance/2, high stop = stop +
    /// clearance/2 (clearance 0 locks the axis, infinity frees it); a motor drives the axis at vel
    /// with at most fmax when fmax &gt; 0.
    /// </summary>
    [Serializable]
    public abstract class ODEAMotor
    {
        [HideInInspector]
        public int lineId;

        [Tooltip("Optional differential sharing this axis with other joints")]
        public ODEDifferential differential;

        [Tooltip("Spring and damping used at the stops")]
        public ODESpringAndDamping springAndDamping = ODESpringAndDamping.CreateDefault();

        public float stop;

        [Tooltip("low stop = stop - clearance/2, high stop = stop + clearance/2")]
        public float clearance = Mathf.Infinity;

        [Tooltip("Motor target velocity")]
        public float vel;

        [Tooltip("Motor maximum force (or torque); 0 means no motor")]
        public float fmax;

        [NonSerialized]
        public float limit_err;

        int _limit; // 0 free, 1 at low stop, 2 at high stop

        public float Lostop => stop - clearance * 0.5f;

        public float Histop => stop + clearance * 0.5f;

        public bool isAtLowStop => _limit == 1;

        public bool isAtHighStop => _limit == 2;

        public bool IsFree => _limit == 0;

        public bool IsPowered => fmax > 0;

        public bool IsActing => !IsFree || IsPowered;

        public abstract bool HasLimits { get; }

        /// <summary>Measures the axis at pos and returns the number of rows it needs (0 or 1).</summary>
        public int testLimit(float pos)
        {
            _limit = 0;
            limit_err = 0;
            if (HasLimits)
            {
                if (pos <= Lostop)
                {
                    _limit = 1;
                    limit_err = pos - Lostop;
                }
                else if (pos >= Histop)
                {
                    _limit = 2;
                    limit_err = pos - Histop;
                }
            }
            return IsActing ? 1 : 0;
        }

        public void Set(ODEAMotor preset)
        {
            differential = preset.differential;
            springAndDamping = preset.springAndDamping;
            stop = preset.stop;
            clearance = preset.clearance;
            vel = preset.vel;
            fmax = preset.fmax;
        }

        public abstract void OnTimeValidate(UnityEngine.Object context);
    }
}
