// Stand-in for Unity Standard Assets' CrossPlatformInput (the on-screen virtual buttons): buttons
// the host (a test, the example) presses and releases, seen by the scripts on the engine's frames.
// Cleared on Host.Reset.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        class VirtualButton { public bool held; public int downFrame = -1, upFrame = -1; }

        static readonly Dictionary<string, VirtualButton> buttons = new Dictionary<string, VirtualButton>();

        static CrossPlatformInputManager() { Host.OnReset += buttons.Clear; }

        static VirtualButton Button(string name)
        {
            if (!buttons.TryGetValue(name, out VirtualButton b)) buttons[name] = b = new VirtualButton();
            return b;
        }

        public static bool GetButton(string name) => Button(name).held;
        public static bool GetButtonDown(string name) => Button(name).downFrame == Time.frameCount;
        public static bool GetButtonUp(string name) => Button(name).upFrame == Time.frameCount;

        /// <summary>The host presses the button: GetButtonDown is true during the next frame only,
        /// GetButton until SetButtonUp. Pressing a held button does nothing.</summary>
        public static void SetButtonDown(string name)
        {
            VirtualButton b = Button(name);
            if (b.held) return;
            b.held = true;
            b.downFrame = Time.frameCount + 1;
        }

        /// <summary>The host releases the button: GetButtonUp is true during the next frame only.
        /// Releasing a button that is not held does nothing.</summary>
        public static void SetButtonUp(string name)
        {
            VirtualButton b = Button(name);
            if (!b.held) return;
            b.held = false;
            b.upFrame = Time.frameCount + 1;
        }
    }
}
