/*
 * Exercises four scene tools end to end: putting bodies back to their starting state with
 * Backspace, drawing mass labels, recording values into a replay curve, and solving a two-bone IK
 * limb. The scene tests build their scene through TestScene.Load, then advance the player loop
 * with TestScene.Run, Host.Run or Host.Frame and check transforms, labels or component state
 * between frames. The replay test drives its curve directly, with no scene.
 */
using System.Linq;
using Okay.Demos;
using Okay.IK;
using Okay.Replay;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Okay.Tests
{
    public class SceneToolsTests
    {
        [Fact]
        public void BackPutsEveryBodyBackWhereItStarted()
        {
            ODERigidbody box = null;
            SceneResetter resetter = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                resetter = new GameObject("Demo").AddComponent<SceneResetter>();
                // The box is parented under the resetter's object, and the assertions below read
                // its starting state as initialStates[0].
                box = Object.Instantiate(Scenes.BoxPrefab(Vector3.one), new Vector3(0, 3, 0), Quaternion.identity, resetter.transform).GetComponent<ODERigidbody>();
            });
            TestScene.Run(2);
            // Dropped from y 3, the unit box has come to rest after 2 seconds with its centre 0.5
            // above the ground, checked to one decimal.
            Assert.Equal(0.5f, box.transform.position.y, 1);
            // Backspace is held for exactly one frame and released before the next, so the reset
            // is triggered from a single frame.
            Keyboard.current.SetKey(Key.Backspace, true);
            Host.Frame();
            Keyboard.current.SetKey(Key.Backspace, false);
            // The start is taken after waitFrames frames, the first of which already moved the box a little.
            Assert.InRange(resetter.initialStates[0].position.y, 2.99f, 3);
            Assert.Equal(resetter.initialStates[0].position, box.transform.position);
            // The box must be awake after the reset so that it falls again right away, which the
            // last check relies on.
            Assert.True(box.IsAwake);
            TestScene.Run(0.2f);
            // After 0.2 s the box has dropped below its start but not reached the ground, so its
            // height lies between 2 and 2.95.
            Assert.InRange(box.transform.position.y, 2, 2.95f);
        }

        [Fact]
        public void DrawMassesLabelsTheMassesInFrontOfTheCameraWhenItsOptionIsOn()
        {
            ODERigidbody box = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                new GameObject("Utils").AddComponent<DrawMasses>();
                var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
                // The camera sits at z -10 with the default rotation, so the box at z 0 is ahead
                // of it.
                camera.transform.position = new Vector3(0, 0, -10);
                var prefab = Scenes.BoxPrefab(Vector3.one);
                box = Object.Instantiate(prefab, new Vector3(0, 5, 0), Quaternion.identity).GetComponent<ODERigidbody>();
                // This second box at z -20 is behind the camera, so exactly one label is expected.
                Object.Instantiate(prefab, new Vector3(0, 5, -20), Quaternion.identity);
            });
            Host.Frame();
            // While the DrawBodyMasses preference is unset, no label is drawn.
            Assert.Empty(GUI.s_labels);
            PlayerPrefs.SetInt("DrawBodyMasses", 1);
            Host.Frame();
            // The single label is the front box's mass formatted with one decimal place.
            Assert.Equal(new[] { string.Format("{0:f01}", box.Mass.mass) }, GUI.s_labels);
        }

        [Fact]
        public void StagedAndSavedValuesPlayBackFromTheCurve()
        {
            var curve = new ReplayCurve(ReplayManager.BUFFER_SIZE, true);
            for (int frame = 0; frame < 8; frame++)
            {
                // Frame 3 stages null, so no key is written for it, while every other frame stages
                // twice its number.
                curve.Stage(frame == 3 ? null : frame * 2f);
                curve.Save(frame);
            }
            // Rewound to frame 6: saving there replaces its key and drops the later ones.
            curve.Stage(20);
            curve.Save(6);
            curve.Refresh();
            // Frame 3 has no key and frame 7 was dropped by the save at 6, which leaves keys 0, 1,
            // 2, 4, 5 and 6.
            Assert.Equal(new[] { 0f, 1, 2, 4, 5, 6 }, curve.curve.keys.Select(k => k.time));
            // Frame 3 reads 6, between the values 4 and 8 at frames 2 and 4, and frame 7, past the
            // last key, holds the 20 saved at frame 6.
            foreach (var (frame, value) in new[] { (0, 0f), (2, 4f), (3, 6f), (5, 10f), (6, 20f), (7, 20f) })
            {
                curve.Evaluate(frame);
                Assert.Equal(value, curve.currentValue, 4);
            }
        }

        [Fact]
        public void IKLimbPutsTheHandOnItsTarget()
        {
            IKLimb limb = null;
            TestScene.Load(() =>
            {
                var ik = new GameObject("IK").AddComponent<IKManager>();
                ik.upperArm = Scenes.Point("upperArm", ik.transform, Vector3.zero);
                ik.forearm = Scenes.Point("forearm", ik.transform, Vector3.zero);
                ik.hand = Scenes.Point("hand", ik.transform, Vector3.zero);
                limb = new GameObject("Arm").AddComponent<IKLimb>();
                limb.ik = ik;
                limb.trunc = Scenes.Point("trunc", null, Vector3.zero);
                // Each point is created under the one before it, giving the chain trunc, upper
                // arm, forearm and hand.
                limb.upperArm2 = Scenes.Point("upperArm2", limb.trunc, new Vector3(0, 1, 0));
                limb.forearm2 = Scenes.Point("forearm2", limb.upperArm2, new Vector3(0, 0.8f, 0.3f));
                limb.hand2 = Scenes.Point("hand2", limb.forearm2, new Vector3(0, 1, 0.45f));
                // The target starts exactly at the hand, so the first frame must leave the hand on
                // it.
                limb.target = Scenes.Point("target", null, limb.hand2.position);
                limb.ManualStart();
            });
            Host.Frame();
            Assert.Equal(0, (limb.hand2.position - limb.target.position).magnitude, 3);
            limb.target.position = new Vector3(0.15f, 1.1f, 0.4f);
            // Thirty frames give the limb time to reach the moved target.
            Host.Run(30);
            Assert.Equal(0, (limb.hand2.position - limb.target.position).magnitude, 3);
            // Reaching the target must not stretch the bone: the upper arm to forearm distance
            // stays upperArmLength to four decimals.
            Assert.Equal(limb.upperArmLength, (limb.forearm2.position - limb.upperArm2.position).magnitude, 4);
        }
    }
}
