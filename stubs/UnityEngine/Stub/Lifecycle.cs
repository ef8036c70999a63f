// Stand-in for the Unity engine: the object lifecycle (Awake/OnEnable/OnDisable/OnDestroy, AddComponent, Destroy, messages by name).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStub
{
    internal static class Lifecycle
    {
        internal sealed class Invocation
        {
            public MonoBehaviour Owner; public string Method; public float Due; public float Repeat;
        }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Invocation> Invokes = new List<Invocation>();
        internal static readonly List<(Object Obj, float Due)> PendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static void Clear()
        {
            Objects.Clear(); Behaviours.Clear(); Invokes.Clear(); PendingDestroy.Clear();
        }

        internal static int RootIndex(Transform t) =>
            Objects.Where(o => !o.m_Destroyed && ReferenceEquals(o.transform.m_Parent, null)).ToList().IndexOf(t.gameObject);

        internal static IEnumerable<Transform> Subtree(Transform t)
        {
            yield return t;
            foreach (Transform c in t.m_Children.ToArray())
                foreach (Transform d in Subtree(c)) yield return d;
        }

        // ---- messages by name -------------------------------------------------------------

        /// <summary>Finds an instance method by name on the type or its bases (any visibility), with 0 or 1 parameters.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int maxParams = 1)
        {
            var key = (type, name, maxParams);
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue(key, out MethodInfo m)) return m;
                for (Type t = type; t != null && t != typeof(object) && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= maxParams && !x.IsGenericMethodDefinition)
                        .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                s_Methods[key] = m;
                return m;
            }
        }

        /// <summary>Calls a Unity message (no arguments) if the object's type has it; exceptions are logged as Unity does.</summary>
        internal static object CallMessage(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            return m == null ? null : Invoke(target, m, Array.Empty<object>());
        }

        internal static object CallByName(object target, string name, object arg, out bool found)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 1);
            found = m != null;
            if (m == null) return null;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? Array.Empty<object>() : new[] { ConvertArg(arg, ps[0].ParameterType) };
            return Invoke(target, m, args);
        }

        internal static object ConvertArg(object arg, Type type)
        {
            if (arg == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(arg)) return arg;
            try { return type.IsEnum ? Enum.Parse(type, arg.ToString()) : Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture); }
            catch (Exception) { return arg; }
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
            catch (Exception e) { Debug.LogException(e, target as Object); }
            return null;
        }

        internal static bool SendToObject(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                CallByName(c, name, value, out bool found);
                any |= found;
            }
            return any;
        }

        // ---- components and activation -----------------------------------------------------

        private static readonly HashSet<Type> s_Adding = new HashSet<Type>();

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed");
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError($"AddComponent: '{type.Name}' is not a concrete component type");
                return null;
            }
            if (type == typeof(RectTransform)) return MakeRect(go);
            if (type == typeof(Transform)) return go.transform;
            foreach (Type t in DisallowingTypes(type))
                if (go.m_Components.Any(c => !c.m_Destroyed && t.IsInstanceOfType(c)))
                {
                    Debug.LogWarning($"Can't add component '{type.Name}' to {go.m_Name} because such a component is already added to the game object!");
                    return null;
                }
            s_Adding.Add(type);
            try
            {
                foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                        if (req != null && !req.IsAbstract && !s_Adding.Contains(req) && go.GetComponent(req) == null) AddComponent(go, req);
            }
            finally { s_Adding.Remove(type); }

            var comp = (Component)Activator.CreateInstance(type, true);
            Cloner.InitSerialized(comp);
            comp.m_GameObject = go;
            go.m_Components.Add(comp);
            if (comp is MonoBehaviour mb)
            {
                Behaviours.Add(mb);
                if (go.IsLive) Activate(mb);
            }
            return comp;
        }

        private static IEnumerable<Type> DisallowingTypes(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                if (t.IsDefined(typeof(DisallowMultipleComponent), false)) yield return t;
        }

        /// <summary>Replaces the plain Transform of an object by a RectTransform, keeping parent, children and local state.</summary>
        internal static RectTransform MakeRect(GameObject go)
        {
            Transform old = go.transform;
            if (old is RectTransform r0) return r0;
            var rt = new RectTransform { m_GameObject = go };
            old.CopyTo(rt);
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            foreach (Transform c in old.m_Children) { c.m_Parent = rt; rt.m_Children.Add(c); }
            old.m_Children.Clear();
            go.m_Components[0] = rt;
            old.m_Destroyed = true;
            return rt;
        }

        /// <summary>Runs a change of activation or parenting and fires Awake/OnEnable/OnDisable for objects whose live state changed.</summary>
        internal static void ChangeLive(GameObject go, Action change)
        {
            var before = Subtree(go.transform).Select(t => (t.gameObject, t.gameObject.IsLive)).ToList();
            change();
            foreach (var (g, was) in before)
                if (was && !g.IsLive) Deactivate(g);
            foreach (var (g, was) in before)
                if (!was && g.IsLive) foreach (Component c in g.m_Components.ToArray()) if (c is MonoBehaviour mb) Activate(mb);
        }

        internal static void ActivateTree(GameObject root)
        {
            foreach (Transform t in Subtree(root.transform).ToArray())
                if (t.gameObject.IsLive)
                    foreach (Component c in t.gameObject.m_Components.ToArray()) if (c is MonoBehaviour mb) Activate(mb);
        }

        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_GameObject.IsLive) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                CallMessage(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_OnEnabled && !mb.m_Destroyed && mb.m_GameObject.IsLive)
            {
                mb.m_OnEnabled = true;
                CallMessage(mb, "OnEnable");
            }
        }

        private static void Deactivate(GameObject g)
        {
            foreach (Component c in g.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (mb.m_OnEnabled) { mb.m_OnEnabled = false; CallMessage(mb, "OnDisable"); }
                Coroutines.Stop(mb, _ => true);
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_GameObject.IsLive) return;
            if (mb.m_Enabled) Activate(mb);
            else if (mb.m_OnEnabled) { mb.m_OnEnabled = false; CallMessage(mb, "OnDisable"); }
        }

        // ---- Invoke ---------------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            Invokes.Add(new Invocation { Owner = owner, Method = method, Due = Time.time + Math.Max(0, time), Repeat = repeat });

        internal static void RunInvokes()
        {
            foreach (Invocation i in Invokes.ToArray())
            {
                if (i.Owner.m_Destroyed) { Invokes.Remove(i); continue; }
                if (Time.time < i.Due || !Invokes.Contains(i)) continue;
                if (i.Repeat > 0) i.Due += i.Repeat; else Invokes.Remove(i);
                CallByName(i.Owner, i.Method, null, out bool found);
                if (!found) Debug.LogError($"Trying to Invoke method: {i.Owner.GetType().Name}.{i.Method} couldn't be called.");
            }
        }

        // ---- Destroy --------------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!PendingDestroy.Any(p => ReferenceEquals(p.Obj, obj) && p.Due <= Time.time + t))
                PendingDestroy.Add((obj, Time.time + Math.Max(0, t)));
        }

        internal static void RunDestroys(bool all = false)
        {
            foreach (var p in PendingDestroy.ToArray())
            {
                if (!all && p.Due > Time.time) continue;
                PendingDestroy.Remove(p);
                if (!p.Obj.m_Destroyed) DestroyNow(p.Obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    var tree = Subtree(go.transform).Select(t => t.gameObject).ToList();
                    foreach (GameObject g in tree) if (g.IsLive) Deactivate(g);
                    foreach (GameObject g in tree)
                        foreach (Component c in g.m_Components.ToArray())
                            if (c is MonoBehaviour mb) FinishBehaviour(mb, false);
                    go.transform.m_Parent?.m_Children.Remove(go.transform);
                    foreach (GameObject g in tree)
                    {
                        foreach (Component c in g.m_Components) c.m_Destroyed = true;
                        g.m_Destroyed = true;
                        Objects.Remove(g);
                    }
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        if (m.m_OnEnabled) { m.m_OnEnabled = false; CallMessage(m, "OnDisable"); }
                        FinishBehaviour(m);
                    }
                    c.m_GameObject?.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                default:
                    if (obj is ScriptableObject) CallMessage(obj, "OnDestroy");
                    obj.m_Destroyed = true;
                    break;
            }
        }

        /// <summary>OnDestroy; an object's behaviours are marked destroyed (<paramref name="mark"/> false) only after all their OnDestroy ran, as Unity does.</summary>
        private static void FinishBehaviour(MonoBehaviour mb, bool mark = true)
        {
            Coroutines.Stop(mb, _ => true);
            Invokes.RemoveAll(i => i.Owner == (object)mb);
            if (mb.m_Awoken && !mb.m_Destroyed && Behaviours.Contains(mb)) CallMessage(mb, "OnDestroy");
            mb.m_Destroyed |= mark;
            Behaviours.Remove(mb);
        }
    }
}

namespace UnityEngine
{
    public partial class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
