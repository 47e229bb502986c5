/*
 * A single linear limit or motor. addLimot writes at most one constraint row along a world axis
 * and returns how many rows it wrote, so the caller can advance its row index.
 */
using UnityEngine;
using System;

namespace Okay.Joints {

    [Serializable]
    public class ODELinearMotor : ODEAMotor {

        /// <summary>
        /// lineId is stamped on each row this motor writes. The joint uses 0, 1 and 2 for its
        /// linear motors.
        /// </summary>
        public ODELinearMotor(int inLineId) {
            lineId = inLineId;
        }

        public override bool HasLimits {
            // Needs at least one finite stop and an ordered range. For example, Lostop -∞ and
            // Histop 0.5 gives true, while Lostop 1 and Histop 0 gives false.
            get { return (Lostop > Mathf.NegativeInfinity || Histop < Mathf.Infinity) && Lostop <= Histop; }
        }

        public unsafe int addLimot(ODEJoint joint, ODEArraySegment<ODEJoint.Constraint> J, int srow, Vector3 ax1, Vector3 a0, Vector3 a1, float fMaxIn) {
            if (IsActing) {
                J.Array[srow].line = lineId;
                if(differential && differential.isActiveAndEnabled) {
                    // The id is the differential's index in the static instance list, and is -1 if
                    // it is not listed.
                    J.Array[srow].differentialId = (short)ODEDifferential.s_instances.IndexOf(differential);
                }
                // Body1 gets +ax1 and node0 gets -ax1. The angular terms a1×ax1 and -a0×ax1 use
                // the lever arms from each body to the anchor. node0's entries are skipped when it
                // has no body.
                J.Array[srow].J1l = ax1;
                if (joint.node0.bodyIsSet) {
                    J.Array[srow].J2l = -ax1;
                }
                J.Array[srow].J1a = Vector3.Cross(a1, ax1);
                if (joint.node0.bodyIsSet) {
                    J.Array[srow].J2a = Vector3.Cross(-a0, ax1);
                }
                if (!IsFree) {
                    // The bias pushes the row back by erp times the limit error. Equal stops allow
                    // impulse in both directions, a low stop allows only positive impulse, and a
                    // high stop only negative.
                    J.Array[srow].c = -springAndDamping.erp * limit_err;
                    J.Array[srow].cfm = springAndDamping.cfm;
                    J.Array[srow].boundedByJointMaximum = true;
                    if (Lostop == Histop) {
                        J.Array[srow].lo = -fMaxIn;
                        J.Array[srow].hi = fMaxIn;
                    } else {
                        if (isAtLowStop) {
                            J.Array[srow].lo = 0;
                            J.Array[srow].hi = fMaxIn;
                        } else {
                            Debug.Assert(isAtHighStop);
                            J.Array[srow].lo = -fMaxIn;
                            J.Array[srow].hi = 0;
                        }
                    }
                } else {
                    Debug.Assert(IsPowered);
                    J.Array[srow].cfm = springAndDamping.cfm;
                    // When powered and not at a limit, the row drives toward velocity vel, bounded
                    // by this motor's fmax instead of the joint maximum.
                    J.Array[srow].c = vel;
                    J.Array[srow].lo = -fmax;
                    J.Array[srow].hi = fmax;
                }
                return 1;
            } else {
                return 0;
            }
        }

        public override void OnTimeValidate(UnityEngine.Object context) {
            OkayLogger.LogVerbose(OkayLogger.LogType.OnTimeValidate, "ODELinearMotor", context);
            springAndDamping.OnTimeValidate(context);
        }
    }
}
