using UnityEngine;

namespace Okay.Joints
{
    /// <summary>
    /// Reads the solved rows of a joint after each step (forces and torques per line, clamped or
    /// not), and tells when the joint should break.
    /// </summary>
    public interface IJointFeedback
    {
        /// <summary>Index of the joint in its island for the current step.</summary>
        int index { get; set; }

        void Reset0();

        void Compute(ODEArraySegment<ODEJoint.Constraint> J);

        State GetState();

        ODEJoint GetJoint();

        enum BreakReason
        {
            ForceClamped,
            TorqueClamped,
        }

        /// <summary>
        /// Per line (0..2 linear, 3..5 angular): the solved lambda, valid for the rows the joint used
        /// this step.
        /// </summary>
        [System.Serializable]
        class State
        {
            public const int Lines = 6;
            public readonly float[] lambda = new float[Lines];
            public readonly bool[] valid = new bool[Lines];

            public State(bool isValid)
            {
                for (int i = 0; i < Lines; i++)
                    valid[i] = isValid;
            }

            public bool IsPartlyValid => System.Array.IndexOf(valid, true) >= 0;

            public void Reset0(Vector3 inPosition)
            {
                for (int i = 0; i < Lines; i++)
                {
                    lambda[i] = 0;
                    valid[i] = false;
                }
            }

            /// <summary>
            /// Returns -1, or the BreakReason of the first row clamped at a non-zero bound that is the
            /// joint's maximum force or torque (not a motor's own limit) when breakWhenClamped is set.
            /// </summary>
            public unsafe int Compute(ODEArraySegment<ODEJoint.Constraint> J, Vector3 inPosition, bool breakWhenClamped)
            {
                int reason = -1;
                for (int k = 0; k < J.Count; k++)
                {
                    int line = J.Array[k].line;
                    lambda[line] = J.Array[k].lambda;
                    valid[line] = true;
                    if (breakWhenClamped && reason < 0 && J.Array[k].clamped && lambda[line] != 0 && J.Array[k].boundedByJointMaximum)
                        reason = (int)(line < 3 ? BreakReason.ForceClamped : BreakReason.TorqueClamped);
                }
                return reason;
            }
        }
    }
}
