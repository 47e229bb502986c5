/*
 * Tests the demo camera scripts by building a small scene in TestScene.Load, stepping it with
 * Host, and feeding held keys, mouse buttons and mouse deltas through the simulated Keyboard and
 * Mouse. Each test reads back transforms or active flags: how far CameraController moves and
 * turns, which camera CameraManager keeps and how its proxy cycles, and how CameraLookAt aims at a
 * target that moves. Keys and buttons stay held until set false, so each test releases what it
 * pressed.
 */
using Okay.Demos;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Okay.Tests
{
    public class CameraTests
    {
        [Fact]
        public void CameraControllerMovesAndTurnsFromItsInputAndModifierOneMakesItFaster()
        {
            CameraController camera = null;
            TestScene.Load(() =>
            {
                new GameObject("Utils").AddComponent<InputsModifiers>();
                camera = new GameObject("Camera").AddComponent<CameraController>();
            });
            Host.Frame();
            Keyboard.current.SetKey(Key.W, true);
            Host.Run(30);
            // Thirty frames with W held move the camera 5 units along z.
            Assert.Equal(5, camera.transform.position.z, 3);
            Keyboard.current.SetKey(Key.LeftShift, true);
            Host.Run(30);
            Keyboard.current.SetKey(Key.W, false);
            Keyboard.current.SetKey(Key.LeftShift, false);
            // The thirty frames with LeftShift also held add 25 more, five times the 5 of the
            // plain run.
            Assert.Equal(30, camera.transform.position.z, 3);

            Mouse.current.SetButton(1, true);
            Mouse.current.SetDelta(new Vector2(10, 0));
            Host.Frame();
            Mouse.current.SetButton(1, false);
            Host.Frame();
            // The delta of 10 along x, given while button 1 is held, ends as a yaw of 2.5°.
            Assert.Equal(2.5f, camera.transform.eulerAngles.y, 3);
        }

        [Fact]
        public void CameraManagerKeepsTheLastActiveCameraAndTheProxySwitchesToTheNext()
        {
            Camera[] cameras = null;
            TestScene.Load(() =>
            {
                // A disabled manager made first is not the singleton.
                new GameObject("Disabled Manager").AddComponent<CameraManager>().enabled = false;
                var root = new GameObject("Cameras").AddComponent<CameraManagerProxy>();
                var manager = new GameObject("Manager").AddComponent<CameraManager>();
                manager.transform.SetParent(root.transform);
                cameras = new Camera[3];
                for (int i = 0; i < 3; i++)
                    cameras[i] = new GameObject("Camera " + i).AddComponent<Camera>();
                // Camera 2 starts inactive, so after the first frame camera 1, the last active
                // one, is current and the only active camera.
                cameras[2].gameObject.SetActive(false);
                manager.cameras = cameras;
            });
            Host.Frame();
            Assert.Equal(cameras[1], CameraManager.StaticGetCurrentCamera());
            Assert.Equal(new[] { false, true, false }, System.Array.ConvertAll(cameras, c => c.gameObject.activeSelf));
            Object.FindFirstObjectByType<CameraManagerProxy>().SwitchCamera_();
            Object.FindFirstObjectByType<CameraManagerProxy>().SwitchCamera_();
            // Two switches from camera 1 go to camera 2 and then wrap to camera 0, so camera 2,
            // inactive at the start, is still in the cycle.
            Assert.Equal(cameras[0], CameraManager.StaticGetCurrentCamera());
            CameraManager.Instance.PrevCamera();
            // PrevCamera from camera 0 wraps back to camera 2, which is then the only active one.
            Assert.Equal(new[] { false, false, true }, System.Array.ConvertAll(cameras, c => c.gameObject.activeSelf));
        }

        [Fact]
        public void CameraLookAtFollowsItsTargetWithoutRolling()
        {
            Transform camera = null, target = null;
            TestScene.Load(() =>
            {
                target = new GameObject("Target").transform;
                target.position = new Vector3(0, 0, 10);
                var lookAt = new GameObject("Camera").AddComponent<CameraLookAt>();
                lookAt.target = target;
                camera = lookAt.transform;
            });
            Host.Frame();
            Assert.Equal(1, camera.forward.z, 4);
            target.position = new Vector3(10, 10, 0);
            Host.Frame();
            Assert.Equal(new Vector3(1, 1, 0).normalized.x, camera.forward.x, 4);
            Assert.Equal(new Vector3(1, 1, 0).normalized.y, camera.forward.y, 4);
            // A right vector with no y stays level, so the camera has not rolled while turning up
            // toward the target.
            Assert.Equal(0, camera.right.y, 4);
        }
    }
}
