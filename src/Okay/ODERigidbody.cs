/*
 * Simulated rigid body component that registers with ODEEngine while enabled. FixedStepBegin
 * snapshots the pose and clears tag, AddForce and its siblings accumulate into facc and tacc, and
 * FixedStepEnd damps velocities.current and integrates the pose from that snapshot. Awake or
 * asleep state is stored only as the game object layer, which is copied to the body's colliders.
 * HandleSleeping puts the body to sleep after enough idle steps, and any force call wakes it. Mass
 * and colliders go through rbAtCog, and joint and contact links are kept in jointNodes and
 * contactNodes.
 */
using System;
using System.Collections.Generic;
using Okay.Colliders;
using Okay.Joints;
using UnityEngine;
using UnityEngine.Events;

namespace Okay
{
    [HelpURL( "https://www.drasalor.example/documentation/" )]
    public class ODERigidbody : ODEHasSurfaceParameters, IComparable<ODERigidbody>, IHasUserGuideText, IHasUserGuideImage,
        IHasTimeValidation, IAfterResetScales
    {
        /// <summary>
        /// Layer used while awake; OnValidate copies the object's layer here unless the object is
        /// on the sleeping layer, which keeps the two layers distinct.
        /// </summary>
        [Layer]
        public int layerAwake;

        /// <summary>Each step each rigidbody is tagged to prevent double update of joints</summary>
        internal int tag;

        /// <summary>Depth in hierarchy is used to compare rigidbodies. Local variable for Hierarchy Has Changed.</summary>
        private int depthInHierarchy;

        public bool noGravity;

        /// <summary>
        /// current drives integration in FixedStepEnd; average10 is a running average updated there
        /// only while the body is awake.
        /// </summary>
        public Velocities velocities;

        /// <summary>
        /// Accumulated force, added to by AddForce and AddForceAtPosition.
        /// </summary>
        internal Vector3 facc;

        /// <summary>
        /// Accumulated torque from AddTorque and from the lever arm in AddForceAtPosition.
        /// </summary>
        internal Vector3 tacc;

        /// <summary>
        /// Fractions of velocity removed on each awake step in FixedStepEnd; a value of 0 skips the
        /// multiply.
        /// </summary>
        public Damping damping;

        [Tooltip( "If true then this ODE Rigidbody position and rotation won't be fixed updated by ODE Engine; useful when using moving ODE Trigger" )]
        public bool isKinematic;

        [Serializable]
        public struct Velocity
        {
            public Vector3 linear;
            public Vector3 angular;

            public void Zero()
            {
                linear = Vector3.zero;
                angular = Vector3.zero;
            }
        }

        [Serializable]
        public struct Velocities
        {
            [Tooltip( "Current" )]
            public Velocity current;

            [OkayReadOnly, Tooltip( "Incremental average over 10 steps" )]
            public Velocity average10;

            public void Zero()
            {
                current.Zero();
                average10.Zero();
            }
        }

        [Serializable]
        public class ODECollisionEvent : UnityEvent<ODECollision>
        {
        }

        [Serializable]
        public class Sleeping
        {
            [Tooltip( "Enable sleeping when idle" )]
            public bool enabled = true;

            [RequiresCondition( "sleeping.enabled", true )]
            [Tooltip( "number of idle steps before the body falls asleep" )]
            public int idle_steps = 10;

            [RequiresCondition( "sleeping.enabled", true )]
            [Tooltip( "linear (squared) velocity below which body is considered idle" )]
            public float linear_velocity_threshold = 0.0001f;

            [RequiresCondition( "sleeping.enabled", true )]
            [Tooltip( "angular (squared) velocity below which body is considered idle" )]
            public float angular_velocity_threshold = 0.0001f;

            /// <summary>
            /// Countdown of remaining idle steps; Reset refills it from idle_steps, and Awake calls
            /// Reset.
            /// </summary>
            private int _steps;

            public void Reset() => _steps = idle_steps;

            /// <summary>
            /// Counts consecutive idle calls, with thresholds compared against squared speeds, so
            /// 0.0001 means a speed of 0.01. After Reset with idle_steps 10, the tenth idle call
            /// brings the count to 0 and returns true, and later idle calls keep returning true.
            /// Any non-idle call refills the count, and disabled sleeping returns false.
            /// </summary>
            public bool Update( Velocities inVelocities )
            {
                if( !enabled )
                    return false;
                var isIdle = true;
                {
                    var lvel = inVelocities.current.linear.sqrMagnitude;
                    if( lvel > linear_velocity_threshold )
                        isIdle = false;
                    else
                    {
                        // Angular speed is checked only once the linear speed is already idle.
                        var avel = inVelocities.current.angular.sqrMagnitude;
                        if( avel > angular_velocity_threshold )
                            isIdle = false;
                    }
                }
                if( isIdle )
                {
                    if( --_steps > 0 )
                        return false;
                    return true;
                }
                Reset();

                return false;
            }
        }

        [Serializable]
        public struct Damping
        {
            [Range( 0.0f, 1.0f )]
            public float linear;

            [Range( 0.0f, 1.0f )]
            public float angular;
        }

        /// <summary>
        /// Reads and replaces the ODEMass object held by rbAtCog.
        /// </summary>
        public ODEMass Mass
        {
            get => rbAtCog.mass;
            set => rbAtCog.mass = value;
        }

        public string GetUserGuideText()
            => "Similar to UnityEngine Rigidbody. Control of an object's position and rotation through ODE physics simulation.\n\nA rigid body has various properties from the point of view of the simulation. Some properties change over time:\n- Linear velocity.\n- Angular velocity.\n\nOther body properties are usually constant over time:\n- Mass of the body.\n- Position of the center of mass with respect to the point of reference.\n  (in the current implementation the engine moves the point of reference to the center of mass).\n- Inertia matrix. This is a 3x3 matrix that describes how the body's mass is distributed around the center of mass.";

        public string GetUserGuideImage() => "ODERigidbody";

        internal void OnCollision( ODECollision collision ) => onCollision.Invoke( collision );

        /// <summary>
        /// Does nothing if the state already matches or the target layer is already set. Waking
        /// uses layerAwake and can refill the idle countdown, while sleeping uses LayerSleeping.
        /// The chosen layer goes to this object and to every collider returned by
        /// rbAtCog.GetColliders.
        /// </summary>
        public void SetIsAwake( bool inIsAwake, bool resetCountDown )
        {
            if( IsAwake == inIsAwake )
                return;
            int newLayer;
            if( inIsAwake )
            {
                if( resetCountDown )
                    sleeping.Reset();
                newLayer = layerAwake;
            }
            else
                newLayer = ODELayerManager.LayerSleeping;

            // Do nothing if same layer
            if( newLayer == gameObject.layer )
                return;

            gameObject.layer = newLayer; // To preserve ODERigidbody.IsAwake
            foreach( var odeCollider in rbAtCog.GetColliders( transform ) )
                odeCollider.gameObject.layer = newLayer;
        }

        public bool IsAwake
        {
            // Any layer other than LayerSleeping counts as awake, so changing the layer elsewhere
            // also changes this state.
            get => !( gameObject.layer == ODELayerManager.LayerSleeping );
            set => SetIsAwake( value, true );
        }

        /// <summary>
        /// Inverse view of IsAwake: setting it true puts the body to sleep through SetIsAwake, and
        /// setting it false wakes the body with a countdown reset.
        /// </summary>
        private bool isSleeping
        {
            get => !IsAwake;
            set => IsAwake = !value;
        }

        /// <summary> Call between Awake and OnEnable on instantiated rigidbodies. </summary>
        public void SetupColliders()
        {
            // The first pass links each collider found with the extra argument to this body; the
            // second pass gives the colliders from the plain call this object's layer, so their
            // awake state matches.
            foreach( var c in rbAtCog.GetColliders( transform, true ) )
            {
                c.SetODERigidbody( this );
            }

            foreach( var c in rbAtCog.GetColliders( transform ) )
            {
                c.gameObject.layer = gameObject.layer;
            }
        }

        /// <summary>
        /// Order matters here. Colliders are linked before MoveComponents repositions them, and the
        /// sleep countdown starts full. The contact pool is taken from this object or else from the
        /// engine, which then has to exist already.
        /// </summary>
        private void Awake()
        {
            OkayLogger.Log( OkayLogger.LogType.LifeCycle, gameObject.name + " ODERigidbody Awake()", this );
            OnlyOneInstance.Check( this );

            Debug.Assert( gameObject.layer == ODELayerManager.LayerSleeping || gameObject.layer == layerAwake,
                "ODE Rigidbody gameObject.layer does not match ODELayerManager.LayerSleeping nor layerAwake", this );

            var rb = gameObject.GetComponent<Rigidbody>();
            if( rb )
            {
                // An attached Unity Rigidbody is made kinematic so Unity physics does not also
                // move the object.
                rb.isKinematic = true;
            }

            SetupColliders();

            Debug.Assert( onCollision != null, "onCollision is null", this );

            finiteRotationComponent = gameObject.GetComponent<ODEFiniteRotation>();

            sleeping.Reset();

            _contactPool = gameObject.GetComponent<ODEContactPool>();
            if( !_contactPool )
                _contactPool = ODEEngine.Instance.GetComponent<ODEContactPool>();
            Debug.Assert( _contactPool );

            OnTimeValidate();

            rbAtCog.MoveComponents( transform ); // reposition collider at rbAtCog.position
        }

        private void OnEnable()
        {
            OkayLogger.Log( OkayLogger.LogType.LifeCycle, gameObject.name + " ODERigidbody OnEnable()", this );
            // Depth is cached here and used by CompareTo.
            depthInHierarchy = transform.GetDepthInHierarchy();
            Debug.Assert( ODEEngine.Instance, "ODEEngine.Instance is null", this );
            ODEEngine.Instance.RegisterRigidbody( this );
        }

        private bool IsConnectedTo( ODERigidbody otherRigidbody )
        {
            // Linear scan of joint links only; contacts do not count as connections.
            for( var i = 0; i < jointNodes.Count; ++i )
            {
                if( jointNodes[i].body == otherRigidbody )
                    return true;
            }

            return false;
        }

        public static bool AreConnected( ODERigidbody b0, ODERigidbody b1 )
        {
            // Checks from whichever body is non-null; with both null the answer is false.
            if( b0 )
                return b0.IsConnectedTo( b1 );
            if( b1 )
                return b1.IsConnectedTo( b0 );
            return false;
        }

        private void OnDisable()
        {
            OkayLogger.Log( OkayLogger.LogType.LifeCycle, gameObject.name + " ODERigidbody OnDisable()", this );

            // Unregistration is skipped when the engine no longer exists; only the current
            // velocity is zeroed, and average10 is kept.
            if( ODEEngine.Exists )
                ODEEngine.Instance.UnregisterRigidbody( this );

            velocities.current.linear = Vector3.zero;
            velocities.current.angular = Vector3.zero;
        }

        private void SetMass() => rbAtCog.SumMasses( transform );

        private void Update()
        {
        }

        /// <summary>
        /// Integrates from the pose saved in FixedStepBegin, so that must run earlier in the same
        /// step. Damping.linear 0.1 turns a speed of 5 into 4.5, and with fixedDeltaTime 0.02 the
        /// position then moves 0.09 from the snapshot. A sleeping body is put back to the snapshot,
        /// undoing any move made during the step.
        /// </summary>
        public void FixedStepEnd()
        {
            Debug.Assert( !ODEEngine.s_processingIslands, this );

            // Contacts last only one step; joint links in jointNodes persist.
            contactNodes.Clear();

            var time = Time.fixedDeltaTime;

            if( IsAwake )
            {
                if( damping.linear != 0.0f )
                    velocities.current.linear *= ( 1.0f - damping.linear );
                if( damping.angular != 0.0f )
                    velocities.current.angular *= ( 1.0f - damping.angular );

                transform.position = previousPosition + velocities.current.linear * time;

                if( finiteRotationComponent != null && finiteRotationComponent.enabled )
                {
                    transform.rotation =
                        finiteRotationComponent.ComputeRotation( previousRotation, velocities.current.angular, time );
                }
                else
                {
                    // Fast fake integration.
                    var q = previousRotation;
                    // Explicit Euler step on the quaternion using the derivative from DQfromW; the
                    // addition does not keep unit length, so the result is normalized.
                    var dq = Vector3Extension.DQfromW( velocities.current.angular, q );
                    q.w += time * dq.w;
                    q.x += time * dq.x;
                    q.y += time * dq.y;
                    q.z += time * dq.z;
                    transform.rotation = q.normalized;
                }

                // Exponential average with weight 0.1: starting from 0 with a constant 10, it
                // reads 1, then 1.9, then 2.71.
                var incr = 0.1f; // incremental average
                velocities.average10.linear =
                    velocities.average10.linear * ( 1.0f - incr ) + velocities.current.linear * incr;
                velocities.average10.angular =
                    velocities.average10.angular * ( 1.0f - incr ) + velocities.current.angular * incr;
            }
            else
            {
                transform.position = previousPosition;
                transform.rotation = previousRotation;
            }
        }

        public void HandleSleeping()
        {
            // Can only put the body to sleep; waking happens through IsAwake or the force methods.
            var isIdle = sleeping.Update( velocities );

            if( isIdle )
                isSleeping = true;
        }

        public int CompareTo( ODERigidbody other )
        {
            // Shallower bodies sort first, and ties are broken by instance ID, so any two distinct
            // bodies get a definite order.
            if( depthInHierarchy < other.depthInHierarchy )
                return -1;
            if( depthInHierarchy > other.depthInHierarchy )
                return 1;
            return GetInstanceID().CompareTo( other.GetInstanceID() );
        }

        public void AddForce( Vector3 force )
        {
            // Each force call also wakes the body and refills its idle countdown.
            Debug.Assert( !isKinematic );
            facc += force;
            IsAwake = true;
        }

        public void AddForceAtPosition( Vector3 force, Vector3 pos )
        {
            Debug.Assert( !isKinematic );
            facc += force;
            // The lever arm is measured from transform.position: force (0,0,1) applied at offset
            // (1,0,0) adds torque (0,-1,0).
            var d = pos - transform.position;
            tacc += Vector3.Cross( d, force );
            IsAwake = true;
        }

        public void AddTorque( Vector3 torque )
        {
            Debug.Assert( !isKinematic );
            tacc += torque;
            IsAwake = true;
        }

        public void OnTransformParentChanged() => ODEEngine.Instance.HierarchyHasChanged();

        public void OnTransformChildrenChanged()
        {
            // Children may have added colliders, so every collider found is linked to this body
            // again.
            ODEEngine.Instance.HierarchyHasChanged();

            foreach( var c in rbAtCog.GetColliders( transform, true ) )
            {
                c.SetODERigidbody( this );
            }
        }

        public Vector3 GetPointVel( Vector3 wpos )
        {
            // Velocity of a world point on the body, v + ω × r, with r measured from
            // transform.position: ω (0,1,0) and r (1,0,0) add (0,0,-1).
            var lpos = wpos - transform.position;
            return velocities.current.linear + Vector3.Cross( velocities.current.angular, lpos );
        }

        public override ODEHasSurfaceParameters SurfaceParametersProvider
        {
            get
            {
                // Falls back to the engine's provider when no asset is set on this body.
                if( surfaceParameters != null )
                    return this;
                return ODEEngine.SafeInstance.SurfaceParametersProvider;
            }
        }

        public void Verify()
        {
            for( var i = 0; i < jointNodes.Count; ++i )
            {
                jointNodes[i].Verify();
            }

            for( var i = 0; i < contactNodes.Count; ++i )
            {
                contactNodes[i].Verify();
            }
        }

        /// <summary>
        /// Holds the mass and finds and positions the colliders; Awake calls MoveComponents on it,
        /// and InitAfterResetScales sums masses through it.
        /// </summary>
        [Tooltip( "Rigidbody repositioned at centre of gravity for convenience" )]
        public RigidbodyAtCogOde rbAtCog = new RigidbodyAtCogOde();

        internal readonly List<ODEJoint.JointNode> jointNodes = new List<ODEJoint.JointNode>();
        internal readonly List<ODEJoint.JointNode> contactNodes = new List<ODEJoint.JointNode>();

        /// <summary>
        /// Pose snapshot from FixedStepBegin, used as the starting point for integration and as the
        /// pose restored while asleep.
        /// </summary>
        private Vector3 previousPosition = new Vector3();
        private Quaternion previousRotation = new Quaternion();
        public ODECollisionEvent onCollision = new ODECollisionEvent();

        public Sleeping sleeping = new Sleeping();

        /// <summary>
        /// Raised on every Attach and AttachContact; Detach raises nothing.
        /// </summary>
        internal readonly UnityEvent<ODEJoint.JointNode> onJointAttached = new UnityEvent<ODEJoint.JointNode>();
        internal readonly UnityEvent<ODEJoint.JointNode> onContactAttached = new UnityEvent<ODEJoint.JointNode>();

        internal void Attach( ODEJoint.JointNode node )
        {
            jointNodes.Add( node );
            onJointAttached.Invoke( node );
        }

        internal void Detach( ODEJoint.JointNode node ) => jointNodes.Remove( node );

        internal void AttachContact( ODEJoint.JointNode node )
        {
            contactNodes.Add( node );
            onContactAttached.Invoke( node );
        }

        /// <summary>
        /// layerAwake follows the object's layer whenever the object is not on the sleeping layer.
        /// </summary>
        public void OnValidate()
        {
            OnTimeValidate();

            // Make sure the layerAwake is correctly assigned, it should not be ODELayerManager.LayerSleeping.
            if( gameObject.layer != ODELayerManager.LayerSleeping )
                layerAwake = gameObject.layer;
            else
                Debug.Assert( layerAwake != ODELayerManager.LayerSleeping,
                    "Wrong value for layerAwake, it should not be ODEEngine.LayerSleeping." );
        }

        public void OnTimeValidate()
        {
            OkayLogger.LogVerbose( OkayLogger.LogType.OnTimeValidate, nameof( ODERigidbody ), this );
            // Forwards validation to the surface parameters asset when one is set.
            if( surfaceParameters != null )
                surfaceParameters.OnTimeValidate();
        }

        public bool IsSleeping() => isSleeping;

        /// <summary>
        /// Recomputes mass from rbAtCog after scales are reset; GetInitAfterResetScalesOrder
        /// reports 30 for ordering among such components.
        /// </summary>
        public void InitAfterResetScales() => SetMass();

        public int GetInitAfterResetScalesOrder() => 30;

        public ODEContactPool ContactPool => _contactPool;

        /// <summary>
        /// Set in Awake from this object or from the engine.
        /// </summary>
        private ODEContactPool _contactPool;

        /// <summary>Call at the beginning of each fixed time step. Also used to tag each body in contact with other bodies.</summary>
        public void FixedStepBegin()
        {
            // Snapshot read by FixedStepEnd; tag returns to 0 so the body can be tagged again
            // during the step.
            previousPosition = transform.position;
            previousRotation = transform.rotation;
            tag = 0;
        }

        /// <summary>
        /// Use ODEContactPool.GetContactsCount(ODERigidbody) instead.
        /// </summary>
        internal int GetContactsCount() => _contactPool.GetContactsCount( this );

        /// <summary>
        /// Optional component to enable finite rotation integration.
        /// If not present, the faster integration for infinitesimal rotations will be used.
        /// </summary>
        private ODEFiniteRotation finiteRotationComponent;
    }
}
