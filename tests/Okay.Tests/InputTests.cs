/*
 * Checks that InputsModifiers, brought in by a Demos.Utils component, counts Right Ctrl as
 * modifier 2 but not modifier 1, and reports nothing once disabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Okay.Tests
{
    public class InputTests
    {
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
            // Released so the held key does not carry into later frames.
            Keyboard.current.SetKey(Key.RightCtrl, false);
        }
    }
}
