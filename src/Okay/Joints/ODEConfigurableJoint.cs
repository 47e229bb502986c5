/*
 * Builds a joint of up to six constraint rows between node0 and body1: three linear rows along the
 * joint's own right, up and forward axes, and three rotational rows about up, body1's right, and
 * their common perpendicular. Initialize records the joint position as an anchor in each body's
 * frame, and records the joint's right and forward directions in body1's frame. Each solver step,
 * GetInfo1 passes the measured offset and angles to each motor's testLimit and sums the returned
 * row counts. GetInfo2 then asks the same six motors, in the same order, to write their rows into
 * the constraint array. SetJointType copies preset motor settings from a Resources asset when the
 * type changes, and Attach/Detach register the joint with any differentials the motors reference.
 */
using UnityEngine;

namespace Okay.Joints {

    public class ODEConfigurableJoint : ODENonContact, IHasUserGuideText, IHasUserGuideImage, IHasTimeValidation {

        public static readonly string ODEConfigurableJointUserGuideText = "<b>ODE Configurable Joint</b> is the mother of all joints.\nspring and damping are used when the joint reaches a limit (low or high stop).\n\nlow stop = stop - half clearance\nhigh stop = stop + half clearance";

        /// <summary>
        /// SetJointType turns each value, None included, into the Resources path "Joints/" plus the
        /// value's name, so a preset asset of that name supplies the motor settings.
        /// </summary>
        public enum JointType {
            None = 0,
            Configurable,
            Ball,
            Distance,
            Fixed,
            Hinge2,
            HingeX,
            HingeY,
            SliderX,
            SliderY,
            SliderZ,
            TransmissionX,
            TransmissionY,
            UniversalXY,
        }

        [HideInInspector]
        public JointType _previousJointType;               //!< used to detect a change in jointType to update motors

        public JointType jointType;

        [Tooltip("Does the joint remember rigid bodies relative positions and rotations after being disabled then enabled")]
        public bool jointHasMemory = true;

        protected Vector3 _anchor0;                   // relative anchor in global frame relative to body0. in local frame of body0
        protected Vector3 _anchor1;                   // relative anchor in global frame relative to body1. in local frame of body1
        private Vector3 _axisRight1;                 // axis RIGHT (x-axis) relative to body1. in local frame of body1
        private Vector3 _axisForward1;               // axis Forward (z-axis) relative to body1. in local frame of body1
        /// <summary>
        /// Set only by Initialize, and only when body1 is present; nothing shown sets it back to
        /// false.
        /// </summary>
        private bool _initialized = false;

        public bool Initialized { get { return _initialized; } }

        [Tooltip("When at a stop, will clamp the force")]
        public float maximumForce = Mathf.Infinity; // half max force on body after impulse, half spreaded from spring and damping
        /// <summary>
        /// When true, GetInfo2 builds both lever arms from this transform's current position
        /// instead of the stored anchors.
        /// </summary>
        public bool sliderTorqueDeCouplingStep = false;

        [Tooltip("When at a stop, will clamp the torque")]
        public float maximumTorque = Mathf.Infinity; // half max torque on body after impulse, half spreaded from spring and damping

        // ----------ODELinearMotor properties ------------
        [JointLinearMotor("limit+motor info for local axis X")]
        public ODELinearMotor posX = new ODELinearMotor(0);
        [JointLinearMotor("limit+motor info for local axis Y")]
        public ODELinearMotor posY = new ODELinearMotor(1);
        [JointLinearMotor("limit+motor info for local axis Z")]
        public ODELinearMotor posZ = new ODELinearMotor(2);

        // ------ODERotationalMotor properties ------------
        [JointRotationalMotor("limit+motor info for axis 0 (Up Y)")]
        public ODERotationalMotor limot0 = new ODERotationalMotor(3);
        [JointRotationalMotor("limit+motor info for axis 1 (Right X)")]
        public ODERotationalMotor limot1 = new ODERotationalMotor(4);
        [JointRotationalMotor("limit+motor info for axis 2, perpendicular to axes 0 and 1")]
        public ODERotationalMotor limot2 = new ODERotationalMotor(5);

        // ---------- user guide ------------
        override public string GetUserGuideText() {
            return base.GetUserGuideText() + "\n\n" + ODEConfigurableJointUserGuideText;
        }
        public string GetUserGuideImage() {
            return "ODEConfigurableJoint";
        }

        #region initialization

        /// <summary>
        /// The same world point, the joint origin, is stored in both body frames. With unit scale
        /// on body1, A1 plus body1's position gives back that point, because TransformDirection
        /// undoes InverseTransformPoint's rotation. When body1 is null, nothing is stored and
        /// Initialized stays false.
        /// </summary>
        public void Initialize() {
            if (body1 != null) {
                _anchor0 = Node0_InverseTransformPointEditorMode(transform.position);
                _anchor1 = body1.transform.InverseTransformPoint(transform.position);
                _axisRight1 = body1.transform.InverseTransformDirection(transform.right);
                _axisForward1 = body1.transform.InverseTransformDirection(transform.forward);
                _initialized = true;
            }
        }

        public override void InitAfterResetScales() {
            base.InitAfterResetScales();
            // With memory on, an already initialized joint keeps its old anchors, so the bodies
            // are pulled back to their recorded relative pose.
            if (!Initialized || !jointHasMemory) {
                Initialize();
            }
        }
        #endregion

        #region ================ ODEJoint Overrides ================
        /// <summary>
        /// info.m is the number of active rows. Each testLimit gets the world position error
        /// projected on one of the joint's current axes, or an angle in degrees, and adds its count
        /// of 0 or 1.
        /// </summary>
        public override void GetInfo1(ref Info1 info) {

            info.m = 0;

            Vector3 positionError = PositionError;

            info.m += posX.testLimit(Vector3.Dot(transform.right, positionError));
            info.m += posY.testLimit(Vector3.Dot(transform.up, positionError));
            info.m += posZ.testLimit(Vector3.Dot(transform.forward, positionError));

            info.m += limot0.testLimit(MeasureAngleAxisUp0());
            info.m += limot1.testLimit(MeasureAngleAxisRight1());
            info.m += limot2.testLimit(MeasureAngleAxisForward2());
        }

        /// <summary>
        /// Yaw of body1's right axis around the joint's up axis. For example, if body1 turns +90°
        /// about up, AxisRight1 becomes -forward, atan2(-1, 0) gives -90°, and the negation returns
        /// +90°.
        /// </summary>
        public float MeasureAngleAxisUp0() {
            float CosUpRight = Vector3.Dot(AxisRight1, transform.right);
            float CosUpForward = Vector3.Dot(AxisRight1, transform.forward);
            return -Mathf.Atan2(CosUpForward, CosUpRight) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// axisUp2 is perpendicular to body1's right axis and to AxisForward2. The angle compares
        /// body1's forward axis with AxisForward2 inside that plane, which gives body1's rotation
        /// about its own right axis.
        /// </summary>
        public float MeasureAngleAxisRight1() {
            Vector3 axisUp2 = Vector3.Cross(AxisForward2, AxisRight1).normalized;
            float CosRightForward = Vector3.Dot(AxisForward1, AxisForward2);
            float CosRightUp2 = Vector3.Dot(AxisForward1, axisUp2);
            return -Mathf.Atan2(CosRightUp2, CosRightForward) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// AxisRight0 is the normalized part of AxisRight1 that is perpendicular to up. The first
        /// atan2 argument is therefore never negative, and the result stays within [-90, 90]. It
        /// measures how far body1's right axis tilts out of the joint's horizontal plane.
        /// </summary>
        public float MeasureAngleAxisForward2() {
            float cosForwardRight = Vector3.Dot(AxisRight1, AxisRight0);
            float cosForwardUp = Vector3.Dot(AxisRight1, AxisUp0);
            return Mathf.Atan2(cosForwardUp, cosForwardRight) * Mathf.Rad2Deg;
        }

        public override void GetInfo2(ODEArraySegment<Constraint> J, out bool doFeedback) {

            // Feedback is requested only when a feedback target is assigned.
            doFeedback = (feedback != null);

            // Each addLimot returns 1 or 0, so active rows are packed with no gaps in the order X,
            // Y, Z, up, right, forward.
            int srow = 0;

            Vector3 a0;
            Vector3 a1;
            if (sliderTorqueDeCouplingStep == false) {
                a0 = A0;
                a1 = A1;
            } else {
                // all torque effects of the springs on the linear axes must be decoupled,
                // we do that by computing new world relative anchors
                // due to constraint: a1 = a0, thus
                a0 = transform.position - Node0_Position;
                // due to constraint: a0 = a1, thus
                a1 = transform.position - node1.body.transform.position;
            }

            srow += posX.addLimot(this, J, srow, transform.right, a0, a1, maximumForce);
            srow += posY.addLimot(this, J, srow, transform.up, a0, a1, maximumForce);
            srow += posZ.addLimot(this, J, srow, transform.forward, a0, a1, maximumForce);

            // The rotational rows use the same three axes that the Measure methods measure
            // against.
            srow += limot0.addLimot(this, J, srow, AxisUp0, maximumTorque);
            srow += limot1.addLimot(this, J, srow, AxisRight1, maximumTorque);
            srow += limot2.addLimot(this, J, srow, AxisForward2, maximumTorque);
        }
        #endregion

        protected Vector3 AxisUp0 {
            get { return transform.up; }        // for fixed
        }
        protected Vector3 AxisRight1 {
            get { return body1.transform.TransformDirection(_axisRight1); }    // for fixed
        }
        protected Vector3 AxisForward1 {
            get { return body1.transform.TransformDirection(_axisForward1); }    // for fixed
        }
        /// <summary>
        /// This vector becomes zero when body1's right axis is parallel to the joint's up axis,
        /// because the cross product vanishes.
        /// </summary>
        protected Vector3 AxisForward2 {
            get { return Vector3.Cross(AxisRight1, AxisUp0).normalized; }  // axis 0 = up & axis 1 = right
        }
        protected Vector3 AxisRight0 {
            get { return Vector3.Cross(AxisUp0, AxisForward2).normalized; }    // remember: right = forward x up
        }
        /// <summary>
        /// Virtual so that a subclass can move the anchors, as the rake variant does with A1.
        /// </summary>
        protected virtual Vector3 A0 {
            get { return Node0_TransformDirection(_anchor0); }
        }
        protected virtual Vector3 A1 {
            get { return body1.transform.TransformDirection(_anchor1); }
        }

        /// <summary>
        /// A world vector from node0's anchor point to body1's anchor point. It is zero when the
        /// two points coincide, as they do right after Initialize at unit scale.
        /// </summary>
        public Vector3 PositionError {
            get { return A1 + body1.transform.position - A0 - Node0_Position; }
        }

        /// <summary>
        /// The relative angular velocity of body1 against node0 about body1's right axis.
        /// </summary>
        public float AngleRate {
            get { return GetAngleRate(AxisRight1); }
        }
        public float AngleRateAverage10 {
            get { return GetAngleRateAverage10(AxisRight1); }
        }

        /// <summary>
        /// Equal and opposite torques are applied through AddTorque below.
        /// </summary>
        public void AddTorque0(float torque) {
            AddTorque(AxisUp0, torque);
        }
        public void AddTorque1(float torque) {
            AddTorque(AxisRight1, torque);
        }

        #region IHasValidate
        /// <summary>
        /// SetJointType loads a preset only on a type change. The loop then passes validation on to
        /// every IHasValidate component on the same GameObject.
        /// </summary>
        public virtual void OnValidate() {
            SetJointType(jointType);
            // notify components
            foreach (IHasValidate c in gameObject.GetComponents<IHasValidate>()) {
                c.OnValidate();
            }
        }
        #endregion

        /** this method is useful to apply preset joint limits.
*/
        public void SetJointType(JointType newJointType) {
            jointType = newJointType;

            if (jointType != _previousJointType) {
                // The switch has only a default branch, so every type takes the preset path. For
                // example, HingeX loads "Joints/HingeX".
                switch (jointType) {
                    default: {

                            var preset = Resources.Load<ODEConfigurablePreset>(string.Format("Joints/{0}", jointType));
                            // If no asset is found, the motors are left unchanged, but the type is
                            // still recorded as applied.
                            if (preset != null) {
                                posX.Set(preset.posX);
                                posY.Set(preset.posY);
                                posZ.Set(preset.posZ);

                                limot0.Set(preset.limot0);
                                limot1.Set(preset.limot1);
                                limot2.Set(preset.limot2);
                            }
                        }
                        break;
                }

                _previousJointType = jointType;
            }
            // Runs on every call, whether or not the type changed.
            OnTimeValidate();
        }

        public void OnTimeValidate() {
            OkayLogger.LogVerbose(OkayLogger.LogType.OnTimeValidate, "ODEConfigurableJoint", this);
            posX.OnTimeValidate(this);
            posY.OnTimeValidate(this);
            posZ.OnTimeValidate(this);

            limot0.OnTimeValidate(this);
            limot1.OnTimeValidate(this);
            limot2.OnTimeValidate(this);
        }

        /// <summary>
        /// Euler components are mapped by axis: y goes to limot0 (up), x to limot1 (right), and z
        /// to limot2.
        /// </summary>
        public void Set(Vector3 pos, Vector3 euler) {
            posX.stop = pos.x;
            posY.stop = pos.y;
            posZ.stop = pos.z;

            limot0.stop = euler.y;
            limot1.stop = euler.x;
            limot2.stop = euler.z;
        }

        protected override void Awake() {
            base.Awake();
            OnTimeValidate();
        }

        /// <summary>
        /// RegisterJoint is called once per motor that references a differential, so a differential
        /// shared by two motors is registered twice.
        /// </summary>
        protected override void Attach() {
            base.Attach();
            // -----------------------
            if (posX.differential != null) posX.differential.RegisterJoint(this);
            if (posY.differential != null) posY.differential.RegisterJoint(this);
            if (posZ.differential != null) posZ.differential.RegisterJoint(this);

            if (limot0.differential != null) limot0.differential.RegisterJoint(this);
            if (limot1.differential != null) limot1.differential.RegisterJoint(this);
            if (limot2.differential != null) limot2.differential.RegisterJoint(this);
        }

        protected override void Detach() {
            base.Detach();
            // -----------------------
            if (posX.differential != null) posX.differential.UnregisterJoint(this);
            if (posY.differential != null) posY.differential.UnregisterJoint(this);
            if (posZ.differential != null) posZ.differential.UnregisterJoint(this);

            if (limot0.differential != null) limot0.differential.UnregisterJoint(this);
            if (limot1.differential != null) limot1.differential.UnregisterJoint(this);
            if (limot2.differential != null) limot2.differential.UnregisterJoint(this);
        }

        /// <summary>
        /// Yields in motor order, and a differential shared by several motors appears once for each
        /// of them.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<ODEDifferential> GetAllDifferentials() {
            if (posX.differential != null) yield return posX.differential;
            if (posY.differential != null) yield return posY.differential;
            if (posZ.differential != null) yield return posZ.differential;

            if (limot0.differential != null) yield return limot0.differential;
            if (limot1.differential != null) yield return limot1.differential;
            if (limot2.differential != null) yield return limot2.differential;
        }

        #region ================ implements IHasTransform ==================
        public Transform transform {
            get {
                return gameObject.transform;
            }
        }
        #endregion

        // ==================
		#region ODERigidbody Functions
		public float GetAngleRate(Vector3 wAxis) {
            float rate = 0;
            if (node1.bodyIsSet) {
                rate += Vector3.Dot(node1.body.velocities.current.angular, wAxis);
                if (node0.bodyIsSet) {
                    rate -= Vector3.Dot(node0.body.velocities.current.angular, wAxis);  // add and sub are inverse with node0
                }
            }
            return rate;
        }
        /// <summary>
        /// Same as GetAngleRate, but uses each body's average10 angular velocity.
        /// </summary>
        private float GetAngleRateAverage10(Vector3 wAxis) {
            float rate = 0;
            if (node1.bodyIsSet) {
                rate += Vector3.Dot(node1.body.velocities.average10.angular, wAxis);
                if (node0.bodyIsSet) {
                    rate -= Vector3.Dot(node0.body.velocities.average10.angular, wAxis);  // add and sub are inverse with node0
                }
            }
            return rate;
        }
        /// <summary>
        /// Nothing is applied when node1 has no body. node0 receives the opposite torque only when
        /// it has a body.
        /// </summary>
        private void AddTorque(Vector3 wAxis, float torque) {
            if (node1.bodyIsSet) {
                Vector3 tv = wAxis * torque;
                node1.body.AddTorque(tv);
                if (node0.bodyIsSet) {
                    node0.body.AddTorque(-tv);
                }
            }
        }
		#endregion
	}
}
