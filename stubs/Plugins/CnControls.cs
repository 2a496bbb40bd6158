// Stand-in for the CnControls asset-store plugin (the on-screen virtual joystick): the axes read
// the values the host (a test, the example) sets, as a player's thumb would. Cleared on Host.Reset.
using System.Collections.Generic;
using UnityEngine;

namespace CnControls
{
    public static class CnInputManager
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        static CnInputManager() { Host.OnReset += axes.Clear; }

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;

        /// <summary>The host moves the joystick: the axis reads this value until set again (0 is released).</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    }
}
