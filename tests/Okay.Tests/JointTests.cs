/*
 * Drives each joint type of the ODE engine in small scenes of spheres, mostly hinged or slid
 * against the world, and checks the motion each joint allows. Bodies come from Body, and joints
 * from Joint, which passes body0's transform, or null for the world, to Scenes.Joint. Tests step
 * with TestScene.Run or Host.Frame, then compare positions, angle rates and joint feedback.
 * Motors, a gear transmission, a differential, breaking on clamped force, rake, angle counting and
 * contact counts are covered, each checked against hand-computed values.
 */
using Okay.Joints;
using UnityEngine;
using Xunit;

namespace Okay.Tests
{
    public class JointTests
    {
        /// <summary>
        /// Spheres have radius 0.1 unless asked; the differential test uses 0.3 for its wheels.
        /// </summary>
        static ODERigidbody Body(Vector3 position, float radius = 0.1f) =>
            Object.Instantiate(Scenes.SpherePrefab(radius), position, Quaternion.identity).GetComponent<ODERigidbody>();

        /// <summary>A joint of that type on its own object at the pivot, between body0 (null: the world) and body1.</summary>
        static T Joint<T>(Vector3 pivot, ODEConfigurableJoint.JointType type, ODERigidbody body0, ODERigidbody body1) where T : ODEConfigurableJoint =>
            Scenes.Joint<T>(typeof(T).Name, body0 ? body0.transform : null, pivot, type, body0, body1);

        [Fact]
        public void HingePendulumSwingsAboutItsAxisAndKeepsItsAnchor()
        {
            ODERigidbody bob = null;
            ODEConfigurableJoint hinge = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                // The bob hangs 1 out along z from the pivot, so a hinge about x swings it in the
                // y-z plane down towards y = 1.
                bob = Body(new Vector3(0, 2, 1));
                hinge = Joint<ODEConfigurableJoint>(new Vector3(0, 2, 0), ODEConfigurableJoint.JointType.HingeX, null, bob);
            });
            float lowest = 2;
            for (int i = 0; i < 60; i++)
            {
                Host.Frame();
                lowest = Mathf.Min(lowest, bob.transform.position.y);
                // Each frame the arm length stays 1 within 0.02, and the bob never leaves the x =
                // 0 plane.
                Assert.InRange((bob.transform.position - new Vector3(0, 2, 0)).magnitude, 0.98f, 1.02f);
                Assert.Equal(0, bob.transform.position.x, 3);
            }
            // The bob must have swung down near the bottom of its arc, 1 below the pivot.
            Assert.True(lowest < 1.05f, "lowest " + lowest);
            Assert.True(hinge.PositionError.magnitude < 0.01f);
        }

        [Fact]
        public void NewNoneJointLeavesItsBodyFree()
        {
            ODERigidbody bob = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                bob = Body(new Vector3(0, 2, 0));
                Joint<ODEConfigurableJoint>(new Vector3(0, 2, 0), ODEConfigurableJoint.JointType.None, null, bob);
            });
            // A None joint constrains nothing, so the bob free-falls: over half a second it drops
            // 0.5 × 9.81 × 0.25 ≈ 1.23, from 2 to about 0.77.
            TestScene.Run(0.5f);
            Assert.InRange(bob.transform.position.y, 0.7f, 0.85f);
            // Stops over the whole turn, -180 to 180, leave the axis free at the turn's end too.
            Assert.Equal(0, new ODERotationalMotor(4) { clearance = 360 }.testLimit(180));
        }

        [Fact]
        public void SliderStopsAtItsLowStopSoftlyWithASpring()
        {
            ODERigidbody hard = null, soft = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                hard = Body(new Vector3(0, 2, 0));
                soft = Body(new Vector3(2, 2, 0));
                // Clearance 1 lets the body slide down until it rests 0.5 below the pivot, at 1.5.
                Joint<ODEConfigurableJoint>(new Vector3(0, 2, 0), ODEConfigurableJoint.JointType.SliderY, null, hard).posY.clearance = 1;
                var slider = Joint<ODEConfigurableJoint>(new Vector3(2, 2, 0), ODEConfigurableJoint.JointType.SliderY, null, soft);
                slider.posY.clearance = 1;
                (slider.posY.springAndDamping.spring, slider.posY.springAndDamping.damping) = ODESpringAndDamping.GetSoft();
            });
            // Early on the body is still falling freely, already below 1.9.
            TestScene.Run(0.3f);
            Assert.True(hard.transform.position.y < 1.9f);
            TestScene.Run(3);
            Assert.Equal(1.5f, hard.transform.position.y, 2);
            Assert.Equal(0, hard.transform.position.x, 3);
            // The soft spring lets the stop give way by weight over stiffness, m × 9.81 /
            // SOFT_SPRING, below where the hard stop holds.
            float sag = soft.Mass.mass * 9.81f / ODESpringAndDamping.SOFT_SPRING;
            Assert.Equal(1.5f - sag, soft.transform.position.y, 2);
        }

        [Fact]
        public void MotorReachesItsSpeedAndAddTorqueTurnsAboutTheAxis()
        {
            ODEConfigurableJoint motor = null, free = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                // The body sits on the pivot, so the hinge only spins it.
                motor = Joint<ODEConfigurableJoint>(new Vector3(0, 2, 0), ODEConfigurableJoint.JointType.HingeX, null, Body(new Vector3(0, 2, 0)));
                motor.limot1.vel = 3;
                motor.limot1.tmax = 100;
                free = Joint<ODEConfigurableJoint>(new Vector3(2, 2, 0), ODEConfigurableJoint.JointType.HingeX, null, Body(new Vector3(2, 2, 0)));
            });
            TestScene.Run(0.5f);
            // With target speed 3 and up to 100 torque, the driven hinge turns at 3 after half a
            // run.
            Assert.Equal(3, motor.AngleRate, 1);
            // An undriven hinge with its body centred on the axis does not turn.
            Assert.Equal(0, free.AngleRate, 3);
            // One frame after a torque of 1 on axis 1, the free hinge turns; its body's angular
            // velocity points along world x only, so its cross product with x is zero.
            free.AddTorque1(1);
            Host.Frame();
            Assert.True(free.AngleRate > 0.1f);
            Assert.Equal(0, Vector3.Cross(free.body1.velocities.current.angular, Vector3.right).magnitude, 3);
        }

        [Fact]
        public void ClampedJointBreaksOnlyWhenAsked()
        {
            ODEConfigurableJoint breaking = null, holding = null, motor = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                breaking = Joint<ODEConfigurableJoint>(new Vector3(0, 2, 0), ODEConfigurableJoint.JointType.Fixed, null, Body(new Vector3(0, 2, 0)));
                // A maximumForce of 1 cannot hold the body, so the feedback breaks this joint.
                breaking.maximumForce = 1;
                breaking.gameObject.AddComponent<ODEJointFeedback>().breakJointWhenClamped = true;
                // Same setup without a force limit: it must keep holding.
                holding = Joint<ODEConfigurableJoint>(new Vector3(2, 2, 0), ODEConfigurableJoint.JointType.Fixed, null, Body(new Vector3(2, 2, 0)));
                holding.gameObject.AddComponent<ODEJointFeedback>().breakJointWhenClamped = true;
                // A motor at its own torque limit is not at the joint's maximum.
                motor = Joint<ODEConfigurableJoint>(new Vector3(4, 2, 0), ODEConfigurableJoint.JointType.HingeX, null, Body(new Vector3(4, 2, 0)));
                (motor.limot1.vel, motor.limot1.tmax) = (10, 0.1f);
                motor.gameObject.AddComponent<ODEJointFeedback>().breakJointWhenClamped = true;
            });
            TestScene.Run(0.05f);
            // After a short run the clamped joint is already disabled and the other is still
            // enabled.
            Assert.False(breaking.enabled);
            Assert.True(holding.enabled);
            // The holding joint's feedback has solved forces, and its second multiplier is
            // positive.
            var state = ((IJointFeedback)holding.GetComponent<ODEJointFeedback>()).GetState();
            Assert.True(state.IsPartlyValid);
            Assert.True(state.lambda[1] > 0);
            TestScene.Run(0.5f);
            // The freed body has fallen below 1, the held one stays at 2, and the motor joint was
            // never broken.
            Assert.True(breaking.body1.transform.position.y < 1);
            Assert.Equal(2, holding.body1.transform.position.y, 2);
            Assert.True(motor.enabled);
        }

        [Fact]
        public void TransmissionKeepsItsGearRatio()
        {
            ODEConfigurableJoint input = null, output = null;
            ODETransmission transmission = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                input = Joint<ODEConfigurableJoint>(new Vector3(0, 2, 0), ODEConfigurableJoint.JointType.HingeX, null, Body(new Vector3(0, 2, 0)));
                input.limot1.vel = 2;
                input.limot1.tmax = 1000;
                output = Joint<ODEConfigurableJoint>(new Vector3(2, 2, 0), ODEConfigurableJoint.JointType.HingeX, null, Body(new Vector3(2, 2, 0)));
                transmission = new GameObject("Transmission").AddComponent<ODETransmission>();
                // The transmission couples rotation about x of the two hinged bodies with ratio 3.
                transmission.axis = Axis.X;
                transmission.gearRatio = 3;
                transmission.tmax = 1000;
                transmission.body0 = input.body1;
                transmission.body1 = output.body1;
            });
            TestScene.Run(1);
            // The input motor turns at 2, so the output turns at 2 × 3 = 6.
            Assert.Equal(2, transmission.GetBody0RotationalVelocity(), 1);
            Assert.Equal(6, transmission.GetBody1RotationalVelocity(), 1);
        }

        [Fact]
        public void DistanceJointKeepsItsEndWithinItsLength()
        {
            ODERigidbody bob = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                // The bob starts 0.5 from the anchor, inside the rope's reach.
                bob = Body(new Vector3(0.5f, 3, 0));
                var rope = Joint<ODEDistanceJoint>(new Vector3(0, 3, 0), ODEConfigurableJoint.JointType.Distance, null, bob);
                rope.endPoint1 = bob.transform;
                // With clearance 2, the test expects the bob to reach no farther than 1 from the
                // anchor.
                rope.posZ.clearance = 2;
            });
            TestScene.Run(0.1f);
            // After a short fall the rope is still slack and the bob well inside 0.9.
            Assert.True((bob.transform.position - new Vector3(0, 3, 0)).magnitude < 0.9f);
            float longest = 0;
            for (int i = 0; i < 120; i++)
            {
                Host.Frame();
                longest = Mathf.Max(longest, (bob.transform.position - new Vector3(0, 3, 0)).magnitude);
            }
            // Over 120 frames the bob falls until the rope is taut; its farthest distance is the
            // length 1 within 0.02.
            Assert.InRange(longest, 0.98f, 1.02f);
        }

        [Fact]
        public void RakeMovesTheAnchorAlongAxisTwo()
        {
            ODERigidbody body = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                body = Body(new Vector3(0, 2, 0));
                // Without gravity, only the rake can move the body.
                body.noGravity = true;
                Joint<ODEConfigurableJointWithRake>(new Vector3(0, 2, 0), ODEConfigurableJoint.JointType.Fixed, null, body).rake = 0.1f;
            });
            TestScene.Run(1);
            // A rake of 0.1 shifts the held body 0.1 along z, the axis-two direction here, and
            // leaves its height at 2.
            Assert.Equal(0.1f, body.transform.position.z, 2);
            Assert.Equal(2, body.transform.position.y, 3);
        }

        [Fact]
        public void MeasureAngleCountsWholeTurns()
        {
            ODEMeasureAngle measure = null;
            ODEConfigurableJoint motor = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                motor = Joint<ODEConfigurableJoint>(new Vector3(0, 2, 0), ODEConfigurableJoint.JointType.HingeX, null, Body(new Vector3(0, 2, 0)));
                // Speed 10 with up to 1000 torque reaches its rate quickly.
                motor.limot1.vel = 10;
                motor.limot1.tmax = 1000;
                measure = motor.body1.gameObject.AddComponent<ODEMeasureAngle>();
                measure.refRight = new AxisDescription { transform_ = motor.transform, axis = Axis.Z };
                measure.refUp = new AxisDescription { transform_ = motor.transform, axis = Axis.Y };
                measure.thisRight = Axis.Z;
            });
            TestScene.Run(2);
            // At 10 rad/s over a run of 2, the hinge turns about 20 rad, more than three whole
            // turns, so the angle must keep counting instead of wrapping; the bounds leave room
            // for spin-up and either sign.
            Assert.InRange(System.Math.Abs(measure.angle), 17, 21);
        }

        /// <summary>Brakes a hinge every step, as a load would.</summary>
        class Brake : MonoBehaviour
        {
            public ODEConfigurableJoint hinge;
            /// <summary>
            /// Applies -100 on axis 1 each fixed step.
            /// </summary>
            void FixedUpdate() => hinge.AddTorque1(-100);
        }

        [Fact]
        public void DifferentialKeepsTheAverageSpeedWhenOneWheelIsLoaded()
        {
            ODEConfigurableJoint left = null, right = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                // The chassis floats, so the wheels' hinges are tested without ground contact.
                var chassis = Object.Instantiate(Scenes.BoxPrefab(new Vector3(3, 0.2f, 1)), new Vector3(1, 2, 0), Quaternion.identity).GetComponent<ODERigidbody>();
                chassis.noGravity = true;
                var differential = new GameObject("Differential").AddComponent<ODEDifferential>();
                foreach (var x in new[] { 0f, 2f })
                {
                    // Both wheel hinges are driven at 4 through one shared differential.
                    var wheel = Joint<ODEConfigurableJoint>(new Vector3(x, 2, 0), ODEConfigurableJoint.JointType.HingeX, chassis, Body(new Vector3(x, 2, 0), 0.3f));
                    wheel.limot1.vel = 4;
                    wheel.limot1.tmax = 200;
                    wheel.limot1.differential = differential;
                    (x == 0 ? ref left : ref right) = wheel;
                }
                // Only the right wheel is braked.
                right.gameObject.AddComponent<Brake>().hinge = right;
            });
            TestScene.Run(2);
            // The braked wheel runs backwards and the free one speeds up, so their average stays
            // 4, for example 12 and -4.
            Assert.True(left.AngleRate > 10);
            Assert.True(right.AngleRate < 0);
            Assert.Equal(4, (left.AngleRate + right.AngleRate) / 2, 1);
        }

        [Fact]
        public void ContactCountHoldsTheSolvedContactsOfABody()
        {
            ODERigidbody resting = null, flying = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                // A sphere of radius 0.1 starting at height 0.1 touches the ground from the start;
                // sleeping is off so it stays awake.
                resting = Body(new Vector3(0, 0.1f, 0));
                resting.sleeping.enabled = false;
                flying = Body(new Vector3(2, 5, 0));
            });
            TestScene.Run(0.2f);
            // The resting sphere has exactly one solved contact and the falling one none.
            Assert.Equal(1, resting.GetContactsCount());
            Assert.Equal(0, flying.GetContactsCount());
        }
    }
}
