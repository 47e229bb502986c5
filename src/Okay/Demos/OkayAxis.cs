/*
 * Combines two on-screen buttons, an input action and a command set from script into one axis
 * value.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Okay.Demos
{
    public class OkayAxis : MonoBehaviour
    {
        public OkayButton positiveButton;
        public OkayButton negativeButton;
        public InputAction inputAction;
        float _command = 0;

        /// <summary>
        /// Ties favour a; for example, (0.3, -0.3) returns 0.3 and (0.2, -0.7) returns -0.7.
        /// </summary>
        static float GetLargestAbsoluteValue(float a, float b) {
            return (Mathf.Abs(a) >= Mathf.Abs(b)) ? a : b;
        }
        
        public void SetCommand(float inCommand) {
            _command = inCommand;
        }

        /// <summary>
        /// The positive button wins even when both are held. Without buttons, the stronger of the
        /// action and the command is returned with its sign.
        /// </summary>
        public float GetValue() {
            if (positiveButton && positiveButton.Pressed) {
                return 1;
            }
            if (negativeButton && negativeButton.Pressed) {
                return -1;
            }
            return GetLargestAbsoluteValue(inputAction.ReadValue<float>(), _command);
        }
    }
}
