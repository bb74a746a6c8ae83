// Plain stand-in for the Unity engine (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems), for running the scripts outside the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> persistent = new(), runtime = new();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void RemoveListener(UnityAction call) => runtime.Remove(call);
        public void AddPersistentListener(UnityAction call) => persistent.Add(call);
        public void Invoke() { foreach (UnityAction a in persistent.Concat(runtime).ToArray()) a(); }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new();
    }

    public class InputField : Behaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// An empty component in this stub; Unity's EventSystem runs the input modules that send
    /// pointer and key events to UI.
    /// </summary>
    public class EventSystem : MonoBehaviour { }
}
