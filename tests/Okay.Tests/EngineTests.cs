/*
 * Exercises the ODE engine through whole scenes. Each test builds objects inside TestScene.Load,
 * advances with TestScene.Run, Host.Run or Host.Frame, then reads body state, layers and time
 * settings. The order of load, then run, then assert matters: setup only exists once the load
 * callback has run, and assertions read what the last step left. The tests cover sleeping and
 * waking, a jointed chain demo, damping, kinematic and off-centre forces, finite rotation, the
 * pause key and fixed step, and the centre of gravity of a body built from two colliders.
 */
using System.Linq;
using Okay.Demos;
using Okay.Joints;
using UnityEngine;
using Xunit;

namespace Okay.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Instantiates the prefab at the position with no rotation and hands back its
        /// ODERigidbody.
        /// </summary>
        static ODERigidbody Body(GameObject prefab, Vector3 position) =>
            Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<ODERigidbody>();

        [Fact]
        public void IdleBodyFallsAsleepAndForceWakesIt()
        {
            // Assigned inside the load callback and read after it, so it starts as null.
            ODERigidbody box = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                box = Body(Scenes.BoxPrefab(Vector3.one), new Vector3(0, 0.6f, 0));
            });
            // After settling, the box must be asleep and moved to Scenes.SleepingLayer.
            TestScene.Run(3);
            Assert.False(box.IsAwake);
            Assert.Equal(Scenes.SleepingLayer, box.gameObject.layer);
            // AddForce must wake the body at once, before any step, which the next assertion
            // checks.
            box.AddForce(new Vector3(20000, 0, 0));
            Assert.True(box.IsAwake);
            Host.Frame();
            // One frame is enough for the push to show as velocity along x.
            Assert.True(box.velocities.current.linear.x > 0.05f);
            // With no further push the box settles and goes back to sleep.
            TestScene.Run(3);
            Assert.False(box.IsAwake);
        }

        [Fact]
        public void ChainBallsStayLinkedWhileTheLastOneIsPushed()
        {
            TestScene.Load(() => Scenes.Build("Chain"));
            TestScene.Run(3);
            var chain = Object.FindFirstObjectByType<ConstructChain>();
            // Sorted by name so that First and Last are taken as the two ends of the chain.
            var balls = Object.FindObjectsByType<ODERigidbody>(FindObjectsSortMode.None).OrderBy(b => b.name).ToArray();
            var joints = Object.FindObjectsByType<ODEConfigurableJoint>(FindObjectsSortMode.None);
            Assert.Equal(chain.numSpheres, balls.Length);
            Assert.Equal(chain.numSpheres - 1, joints.Length);
            // Every joint's position error must stay under 0.05 after settling.
            Assert.All(joints, j => Assert.True(j.PositionError.magnitude < 0.05f));
            Assert.NotNull(balls.Last().GetComponent<MoveChain>());
            float radius = chain.ballDiameter / 2;
            // The first ball rests with its centre one radius up, to two decimals, while the last
            // one, carrying MoveChain, is lifted above that.
            Assert.Equal(radius, balls.First().transform.position.y, 2);
            Assert.True(balls.Last().transform.position.y > radius + 0.05f);
        }

        /// <summary>
        /// Rotation angle of a quaternion in degrees, from w = cos(angle/2); Abs folds q and -q
        /// together and Min keeps Acos from rounding just past 1, so the result lies in 0 to 180.
        /// Example: a quarter turn has w ≈ 0.7071 and gives 90.
        /// </summary>
        static float Angle(Quaternion q) => 2 * (float)System.Math.Acos(System.Math.Min(1, System.Math.Abs(q.w))) * Mathf.Rad2Deg;

        /// <summary>
        /// Counts fixed steps so the damping and rotation checks can be computed from how many
        /// steps actually ran.
        /// </summary>
        class StepCounter : MonoBehaviour
        {
            public int steps;
            void FixedUpdate() => steps++;
        }

        [Fact]
        public void DampingKinematicForcesAtAPointAndFiniteRotationFollowTheirRules()
        {
            ODERigidbody damped = null, kinematic = null, pushed = null, finite = null, infinitesimal = null;
            StepCounter counter = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                counter = new GameObject("Counter").AddComponent<StepCounter>();
                ODERigidbody Floating(float x)
                {
                    var body = Body(Scenes.SpherePrefab(0.5f), new Vector3(x, 5, 0));
                    body.noGravity = true;
                    // Sleeping is turned off so the floating bodies keep being integrated.
                    body.sleeping.enabled = false;
                    return body;
                }
                damped = Floating(0);
                damped.damping.linear = 0.5f;
                kinematic = Body(Scenes.SpherePrefab(0.5f), new Vector3(2, 5, 0));
                kinematic.isKinematic = true;
                pushed = Floating(4);
                finite = Floating(6);
                finite.gameObject.AddComponent<ODEFiniteRotation>().axisDescription = new AxisDescription { transform_ = finite.transform, axis = Axis.X };
                infinitesimal = Floating(8);
            });
            // A first short run lets the scene start before velocities are set, so the measured
            // window begins from known values.
            TestScene.Run(0.1f);
            damped.velocities.current.linear = new Vector3(1, 0, 0);
            finite.velocities.current.angular = infinitesimal.velocities.current.angular = new Vector3(50, 0, 0);
            pushed.AddForceAtPosition(new Vector3(0, 0, 1000), pushed.transform.position + Vector3.up);
            // Counter readings before and after the second run give the number of steps the
            // velocities act over.
            int steps = counter.steps;
            TestScene.Run(0.1f);
            steps = counter.steps - steps;
            // Linear damping of 0.5 halves the speed each step: after 10 steps the speed is 0.5^10
            // ≈ 0.00098.
            Assert.Equal(Mathf.Pow(0.5f, steps), damped.velocities.current.linear.x, 3);
            // The kinematic sphere ignores gravity and stays at y 5.
            Assert.Equal(5, kinematic.transform.position.y);
            // The push is along z, one unit above the centre, so the sphere moves along +z and
            // spins about +x.
            Assert.True(pushed.velocities.current.linear.z > 0);
            Assert.True(pushed.velocities.current.angular.x > 0);
            // Expected turn in degrees for 50 rad/s over steps of 0.01 (the fixed step asserted in
            // the next test), folded into 0–180 like Angle. Example: 10 steps give 5 rad ≈ 286.5°,
            // so expected is 73.5°.
            float turned = 50 * 0.01f * steps * Mathf.Rad2Deg % 360;
            float expected = turned > 180 ? 360 - turned : turned;
            Assert.Equal(expected, Angle(finite.transform.rotation), 0);
            // Without ODEFiniteRotation the same spin ends more than a degree off.
            Assert.True(Mathf.Abs(expected - Angle(infinitesimal.transform.rotation)) > 1);
        }

        [Fact]
        public void TimeSettingsSetTheStepAndEachPressOfTheKeyTogglesPause()
        {
            ODERigidbody sphere = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                sphere = Body(Scenes.SpherePrefab(0.5f), new Vector3(0, 5, 0));
            });
            Host.Run(2);
            // The engine sets the fixed step to 0.01, and the layer manager uses the same sleeping
            // layer as the scenes.
            Assert.Equal(0.01f, Time.fixedDeltaTime);
            Assert.Equal(Scenes.SleepingLayer, ODELayerManager.LayerSleeping);
            // The key toggles on press, not release: timeScale is already back to 1 before any
            // frame follows the second release.
            UnityEngine.InputSystem.Keyboard.current.SetKey(UnityEngine.InputSystem.Key.P, true);
            Host.Run(3);
            UnityEngine.InputSystem.Keyboard.current.SetKey(UnityEngine.InputSystem.Key.P, false);
            Host.Run(1);
            Assert.Equal(0, Time.timeScale);
            float y = sphere.transform.position.y;
            Host.Run(10);
            // While paused the sphere does not move at all.
            Assert.Equal(y, sphere.transform.position.y);
            UnityEngine.InputSystem.Keyboard.current.SetKey(UnityEngine.InputSystem.Key.P, true);
            Host.Run(2);
            UnityEngine.InputSystem.Keyboard.current.SetKey(UnityEngine.InputSystem.Key.P, false);
            Assert.Equal(1, Time.timeScale);
            Host.Run(10);
            // Once unpaused, gravity moves it down again.
            Assert.True(sphere.transform.position.y < y);
        }

        [Fact]
        public void BodyOfSeveralCollidersMovesToItsCentreOfGravityAndKeepsTheirShapes()
        {
            ODERigidbody body = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                var prefab = Scenes.BoxPrefab(new Vector3(2, 0.2f, 2));
                var mast = Scenes.Point("Mast", prefab.transform, new Vector3(0, 1, 0)).gameObject;
                Scenes.BodyCollider<BoxCollider, Okay.Colliders.ODEBoxCollider>(mast, c => c.size = new Vector3(0.2f, 2, 0.2f));
                body = Body(prefab, new Vector3(0, 1, 0));
            });
            TestScene.Run(3);
            // The 2 × 0.2 × 2 plate weighs 800 and the 0.2 × 2 × 0.2 mast 80, a tenth of the
            // volume and a tenth of the mass.
            Assert.Equal(800 + 80, body.Mass.mass, 1);
            var sizes = body.GetComponentsInChildren<BoxCollider>().Select(c => c.size).ToArray();
            Assert.Contains(new Vector3(2, 0.2f, 2), sizes);
            Assert.Contains(new Vector3(0.2f, 2, 0.2f), sizes);
            // The centre of gravity is 80 kg at 1 m above an 800 kg plate: 1/11 m above the plate's centre.
            Assert.Equal(0.1f + 1f / 11, body.transform.position.y, 2);
            // The two-collider body also settles and sleeps.
            Assert.False(body.IsAwake);
        }
    }
}
