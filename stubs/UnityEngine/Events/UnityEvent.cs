// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent with runtime and persistent listeners).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityStub;
using Object = UnityEngine.Object;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    [Serializable]
    public abstract partial class UnityEventBase
    {
        private sealed class PersistentCall
        {
            public Object Target; public string Method; public object Argument; public bool HasArgument;
            public UnityEventCallState State = UnityEventCallState.RuntimeOnly;
        }

        private List<PersistentCall> m_Persistent = new List<PersistentCall>();
        private protected readonly List<Delegate> m_Listeners = new List<Delegate>();

        /// <summary>
        /// Adds a call as a scene file would hold it: on Invoke, <paramref name="methodName"/> is called on
        /// <paramref name="target"/> by reflection, with <paramref name="argument"/> if given, else with the event's own
        /// argument when the method takes one. (Stand-in addition, for the example and the tests.)
        /// </summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            m_Persistent.Add(new PersistentCall { Target = target, Method = methodName, Argument = argument, HasArgument = argument != null });
        }

        public int GetPersistentEventCount() => m_Persistent.Count;
        public Object GetPersistentTarget(int index) => m_Persistent[index].Target;
        public string GetPersistentMethodName(int index) => m_Persistent[index].Method;
        public void SetPersistentListenerState(int index, UnityEventCallState state) => m_Persistent[index].State = state;
        public void RemoveAllListeners() => m_Listeners.Clear();

        protected void AddCall(Delegate d) { if (d != null) m_Listeners.Add(d); }
        /// <summary>
        /// List.Remove drops only the first equal delegate, so a listener added twice is still
        /// called once after one RemoveListener in this stub; Unity's RemoveListener removes every
        /// runtime call with the same target and method.
        /// </summary>
        protected void RemoveCall(Delegate d) => m_Listeners.Remove(d);

        /// <summary>Calls the persistent listeners, then the runtime ones (a snapshot: listeners may change during the call).</summary>
        protected void InvokeAll(object[] args)
        {
            foreach (PersistentCall call in m_Persistent.ToArray())
            {
                if (call.State == UnityEventCallState.Off || Object.IsNull(call.Target)) continue;
                MethodInfo m = FindTargetMethod(call, args);
                if (m == null)
                {
                    Debug.LogError($"Invalid method '{call.Method}' on {call.Target} in a persistent event call");
                    continue;
                }
                object[] margs = m.GetParameters().Length == 0 ? Array.Empty<object>()
                    : new[] { Lifecycle.ConvertArg(call.HasArgument ? call.Argument : args.Length > 0 ? args[0] : null, m.GetParameters()[0].ParameterType) };
                Call(() => m.Invoke(call.Target, margs));
            }
            foreach (Delegate d in m_Listeners.ToArray()) Call(() => d.DynamicInvoke(args));
        }

        private static void Call(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static MethodInfo FindTargetMethod(PersistentCall call, object[] args)
        {
            Type t = call.Target.GetType();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            PropertyInfo p = t.GetProperty(call.Method, flags);
            if (p != null && p.CanWrite) return p.GetSetMethod(true);
            MethodInfo best = null;
            for (Type x = t; x != null && best == null; x = x.BaseType)
                foreach (MethodInfo m in x.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != call.Method || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    bool wantsArg = call.HasArgument || args.Length > 0;
                    if (n == 1 && wantsArg) { best = m; break; }
                    if (n == 0 && best == null) best = m;
                }
            return best;
        }

        /// <summary>Copy for Instantiate: persistent calls with targets remapped; runtime listeners are not copied (as in Unity).</summary>
        internal UnityEventBase CloneWith(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.m_Persistent = new List<PersistentCall>();
            foreach (PersistentCall c in m_Persistent)
                copy.m_Persistent.Add(new PersistentCall
                {
                    Target = remap(c.Target), Method = c.Method, Argument = c.Argument, HasArgument = c.HasArgument, State = c.State
                });
            return copy;
        }

        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() => InvokeAll(Array.Empty<object>());
    }

    [Serializable]
    public abstract partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }

    [Serializable]
    public abstract partial class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 });
    }

}
