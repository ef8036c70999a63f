/*
 * Describes a method on a serialized Unity object by name, signature string and stored argument
 * values, and turns it into a parameterless Action. GetHandler resolves the method by reflection,
 * falling back to signature matching when the name is overloaded. It then compiles an expression
 * tree that casts the target and each stored value to the declared types and makes the call. The
 * static helpers build the signature strings that GetHandler compares against and filter which
 * methods take only supported argument types.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;

namespace Ixvalin.External
{
  [Serializable]
  public sealed class ExternalMethod
  {
    [SerializeField]
    private UnityEngine.Object _component;

    [SerializeField]
    private string _member;

    /// <summary>
    /// Compared with GetSignature output only when the name alone is ambiguous.
    /// </summary>
    [SerializeField]
    private string _signature;

    [SerializeField]
    private ValueObject[] _parameters;

    /// <summary>
    /// Returns null when the component is missing or destroyed, when the member name or signature
    /// is empty, or when no method matches.
    /// </summary>
    public Action GetHandler()
    {
      if (!_component || string.IsNullOrEmpty(_member) || string.IsNullOrEmpty(_signature))
      {
        return null;
      }

      BindingFlags flags = BindingFlags.Public | BindingFlags.Instance |
                           BindingFlags.NonPublic | BindingFlags.Static;

      MethodInfo method;

      try
      {
        // GetMethod throws AmbiguousMatchException when several overloads share the name; a unique
        // name is taken without checking the signature.
        method = _component.GetType().GetMethod(_member, flags);
      }
      catch (AmbiguousMatchException)
      {
        var methods = _component.GetType().GetMethods(flags);
        method = methods.FirstOrDefault(m => m.Name == _member && GetSignature(m) == _signature);
      }

      if (method == null)
      {
        return null;
      }

      var parameters = method.GetParameters();

      // Argument values are read and boxed once here, so later edits to _parameters do not reach
      // the returned Action.
      var values = _parameters.Select(p => p.Value).ToArray();

      UnityEngine.Object target = _component;

      var targetParameter = Expression.Parameter(typeof(object), "target");
      var parametersParameter = Expression.Parameter(typeof(object[]), "parameters");

      // Each method parameter at position i becomes parameters[i] converted to that parameter's
      // type; for SetText(string) this is (string)parameters[0].
      var parameterExpressions =
        parameters.Select(
          (arg, index) =>
            Expression.Convert(Expression.ArrayIndex(parametersParameter, Expression.Constant(index)), arg.ParameterType))
          .Cast<Expression>();

      // Static methods get no instance; otherwise the target is cast to the declaring type.
      var call = Expression.Call(method.IsStatic ? null : Expression.Convert(targetParameter, method.DeclaringType),
        method, parameterExpressions);

      var lambda = Expression.Lambda<Action<object, object[]>>(call, targetParameter, parametersParameter).Compile();

      // The delegate is compiled once per GetHandler call and reused on every invocation of the
      // returned Action.
      return () => { lambda(target, values); };
    }

    internal static readonly Type[] SupportedTypes =
    {
      typeof(string), typeof(int), typeof(bool), typeof(float), typeof(Color), typeof(UnityEngine.Object),
      typeof(Vector2), typeof(Vector3), typeof(Vector4), typeof(Rect), typeof(Quaternion), typeof(AnimationCurve),
      typeof(Bounds), typeof(Gradient), typeof(LayerMask), typeof(Enum)
    };

    /// <summary>
    /// Produces Name:Type1+Type2 using full type names; for example, Foo(int, string) gives
    /// Foo:System.Int32+System.String. With no parameters the trailing colon is trimmed, giving
    /// Foo.
    /// </summary>
    internal static string GetSignature(MethodInfo method)
    {
      return string.Format("{0}:{1}", method.Name,
        method.GetParameters().Select(p => p.ParameterType.FullName).Aggregate(string.Empty, (a, b) => string.IsNullOrEmpty(a) ? b : a + "+" + b)).TrimEnd(':');
    }

    internal static string GetDisplaySignature(MethodInfo method)
    {
      string name = method.Name;
      // Property setters are shown as the property name, so set_Volume(float value) displays as
      // Volume(Single value).
      if (method.IsSpecialName && method.Name.StartsWith("set_"))
      {
        name = method.Name.Substring(4);
      }

      return string.Format("{0}({1})", name,
        method.GetParameters()
          .Select(p => p.ParameterType.Name + " " + p.Name)
          .Aggregate(string.Empty, (a, b) => string.IsNullOrEmpty(a) ? b : a + ", " + b));
    }

    internal static bool Check(MethodInfo method)
    {
      // Because of IsAssignableFrom, the Enum and UnityEngine.Object entries in SupportedTypes
      // match any enum type and any Unity object subclass.
      return !Attribute.IsDefined(method, typeof(ObsoleteAttribute)) &&
             (!method.IsSpecialName || method.Name.StartsWith("set_")) &&
             !method.IsGenericMethod && !method.IsAbstract &&
             method.GetParameters().All(parameter => SupportedTypes.Any(t => t.IsAssignableFrom(parameter.ParameterType)));
    }

    [Serializable]
    public sealed class ValueObject
    {
      public ValueType type;
      public string name;
      public int @int;
      public bool @bool;
      public float @float;
      public Color color;
      public UnityEngine.Object @object;
      public string @string;
      public Vector2 vector2;
      public Vector3 vector3;
      public Vector4 vector4;
      public Rect rect;
      public AnimationCurve curve;
      public Bounds bounds;
      public Gradient gradient;
      public LayerMask layer;

      public object Value
      {
        get
        {
          switch (type)
          {
            case ValueType.Integer:
            // Enum values are stored as their integer in @int.
            case ValueType.Enum:
              return @int;
            case ValueType.Boolean:
              return @bool;
            case ValueType.Float:
              return @float;
            case ValueType.String:
              return @string;
            case ValueType.Color:
              return color;
            case ValueType.ObjectReference:
              return @object;
            case ValueType.Vector2:
              return vector2;
            case ValueType.Vector3:
              return vector3;
            case ValueType.Vector4:
              return vector4;
            case ValueType.Rect:
              return rect;
            case ValueType.AnimationCurve:
              return curve;
            case ValueType.Bounds:
              return bounds;
            case ValueType.Gradient:
              return gradient;
            case ValueType.LayerMask:
              return layer;
            case ValueType.Quaternion:
              // Quaternion values are stored as Euler angles in vector3.
              return Quaternion.Euler(vector3);
            default:
              throw new ArgumentOutOfRangeException();
          }
        }
      }
    }

    public enum ValueType
    {
      Integer,
      Boolean,
      Float,
      String,
      Color,
      ObjectReference,
      Vector2,
      Vector3,
      Vector4,
      Rect,
      AnimationCurve,
      Bounds,
      Gradient,
      Quaternion,
      LayerMask,
      Enum
    }
  }
}
