// Typed commands that stand for the user's devices; objects are named by their path in the scene.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit;

namespace Example
{
    public static class Commands
    {
        public const string Help = "commands: click PATH | type PATH TEXT | key KEY down|up | axis NAME VALUE | action NAME X [Y] | press PATH BUTTON VALUE"
            + " | move PATH X Y Z | hover|unhover|select|deselect PATH | wait SECONDS | show | quit";

        /// <summary>
        /// Runs one command line ("quoted words" hold spaces). A device command takes effect at the start of the next
        /// frame, which it steps; wait steps the loop in real time. Errors are one line on Engine.Log. False on quit.
        /// </summary>
        public static bool Execute(string line)
        {
            var t = Regex.Matches(line, "\"([^\"]*)\"|\\S+").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
            if (t.Length == 0 || t[0].StartsWith("#")) return true;
            string A(int i) => i < t.Length ? t[i] : throw new ArgumentException("missing argument");
            float F(int i) => float.Parse(A(i), CultureInfo.InvariantCulture);
            try
            {
                switch (t[0])
                {
                    case "quit": return false;
                    case "show": Engine.Log.Write(Engine.Dump()); return true;
                    case "wait": Engine.Run(F(1)); return true;
                }
                Action act = t[0] switch
                {
                    "click" => Get<Button>(A(1)).onClick.Invoke,
                    "type" => Type(Get<InputField>(A(1)), string.Join(" ", t.Skip(2))),
                    "key" => Key(Enum.Parse<KeyCode>(A(1), true), A(2) == "down"),
                    "axis" => Axis(A(1), F(2)),
                    "action" => Act(Scene.Current.Actions[A(1)].action, t.Length > 3 ? new Vector2(F(2), F(3)) : (object)F(2)),
                    "press" => Press(Get<XRController>(A(1)), Enum.Parse<InputHelpers.Button>(A(2), true), F(3)),
                    "move" => Move(Find(A(1)).transform, new Vector3(F(2), F(3), F(4))),
                    "hover" => Get<XRSimpleInteractable>(A(1)).hoverEntered.Invoke,
                    "unhover" => Get<XRSimpleInteractable>(A(1)).hoverExited.Invoke,
                    "select" => Get<XRSimpleInteractable>(A(1)).selectEntered.Invoke,
                    "deselect" => Get<XRSimpleInteractable>(A(1)).selectExited.Invoke,
                    _ => throw new ArgumentException("unknown command")
                };
                Engine.Post(act);
                Engine.Step();
            }
            catch (Exception e)
            {
                Engine.Log.WriteLine($"error: {line.Trim()}: {e.Message} ({Help})");
            }
            return true;
        }

        static Action Type(InputField f, string text) => () => f.text = text;
        static Action Key(KeyCode k, bool down) => () => Input.SetKey(k, down);
        static Action Axis(string name, float v) => () => Input.SetAxis(name, v);
        static Action Act(UnityEngine.InputSystem.InputAction a, object v) => () => a.Set(v);
        static Action Press(XRController c, InputHelpers.Button b, float v) => () => c.inputDevice[b] = v;
        static Action Move(Transform t, Vector3 p) => () => t.position = p;

        /// <summary>The object at this path ("Canvas/PanelConnect/InputHost"), inactive ones included.</summary>
        public static GameObject Find(string path)
        {
            var s = path.Trim('/').Split('/');
            for (int i = s.Length; i > 0; i--)
            {
                var g = GameObject.Find(string.Join("/", s.Take(i)));
                foreach (var n in s.Skip(i))
                    g = g?.transform.GetComponentsInChildren<Transform>(true).FirstOrDefault(k => k.parent == g.transform && k.name == n)?.gameObject;
                if (g != null) return g;
            }
            throw new ArgumentException("no object " + path);
        }

        public static T Get<T>(string path) where T : Component =>
            Find(path).GetComponent<T>() ?? throw new ArgumentException($"{path} has no {typeof(T).Name}");
    }
}
