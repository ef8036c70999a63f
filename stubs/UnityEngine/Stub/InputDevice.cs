// Stand-in for the Unity engine: the input device (typed lines → clicks, toggles, text input, screen print; plugin verbs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityStub
{
    /// <summary>One user action a line: built-in verbs click, toggle, type, print, wait, pause, quit, help; plugins add verbs with <see cref="Register"/>.</summary>
    public static class InputDevice
    {
        private static readonly Dictionary<string, (Action<string> Handler, string Help)> s_Verbs =
            new Dictionary<string, (Action<string>, string)>(StringComparer.OrdinalIgnoreCase);

        static InputDevice()
        {
            Register("click", Click, "click <object path>      press a button (or any click handler) on the object");
            Register("toggle", Toggle, "toggle <path> [on|off]   flip a toggle, or set it on/off");
            Register("type", TypeText, "type <path> <text>       enter text into an input field (then end the edit)");
            Register("print", _ => Console.Out.Write(Print()), "print                    list the active objects with visible texts and images");
            Register("wait", Wait, "wait [seconds]           let the app run (default 1 s of app time) before the next line");
            Register("pause", a => Player.Pause(a == "on" ? true : a == "off" ? false : throw new InputException("pause on|off")),
                "pause on|off             send the app to the background / bring it back (OnApplicationPause)");
            Register("quit", _ => Application.Quit(), "quit                     quit the app (OnApplicationQuit, then the scene is destroyed)");
            Register("help", _ => Console.Out.Write(Help()), "help                     list the commands");
            Fingers.RegisterVerbs();
        }

        /// <summary>Adds (or replaces) a verb; the handler gets the rest of the line after the verb.</summary>
        public static void Register(string verb, Action<string> handler, string help)
        {
            lock (s_Verbs) s_Verbs[verb] = (handler, help);
        }

        /// <summary>The verbs and their help lines.</summary>
        public static string Help()
        {
            lock (s_Verbs) return string.Concat(s_Verbs.OrderBy(v => v.Key).Select(v => v.Value.Help + "\n"));
        }

        /// <summary>Runs one typed line. Returns false (and writes why) when the line could not be done.</summary>
        public static bool Execute(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            int sp = line.IndexOf(' ');
            string verb = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            (Action<string> Handler, string Help) entry;
            lock (s_Verbs)
                if (!s_Verbs.TryGetValue(verb, out entry)) { Console.Out.WriteLine($"unknown command '{verb}' (try help)"); return false; }
            try { entry.Handler(rest); return true; }
            catch (InputException e) { Console.Out.WriteLine(e.Message); return false; }
            catch (Exception e) { Debug.LogException(e); return false; }
        }

        /// <summary>A user-level failure of a verb (written as a plain line).</summary>
        public sealed class InputException : Exception { public InputException(string m) : base(m) { } }

        private static void Wait(string args)
        {
            float s = args.Length == 0 ? 1f : float.Parse(args, System.Globalization.CultureInfo.InvariantCulture);
            float end = Time.unscaledTime + s;
            Player.RunUntil(() => Time.unscaledTime >= end - 1e-4f || Application.s_Quit, Math.Max(30f, s * 4));
        }

        /// <summary>The active object at the path, or an InputException. A name ending in "#n" is the n-th (from 1) of same-named siblings.</summary>
        public static GameObject Resolve(string path)
        {
            GameObject go = FindNth(path);
            if (go == null) throw new InputException($"no active object '{path}'");
            return go;
        }

        /// <summary>The active object at the path, unless a CanvasGroup over it stops raycasts or interaction.</summary>
        public static GameObject Reach(string path)
        {
            GameObject go = Resolve(path);
            foreach (CanvasGroup g in go.GetComponentsInParent<CanvasGroup>())
                if (!g.blocksRaycasts || !g.interactable)
                    throw new InputException($"'{path}' can't be reached: {g.name} {(g.blocksRaycasts ? "is not interactable" : "doesn't block raycasts (hidden)")}");
            return go;
        }

        private static GameObject FindNth(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            int first = Array.FindIndex(parts, p => Regex.IsMatch(p, "#[0-9]+$"));
            if (first < 0) return GameObject.Find(path);
            IEnumerable<Transform> level = first == 0
                ? Lifecycle.Objects.Where(g => g.IsLive && ReferenceEquals(g.transform.m_Parent, null)).Select(g => g.transform)
                : GameObject.Find(string.Join("/", parts, 0, first))?.transform.m_Children ?? new List<Transform>();
            Transform t = null;
            for (int i = first; i < parts.Length; i++)
            {
                Match m = Regex.Match(parts[i], "^(.*)#([0-9]+)$");
                string name = m.Success ? m.Groups[1].Value : parts[i];
                t = level.Where(c => c.gameObject.name == name).Skip(m.Success ? int.Parse(m.Groups[2].Value) - 1 : 0).FirstOrDefault();
                if (t == null) return null;
                level = t.m_Children;
            }
            return t.gameObject.IsLive ? t.gameObject : null;
        }

        /// <summary>Splits "path rest": the path may contain spaces when quoted ("A/My Button" text).</summary>
        public static (string Path, string Tail) SplitPath(string s)
        {
            if (s.StartsWith("\""))
            {
                int end = s.IndexOf('"', 1);
                if (end > 0) return (s.Substring(1, end - 1), s.Substring(end + 1).Trim());
            }
            int sp = s.IndexOf(' ');
            return sp < 0 ? (s, "") : (s.Substring(0, sp), s.Substring(sp + 1).Trim());
        }

        private static PointerEventData Pointer(GameObject go)
        {
            // Every click reports the screen centre as its position and press position, wherever
            // the object is. In Unity the event carries the real pointer position.
            Vector2 pos = new Vector2(Screen.width / 2f, Screen.height / 2f);
            return new PointerEventData(EventSystem.current) { position = pos, pressPosition = pos, pointerPress = go };
        }

        private static void Click(string args)
        {
            GameObject go = Reach(SplitPath(args).Path);
            if (go.GetComponent<Selectable>() is Selectable s && !s.IsInteractable())
                throw new InputException($"'{args}' is not interactable");
            bool any = false;
            // Only click handlers on the object itself get the click. Unity's input module sends
            // the click to the nearest object, up the parent chain, that has a click handler. So
            // clicking a child such as a button's label reaches the button in Unity, but here it
            // fails with "nothing to click on".
            foreach (IPointerClickHandler h in go.GetComponents<IPointerClickHandler>())
            {
                if (h is Behaviour b && !b.isActiveAndEnabled) continue;
                h.OnPointerClick(Pointer(go));
                any = true;
            }
            if (!any) throw new InputException($"nothing to click on '{args}'");
        }

        private static void Toggle(string args)
        {
            var (path, rest) = SplitPath(args);
            UnityEngine.UI.Toggle t = Reach(path).GetComponent<UnityEngine.UI.Toggle>();
            if (t == null || !t.isActiveAndEnabled) throw new InputException($"no toggle on '{path}'");
            if (!t.IsInteractable()) throw new InputException($"'{path}' is not interactable");
            t.isOn = rest == "on" ? true : rest == "off" ? false : !t.isOn;
        }

        private static void TypeText(string args)
        {
            var (path, text) = SplitPath(args);
            InputField f = Reach(path).GetComponent<InputField>();
            if (f == null || !f.isActiveAndEnabled) throw new InputException($"no input field on '{path}'");
            if (!f.IsInteractable()) throw new InputException($"'{path}' is not interactable");
            if (text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"")) text = text.Substring(1, text.Length - 2);
            f.ActivateInputField();
            f.text = text;
            f.DeactivateInputField();
        }

        /// <summary>The active objects, one path a line, with the visible texts ("…") and images ([name]) on them.</summary>
        public static string Print()
        {
            var sb = new StringBuilder();
            foreach (GameObject root in Lifecycle.Objects.Where(g => g.IsLive && ReferenceEquals(g.transform.m_Parent, null)).ToArray())
                PrintTree(root.transform, root.name, sb);
            return sb.ToString();
        }

        private static void PrintTree(Transform t, string path, StringBuilder sb)
        {
            if (!t.gameObject.activeInHierarchy) return;
            sb.Append(path);
            foreach (Component c in t.gameObject.m_Components)
            {
                switch (c)
                {
                    case Text x when x.IsVisible() && x.text.Length > 0: sb.Append(" \"").Append(x.text.Replace("\n", "\\n")).Append('"'); break;
                    case Image i when i.IsVisible(): sb.Append(" [image ").Append(i.sprite != null ? i.sprite.name : "-").Append(']'); break;
                    case RawImage r when r.IsVisible(): sb.Append(" [raw image ").Append(r.texture != null ? r.texture.name : "-").Append(']'); break;
                    case Renderer m when m.enabled && m.sharedMaterial != null && m.sharedMaterial.mainTexture != null: sb.Append(" [texture ").Append(m.sharedMaterial.mainTexture.name).Append(']'); break;
                    case AudioSource a when a.isPlaying: sb.Append(" (playing ").Append(a.clip != null ? a.clip.name : "-").Append(')'); break;
                    case Button b: sb.Append(b.IsInteractable() ? " (button)" : " (button, disabled)"); break;
                    case UnityEngine.UI.Toggle g: sb.Append(g.isOn ? " (toggle on)" : " (toggle off)"); break;
                    case InputField f: sb.Append(" (input)"); break;
                    case MeshRenderer m when m.enabled:
                        Vector3 e = t.localRotation.eulerAngles, z = t.localScale;
                        sb.Append(FormattableString.Invariant($" [model turned {e.x:0} {e.y:0} {e.z:0}, scale {z.x:0.##} {z.y:0.##} {z.z:0.##}]")); break;
                }
            }
            sb.Append('\n');
            foreach (Transform c in t.m_Children.ToArray()) PrintTree(c, path + "/" + c.gameObject.name, sb);
        }

        /// <summary>Sets the pointer (Input.mousePosition and button 0): pressed now, held, or released.</summary>
        public static void Mouse(Vector2 position, bool pressed)
        {
            Input.s_Mouse = position;
            if (pressed && !Input.s_Held[0]) Input.s_Down[0] = true;
            if (!pressed && Input.s_Held[0]) Input.s_Up[0] = true;
            Input.s_Held[0] = pressed;
        }

        /// <summary>Adds or updates a touch for the coming frame (Input.touches); Ended/Canceled touches go after the frame.</summary>
        public static void Touch(int fingerId, Vector2 position, TouchPhase phase)
        {
            int i = Input.s_Touches.FindIndex(t => t.fingerId == fingerId);
            // Here tapCount is always 1, while Unity counts quick successive taps at the same
            // place.
            var touch = new UnityEngine.Touch { fingerId = fingerId, position = position, phase = phase, tapCount = 1, deltaTime = Time.deltaTime };
            if (i >= 0) { touch.deltaPosition = position - Input.s_Touches[i].position; Input.s_Touches[i] = touch; }
            else Input.s_Touches.Add(touch);
        }
    }
}
