// Stand-in for the Unity engine: the JNI bridge (AndroidJavaObject/Class/Proxy) dispatching to registered C# stand-ins of Java classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityStub;

namespace UnityEngine
{
    public partial class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>A Java object: a plain C# object of the registered stand-in class; members are reached by their Java names.</summary>
    public partial class AndroidJavaObject : IDisposable
    {
        internal object m_Instance;
        internal readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
            m_Instance = Java.Construct(className, Java.UnwrapAll(args ?? new object[] { null }));
        }

        internal AndroidJavaObject(object instance, string className, bool _) { m_Instance = instance; m_ClassName = className; }

        /// <summary>The stand-in object behind this reference (null for a class).</summary>
        public object GetRawObject() => m_Instance;

        public void Call(string methodName, params object[] args) => Java.CallMethod(m_Instance, m_Instance?.GetType(), methodName, args ?? new object[] { null });
        public ReturnType Call<ReturnType>(string methodName, params object[] args) =>
            Java.Convert<ReturnType>(Java.CallMethod(m_Instance, m_Instance?.GetType(), methodName, args ?? new object[] { null }));
        public void CallStatic(string methodName, params object[] args) => Java.CallMethod(null, StaticType, methodName, args ?? new object[] { null });
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) =>
            Java.Convert<ReturnType>(Java.CallMethod(null, StaticType, methodName, args ?? new object[] { null }));
        /// <summary>
        /// When no field matches, a property of that name is read instead (see GetField). Unity
        /// reaches only Java fields.
        /// </summary>
        public FieldType Get<FieldType>(string fieldName) => Java.Convert<FieldType>(Java.GetField(m_Instance, m_Instance?.GetType(), fieldName));
        public void Set<FieldType>(string fieldName, FieldType val) => Java.SetField(m_Instance, m_Instance?.GetType(), fieldName, val);
        public FieldType GetStatic<FieldType>(string fieldName) => Java.Convert<FieldType>(Java.GetField(null, StaticType, fieldName));

        private Type StaticType => Java.StaticTypeOf(m_ClassName) ?? m_Instance?.GetType()
            ?? throw new AndroidJavaException("java.lang.ClassNotFoundException: " + m_ClassName);

        /// <summary>
        /// This does nothing. Unity releases the JNI reference here, and this stub holds none.
        /// </summary>
        public void Dispose() { }
        public override string ToString() => m_Instance?.ToString() ?? m_ClassName;
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base((object)null, className, false)
        {
            if (!Java.Exists(className)) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }
    }

    /// <summary>A C# implementation of a Java interface; Java calls arrive through <see cref="Invoke(string, object[])"/>.</summary>
    public partial class AndroidJavaProxy
    {
        public readonly string javaInterfaceName;
        public AndroidJavaProxy(string javaInterface) { javaInterfaceName = javaInterface; }

        /// <summary>Calls this proxy's C# method of that name whose parameters fit the arguments best; the result is wrapped.</summary>
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            object r = Java.CallMethod(this, GetType(), methodName, args ?? new object[0]);
            return r == null ? null : r as AndroidJavaObject ?? new AndroidJavaObject(r, r.GetType().FullName, false);
        }
        public virtual AndroidJavaObject Invoke(string methodName, AndroidJavaObject[] javaArgs) => Invoke(methodName, javaArgs.Cast<object>().ToArray());
    }
}

namespace UnityStub
{
    using UnityEngine;

    /// <summary>Registry of the Java-class stand-ins reached through AndroidJavaObject/AndroidJavaClass.</summary>
    public static class Java
    {
        private static readonly Dictionary<string, Func<object[], object>> s_Constructors = new Dictionary<string, Func<object[], object>>();
        private static readonly Dictionary<string, Type> s_Statics = new Dictionary<string, Type>();
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>`new AndroidJavaObject(className, args…)` calls <paramref name="constructor"/> with the arguments (Java objects unwrapped).</summary>
        public static void Register(string className, Func<object[], object> constructor) { lock (s_Constructors) s_Constructors[className] = constructor; }

        /// <summary>Static fields, properties and methods of <paramref name="type"/> serve `AndroidJavaClass(className)` GetStatic/CallStatic.</summary>
        public static void RegisterStatic(string className, Type type) { lock (s_Statics) s_Statics[className] = type; }

        public static bool Exists(string className)
        {
            lock (s_Constructors) if (s_Constructors.ContainsKey(className)) return true;
            lock (s_Statics) return s_Statics.ContainsKey(className);
        }

        internal static Type StaticTypeOf(string className) { lock (s_Statics) return className != null && s_Statics.TryGetValue(className, out Type t) ? t : null; }

        /// <summary>Wraps a stand-in object as a Java reference (null stays null).</summary>
        public static AndroidJavaObject Wrap(object o) => o == null ? null : o as AndroidJavaObject ?? new AndroidJavaObject(o, o.GetType().FullName, false);
        /// <summary>The stand-in object behind a Java reference (other values pass through).</summary>
        public static object Unwrap(object o) => o is AndroidJavaObject j && !(o is AndroidJavaClass) ? j.m_Instance : o;
        internal static object[] UnwrapAll(object[] args) => args.Select(Unwrap).ToArray();

        internal static object Construct(string className, object[] args)
        {
            Func<object[], object> ctor;
            lock (s_Constructors) s_Constructors.TryGetValue(className, out ctor);
            if (ctor != null) return ctor(args);
            Type t = StaticTypeOf(className);
            if (t == null) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            ConstructorInfo c = Best(t.GetConstructors(BindingFlags.Instance | All).Cast<MethodBase>(), args) as ConstructorInfo
                ?? throw new AndroidJavaException($"java.lang.NoSuchMethodError: no constructor for {className} with {args.Length} arguments");
            return c.Invoke(Fit(c, args));
        }

        internal static object CallMethod(object target, Type type, string name, object[] args)
        {
            if (type == null) throw new AndroidJavaException("java.lang.NullPointerException: call of " + name + " on a null object");
            object[] raw = UnwrapAll(args);
            BindingFlags f = (target == null ? BindingFlags.Static : BindingFlags.Instance) | All | BindingFlags.FlattenHierarchy;
            MethodInfo m = Best(type.GetMethods(f).Where(x => x.Name == name), raw) as MethodInfo;
            if (m == null) throw new AndroidJavaException($"java.lang.NoSuchMethodError: no method with name='{name}' and {args.Length} arguments in class {type.Name}");
            try { return m.Invoke(target, Fit(m, raw)); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                if (e.InnerException is AndroidJavaException) throw e.InnerException;
                throw new AndroidJavaException(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
            }
        }

        internal static object GetField(object target, Type type, string name)
        {
            if (type == null) throw new AndroidJavaException("java.lang.NullPointerException: field " + name + " of a null object");
            BindingFlags f = (target == null ? BindingFlags.Static : BindingFlags.Instance) | All | BindingFlags.FlattenHierarchy;
            if (type.GetField(name, f) is FieldInfo fi) return fi.GetValue(target);
            if (type.GetProperty(name, f) is PropertyInfo pi) return pi.GetValue(target);
            throw new AndroidJavaException($"java.lang.NoSuchFieldError: no field with name='{name}' in class {type.Name}");
        }

        internal static void SetField(object target, Type type, string name, object value)
        {
            if (type == null) throw new AndroidJavaException("java.lang.NullPointerException: field " + name + " of a null object");
            value = Unwrap(value);
            BindingFlags f = (target == null ? BindingFlags.Static : BindingFlags.Instance) | All | BindingFlags.FlattenHierarchy;
            if (type.GetField(name, f) is FieldInfo fi) fi.SetValue(target, Lifecycle.ConvertArg(value, fi.FieldType));
            else if (type.GetProperty(name, f) is PropertyInfo pi && pi.CanWrite) pi.SetValue(target, Lifecycle.ConvertArg(value, pi.PropertyType));
            else throw new AndroidJavaException($"java.lang.NoSuchFieldError: no field with name='{name}' in class {type.Name}");
        }

        /// <summary>Overload by argument types: exact types first, then assignable, then convertible numbers.</summary>
        private static MethodBase Best(IEnumerable<MethodBase> candidates, object[] args)
        {
            MethodBase best = null;
            int bestScore = -1;
            foreach (MethodBase m in candidates)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length != args.Length) continue;
                int score = 0;
                for (int i = 0; i < ps.Length && score >= 0; i++) score = Match(args[i], ps[i].ParameterType) is int s && s >= 0 ? score + s : -1;
                if (score > bestScore) { best = m; bestScore = score; }
            }
            return best;
        }

        private static int Match(object a, Type p)
        {
            if (a == null) return p.IsValueType ? -1 : 1;
            Type t = a.GetType();
            if (t == p) return 3;
            if (p.IsInstanceOfType(a)) return 2;
            if (p == typeof(AndroidJavaObject)) return 1;
            if ((p.IsPrimitive || p.IsEnum) && (t.IsPrimitive || t.IsEnum) && p != typeof(bool) && t != typeof(bool)) return 0;
            if (a is AndroidJavaObject j && j.m_Instance != null && p.IsInstanceOfType(j.m_Instance)) return 2;
            return -1;
        }

        private static object[] Fit(MethodBase m, object[] args)
        {
            ParameterInfo[] ps = m.GetParameters();
            var r = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                Type p = ps[i].ParameterType;
                object a = args[i];
                if (p == typeof(AndroidJavaObject) && a != null && !(a is AndroidJavaObject)) r[i] = Wrap(a);
                else if (a is AndroidJavaObject j && !p.IsInstanceOfType(a)) r[i] = j.m_Instance;
                else r[i] = Lifecycle.ConvertArg(a, p);
            }
            return r;
        }

        /// <summary>Results: Java references are wrapped, primitives and strings converted.</summary>
        internal static T Convert<T>(object r)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)Wrap(r);
            r = Unwrap(r);
            if (r == null) return default;
            if (r is T t) return t;
            if (typeof(T).IsArray && r is Array a && typeof(T).GetElementType() == typeof(AndroidJavaObject))
                return (T)(object)a.Cast<object>().Select(Wrap).ToArray();
            return (T)Lifecycle.ConvertArg(r, typeof(T));
        }
    }
}
