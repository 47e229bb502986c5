/*
 * Runs the Motocross demo end to end. Each test builds the scene, drives it with simulated keys
 * held for a number of frames, then reads the bike, meters, rider, camera and sound. Hold presses
 * a key for seconds × 60 frames with an optional check after each frame, and always releases it.
 * Menu calls a [ContextMenu] method by reflection, and Console captures standard output during a
 * call so tests can search it for assertion messages. The tests expect the bike to start at x 0,
 * facing +z.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Motocross;
using Motocross.Camera;
using Motocross.UI;
using Okay.IK;
using Okay.Joints;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Okay.Tests
{
    public class MotocrossTests
    {
        static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();
        static ODERigidbody Body(string name) => UnityEngine.Object.FindObjectsByType<ODERigidbody>(FindObjectsSortMode.None).First(b => b.name == name);
        /// <summary>
        /// First throws when no object has that name, so a renamed object fails here.
        /// </summary>
        static string Text(string name) => UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None).First(t => t.name == name).text;

        static void LoadBike() => TestScene.Load(() => Scenes.Build("Motocross"));

        static void Hold(Key key, float seconds, Action eachFrame = null)
        {
            Keyboard.current.SetKey(key, true);
            try
            {
                // 60 frames per held second: 0.25 gives 15 frames, and 1/60 gives one.
                for (int i = 0; i < seconds * 60; i++)
                {
                    Host.Frame();
                    eachFrame?.Invoke();
                }
            }
            finally { Keyboard.current.SetKey(key, false); }
        }

        /// <summary>Runs a [ContextMenu] method of the component, as the editor's menu does.</summary>
        static void Menu(object component, string method)
        {
            var m = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Fails unless the method carries ContextMenu, so the editor menu entry really exists.
            Assert.NotNull(m.GetCustomAttribute<ContextMenu>());
            m.Invoke(component, null);
        }

        static string Console(Action run)
        {
            var old = System.Console.Out;
            var output = new StringWriter();
            System.Console.SetOut(output);
            // The previous writer is put back even when run throws.
            try { run(); }
            finally { System.Console.SetOut(old); }
            return output.ToString();
        }

        [Fact]
        public void ThrottleDrivesTheBackWheelThroughTheGearboxAndTheBikeRidesForwardAndTheMetersShowIt()
        {
            LoadBike();
            var engine = Find<BikeEngine>();
            var gearbox = Find<BikeTransmission>();
            var frame = Body("Frame");
            TestScene.Run(0.5f);
            // Before any input the bike has not moved along z, and shows 0 KPH, neutral, and an
            // idle figure of 1,5xx or 1,6xx RPM with a thousands comma.
            Assert.Equal(0, frame.transform.position.z, 2);
            Assert.Equal("0 KPH", Text("Speed"));
            Assert.Equal("N", Text("Gear"));
            Assert.Matches(@"^1,[56]\d\d RPM$", Text("RPM"));
            Hold(Key.UpArrow, 4);
            // Four seconds of throttle take it past 8 forward at over 7 per second, straight along
            // z.
            Assert.True(frame.transform.position.z > 8, "z " + frame.transform.position.z);
            Assert.Equal(0, frame.transform.position.x, 3);
            Assert.True(frame.velocities.current.linear.z > 7, "v " + frame.velocities.current.linear.z);
            Assert.True(gearbox.Engaged);
            // The engine and gearbox drive the same back wheel.
            Assert.Same(gearbox.backWheel, engine.backWheel);
            Assert.True(gearbox.backWheel.AngleRate > 20, "rate " + gearbox.backWheel.AngleRate);
            // Metres per second to km/h: 7.5 × 3.6 = 27; the meter must be within 10% of that.
            float kmh = frame.velocities.current.linear.z * 3.6f;
            float shown = float.Parse(Text("Speed").Replace(" KPH", ""));
            Assert.InRange(shown, kmh * 0.9f, kmh * 1.1f);
            Assert.Equal(gearbox.CurrentGear.ToString(), Text("Gear"));
            // The RPM text loses its suffix and comma before parsing; it may read up to about 100
            // above the engine's value, or 1 below.
            float rpm = float.Parse(Text("RPM").Replace(" RPM", "").Replace(",", ""));
            Assert.InRange(rpm, engine.CurrentRpm - 1, engine.CurrentRpm + 101);
        }

        [Fact]
        public void ChangerShiftsUpAsTheRpmRisesAndDownAsItFalls()
        {
            LoadBike();
            var gearbox = Find<BikeTransmission>();
            var gears = new System.Collections.Generic.List<int> { gearbox.CurrentGear };
            // Records a gear only when it differs from the last one recorded.
            void Record() { if (gears[^1] != gearbox.CurrentGear) gears.Add(gearbox.CurrentGear); }
            Hold(Key.UpArrow, 8, Record);
            // Eight seconds of throttle go up through every gear in order, none skipped.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, gears);
            // Then 30 × 60 frames off the throttle bring it back to neutral; the Zip below pairs
            // each entry from index 7 on with the one before it, e.g. [..,6,5,4] gives (5,6) and
            // (4,5).
            for (int i = 0; i < 30 * 60; i++) { Host.Frame(); Record(); }
            Assert.Equal(0, gearbox.CurrentGear);
            // Off the throttle, each shift goes down.
            Assert.True(gears.Skip(7).Zip(gears.Skip(6), (g, before) => g < before).All(x => x), string.Join(",", gears));
        }

        [Fact]
        public void EngineRevsFreelyInNeutralAndFollowsTheWheelWithTheCurvesTorqueInGear()
        {
            LoadBike();
            var engine = Find<BikeEngine>();
            var gearbox = Find<BikeTransmission>();
            TestScene.Run(1);
            // After a second without throttle the engine idles in neutral and delivers no torque.
            Assert.Equal(engine.idleRpm, engine.CurrentRpm, 1);
            Assert.Equal(0, engine.GetTorque());
            Hold(Key.UpArrow, 0.25f);
            Assert.False(gearbox.Engaged);
            // A quarter second of throttle in neutral revs it at least 3000 over idle, still short
            // of maxRpm.
            Assert.InRange(engine.CurrentRpm, engine.idleRpm + 3000, engine.maxRpm - 1);
            Assert.Equal(0, engine.GetTorque());

            // In gear the rpm is the back wheel's rate times the ratio (from the second frame after
            // a shift: the engine updates before the gearbox hands it the wheel).
            int gear = 0, frames = 0, checks = 0;
            Hold(Key.UpArrow, 2, () =>
            {
                // frames counts consecutive frames in the same gear and restarts at 0 on a shift.
                frames = gear == gearbox.CurrentGear ? frames + 1 : 0;
                gear = gearbox.CurrentGear;
                if (frames >= 2 && gearbox.Engaged)
                {
                    // Angle rate in rad/s, times the ratio, times 60 / 2π gives rpm: 10 rad/s at
                    // ratio 10 gives 100 rad/s ≈ 955 rpm.
                    Assert.Equal(gearbox.backWheel.AngleRate * gearbox.GearRatio * 60 / (2 * Mathf.PI), engine.CurrentRpm, 0);
                    // The torque is the curve's value at that rpm times the ratio.
                    Assert.Equal(engine.torqueCurve.Evaluate(engine.CurrentRpm) * gearbox.GearRatio, engine.GetTorque(), 2);
                    checks++;
                }
            });
            // Over 120 frames, more than 60 must have been checked.
            Assert.True(checks > 60);
            Assert.True(gearbox.Engaged);
            // Closing the throttle, or pressing down, leaves no torque (down never drives backwards).
            Host.Frame();
            Assert.Equal(0, engine.GetTorque());
            // One frame of the down key.
            Hold(Key.DownArrow, 1f / 60);
            Assert.Equal(-1, engine.AccelerateCommand);
            Assert.Equal(0, engine.GetTorque());
        }

        [Fact]
        public void GearMeterShowsEPastTheSixthAndZeroWithNoGearbox()
        {
            LoadBike();
            var gearbox = Find<BikeTransmission>();
            Host.Frame();
            // The changer is off, so only GearUp moves the gear.
            Find<BikeAutomaticGearChanger>().enabled = false;
            // Seven ratios make a seventh gear possible.
            gearbox.gearRatios = new float[] { 80, 64, 51, 41, 33, 26, 21 };
            while (gearbox.CurrentGear < 7)
                gearbox.GearUp();
            Host.Frame();
            Assert.Equal(7, gearbox.CurrentGear);
            Assert.Equal("E", Text("Gear"));
            // With no transmission the meter shows 0.
            Find<RPMMeter>().bikeBaseTransmission = null;
            Host.Frame();
            Assert.Equal("0", Text("Gear"));
        }

        [Fact]
        public void RiderLeansWithTheBikerControlsPosition()
        {
            LoadBike();
            var frame = Body("Frame").transform;
            var torso = Body("Torso").transform;
            TestScene.Run(1);
            // Torso position in the frame's local space, so leaning is measured against the bike.
            Vector3 rest = frame.InverseTransformPoint(torso.position);
            Hold(Key.W, 1);
            Vector3 forward = frame.InverseTransformPoint(torso.position);
            // W moves the torso 0.25 to 0.4 forward and not sideways, and it returns after a
            // second without keys.
            Assert.InRange(forward.z - rest.z, 0.25f, 0.4f);
            Assert.Equal(rest.x, forward.x, 2);
            TestScene.Run(1);
            Assert.Equal(rest.z, frame.InverseTransformPoint(torso.position).z, 2);
            Hold(Key.D, 0.4f);
            // D moves it 0.1 to 0.2 to the right and rolls it, so the torso's right axis points
            // partly against the frame's up.
            Assert.InRange(frame.InverseTransformPoint(torso.position).x - rest.x, 0.1f, 0.2f);
            Assert.True(Vector3.Dot(torso.right, frame.up) < -0.1f, "rolled right");
        }

        [Fact]
        public void HandsAndFeetSitOnTheBarsAndPegsAndTheSwingingArmAimsAtItsWheel()
        {
            LoadBike();
            var seat = Find<Seat>();
            var attach = Find<BikerAttach>();
            var arm = Find<SwingingArm>();
            Hold(Key.UpArrow, 2, () =>
            {
                // Every frame the arm points at its wheel within acos 0.99999 ≈ 0.26° and stays
                // square to the body's right axis.
                Assert.True(Vector3.Dot(arm.transform.forward, (arm.wheel.position - arm.transform.position).normalized) > 0.99999f);
                Assert.Equal(0, Vector3.Dot(arm.transform.forward, arm.body.right), 4);
            });
            // Each limb aims at its seat target with its end within 1 cm; its tether joint runs
            // from the main frame, has clearance 2 and sits on the target.
            foreach (var (limb, tether, target) in new[] { (attach.arm_L, attach.hand_L, seat.handle_L), (attach.arm_R, attach.hand_R, seat.handle_R),
                (attach.leg_L, attach.foot_L, seat.footPeg_L), (attach.leg_R, attach.foot_R, seat.footPeg_R) })
            {
                Assert.Same(target, limb.target);
                Assert.True((limb.hand2.position - target.position).magnitude < 0.01f, limb.name + " " + (limb.hand2.position - target.position).magnitude);
                Assert.Same(seat.mainFrame, tether.body0);
                Assert.Equal(2, tether.posZ.clearance);
                Assert.True((tether.transform.position - target.position).magnitude < 0.01f, tether.name);
            }
        }

        [Fact]
        public void CameraFollowsTheFramesHeadingAndTurnsWithCameraLeftAndRight()
        {
            LoadBike();
            var camera = Find<BikeCamera>();
            // Signed difference from the expected yaw in degrees, with wrap-around: 359.6 against
            // 0 gives -0.4.
            float Yaw(float expected) => Mathf.DeltaAngle(expected, camera.transform.eulerAngles.y);
            TestScene.Run(0.5f);
            Assert.Equal(0, Yaw(0), 1);
            // The bike, on a stand (no gravity, so it cannot tip over), turned to face +x: the
            // camera eases round after it.
            foreach (var body in UnityEngine.Object.FindObjectsByType<ODERigidbody>(FindObjectsSortMode.None))
                body.noGravity = true;
            // Turns the BikeEngine's object a quarter turn to face +x.
            Find<BikeEngine>().transform.rotation = Quaternion.Euler(0, 90, 0);
            TestScene.Run(0.5f);
            // Part way through, the camera has turned only some of the way.
            Assert.InRange(camera.transform.eulerAngles.y, 10, 80);
            TestScene.Run(4);
            Assert.Equal(0, Yaw(90), 0);
            // Holding Z for one second swings the camera to 180; holding X for two brings it back
            // to 0.
            Hold(Key.Z, 1);
            TestScene.Run(5);
            Assert.Equal(0, Yaw(180), 0);
            Hold(Key.X, 2);
            TestScene.Run(5);
            Assert.Equal(0, Yaw(0), 0);
        }

        [Fact]
        public void EngineSoundVolumeAndPitchFollowTheRpm()
        {
            LoadBike();
            var engine = Find<BikeEngine>();
            var sound = Find<EngineSound>();
            TestScene.Run(1);
            // At idle only the lowRPM source plays.
            Assert.Equal(1, sound.lowRPM.volume);
            Assert.All(sound.harmonicAudioSources, h => Assert.Equal(0, h.volume));
            Hold(Key.UpArrow, 0.15f);
            float lowRpm = engine.CurrentRpm, lowVolume = sound.harmonicAudioSources[0].volume;
            Assert.True(lowRpm > sound.sampleRPM);
            Assert.Equal(0, sound.lowRPM.volume);
            // Harmonic k plays at pitch k × rpm / 48000: 6000 rpm gives 0.125 and 0.25.
            Assert.Equal(lowRpm / 48000, sound.harmonicAudioSources[0].pitch, 5);
            Assert.Equal(2 * lowRpm / 48000, sound.harmonicAudioSources[1].pitch, 5);
            Hold(Key.UpArrow, 0.3f);
            Assert.True(engine.CurrentRpm > lowRpm + 3000);
            Assert.Equal(engine.CurrentRpm / 48000, sound.harmonicAudioSources[0].pitch, 5);
            // More rpm raises the harmonic's volume by over 20%.
            Assert.True(sound.harmonicAudioSources[0].volume > lowVolume * 1.2f, sound.harmonicAudioSources[0].volume + " " + lowVolume);
            // Off the throttle the deceleration curves, quieter, take over.
            float onThrottle = sound.harmonicAudioSources[0].volume;
            Host.Frame();
            // One frame off the throttle drops it below 80%.
            Assert.True(sound.harmonicAudioSources[0].volume < onThrottle * 0.8f);
        }

        [Fact]
        public void BikeVerifyChecksTheRigOnAwake()
        {
            // A correct rig logs no assertion message while loading.
            string output = Console(LoadBike);
            Assert.DoesNotContain("Assertion failed", output);
            var verify = Find<BikeVerify>();
            Assert.Equal(2, verify.positionsMustMatch.Count);

            output = Console(() => TestScene.Load(() =>
            {
                Scenes.Build("Motocross");
                var back = UnityEngine.Object.FindObjectsByType<ODERigidbody>(FindObjectsSortMode.None).First(b => b.name == "Back Wheel");
                // Back Wheel moves 0.1 back and the first ODEConfigurableJoint found turns 5°
                // about y; each check must report its mismatch.
                back.transform.position += new Vector3(0, 0, -0.1f);
                var fork = Find<ODEConfigurableJoint>().transform;
                fork.rotation *= Quaternion.Euler(0, 5, 0);
            }));
            Assert.Contains("Assertion failed: position of Back Wheel Joint does not match Back Wheel", output);
            Assert.Contains("Assertion failed: axis X of Front Wheel Joint does not match axis X of Back Wheel Joint", output);
        }

        [Fact]
        public void SpawnTreesPlacesTreesOnTheTerrainsHeight()
        {
            LoadBike();
            var vegetation = Find<Vegetation>();
            Host.Frame();
            // Runs SpawnTree as the editor menu would.
            Menu(vegetation, nameof(Vegetation.SpawnTree));
            Assert.Equal(vegetation.numTrees, vegetation.transform.childCount);
            var heights = new System.Collections.Generic.HashSet<float>();
            for (int i = 0; i < vegetation.transform.childCount; i++)
            {
                var p = vegetation.transform.GetChild(i).position;
                Assert.InRange(p.x, vegetation.min.x, vegetation.max.x);
                Assert.InRange(p.z, vegetation.min.z, vegetation.max.z);
                // Each tree sits exactly at the terrain height for its x and z.
                Assert.Equal(vegetation.terrain.GetHeight(p.x, p.z), p.y);
                Assert.InRange(p.y, 0.5f, 3.5f);
                heights.Add(p.y);
            }
            // More than ten distinct heights show the trees are spread over the terrain.
            Assert.True(heights.Count > 10);
            Menu(vegetation, nameof(Vegetation.Clear));
            Assert.Equal(0, vegetation.transform.childCount);
        }

        [Fact]
        public void RagdollLimbsMenusRecordThePoseAndPutTheBodyBackOnItsLimb()
        {
            LoadBike();
            var limb = Find<Motocross.RagdollLimb>();
            TestScene.Run(0.5f);
            Vector3 before = limb.transform.position;
            // MatchLimb before ManualStart only logs an assertion and leaves the body where it
            // was.
            string output = Console(() => Menu(limb, "MatchLimb"));
            Assert.Contains("Assertion failed", output);
            Assert.Equal(before, limb.transform.position);

            Menu(limb, "ManualStart");
            Assert.True(limb.manuallyStarted);
            Vector3 local = limb.limb.InverseTransformPoint(limb.transform.position);
            Hold(Key.W, 1);
            // Leaning with W moves the body more than 0.2 from its recorded place on the limb.
            Assert.True((limb.limb.InverseTransformPoint(limb.transform.position) - local).magnitude > 0.2f);
            Menu(limb, "MatchLimb");
            Assert.True((limb.limb.InverseTransformPoint(limb.transform.position) - local).magnitude < 1e-4f);
            // MatchLimb puts it back within 1e-4 and turns it to the limb's rotation times
            // localRotation; Abs of the dot product accepts q and -q as the same rotation.
            Assert.True(Mathf.Abs(Quaternion.Dot(limb.limb.rotation * limb.localRotation, limb.transform.rotation)) > 0.99999f);
        }
    }
}
