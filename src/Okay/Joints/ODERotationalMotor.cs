/*
 * A single rotational limit or motor, mirroring the linear one. addLimot writes at most one
 * angular-only constraint row about a world axis and returns the count, 0 or 1.
 */
using UnityEngine;
using System;

namespace Okay.Joints {

    [Serializable]
    public class ODERotationalMotor : ODEAMotor {

        public ODERotationalMotor(int inLineId) {
            lineId = inLineId;
        }

        /// <summary>
        /// An alias for fmax, so a rotational motor's drive limit reads as a torque.
        /// </summary>
        public float tmax {
            get { return fmax; }
            set { fmax = value; }
        }

        public override bool HasLimits {
            // Stops are in degrees, and only a stop strictly inside ±180 counts. For example,
            // Lostop -180 and Histop 180 gives false.
            get { return (Lostop > -180 || Histop < 180) && Lostop <= Histop; }
        }

        public unsafe int addLimot(ODEJoint joint, ODEArraySegment<ODEJoint.Constraint> J, int srow, Vector3 ax1, float fMaxIn) {
            if (IsActing) {
                J.Array[srow].line = lineId;
                if (differential != null && differential.isActiveAndEnabled) {
                    J.Array[srow].differentialId = (short)ODEDifferential.s_instances.IndexOf(differential);
                }
                // Only angular Jacobian terms are set: +ax1 for body1, and -ax1 for node0 when it
                // has a body.
                J.Array[srow].J1a = ax1;
                if (joint.node0.bodyIsSet) {
                    J.Array[srow].J2a = -ax1;
                }
                if (!IsFree) {
                    // Converts the degree error to radians. For example, erp 0.2 and limit_err 10
                    // give c = -0.2 × 10 × 0.01745 ≈ -0.035.
                    J.Array[srow].c = -springAndDamping.erp * limit_err * Mathf.Deg2Rad;
                    J.Array[srow].cfm = springAndDamping.cfm;
                    J.Array[srow].boundedByJointMaximum = true;
                    // The bounds follow the same rule as the linear rows: both directions when the
                    // stops are equal, otherwise one direction depending on which stop is hit.
                    if (Lostop == Histop) {
                        J.Array[srow].lo = -fMaxIn;
                        J.Array[srow].hi = fMaxIn;
                    } else {
                        if (isAtLowStop) {
                            J.Array[srow].lo = 0;
                            J.Array[srow].hi = fMaxIn;
                        } else {
                            UnityEngine.Debug.Assert(isAtHighStop);
                            J.Array[srow].lo = -fMaxIn;
                            J.Array[srow].hi = 0;
                        }
                    }
                } else {
                    UnityEngine.Debug.Assert(IsPowered);
                    J.Array[srow].cfm = springAndDamping.cfm;
                    // Powered rows target velocity vel, with impulse limited to ±tmax.
                    J.Array[srow].c = vel;
                    J.Array[srow].lo = -tmax;
                    J.Array[srow].hi = tmax;
                }
                return 1;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Validation is passed on to the spring and damping settings.
        /// </summary>
        public override void OnTimeValidate(UnityEngine.Object context) {
            OkayLogger.LogVerbose(OkayLogger.LogType.OnTimeValidate, "ODERotationalMotor", context);
            springAndDamping.OnTimeValidate(context);
        }
    }
}
