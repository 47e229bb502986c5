/*
 * Solves the velocity constraints of one island of bodies and joints per fixed step with a
 * projected successive over-relaxation loop. Island.Execute loads body masses and velocities and
 * each joint's constraint rows into native lists and builds the right-hand side. It then runs
 * Island_Job, either scheduled on a worker or inline. The job iterates the row multipliers and
 * adds the resulting constraint accelerations to body velocities. Island.End must run after the
 * job has finished: it copies velocities back, fills joint feedback and integrates external force
 * and torque. The static helpers all work on raw pointers into the job's lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using Unity.Mathematics;
using Unity.Burst;
using Unity.Jobs;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Okay.Joints;

// Should be used only by ODEEngine

namespace Okay
{
    public static class QuickStep
    {
        /// <summary>
        /// Computes, for each row, J·tmp1 over both bodies and stores it in RHS. RHS is separate
        /// from rhs, which Execute derives from it. A negative b2 means the row has no second body,
        /// so that half is skipped.
        /// </summary>
        unsafe static void multiply_J(int m, ODEJoint.Constraint* J,
            BodyInfo* binfo)
        {

            for (int i = 0; i < m; i++)
            {
                int b1 = J[i].b1;
                int b2 = J[i].b2;
                float sum = 0;
                sum += Vector3.Dot(J[i].J1l, binfo[b1].tmp1l) +
                    Vector3.Dot(J[i].J1a, binfo[b1].tmp1a);
                if (b2 >= 0)
                {
                    sum += Vector3.Dot(J[i].J2l, binfo[b2].tmp1l) +
                        Vector3.Dot(J[i].J2a, binfo[b2].tmp1a);
                }
                J[i].RHS = sum;
            }
        }



        /// <summary>
        /// Precomputes M⁻¹Jᵀ for each row: the linear halves are scaled by the body's inverse mass
        /// and the angular halves by its world inverse inertia. A change in lambda is multiplied by
        /// these vectors to change the bodies' accelerations.
        /// </summary>
        unsafe static void compute_invM_JT(int m, ODEJoint.Constraint* J,
            BodyInfo* binfo)
        {
            for (int i = 0; i < m; i++)
            {
                int b1 = J[i].b1;
                int b2 = J[i].b2;
                J[i].iMJ.J1l = binfo[b1].invMass * J[i].J1l;
                J[i].iMJ.J1a = math.mul(binfo[b1].invI, J[i].J1a);
                if (b2 >= 0)
                {
                    J[i].iMJ.J2l = binfo[b2].invMass * J[i].J2l;
                    J[i].iMJ.J2a = math.mul(binfo[b2].invI, J[i].J2a);
                }
            }
        }



        /// <summary>
        /// Rebuilds every body's constraint acceleration from scratch as the sum of M⁻¹Jᵀ·lambda
        /// over all rows. Zeroing comes first because rows only add their share.
        /// </summary>
        unsafe static void multiply_invM_JT(int m, ODEJoint.Constraint* J, int nb,
            BodyInfo* binfo)
        {
            for (int i = 0; i < nb; i++)
            {
                binfo[i].cforcel = Vector3.zero;
                binfo[i].cforcea = Vector3.zero;
            }

            // add in joint constraint force
            for (int i = 0; i < m; i++)
            {
                int b1 = J[i].b1;
                int b2 = J[i].b2;
                float k = J[i].lambda;

                binfo[b1].cforcel = binfo[b1].cforcel + (J[i].iMJ.J1l * k);
                binfo[b1].cforcea = binfo[b1].cforcea + (J[i].iMJ.J1a * k);

                if (b2 >= 0)
                {
                    binfo[b2].cforcel = binfo[b2].cforcel + (J[i].iMJ.J2l * k);
                    binfo[b2].cforcea = binfo[b2].cforcea + (J[i].iMJ.J2a * k);
                }
            }
        }


        /// <summary>
        /// Each sweep visits the rows in a shuffled order and updates one lambda at a time. The new
        /// lambda is clamped to [lo, hi], and the applied change goes straight into both bodies'
        /// cforce, so later rows in the same sweep see it.
        /// </summary>
        unsafe static void SOR_LCP_Managed(int m, ODEJoint.Constraint* J, int nb,
            BodyInfo* binfo, QuickStepParameters qs, OkayRand rand)
        {
            int numIterations = qs.numIterations;
            float w = qs.w;

            for (int i = 0; i < m; i++)
            {
                J[i].lambda *= 0.9f;
                // For rows with a findex, hi is overwritten during the sweeps, so the original
                // bound is kept in copyHi as the multiplier for the dependent limit. The Jacobian
                // is saved unscaled because it is scaled in place by Ad below.
                J[i].copyHi = J[i].hi;
                J[i].copy.J1l = J[i].J1l;
                J[i].copy.J1a = J[i].J1a;
                J[i].copy.J2l = J[i].J2l;
                J[i].copy.J2a = J[i].J2a;
            }

            // cforce must match the starting lambdas before the sweeps, since each row only adds
            // its lambda change.
            compute_invM_JT(m, J, binfo);
            multiply_invM_JT(m, J, nb, binfo);


            for (int i = 0; i < m; i++)
            {
                float sum = 0;
                sum += Vector3.Dot(J[i].iMJ.J1l, J[i].J1l) + Vector3.Dot(J[i].iMJ.J1a, J[i].J1a);
                if (J[i].b2 >= 0)
                {
                    sum += Vector3.Dot(J[i].iMJ.J2l, J[i].J2l) + Vector3.Dot(J[i].iMJ.J2a, J[i].J2a);
                }
                // sum is the row's diagonal entry J·M⁻¹·Jᵀ, so Ad is the relaxed inverse diagonal.
                // For example, w 1.3, sum 2 and cfm 0.6 give Ad 0.5.
                J[i].Ad = w / (sum + J[i].cfm);
            }

            // scale CFM
            for (int i = 0; i < m; i++)
            {
                // Pre-multiplying the Jacobian and rhs by Ad lets each lambda step be computed
                // without a division. Ad then holds Ad·cfm, the regularisation term subtracted in
                // each sweep. For example, Ad 0.5 with cfm 0.6 becomes 0.3.
                float _d = J[i].Ad;
                J[i].J1l *= _d;
                J[i].J1a *= _d;
                J[i].J2l *= _d;
                J[i].J2a *= _d;
                J[i].rhs *= _d;
                J[i].Ad = _d * J[i].cfm;
            }

            // Puts the independent rows (findex < 0) first so that their lambda is updated before
            // the friction rows that depend on them. The reshuffle below undoes this ordering
            // before the first iteration.
            int order = 0;
            for (int i = 0; i < m; i++)
            {
                if (J[i].findex < 0)
                {
                    // The order fields form a permutation of row indices spread over the row
                    // slots: J[k].order is the k-th row to visit, not a property of row k.
                    J[order++].order = i;
                }
            }
            for (int i = 0; i < m; i++)
            {
                if (J[i].findex >= 0)
                {
                    J[order++].order = i;
                }
            }
            Debug.Assert(order == m);

            for (int i = 0; i < numIterations; i++)
            {
                // (i & 7) == 0 holds on iterations 0, 8, 16 and so on. Each time, the order
                // entries are shuffled in place by swapping slot j with a slot drawn from rand
                // between 0 and j.
                if ((i & 7) == 0)
                {
                    for (int j = 1; j < m; j++)
                    {
                        int tmp = J[j].order;
                        int swapi = rand.Next(0, j + 1);
                        J[j].order = J[swapi].order;
                        J[swapi].order = tmp;
                    }
                }


                for (int j = 0; j < m; j++)
                {
                    int index = J[j].order;
                    // handle dependent limits but not for separate ones (findex < 0)
                    if (J[index].findex >= 0)
                    {
                        // A dependent row gets a symmetric bound proportional to the current
                        // lambda of the row it depends on. For example, copyHi 0.5 and a lambda of
                        // 4 give lo -2 and hi 2. findex was already turned into a global row index
                        // in Execute.
                        J[index].hi = Mathf.Abs(J[index].copyHi * J[J[index].findex].lambda);
                        J[index].lo = -J[index].hi;
                    }

                    int b1 = J[index].b1;
                    int b2 = J[index].b2;

                    float rhs;
                    // rhs becomes the lambda increment: the scaled rhs, minus the scaled cfm term
                    // times lambda, minus the scaled Jacobian dotted with the bodies' current
                    // constraint accelerations.
                    rhs = J[index].rhs - J[index].lambda * J[index].Ad;
                    rhs -= Vector3.Dot(binfo[b1].cforcel, J[index].J1l) + Vector3.Dot(binfo[b1].cforcea, J[index].J1a);
                    if (b2 >= 0)
                    {
                        rhs -= Vector3.Dot(binfo[b2].cforcel, J[index].J2l) + Vector3.Dot(binfo[b2].cforcea, J[index].J2a);
                    }

                    float hi;
                    float lo;
                    float newLambda;
                    hi = J[index].hi;
                    lo = J[index].lo;
                    newLambda = J[index].lambda + rhs;
                    J[index].unclampedLambda = newLambda;
                    // When clamping, rhs is reset to the step actually taken, so cforce receives
                    // only the applied change. For example, lambda 1, hi 2 and newLambda 3 give
                    // rhs 1 and lambda 2.
                    if (newLambda < lo)
                    {
                        rhs = lo - J[index].lambda;
                        J[index].lambda = lo;
                        J[index].clamped = true;
                    }
                    else if (newLambda > hi)
                    {
                        rhs = hi - J[index].lambda;
                        J[index].lambda = hi;
                        J[index].clamped = true;
                    }
                    else
                    {
                        J[index].lambda = newLambda;
                        J[index].clamped = false;
                    }

                    // update cforce 
                    binfo[b1].cforcel = binfo[b1].cforcel + (rhs * J[index].iMJ.J1l);
                    binfo[b1].cforcea = binfo[b1].cforcea + (rhs * J[index].iMJ.J1a);

                    if (b2 >= 0)
                    {
                        binfo[b2].cforcel = binfo[b2].cforcel + (rhs * J[index].iMJ.J2l);
                        binfo[b2].cforcea = binfo[b2].cforcea + (rhs * J[index].iMJ.J2a);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the constraint acceleration times the step to each body's velocity. A body whose
        /// cforce vectors fail IsValid is skipped, so its velocity stays as it was.
        /// </summary>
        unsafe static void UpdateBodies(int nb, BodyInfo* binfo, float stepsize)
        {

            for (int i = 0; i < nb; i++)
            {
                if (binfo[i].cforcel.IsValid() && binfo[i].cforcea.IsValid())
                {

                    binfo[i].linearVelocity += binfo[i].cforcel * stepsize;
                    binfo[i].angularVelocity += binfo[i].cforcea * stepsize;

                    Debug.Assert(binfo[i].linearVelocity.IsValid());
                    Debug.Assert(binfo[i].angularVelocity.IsValid());
                }
            }
        }



        /// <summary>
        /// Holds the bodies and joints that Execute reads, plus the feedback objects that Execute
        /// appends and End computes.
        /// </summary>
        public struct ProcessIslandsStruct
        {
            public List<ODERigidbody> body;
            public List<ODEJoint> joint;
            public List<IJointFeedback> jointFeedbacks;
        }

        /// <summary>
        /// numIterations is the number of sweeps. w is the over-relaxation factor that multiplies
        /// each row's inverse diagonal.
        /// </summary>
        public struct QuickStepParameters
        {
            public int numIterations;
            public float w;
        }

        /// <summary>
        /// Per-body solver state. invI is the world-space inverse inertia, tmp1 is M⁻¹ times
        /// external force plus velocity divided by the step, and cforce is the accumulated
        /// constraint acceleration. The velocities are loaded in Execute, updated by the job and
        /// read back in End.
        /// </summary>
        private struct BodyInfo
        {
            internal float3x3 invI;
            internal float invMass;
            internal Vector3 tmp1l;
            internal Vector3 tmp1a;
            internal Vector3 cforcel;
            internal Vector3 cforcea;
            internal Vector3 linearVelocity;
            internal Vector3 angularVelocity;
        }

        private struct QuickStepperStruct2
        {
            // *** WILL NOT BE MULTITHREADED *** they are re-alloc
            internal List<ODEJoint> joint; // joints in the island

            // *** WILL BE MULTITHREADED ***
            internal ODEJoint.Info1[] jinfo; // [out] information gotten from joints
            /// <summary>
            /// Only allocated and grown here; the solver uses job.binfo instead.
            /// </summary>
            internal BodyInfo[] binfo;
            internal ODEJoint.Constraint[] J; // [in]
        }


        /// <summary>
        /// Holds one group of bodies and joints that is stepped together. It owns an Island_Job
        /// whose persistent native lists must be released with Dispose. Call Execute first, then
        /// End; when the job was scheduled, jobHandle must be completed before End reads the lists.
        /// </summary>
        public class Island
        {
            internal QuickStepParameters qs;

            // core field required to launch in-job quickstep
            internal ProcessIslandsStruct p;


            // other fields needed to launch in-job quickstep
            private QuickStepperStruct2 p2;

            /// <summary>
            /// Held by value, but its native lists persist across steps and only grow.
            /// </summary>
            Island_Job job;

            internal JobHandle jobHandle;



            public Island()
            {
                // Over-relaxation factor; numIterations is left at zero here.
                qs.w = 1.3f;

                // lets allocate memory cause our lists also uses it
                p.body = new List<ODERigidbody>(10);
                p.joint = new List<ODEJoint>(10);
                p.jointFeedbacks = new List<IJointFeedback>(10);

                p2.joint = new List<ODEJoint>(10);
                p2.jinfo = new ODEJoint.Info1[10];
                p2.binfo = new BodyInfo[10];
                p2.J = new ODEJoint.Constraint[10];

                job = new Island_Job();
                job.Init();
            }

            public void Dispose()
            {
                job.Dispose();
            }



            /// <summary>
            /// Yields the body names, then the joint names, each followed by a comma and a space,
            /// then a newline string. The builder is emptied between yields so the joint string
            /// does not repeat the bodies.
            /// </summary>
            public IEnumerable<string> GetString()
            {
                StringBuilder str = new StringBuilder();
                str.Append("Island: ");
                foreach (ODERigidbody _body in p.body)
                {
                    str.Append(_body.name);
                    str.Append(", ");
                }

                yield return str.ToString();
                str.Length = 0;

                foreach (ODEJoint joint in p.joint)
                {
                    str.Append(joint.name);
                    str.Append(", ");
                }
                yield return str.ToString();

                yield return "\n";
            }



            /// <summary>
            /// Builds the system for one fixed step: it tags bodies with indices, loads body data
            /// and gravity, collects the joints that have rows, lets each joint fill its rows, then
            /// computes rhs and launches the solver. With no rows (m == 0) no job runs, and End
            /// only adds the external forces to the loaded velocities.
            /// </summary>
            public unsafe void Execute(ODEEngine odeEngine)
            {
                // the bodies and joints in the islands
                List<ODERigidbody> body = p.body;
                List<ODEJoint> joint = p.joint;
                int nb = body.Count;
                int nj = joint.Count;

                // setup information

                float stepsize = Time.fixedDeltaTime;
                int m;
                int i, j;

                float stepsize1 = 1.0f / stepsize;


                // make sure body tags in the joints are set correctly
                for (j = 0; j < nb; j++)
                {
                    // tag is the body's index into binfo. It is read when b1 and b2 are set, so it
                    // must be refreshed before the rows are built.
                    body[j].tag = j;
                }

                // make a local list of all enabled joints.
                List<ODEJoint> joints = p2.joint;
                joints.Clear();

                if (p2.binfo == null || p2.binfo.Length < nb)
                    p2.binfo = new BodyInfo[nb * 2];
                // jinfo is indexed by compacted joint position and is doubled when too small: 6
                // joints with a length-5 array get a new array of length 12.
                if (p2.jinfo == null || p2.jinfo.Length < nj)
                    p2.jinfo = new ODEJoint.Info1[nj * 2];

                ODEJoint.Info1[] jinfo = p2.jinfo;


                // set the body velocity to the computed velocity.
                job.binfo.Capacity = Mathf.Max(job.binfo.Capacity, nb);
                // Capacity was just raised to at least nb, and the pointer is indexed up to nb
                // while the list's Length is left unchanged.
                BodyInfo* binfo = (BodyInfo*)NativeListUnsafeUtility.GetUnsafePtr(job.binfo);
                {
                    for (j = 0; j < nb; j++)
                    {
                        ODERigidbody b = body[j];
                        // Transforms the body-space inverse inertia into world space by placing it
                        // between localToWorldMatrix and worldToLocalMatrix, then keeps the 3x3
                        // part.
                        Matrix4x4 worldInvI = b.Mass.invI * b.transform.worldToLocalMatrix;
                        binfo[j].invI = (b.transform.localToWorldMatrix * worldInvI).GetFloat3x3();

                        binfo[j].invMass = b.Mass.invMass;
                        binfo[j].linearVelocity = b.velocities.current.linear;
                        binfo[j].angularVelocity = b.velocities.current.angular;
                    }

                    // add gravity
                    Vector3 acceleration = ODEEngine.Instance.gravity;
                    // Gravity enters facc as the force mass·g and is divided by mass again later.
                    // Bodies with noGravity get none. For example, mass 2 and gravity (0,-9.81,0)
                    // add (0,-19.62,0).
                    foreach (ODERigidbody b in body)
                    {
                        if (!b.noGravity)
                            b.facc += b.Mass.mass * acceleration;
                    }


                }

                // finding out how many constraints we have
                j = 0;
                // Joints that report zero rows are dropped. jinfo and joints are compacted
                // together so that jinfo[j] always describes joints[j], and nj becomes the number
                // kept.
                for (i = 0; i < nj; i++)
                {
                    joint[i].GetInfo1(ref jinfo[j]);
                    Debug.Assert(jinfo[j].m >= 0 && jinfo[j].m <= 6);
                    if (jinfo[j].m > 0)
                    {
                        joints.Add(joint[i]);
                        j++;
                    }
                }
                nj = j;

                Debug.Assert(joints.Count == nj);


                // Count all the constraints
                m = 0;
                // ofs is each joint's first row in J: joints with 3 and 2 rows get ofs 0 and 3,
                // and m becomes 5.
                for (j = 0; j < nj; j++)
                {
                    jinfo[j].ofs = m;
                    m += jinfo[j].m;
                }




                // if there are constraints, compute the constraint force
                if (p2.J == null || p2.J.GetLength(0) < m)
                    p2.J = new ODEJoint.Constraint[m * 2];
                job.J.Capacity = Mathf.Max(job.J.Capacity, m);
                ODEJoint.Constraint* J = (ODEJoint.Constraint*)NativeListUnsafeUtility.GetUnsafePtr(job.J);
                if (m > 0)
                {
                    // Every row starts unbounded, with no friction dependency and no differential,
                    // before its joint fills it in.
                    for (j = 0; j < m; j++)
                    {
                        J[j] = new ODEJoint.Constraint()
                        {
                            lo = -float.MaxValue,
                            hi = float.MaxValue,
                            findex = -1,
                            differentialId = -1
                        };
                    }

                    for (j = 0; j < nj; j++)
                    {
                        // Views only this joint's rows, so GetInfo2 writes directly into job.J at
                        // the joint's offset.
                        ODEArraySegment<ODEJoint.Constraint> _J = new ODEArraySegment<ODEJoint.Constraint>(J, jinfo[j].ofs, jinfo[j].m);


                        joints[j].GetInfo2(_J, out bool feedback);

                        if (feedback)
                        {
                            // Records the compacted joint position so End can find the joint's
                            // rows through jinfo.
                            joints[j].feedback.index = j;
                            p.jointFeedbacks.Add(joints[j].feedback);
                        }



                        // Joints give findex relative to their own first row; adding ofs makes it
                        // a global row index. For example, a local findex of 0 with ofs 3 becomes
                        // 3.
                        for (int k = 0; k < jinfo[j].m; k++)
                        {
                            if (J[jinfo[j].ofs + k].findex >= 0)
                            {
                                J[jinfo[j].ofs + k].findex += jinfo[j].ofs;
                            }
                        }
                    }





                    // Fill in b1 and b2 for each j constraints, used in this quickstep

                    int jstartx = 0;
                    for (j = 0; j < nj; j++)
                    {
                        // All rows of one joint get the same body indices, b1 from node1 and b2
                        // from node0, with -1 when a node has no body. Rows are walked in joint
                        // order, matching the ofs layout.
                        int id = (joints[j].node1.bodyIsSet) ? joints[j].node1.body.tag : -1;
                        int id2 = (joints[j].node0.bodyIsSet) ? joints[j].node0.body.tag : -1;

                        for (int k = 0; k < jinfo[j].m; k++)
                        {
                            J[jstartx].b1 = id;
                            J[jstartx].b2 = id2;
                            jstartx++;
                        }
                    }
                    Debug.Assert(jstartx == m);

                    {
                        for (j = 0; j < nb; j++)
                        {
                            ODERigidbody b = body[j];
                            float invMass = b.Mass.invMass;

                            // tmp1 is the external acceleration plus velocity divided by the step.
                            // Multiplied by J, it gives the constraint-space rate the solver has
                            // to counter.
                            binfo[j].tmp1l = b.facc * invMass + b.velocities.current.linear * stepsize1;

                            // The torque is turned into angular acceleration with the world-space
                            // inverse inertia built above.
                            Vector3 tacc = math.mul(binfo[j].invI, b.tacc);
                            binfo[j].tmp1a = tacc + b.velocities.current.angular * stepsize1;
                        }
                    }

                    QuickStep.multiply_J(m, J, binfo);

                    for (j = 0; j < m; j++)
                    {
                        // rhs = c/step - J·tmp1, so the error term c is asked to be corrected
                        // within one step. For example, c 0.02, step 0.02 and J·tmp1 0.5 give rhs
                        // 0.5.
                        J[j].rhs = J[j].c * stepsize1 - J[j].RHS;
                        J[j].lambda = 0;
                    }


                    for (j = 0; j < m; j++)
                    {
                        if (J[j].HasDifferential)
                        {
                            J[j].Differential.Clear();
                        }
                    }

                    job.m = m;
                    job.nb = nb;
                    job.stepsize = stepsize;
                    // A new seed every step makes the row shuffle order differ between steps.
                    job.rand.seed = (uint)UnityEngine.Random.Range(0, int.MaxValue);

                    // The parameters are copied into the job, so changing qs later does not affect
                    // a job that is already scheduled.
                    job.qs = qs;

                    // A scheduled job runs later on a worker thread, and it must finish before End
                    // reads job.J and job.binfo. Without multithreading, the solve runs here
                    // synchronously.
                    if (odeEngine.multiThreading)
                    {
                        jobHandle = job.Schedule();
                        odeEngine.OneJobScheduled(0.5f);
                    }
                    else
                    {
                        job.Execute();
                    }
                }
            }

            /// <summary>
            /// Finishes the step after the solve: it copies the solved velocities back, lets each
            /// feedback read its joint's rows, integrates external force and torque, and clears
            /// them. The enabled-joint list is also emptied.
            /// </summary>
            public unsafe void End()
            {
                int i, j;

                List<ODERigidbody> body = p.body;
                int nb = body.Count;
                List<ODEJoint> joints = p2.joint;
                float stepsize = Time.fixedDeltaTime;

                ODEJoint.Constraint* J = (ODEJoint.Constraint*)NativeListUnsafeUtility.GetUnsafeReadOnlyPtr(job.J);
                BodyInfo* binfo = (BodyInfo*)NativeListUnsafeUtility.GetUnsafeReadOnlyPtr(job.binfo);
                ODEJoint.Info1[] jinfo = p2.jinfo;

                // write back body velocities

                for (i = 0; i < nb; i++)
                {
                    ODERigidbody t = body[i];
                    t.velocities.current.linear = binfo[i].linearVelocity;
                    t.velocities.current.angular = binfo[i].angularVelocity;
                }


                for (i = 0; i < p.jointFeedbacks.Count; i++)
                {
                    IJointFeedback f = p.jointFeedbacks[i];
                    // Reads the joint's rows as the solver left them: J and rhs scaled by Ad,
                    // lambdas final, and the unscaled Jacobian kept in copy.
                    ODEArraySegment<ODEJoint.Constraint> _J = new ODEArraySegment<ODEJoint.Constraint>(J, jinfo[f.index].ofs, jinfo[f.index].m);

                    f.Compute(_J);
                }





                // integrate body velocities

                for (i = 0; i < nb; i++)
                {
                    ODERigidbody t = body[i];

                    // The rows already accounted for facc and tacc through tmp1, but the job
                    // applied only the constraint part. Adding the external part here completes
                    // the velocity update. For example, facc (0,-19.62,0), invMass 0.5 and step
                    // 0.02 add (0,-0.1962,0).
                    t.velocities.current.linear += t.facc * (stepsize * t.Mass.invMass);

                    Vector3 axa = math.mul(binfo[i].invI, t.tacc * stepsize);
                    t.velocities.current.angular += axa;

                    // The accumulators are zeroed so the next step starts without this step's
                    // forces.
                    t.facc = Vector3.zero;
                    t.tacc = Vector3.zero;
                }

                // *** end the work ***
                joints.Clear();
            }
        }



        /// <summary>
        /// Job payload with the counts, parameters, step and the persistent native lists that
        /// Execute fills through raw pointers. The struct is copied when scheduled, but its lists
        /// still refer to the same native memory.
        /// </summary>
        struct Island_Job : IJob
        {
            internal int m;
            internal int nb;
            internal QuickStepParameters qs;
            internal NativeList<ODEJoint.Constraint> J;
            internal NativeList<BodyInfo> binfo;
            internal float stepsize;
            internal OkayRand rand;

            /// <summary>
            /// J.IsCreated guards both lists, so they are created together here and released
            /// together in Dispose.
            /// </summary>
            public void Init()
            {
                if (!J.IsCreated)
                {
                    J = new NativeList<ODEJoint.Constraint>(1, Allocator.Persistent);
                    Debug.Assert(!binfo.IsCreated);
                    binfo = new NativeList<BodyInfo>(1, Allocator.Persistent);
                }
            }

            public void Dispose()
            {
                if (J.IsCreated)
                {
                    J.Dispose();
                    Debug.Assert(binfo.IsCreated);
                    binfo.Dispose();
                }
            }



            /// <summary>
            /// Runs the sweeps, then applies the resulting constraint accelerations to the
            /// velocities in binfo for End to copy back.
            /// </summary>
            public unsafe void Execute()
            {
                ODEJoint.Constraint* J = (ODEJoint.Constraint*)NativeListUnsafeUtility.GetUnsafePtr(this.J);
                BodyInfo* binfo = (BodyInfo*)NativeListUnsafeUtility.GetUnsafePtr(this.binfo);
                SOR_LCP_Managed(m, J, nb, binfo, qs, rand);
                UpdateBodies(nb, binfo, stepsize);
            }
        }
    }
}
