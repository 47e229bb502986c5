using UnityEngine;
using Okay.IK;
using Okay.Joints;

namespace Motocross
{
    /// <summary>
    /// Hooks up the biker to the bike
    /// </summary>
    public class BikerAttach : MonoBehaviour
    {
        /// <summary>
        /// Left and right hand anchors; OnEnable moves each onto its handlebar and binds it to the
        /// seat's main frame.
        /// </summary>
        public ODEDistanceJoint hand_L;
        public ODEDistanceJoint hand_R;
        
        public ODEDistanceJoint foot_L;
        public ODEDistanceJoint foot_R;
        
        public ODEConfigurableJoint bikerOnBike;
        
        // "puppet masters" to animate the arms and legs out of the biker's natural sphere of attainment
        public IKLimb arm_L;
        public IKLimb arm_R;
        public IKLimb leg_L;
        public IKLimb leg_R;
        
        // used to get the clearance for when the IK fails - to tether the puppet master to the targets
        public float armMaxLen = 1f;
        public float legMaxLen = 1f;

        /// <summary>
        /// Does nothing unless a Seat is found among the parents; the joints then keep their
        /// current positions and bodies.
        /// </summary>
        private void OnEnable()
        {
            var seat = GetComponentInParent<Seat>();
            if (seat != null)
            {
                // Anchors are placed on the handles and pegs before the bodies are bound, so each
                // joint starts with no stretch.
                hand_L.transform.position = seat.handle_L.position;
                hand_R.transform.position = seat.handle_R.position;
                
                foot_L.transform.position = seat.footPeg_L.position;
                foot_R.transform.position = seat.footPeg_R.position;
                
                hand_L.body0 = seat.mainFrame;
                hand_R.body0 = seat.mainFrame;
                foot_L.body0 = seat.mainFrame;
                foot_R.body0 = seat.mainFrame;
                
                // The rider's own joint takes the frame as body1 while the limb joints take it as
                // body0.
                bikerOnBike.body1 = seat.mainFrame;
                
                // Each limb is optional; ManualStart runs only after its target has been set.
                if (arm_L != null)
                {
                    arm_L.target = seat.handle_L;
                    arm_L.ManualStart();
                }
                
                if (arm_R != null)
                {
                    arm_R.target = seat.handle_R;
                    arm_R.ManualStart();
                }
                
                if (leg_L != null)
                {
                    leg_L.target = seat.footPeg_L;
                    leg_L.ManualStart();
                }
                
                if (leg_R != null)
                {
                    leg_R.target = seat.footPeg_R;
                    leg_R.ManualStart();
                }
            }
        }
        
        /// <summary>
        /// Start runs after OnEnable, so the clearance is applied to joints already bound. Twice
        /// the limb length gives slack, e.g. armMaxLen 1 allows 2 units along Z.
        /// </summary>
        void Start()
        {
            // in case the IK fails (since we're using the puppetmaster) configure maximum distance
            hand_L.posZ.clearance = armMaxLen * 2f;
            hand_R.posZ.clearance = armMaxLen * 2f;
            foot_L.posZ.clearance = legMaxLen * 2f;
            foot_R.posZ.clearance = legMaxLen * 2f;
        }
    }
}
