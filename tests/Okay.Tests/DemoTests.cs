/*
 * End-to-end tests of the demo scenes: each loads one by name with Scenes.Build, or assembles one
 * by hand, drives it with held keys, mouse input, UI events or proxy properties, and checks the
 * bodies, joints and speed texts the demo scripts produce. Find, Body and Press look up objects
 * and tap keys. The last test switches the global play engine to PhysX and puts ODE back in a
 * finally block, so later tests start in ODE mode even when loading fails.
 */
using System.Linq;
using Okay.Demos;
using Okay.Joints;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace Okay.Tests
{
    public class DemoTests
    {
        static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

        /// <summary>
        /// First throws when no body has exactly that name, so a demo that renames a body or fails
        /// to spawn it stops the test here.
        /// </summary>
        static ODERigidbody Body(string name) =>
            Object.FindObjectsByType<ODERigidbody>(FindObjectsSortMode.None).First(b => b.name == name);

        /// <summary>
        /// Holds the key for one frame and releases it before returning, so the next frame the
        /// caller runs sees it up.
        /// </summary>
        static void Press(Key key)
        {
            Keyboard.current.SetKey(key, true);
            Host.Frame();
            Keyboard.current.SetKey(key, false);
        }

        [Fact]
        public void DropBallDropsASphereOnStartABoxOnItsKeyAndBackClearsThem()
        {
            TestScene.Load(() => Scenes.Build("Drop Ball"));
            Host.Run(2);
            // After 2 s the demo has spawned exactly one body, its start sphere.
            Assert.Equal(new[] { "Sphere 0" }, Find<DropBallController>().bodies.Select(b => b.name));
            Press(Key.Digit1);
            var box = Body("Box 1");
            // The exact match means the box has not moved yet after the frame that spawned it.
            Assert.Equal(new Vector3(0, 2, 0), box.transform.position);
            TestScene.Run(2);
            // Resting on the sphere: 0.28 m across both.
            Assert.Equal(0.42f, box.transform.position.y, 2);
            Assert.True(box.velocities.current.linear.magnitude < 0.01f);
            Press(Key.Backspace);
            // Backspace leaves no ODE body in the scene.
            Assert.Empty(Object.FindObjectsByType<ODERigidbody>(FindObjectsSortMode.None));
        }

        [Fact]
        public void DropStuffCompoundFallsAsOneBodyWithItsPartsMasses()
        {
            TestScene.Load(() => Scenes.Build("Drop Stuff"));
            Host.Run(2);
            Press(Key.Digit4);
            Host.Frame();
            var compound = Find<CompoundODE>().GetComponent<ODERigidbody>();
            var parts = compound.GetComponentsInChildren<Colliders.ODECollider>().Where(c => c.GetComponent<MassBehaviourODE>()).ToArray();
            Assert.Equal(3, parts.Length);
            // Only the compound holds a rigidbody; its three parts with masses are colliders under
            // it.
            Assert.Single(Object.FindObjectsByType<ODERigidbody>(FindObjectsSortMode.None));
            var offsets = parts.Select(p => p.transform.position - compound.transform.position).ToArray();
            TestScene.Run(0.2f);
            Assert.Equal(parts.Sum(p => p.GetComponent<MassBehaviourODE>().mass.mass), compound.Mass.mass, 3);
            Assert.All(parts, p => Assert.Equal(compound, p.odeRigidbody));
            Assert.True(compound.velocities.current.linear.y < -1);
            for (int i = 0; i < parts.Length; i++)
                Assert.Equal(0, (parts[i].transform.position - compound.transform.position - offsets[i]).magnitude, 3);
        }

        [Fact]
        public void HandPullsTheBodyItGrabsToThePointerHarderWithModifierOneAndLetsGo()
        {
            TestScene.Load(() => Scenes.Build("Hand"));
            Host.Run(10);
            var sphere = Body("Sphere");
            // The middle of the screen points at the sphere; the camera then rises by a metre.
            Mouse.current.SetPosition(new Vector2(960, 540));
            Mouse.current.SetButton(0, true);
            Host.Frame();
            Camera.main.transform.position += Vector3.up;
            TestScene.Run(2);
            float held = sphere.transform.position.y;
            // The camera rose 1 m after the grab, and the held sphere follows the pointer up to
            // between 0.8 and 1.1.
            Assert.InRange(held, 0.8f, 1.1f);
            Keyboard.current.SetKey(Key.LeftShift, true);
            TestScene.Run(2);
            Keyboard.current.SetKey(Key.LeftShift, false);
            Assert.True(sphere.transform.position.y > held + 0.08f);
            Mouse.current.SetButton(0, false);
            TestScene.Run(1.5f);
            // Once let go, the sphere falls back to rest at 0.2.
            Assert.Equal(0.2f, sphere.transform.position.y, 2);
        }

        [Fact]
        public void BuggyDrivesAndSteersItsWheelsFromItsKeysAndItsSpeedTextRises()
        {
            TestScene.Load(() => Scenes.Build("Buggy"));
            Keyboard.current.SetKey(Key.UpArrow, true);
            TestScene.Run(1.5f);
            var chassis = Body("Chassis");
            Assert.True(chassis.transform.position.z > 1.5f);
            // The wheels' 8 rev/s on their 0.1 m radius.
            Assert.Equal($"{8 * 2 * Mathf.PI * 0.1f * 3.6f:f1} km/h", Find<ChassisODE>().speed.text);
            Keyboard.current.SetKey(Key.RightArrow, true);
            Host.Frame();
            // Ackermann: the inner (right) wheel at the full 60°, the outer one at 37.7° (cot 60° + 0.5 / 0.7).
            var joints = Find<Buggy>().wheels.Select(w => w.GetComponent<MotorizedWheelODE>().configurableJoint).ToArray();
            Assert.Equal(37.7f, joints[0].limot0.stop, 1);
            // Joints 0 and 1 are the steered front wheels, joint 1 being the right, inner one.
            Assert.Equal(60, joints[1].limot0.stop);
            // Joint 2 spins at 8 rev/s, 8 * 2π ≈ 50.27 rad/s, and joint 3 is not steered.
            Assert.Equal(8 * 2 * Mathf.PI, joints[2].limot1.vel, 3);
            Assert.Equal(0, joints[3].limot0.stop);
            TestScene.Run(0.5f);
            Keyboard.current.SetKey(Key.UpArrow, false);
            Keyboard.current.SetKey(Key.RightArrow, false);
            // Turning right moves the chassis toward +x.
            Assert.True(chassis.transform.position.x > 0.5f);
        }

        [Fact]
        public void BuggysOnScreenButtonsOverrideTheKeys()
        {
            TestScene.Load(() => Scenes.Build("Buggy"));
            Host.Frame();
            // HandheldOnly hides them off handheld devices: shown as a handheld would.
            var backward = Find<Buggy>().AccelerateAxis.negativeButton;
            backward.transform.parent.gameObject.SetActive(true);
            Host.Frame();
            Keyboard.current.SetKey(Key.UpArrow, true);
            // Up stays held while the negative button is pressed, yet the wheel's motor runs
            // backward below, so the button wins.
            backward.GetComponent<EventTrigger>().OnPointerDown(new PointerEventData(null));
            Host.Frame();
            Keyboard.current.SetKey(Key.UpArrow, false);
            var joint = Find<Buggy>().wheels[0].GetComponent<MotorizedWheelODE>().configurableJoint;
            Assert.Equal(-8 * 2 * Mathf.PI, joint.limot1.vel, 3);
            // The same 12 appears as the PhysX drive's maximumForce in the last test.
            Assert.Equal(12, joint.limot1.tmax);
        }

        [Fact]
        public void MotorizedWheelTurnsAtItsVelocityWhenOnStopsWhenOffAndItsAngleSteersIt()
        {
            TestScene.Load(() => Scenes.Build("Motorized Wheel"));
            TestScene.Run(1);
            var wheel = Body("Wheel");
            // 1 rev/s on a 0.3 m wheel: 1.885 m/s, straight ahead.
            Assert.Equal(2 * Mathf.PI * 0.3f, wheel.velocities.current.linear.z, 1);
            Find<MotorizedWheelProxy>().Angle = 45;
            TestScene.Run(1);
            var v = wheel.velocities.current.linear;
            // The velocity's angle from +z toward +x lands within a few degrees of the 45 set on
            // the proxy.
            Assert.InRange(Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg, 44, 47);
            Scenes.Click("Button");
            // Clicking the button toggles the motor; a second click below turns it on again.
            Assert.False(Find<MotorizedWheelProxy>().IsON);
            TestScene.Run(1);
            Assert.Equal(0, wheel.velocities.current.linear.magnitude, 2);
            // Asleep at rest, it drives off again when switched on.
            TestScene.Run(2);
            // Two more seconds at rest let the wheel fall asleep, so switching it on must wake it.
            Assert.False(wheel.IsAwake);
            Scenes.Click("Button");
            TestScene.Run(1);
            Assert.True(wheel.velocities.current.linear.magnitude > 1.5f);
        }

        [Fact]
        public void FrictionSlidesALightBoxAsItsPushLessFrictionSaysAndHoldsAHeavyOne()
        {
            TestScene.Load(() => Scenes.Build("Friction"));
            TestScene.Run(2);
            // 0.5 kg pushed by 10 N on mu 0.5: (10 - 0.5 * 0.5 * 9.81) / 0.5 = 15.1 m/s² for 2 s.
            float time = Time.time;
            // Time.time covers the whole run, so velocity divided by it is the mean acceleration
            // from rest.
            Assert.InRange(Body("Box 0,9").velocities.current.linear.x / time, 14.3f, 15.9f);
            // 5 kg pushed by 1 N: less than its friction, 24.5 N.
            Assert.Equal(0, Body("Box 9,0").transform.position.x, 3);
        }

        [Fact]
        public void ProfileStacksBoxesThatStandAndSleep()
        {
            Profile profile = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                profile = new GameObject("Profile").AddComponent<Profile>();
                (profile.numRow, profile.numCol, profile.numStacked, profile.boxPrefab) = (1, 1, 3, Scenes.BoxPrefab(Vector3.one));
            });
            TestScene.Run(3);
            var boxes = profile.GetComponentsInChildren<ODERigidbody>();
            // Three unit boxes stacked in the single cell rest with centres at 0.5, 1.5 and 2.5;
            // rounding to one decimal allows for slight sinking.
            Assert.Equal(new[] { 0.5f, 1.5f, 2.5f }, boxes.Select(b => (float)System.Math.Round(b.transform.position.y, 1)));
            Assert.All(boxes, b => Assert.False(b.IsAwake));
        }

        [Fact]
        public void InPhysXModeTheBuggySetsUpItsMassesDrivesAndSpeedText()
        {
            // PhysicsEnginePlay is static, so it is shared by every test in the run.
            ODEAppSettings.PhysicsEnginePlay = ODEAppSettings.PhysicsEngine.PhysX;
            try
            {
                TestScene.Load(() => Scenes.Build("Buggy"));
                Keyboard.current.SetKey(Key.UpArrow, true);
                Keyboard.current.SetKey(Key.RightArrow, true);
                Host.Run(2);
                Keyboard.current.SetKey(Key.UpArrow, false);
                Keyboard.current.SetKey(Key.RightArrow, false);
            }
            finally { ODEAppSettings.PhysicsEnginePlay = ODEAppSettings.PhysicsEngine.ODE; }
            // These checks run after the finally; the loaded scene keeps its PhysX components
            // after the setting is put back.
            Assert.Null(Find<ChassisODE>());
            var chassis = Find<ChassisPhysX>();
            Assert.Equal(24, chassis.GetComponent<Rigidbody>().mass, 3);
            Assert.Equal("0.0 km/h", chassis.speed.text);
            var front = Find<Buggy>().wheels[1].GetComponent<MotorizedWheelPhysX>();
            // The target angular velocity about x matches the ODE motor's 8 * 2π rad/s, and the
            // full 60° right turn of this front wheel appears as a target rotation of -60° about
            // x.
            Assert.Equal(new Vector3(8 * 2 * Mathf.PI, 0, 0), front.motor12.targetAngularVelocity);
            Assert.Equal(12, front.motor12.angularXDrive.maximumForce);
            Assert.Equal(Quaternion.Euler(-60, 0, 0), front.angle01.targetRotation);
        }
    }
}
