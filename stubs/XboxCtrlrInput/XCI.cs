// Stand-in for the XboxCtrlrInput pad plugin: no device is read. The host sets each pad's
// buttons and axes; Down and Up hold only in the frame the state changed.
using UnityEngine;

namespace XboxCtrlrInput {
    public enum XboxController { Any, First, Second, Third, Fourth }
    public enum XboxButton { A, B, Back }
    public enum XboxAxis { LeftStickX, LeftStickY, RightStickX, RightStickY }

    public static class XCI {
        internal static readonly HostState pads = new HostState();

        static string Key(XboxController pad, object control) { return (int)pad + "." + control; }

        public static bool GetButton(XboxButton button, XboxController pad) { return pads.Get(Key(pad, button)) > 0; }
        public static bool GetButtonDown(XboxButton button, XboxController pad) { return GetButton(button, pad) && pads.Changed(Key(pad, button)); }
        public static bool GetButtonUp(XboxButton button, XboxController pad) { return !GetButton(button, pad) && pads.Changed(Key(pad, button)); }
        public static float GetAxis(XboxAxis axis, XboxController pad) { return pads.Get(Key(pad, axis)); }

        /// <summary>Host side: a pad's button.</summary>
        public static void SetButton(XboxController pad, XboxButton button, bool down) { pads.Set(Key(pad, button), down ? 1 : 0); }
        /// <summary>Host side: a pad's stick axis, -1 to 1.</summary>
        public static void SetAxis(XboxController pad, XboxAxis axis, float value) { pads.Set(Key(pad, axis), value); }
    }
}
