using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Okay.Tests
{
    public class InputTests
    {
        [Fact]
        public void WrappersReadTheirKeysAndMouse()
        {
            TestScene.Load(() => { });
            var drop = new DropStuffControls();
            var hand = new HandControls();
            var vehicle = new VehicleControls();
            var biker = new BikerControls();
            var bikeCamera = new VehicleCameraControls();
            var all = new InputControls[] { drop, hand, vehicle, biker, bikeCamera };
            foreach (var c in all) c.Enable();
            foreach (var key in new[] { Key.Digit5, Key.UpArrow, Key.LeftArrow, Key.D, Key.R, Key.X })
                Keyboard.current.SetKey(key, true);
            Mouse.current.SetButton(0, true);
            Mouse.current.SetPosition(new Vector2(100, 200));
            Host.Frame();
            Assert.True(drop.drop.torus.WasPressedThisFrameU());
            Assert.False(drop.drop.box.IsPressed());
            Assert.True(hand.grab.withMouse.IsPressed());
            Assert.Equal(new Vector2(100, 200), hand.grab.mousePosition.ReadValue<Vector2>());
            Assert.Equal(1, vehicle.vehicle.accelerate.ReadValue<float>());
            Assert.Equal(-1, vehicle.vehicle.turn.ReadValue<float>());
            Assert.Equal(new Vector3(1, 1, 0).normalized, biker.biker.position.ReadValue<Vector3>());
            Assert.True(bikeCamera.controls.cameraRight.IsPressedU());
            Host.Frame();
            Assert.False(drop.drop.torus.WasPressedThisFrameU());
            Assert.True(drop.drop.torus.IsPressed());

            foreach (var key in new[] { Key.Digit5, Key.UpArrow, Key.LeftArrow, Key.D, Key.R, Key.X })
                Keyboard.current.SetKey(key, false);
            Mouse.current.SetButton(0, false);
            foreach (var c in all) c.Disable();
        }

        [Fact]
        public void InputsModifiersReadTheModifierKeysWhileEnabled()
        {
            TestScene.Load(() => new GameObject("Utils").AddComponent<Demos.Utils>());
            Host.Frame();
            var modifiers = InputsModifiers.Instance;
            Keyboard.current.SetKey(Key.RightCtrl, true);
            Host.Frame();
            Assert.False(modifiers.Modifier1_Pressed);
            Assert.True(modifiers.Modifier2_Pressed);
            modifiers.enabled = false;
            Assert.False(modifiers.Modifier2_Pressed);
            Keyboard.current.SetKey(Key.RightCtrl, false);
        }
    }
}
