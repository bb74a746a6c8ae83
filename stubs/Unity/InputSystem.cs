// Plain stand-in for the Input System package (UnityEngine.InputSystem), for running the scripts outside the engine.
using System;

namespace UnityEngine.InputSystem
{
    public class InputActionReference : Object
    {
        public InputAction action { get; } = new();
    }

    public class InputAction
    {
        object value;
        bool on;
        public event Action<CallbackContext> performed, canceled;
        public void Enable() => on = true;
        public void Disable() => on = false;

        public void Set(object value)
        {
            this.value = value;
            bool rest = value == null || value.Equals(Activator.CreateInstance(value.GetType()));
            if (on) (rest ? canceled : performed)?.Invoke(new CallbackContext { action = this, performed = !rest });
        }

        public struct CallbackContext
        {
            internal InputAction action;
            public bool performed { get; internal set; }
            public bool canceled => !performed;
            /// <summary>
            /// A value of another type gives default here, whereas the Input System throws
            /// InvalidOperationException.
            /// </summary>
            public T ReadValue<T>() where T : struct => action.value is T v ? v : default;
        }
    }
}
