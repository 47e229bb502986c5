/*
 * Wraps a Unity box, sphere or capsule collider so that Unity's trigger callbacks act only as a
 * broad phase, while detailed contacts come from the ODEEngine side. Awake forces the Unity
 * collider to be a disabled trigger, makes any Unity Rigidbody kinematic and caches the nearest
 * ODERigidbody up the hierarchy. OnEnable turns the Unity collider back on and registers with the
 * engine, and OnDisable undoes both. Each trigger callback filters the other collider by body,
 * layer and connection before registering the pair with the engine. Subclasses set typeName and
 * return a Collide delegate for the pairs they can handle, and surface parameters fall back from
 * this collider to its body and then to the engine.
 */
using UnityEngine;

namespace Okay.Colliders
{
    /// <summary>
    /// ODE Collider is similar to Unity collider. ODECollider is used to generate detailed collision informations that will be used by the ODEEngine.
    /// It requires a UnityEngine Collider (and UnityEngine Rigidbody if collider is moving).
    /// These  are used for first pass collision detection, to detect that two GameObjects are potentially colliding.
    /// It will automatically set the UnityEngine Collider to trigger and the UnityEngine Rigidbody to kinematics.
    /// ODECollider uses parameters(size, radius) from the UnityEngine Collider.
    /// </summary>

    [RequireComponent(typeof(Collider))]
    [HelpURL("https://docs.example/documentation/")]
    public abstract class ODECollider : ODEHasSurfaceParameters, IHasUserGuideText, IHasTimeValidation, IAfterResetScales
    {
        /// <summary>
        /// Subclasses extend this by appending to the base text rather than replacing it.
        /// </summary>
        public virtual string GetUserGuideText()
        {
            return "<b>ODE Collider</b> is similar to UnityEngine Collider. This is used to generate detailed collision information.\n\nIt requires a UnityEngine Collider (and UnityEngine Rigidbody if collider is moving).\nThese are used for first pass collision detection, to detect that two GameObjects are potentially colliding.\n\nIt will automatically set the UnityEngine Collider to trigger and the UnityEngine Rigidbody to kinematics.\n\n<b>ODE Collider</b> will take parameters(size, radius) from the UnityEngine Collider.";
        }

        [Tooltip("Friction direction 2, used when generating contacts if set.")]
        public AxisDescription frictionDirection2;

        /// <summary>
        /// Null means the collider is static; Awake, OnValidate, OnTransformParentChanged and
        /// SetODERigidbody refresh it.
        /// </summary>
        internal ODERigidbody odeRigidbody; // attached rigid body if any, must be in parent hierarchy
        internal int colliderId = -1;

        /// <summary>
        /// Sets the body directly instead of searching the hierarchy, then asserts that having an
        /// ODERigidbody matches having a Unity Rigidbody on this same object before copying the
        /// body's layer.
        /// </summary>
        internal void SetODERigidbody(ODERigidbody rb)
        {
            odeRigidbody = rb;

            var componentRb = gameObject.GetComponent<Rigidbody>();

            Debug.AssertFormat(
                (odeRigidbody != null) == (componentRb != null),
                "{0} odeRigidbody is {1}null but body is {2}null",
                gameObject.name,
                odeRigidbody ? "not " : "",
                componentRb ? "not " : ""
            );

            UpdateLayer();
        }

        public string typeName { get; protected set; }
        /// <summary>
        /// Looked up with GetComponent on every access; Awake asserts it exists and is a box,
        /// sphere or capsule.
        /// </summary>
        protected Collider Collider => gameObject.GetComponent<Collider>();
        internal ODETrigger OdeTrigger => gameObject.GetComponent<ODETrigger>();

        public virtual void Awake()
        {
            OnlyOneInstance.Check(this);

            Debug.Assert(Collider, this);
            Debug.Assert(Collider is BoxCollider || Collider is SphereCollider || Collider is CapsuleCollider, this);

            // As a trigger, Unity reports overlaps without resolving them itself; it stays
            // disabled until OnEnable so no overlap is reported before registration with the
            // engine.
            Collider.isTrigger = true;
            Collider.enabled = false;

            var componentRb = gameObject.GetComponent<Rigidbody>();
            if (componentRb)
            {
                // Kinematic, so Unity's own simulation does not move the body.
                componentRb.isKinematic = true;
            }

            // The collider takes the body's layer, so Unity's layer collision matrix treats it
            // like the body.
            odeRigidbody = GetODERigidbody();
            UpdateLayer();

            typeName = "ODECollider";

            OnTimeValidate();
        }

        /// <summary>
        /// Repeats the body pairing check once every Awake has run.
        /// </summary>
        private void Start()
        {
            var componentRb = gameObject.GetComponent<Rigidbody>();

            Debug.AssertFormat(
                (odeRigidbody != null) == (componentRb != null),
                "{0} odeRigidbody is {1}null but body is {2}null",
                gameObject.name,
                odeRigidbody ? "not " : "",
                componentRb ? "not " : ""
            );
        }

        /// <summary>
        /// A collider without a body keeps its own layer.
        /// </summary>
        private void UpdateLayer()
        {
            if (odeRigidbody != null)
            {
                gameObject.layer = odeRigidbody.gameObject.layer;
            }
        }

        public virtual void OnEnable()
        {
            Collider.enabled = true;

            // Registration needs the engine, so enabling before it exists fails the assertion.
            Debug.Assert(ODEEngine.Exists);
            ODEEngine.Instance.RegisterCollider(this);
        }

        public virtual void OnDisable()
        {
            // Both checks let disabling proceed when the Unity collider or the engine is already
            // gone, for example during teardown.
            if (Collider) Collider.enabled = false;

            if (ODEEngine.Exists)
            {
                ODEEngine.Instance.UnregisterCollider(this);
            }
        }

        /// <summary>
        /// Toggling enabled makes Unity call OnDisable then OnEnable, which unregisters and
        /// registers the collider again.
        /// </summary>
        public void ForceRegistration()
        {
            enabled = false;
            enabled = true;
        }

        /// <summary>
        /// The pair is accepted only when the two bodies differ, so two colliders on one body or
        /// two static colliders are skipped; when both have bodies their awake layers must not be
        /// ignored by Unity's layer matrix; and connected bodies pass only if the engine allows
        /// collisions between them.
        /// </summary>
        void RegisterCollision(Collider otherCollider)
        {
            OkayLogger.LogVerbose(OkayLogger.LogType.Contacts, "ODECollider RegisterCollision", this);

            var otherODECollider = otherCollider.gameObject.GetComponent<ODECollider>();

            if (otherODECollider != null && otherODECollider.enabled)
            {
                ODERigidbody b1 = odeRigidbody;
                ODERigidbody b2 = otherODECollider.odeRigidbody;

                if (b1 != b2 && ( !b1 || !b2 || !Physics.GetIgnoreLayerCollision(b1.layerAwake, b2.layerAwake))
                    && (ODEEngine.Instance.collisionBetweenConnectedBodies || !ODERigidbody.AreConnected(b1, b2)))
                {
                    ODEEngine.Instance.RegisterCollision(this, otherODECollider);
                }
            }
        }

        public virtual void OnTriggerEnter(Collider otherCollider)
        {
            if (enabled)
            {
                RegisterCollision(otherCollider);
            }
        }

        /// <summary>
        /// OnTriggerStay runs on every physics step while the overlap lasts, so the pair is
        /// registered again on each of those steps.
        /// </summary>
        public virtual void OnTriggerStay(Collider otherCollider)
        {
            if (enabled)
            {
                RegisterCollision(otherCollider);
            }
        }

        /// <summary>
        /// Walks from this transform up to the root and returns the first ODERigidbody found, so
        /// the nearest body wins; returns null when none exists.
        /// </summary>
        private ODERigidbody GetODERigidbody()
        {
            Transform current = transform;

            do
            {
                var rb = current.gameObject.GetComponent<ODERigidbody>();
                if (rb)
                {
                    return rb;
                }

                current = current.parent;
            }
            while (current);

            return null;
        }

        private string DebugName
        {
            get
            {
                return "" + GetType() + " " + gameObject.name + ": ";
            }
        }

        /// <summary>
        /// Fills the contact list for the pair and returns how many contacts it added.
        /// </summary>
        public delegate int Collide(ODECollider col1, ODECollider col2, ODEContactGeomList contactGeoms);

        /// <summary>
        /// Null means this type has no narrow-phase test against the other collider; subclasses
        /// override this and choose by the other's typeName.
        /// </summary>
        public virtual Collide CollideDelegate(ODECollider other)
        {
            return null;
        }

        /// <summary>
        /// Reparenting can move the collider under a different body, so the body and its layer are
        /// looked up again.
        /// </summary>
        public void OnTransformParentChanged()
        {
            odeRigidbody = GetODERigidbody();

            UpdateLayer();
        }

        public virtual Bounds GetBounds(Matrix4x4 worldToTriMesh, Vector3 inverseWorldScale)
        {
            Bounds bounds = Collider.bounds;

            // Diameter of the sphere containing the collider
            float aSphereDiameter = bounds.extents.magnitude / transform.lossyScale.x;

            Matrix4x4 localToTriMesh = worldToTriMesh * transform.localToWorldMatrix;

            bounds = new Bounds(localToTriMesh.MultiplyPoint(Vector3.zero), new Vector3(aSphereDiameter, aSphereDiameter, aSphereDiameter));

            // Center and extents are then scaled per axis by inverseWorldScale.
            bounds.center = Vector3.Scale(bounds.center, inverseWorldScale);
            bounds.extents = Vector3.Scale(bounds.extents, inverseWorldScale);

            return bounds;
        }

        public Plane GetPlane()
        {
            // Unity's Plane takes a distance d of -dot(normal, point), so the transform position
            // lies on the plane and up is its normal.
            return new Plane(transform.up, -Vector3.Dot(transform.up, transform.position));
        }

        public override ODEHasSurfaceParameters SurfaceParametersProvider
        {
            get
            {
                // Lookup order: this collider's own parameters, then its body's provider, then the
                // engine's.
                if (surfaceParameters != null)
                {
                    return this;
                }
                else if (odeRigidbody != null)
                {
                    return odeRigidbody.SurfaceParametersProvider;
                }
                return ODEEngine.SafeInstance.SurfaceParametersProvider;
            }
        }

        public virtual void OnValidate()
        {
            OnTimeValidate();

            // Editor changes can reparent the object, so the body is searched again.
            odeRigidbody = GetODERigidbody();
        }

        public void OnTimeValidate()
        {
            OkayLogger.LogVerbose(OkayLogger.LogType.OnTimeValidate, "ODECollider", this);

            // Only forwards validation when surface parameters are assigned.
            if (surfaceParameters)
            {
                surfaceParameters.OnTimeValidate();
            }
        }

        /// <summary>
        /// Assumes a BoxCollider and uses its local size: density mode calls SetBox, final-mass
        /// mode calls SetBoxTotal, and any other mode leaves the mass unchanged.
        /// </summary>
        public virtual void SetMass(MassBehaviourODE massBehaviour)
        {
            BoxCollider col = Collider as BoxCollider;

            Debug.Assert(col, this);

            switch (massBehaviour.computeMode)
            {
                case MassBehaviourBase.ComputeMode.ValueIsDensity:
                    massBehaviour.mass.SetBox(massBehaviour.value, col.size);
                    break;

                case MassBehaviourBase.ComputeMode.ValueIsFinalMass:
                    massBehaviour.mass.SetBoxTotal(massBehaviour.value, col.size);
                    break;

                default:
                    break;
            }
        }

        public virtual void InitAfterResetScales()
        {
        }

        public int GetInitAfterResetScalesOrder()
        {
            return 10;
        }
    }
}
