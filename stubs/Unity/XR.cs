// Plain stand-in for the XR Interaction Toolkit package (UnityEngine.XR.Interaction.Toolkit), for running the scripts outside the engine.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit;

namespace UnityEngine.XR
{
    public class InputDevice
    {
        readonly Dictionary<InputHelpers.Button, float> values = new();
        public float this[InputHelpers.Button button] { get => values.GetValueOrDefault(button); set => values[button] = value; }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class XRController : MonoBehaviour
    {
        public InputDevice inputDevice { get; } = new();
    }

    public class XRInteractionManager : MonoBehaviour { }

    public class XRSimpleInteractable : MonoBehaviour
    {
        public UnityEvent hoverEntered, hoverExited, selectEntered, selectExited;
    }

    public static class InputHelpers
    {
        public enum Button { None, MenuButton, Trigger, Grip, PrimaryButton, SecondaryButton }

        /// <summary>
        /// A -1 threshold here counts any positive value, and true is always returned; the toolkit
        /// uses 0.1 then, returning false for a missing feature.
        /// </summary>
        public static bool IsPressed(InputDevice device, Button button, out bool isPressed, float pressThreshold = -1)
        {
            var v = device[button];
            isPressed = v > 0 && v >= pressThreshold;
            return true;
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Inputs
{
    public enum Cardinal { North, South, East, West }

    public static class CardinalUtility
    {
        public static Cardinal GetNearestCardinal(Vector2 value) =>
            Mathf.Abs(value.y) >= Mathf.Abs(value.x) ? (value.y >= 0 ? Cardinal.North : Cardinal.South) : (value.x >= 0 ? Cardinal.East : Cardinal.West);
    }
}
