/*
 * Runs the physics step once per fixed update, after the other scripts' FixedUpdate. It first
 * applies pending scale resets and initialisations, then lets the contact pools, bodies and joints
 * begin the step. Collider pairs buffered by RegisterCollision become pooled collisions. Their
 * contacts are generated either at once or by jobs that are completed before islands are built.
 * Islands come from a depth-first walk that uses each body's tag and each joint's processed flag
 * as visited marks, so these must read zero and false when the walk starts. The islands are then
 * executed, completed and ended in three separate passes.
 */
using System.Collections.Generic;
using System.Linq;
using Okay.Colliders;
using Okay.Joints;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Okay
{
    /// <summary>
    /// The engine: every ODE body, collider, joint and contact pool registers here. Each fixed step,
    /// after the other scripts' FixedUpdate, it turns the collider pairs reported by the trigger
    /// pass into contacts, builds the islands of bodies linked by joints and contacts, solves them
    /// with QuickStep and integrates the bodies.
    /// </summary>
    [DefaultExecutionOrder(10000)]
    [RequireComponent(typeof(ODEContactPool))]
    public class ODEEngine : ODEEngine_Singleton<ODEEngine>, IHasTimeValidation
    {
        /// <summary>
        /// Static, and true only while the island job handles are being completed.
        /// </summary>
        public static bool s_processingIslands;

        public Vector3 gravity = new Vector3(0, -9.81f, 0);

        [Tooltip("Contacts are made between bodies connected by a joint")]
        public bool collisionBetweenConnectedBodies;

        [Tooltip("Solve islands in jobs")]
        public bool multiThreading;

        [Tooltip("QuickStep iterations per step")]
        public int numIterations = 20;

        /// <summary>
        /// Reset to 0 at the start of every step.
        /// </summary>
        [OkayReadOnly]
        public int numContacts;

        /// <summary>
        /// True from after InitPending until the end of FixedUpdate, so the initialisations run
        /// while it is still false.
        /// </summary>
        public bool IsFixedUpdating { get; private set; }

        /// <summary>
        /// Sorted with the bodies' own comparison, and only when _hierarchyHasChanged is set. This
        /// order drives the begin and end calls and the order in which islands start.
        /// </summary>
        public readonly List<ODERigidbody> rigidbodies = new List<ODERigidbody>();
        public readonly HashSet<ODECollider> collidersSet = new HashSet<ODECollider>();
        readonly List<ODEJoint> _joints = new List<ODEJoint>();
        readonly List<ODEContactPool> _contactPools = new List<ODEContactPool>();
        readonly List<ODEResetScale> _pendingResetScales = new List<ODEResetScale>();
        readonly List<IAfterResetScales> _pendingInits = new List<IAfterResetScales>();
        bool _hierarchyHasChanged;

        // Pairs reported by the trigger pass since the last step, each once.
        readonly List<(ODECollider, ODECollider)> _pairs = new List<(ODECollider, ODECollider)>();
        /// <summary>
        /// Holds the two instance IDs with the smaller first, so a pair reported as (A, B) and
        /// again as (B, A) is buffered only once, in the order of its first report.
        /// </summary>
        readonly HashSet<(int, int)> _pairKeys = new HashSet<(int, int)>();

        readonly List<ODECollision> _collisions = new List<ODECollision>();
        /// <summary>
        /// Counts the pooled collisions handed out this step. It is reset at the end of
        /// FixedUpdate, so the same objects are reused in the next step.
        /// </summary>
        int _collisionsUsed;

        readonly List<QuickStep.Island> _islands = new List<QuickStep.Island>();
        int _islandsUsed;
        readonly Stack<ODERigidbody> _stack = new Stack<ODERigidbody>();

        /// <summary>
        /// A persistent native list, disposed in OnDestroy. The handles stored here are completed
        /// in Collide before the collisions in fixedUpdate_collisions are read.
        /// </summary>
        public NativeList<JobHandle> fixedUpdate_jobHandles = new NativeList<JobHandle>(Allocator.Persistent);
        public readonly List<ODECollision> fixedUpdate_collisions = new List<ODECollision>();
        /// <summary>
        /// Sums the weights of the jobs scheduled since the last batch flush.
        /// </summary>
        float _scheduledJobs;

        protected override void Awake()
        {
            base.Awake();
            OnTimeValidate();
        }

        /// <summary>The default surface parameters follow the fixed step, as the colliders' do.</summary>
        public void OnTimeValidate()
        {
            if (surfaceParameters)
                surfaceParameters.OnTimeValidate();
        }

        public void RegisterRigidbody(ODERigidbody rb)
        {
            // The Contains check lets a body register twice without being listed twice. The flag
            // forces a re-sort in the next step.
            if (!rigidbodies.Contains(rb))
                rigidbodies.Add(rb);
            _hierarchyHasChanged = true;
            AddPending(rb);
        }

        public void UnregisterRigidbody(ODERigidbody rb)
        {
            // Removing a body does not set the flag, since removal keeps the remaining list
            // sorted. Taking it out of the pending inits means a body removed before the next step
            // is never initialised.
            rigidbodies.Remove(rb);
            _pendingInits.Remove(rb);
        }

        public void HierarchyHasChanged() => _hierarchyHasChanged = true;

        public void RegisterJoint(ODEJoint joint)
        {
            if (!_joints.Contains(joint))
                _joints.Add(joint);
            // Only joints that implement IAfterResetScales are queued for initialisation.
            if (joint is IAfterResetScales init)
                AddPending(init);
        }

        public void UnregisterJoint(ODEJoint joint)
        {
            _joints.Remove(joint);
            if (joint is IAfterResetScales init)
                _pendingInits.Remove(init);
        }

        public void RegisterCollider(ODECollider collider)
        {
            // HashSet.Add returns false for a duplicate, so a collider that registers again is not
            // queued again.
            if (collidersSet.Add(collider))
                AddPending(collider);
        }

        public void UnregisterCollider(ODECollider collider)
        {
            collidersSet.Remove(collider);
            _pendingInits.Remove(collider);
        }

        public void RegisterContactPool(ODEContactPool pool)
        {
            if (!_contactPools.Contains(pool))
                _contactPools.Add(pool);
        }

        public void UnregisterContactPool(ODEContactPool pool) => _contactPools.Remove(pool);

        public void RegisterResetScale(ODEResetScale resetScale)
        {
            if (!_pendingResetScales.Contains(resetScale))
                _pendingResetScales.Add(resetScale);
        }

        public void UnregisterResetScale(ODEResetScale resetScale)
        {
            _pendingResetScales.Remove(resetScale);
        }

        public void Register(IAfterResetScales init) => AddPending(init);

        public void Unregister(IAfterResetScales init) => _pendingInits.Remove(init);

        void AddPending(IAfterResetScales init)
        {
            if (!_pendingInits.Contains(init))
                _pendingInits.Add(init);
        }

        /// <summary>Buffers the pair for the next step; each unordered pair once.</summary>
        public void RegisterCollision(ODECollider c0, ODECollider c1)
        {
            int id0 = c0.GetInstanceID(), id1 = c1.GetInstanceID();
            // For example, IDs 12 and -40 give the key (-40, 12) whichever order they arrive in.
            if (_pairKeys.Add(id0 < id1 ? (id0, id1) : (id1, id0)))
                _pairs.Add((c0, c1));
        }

        /// <summary>A pooled, cleared collision, valid until the end of the next step.</summary>
        public ODECollision GetNextCollision()
        {
            // The pool grows by one only when every collision in it is in use, and each new
            // collision gets its own surface parameters instance.
            if (_collisionsUsed == _collisions.Count)
                _collisions.Add(new ODECollision { surfaceParameters = ScriptableObject.CreateInstance<ODESurfaceParameters>() });
            var collision = _collisions[_collisionsUsed++];
            // A reused collision still holds the data of an earlier step, so it is cleared before
            // it is handed out.
            collision.Clear();
            return collision;
        }

        public ODECollision GetNextCollision(ODECollider c0, ODECollider c1, bool immediate)
        {
            var collision = GetNextCollision();
            collision.Set(c0, c1, immediate);
            return collision;
        }

        public void OneJobScheduled(float weight)
        {
            // Scheduled jobs are kicked off in batches rather than one by one.
            _scheduledJobs += weight;
            // For example, four jobs of weight 0.25 flush on the fourth call, and a single job of
            // weight 1 flushes at once. The remainder is not carried over: 0.6 plus 0.6 flushes
            // and then resets to 0.
            if (_scheduledJobs >= 1)
            {
                JobHandle.ScheduleBatchedJobs();
                _scheduledJobs = 0;
            }
        }

        /// <summary>
        /// Applies the scales of new ODEResetScales, parents first, then initialises what was
        /// registered since the last step, in GetInitAfterResetScalesOrder order.
        /// </summary>
        void InitPending()
        {
            if (_pendingResetScales.Count > 0)
            {
                // Works on a copy and clears the list first, so a reset scale registered during
                // this pass waits for the next step.
                var resetScales = new List<ODEResetScale>(_pendingResetScales);
                _pendingResetScales.Clear();
                foreach (var r in resetScales)
                    r.SetDepthInHierarchy(r.transform.GetDepthInHierarchy());
                resetScales.Sort();
                foreach (var r in resetScales)
                    r.SaveTransform();
                foreach (var r in resetScales)
                    r.ApplyScale();
            }
            // Repeats while initialisations register new ones. The copy lets them be added during
            // the pass, and OrderBy is stable, so inits of equal order keep the order in which
            // they registered.
            while (_pendingInits.Count > 0)
            {
                var inits = new List<IAfterResetScales>(_pendingInits);
                _pendingInits.Clear();
                foreach (var init in inits.OrderBy(i => i.GetInitAfterResetScalesOrder()))
                    init.InitAfterResetScales();
            }
        }

        void FixedUpdate()
        {
            InitPending();

            IsFixedUpdating = true;
            numContacts = 0;
            if (_hierarchyHasChanged)
            {
                rigidbodies.Sort();
                _hierarchyHasChanged = false;
            }
            foreach (var pool in _contactPools)
                pool.FixedStepBegin();
            foreach (var rb in rigidbodies)
                rb.FixedStepBegin();
            foreach (var joint in _joints)
                joint.FixedStepBegin();

            // Contacts are generated before sleeping is handled and before islands are built, so
            // the new contacts link bodies in this step.
            Collide();

            // A body that falls asleep here starts no island of its own, but a neighbour's walk
            // can still wake it.
            foreach (var rb in rigidbodies)
                if (rb.IsAwake && !rb.isKinematic)
                    rb.HandleSleeping();

            BuildIslands();
            // Every island is executed first, then every handle is completed, and only then is
            // every island ended. Any jobs the islands schedule can therefore run side by side,
            // and no End runs before all of them have finished.
            for (int i = 0; i < _islandsUsed; i++)
                _islands[i].Execute(this);
            s_processingIslands = true;
            for (int i = 0; i < _islandsUsed; i++)
                _islands[i].jobHandle.Complete();
            s_processingIslands = false;
            for (int i = 0; i < _islandsUsed; i++)
                _islands[i].End();

            foreach (var rb in rigidbodies)
            {
                // Kinematic bodies are not integrated, but their contact list is cleared so that
                // it does not carry into the next step.
                if (!rb.isKinematic)
                    rb.FixedStepEnd();
                else
                    rb.contactNodes.Clear();
            }
            foreach (var pool in _contactPools)
                pool.Trim();
            _collisionsUsed = 0;
            IsFixedUpdating = false;
        }

        void Collide()
        {
            foreach (var (c0, c1) in _pairs)
            {
                // A collider may have been disabled or destroyed since the pair was reported.
                if (!c0 || !c1 || !c0.isActiveAndEnabled || !c1.isActiveAndEnabled)
                    continue;
                var collision = GetNextCollision(c0, c1, false);
                // Contacts produced here are handed on at once. Collisions handled by jobs are
                // processed after CompleteAll below.
                if (collision.GenerateContactGeoms() > 0)
                    collision.OnContactGeomsGenerated(this);
            }
            // All job handles are completed together before their collisions' contact geoms are
            // read. Both lists are then cleared so that the next step starts empty.
            JobHandle.CompleteAll(fixedUpdate_jobHandles.AsArray());
            foreach (var collision in fixedUpdate_collisions)
                if (collision.contactGeoms.Count > 0)
                    collision.OnContactGeomsGenerated(this);
            fixedUpdate_jobHandles.Clear();
            fixedUpdate_collisions.Clear();
            // The pairs and their keys are cleared together so that they stay in step. Pairs
            // reported after this point belong to the next step.
            _pairs.Clear();
            _pairKeys.Clear();
        }

        /// <summary>
        /// From each awake body not yet in an island, walks its joints and contacts to the bodies
        /// they reach, waking them; every awake body gets an island, even alone. Kinematic bodies
        /// are not moved, so the joints and contacts that reach them are left out.
        /// </summary>
        void BuildIslands()
        {
            _islandsUsed = 0;
            foreach (var start in rigidbodies)
            {
                // A non-zero tag means the body already belongs to an island this step. Kinematic
                // and sleeping bodies never start an island.
                if (start.tag != 0 || start.isKinematic || !start.IsAwake)
                    continue;
                if (_islandsUsed == _islands.Count)
                    _islands.Add(new QuickStep.Island());
                var island = _islands[_islandsUsed++];
                // The iteration count is copied every step, so a change in the inspector takes
                // effect in the next step.
                island.qs.numIterations = numIterations;
                island.p.body.Clear();
                island.p.joint.Clear();
                island.p.jointFeedbacks.Clear();

                // The tag is set before the body is pushed, so a body reached twice is pushed only
                // once.
                start.tag = 1;
                _stack.Push(start);
                while (_stack.Count > 0)
                {
                    var b = _stack.Pop();
                    island.p.body.Add(b);
                    AddJoints(island, b.jointNodes);
                    AddJoints(island, b.contactNodes);
                }
            }
        }

        void AddJoints(QuickStep.Island island, List<ODEJoint.JointNode> nodes)
        {
            foreach (var node in nodes)
            {
                var joint = node.joint;
                // A joint appears in the node lists of both its bodies, and the processed flag
                // keeps it from being added to an island twice.
                if (joint.processed)
                    continue;
                // A node without a body has no other end to walk to, so other stays null.
                var other = node.bodyIsSet ? node.body : null;
                // A joint or contact that reaches a kinematic body is skipped without being marked
                // as processed.
                if (other && other.isKinematic)
                    continue;
                joint.processed = true;
                island.p.joint.Add(joint);
                if (other && other.tag == 0)
                {
                    other.tag = 1;
                    // A sleeping body reached through a joint or contact is woken so that it is
                    // solved in this island.
                    other.SetIsAwake(true, false);
                    _stack.Push(other);
                }
            }
        }

        void OnDestroy()
        {
            // Outstanding jobs are completed before the islands and collisions they may use are
            // disposed.
            JobHandle.CompleteAll(fixedUpdate_jobHandles.AsArray());
            foreach (var island in _islands)
                island.Dispose();
            _islands.Clear();
            foreach (var collision in _collisions)
                collision.Dispose();
            _collisions.Clear();
            if (fixedUpdate_jobHandles.IsCreated)
                fixedUpdate_jobHandles.Dispose();
        }
    }
}
