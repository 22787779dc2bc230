// A plain stand-in for the Unity engine's input and debug drawing: the host sets the input state
// that the script reads; drawing belongs to the renderer, which is not rebuilt.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static HashSet<string> buttonsHeld = new HashSet<string>();
        private static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetButton(string buttonName)
        {
            return buttonsHeld.Contains(buttonName);
        }

        public static float GetAxis(string axisName)
        {
            float value;
            axes.TryGetValue(axisName, out value);
            return value;
        }

        /// <summary>
        /// Host side: holds a button until ResetInputAxes.
        /// </summary>
        public static void SetButton(string buttonName)
        {
            buttonsHeld.Add(buttonName);
        }

        /// <summary>
        /// Host side: sets an axis until ResetInputAxes.
        /// </summary>
        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        public static void ResetInputAxes()
        {
            buttonsHeld.Clear();
            axes.Clear();
        }
    }

    public static class Debug
    {
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }
}
