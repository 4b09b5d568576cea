/*
 * Maps the game's abstract buttons and axes onto one pad's A and B buttons and its two sticks,
 * reading each through XCI for the controller fixed at construction. The three button queries
 * share a single mapping, so pressed, released and held always read the same pad button. The menu
 * axes and the move axes read the same left stick.
 */
using UnityEngine;
using XboxCtrlrInput;

namespace PlayerInput {
    /// <summary>
    /// Input from one Xbox pad: Move and Menu on the left stick, Rake on the right stick, A for
    /// MenuSelect and MakePile, B for MenuCancel and DestroyPile.
    /// </summary>
    public class XboxControllerInputSource<TTarget> : InputSource<TTarget> where TTarget : MonoBehaviour {
        XboxController controller;

        public XboxControllerInputSource(XboxController controller) {
            this.controller = controller;
        }

        static XboxButton PadButton(InputButton button) {
            // Only MenuSelect and MakePile go to A. Every other InputButton value, including
            // MenuCancel and DestroyPile, reads B.
            return button == InputButton.MenuSelect || button == InputButton.MakePile ? XboxButton.A : XboxButton.B;
        }

        public override bool ButtonPressedThisFrame(InputButton button) {
            return XCI.GetButtonDown(PadButton(button), controller);
        }

        public override bool ButtonReleasedThisFrame(InputButton button) {
            return XCI.GetButtonUp(PadButton(button), controller);
        }

        public override bool ButtonDown(InputButton button) {
            return XCI.GetButton(PadButton(button), controller);
        }

        public override float Axis(InputAxis axis) {
            switch (axis) {
                case InputAxis.MoveX:
                case InputAxis.MenuX:
                    return XCI.GetAxis(XboxAxis.LeftStickX, controller);
                case InputAxis.MoveY:
                case InputAxis.MenuY:
                    return XCI.GetAxis(XboxAxis.LeftStickY, controller);
                case InputAxis.RakeX:
                    return XCI.GetAxis(XboxAxis.RightStickX, controller);
                // RakeY and any other axis value fall here and read the right stick's vertical
                // axis.
                default:
                    return XCI.GetAxis(XboxAxis.RightStickY, controller);
            }
        }
    }
}
