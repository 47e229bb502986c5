using System.Collections.Generic;
using UnityEngine;

namespace Okay
{
    public class ODEDifferential : MonoBehaviour, IHasUserGuideText
    {
        public static readonly List<ODEDifferential> s_instances = new List<ODEDifferential>();

        [Range(0f, 0.1f)]
        public float friction = 0.005f;

        [Tooltip("Do not edit, instead set inspector to Debug mode, then set Differential in joint motors")]
        [OkayReadOnly]
        public List<Joints.ODEConfigurableJoint> joints = new List<Joints.ODEConfigurableJoint>();

        [HideInInspector]
        public int count;
        [HideInInspector]
        public float sum;

        // joint --> differential : RegisterJoint()
        // differential --> joint : GetDifferentialRHS()
        // differential --> rb : AddRHS()
        // joint --> differential : ApplyJointRHS()
        public string GetUserGuideText()
        {
            return "<b>Experimental</b>, to be used with <b>ODE Motors</b> (inside ODE Configurable Joints).\n"
               + "Gear train with multiple shafts.\n"
               + "Multiple motors share one <b>ODE Differential</b>.\n"
               + "This behaviour will act so that the average of all motors effective velocities will tend towards the average of all motors set velocities.\n"
               + "Fmax should be greater than zero.";
        }

        private void Awake()
        {
            if (!s_instances.Contains(this))
            {
                s_instances.Add(this);
                Debug.Assert(s_instances.Contains(this), this);
            }
        }

        private void OnDestroy()
        {
            if (s_instances.Contains(this))
            {
                s_instances.Remove(this);
                Debug.Assert(!s_instances.Contains(this), this);
            }
        }

        public void RegisterJoint(Joints.ODEConfigurableJoint joint)
        {
            joints.Add(joint);
        }

        public void UnregisterJoint(Joints.ODEConfigurableJoint joint)
        {
            joints.Remove(joint);
        }

        public float AverageRHS
        {
            get
            {
                Debug.Assert(count != 0, this);
                return sum / count;
            }
        }

        internal void Clear()
        {
            count = 0;
            sum = 0;
        }

        internal void AddRHS(float rhs)
        {
            sum += rhs;
            count++;
        }

        public void Update()
        {
        }
    }
}
