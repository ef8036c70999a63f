/*
 * Captures one method parameter as a serializable, tagged value. The constructor reads a
 * ParameterInfo, picks a ParameterType tag from its declared type, and records its name and full
 * type name. The Value property then reads or replaces the stored value according to that tag.
 * HasValidParameters and IsValidParameter let callers check a MethodInfo before building
 * Parameters, because the constructor throws NotSupportedException for any type outside the same
 * set. Only the slot matching _type holds a meaningful value, since every change goes through
 * ResetValues first.
 */
using System;
using System.Linq;
using System.Reflection;

using UnityEngine;

namespace IxvaLin.Core.TimeControl
{
    [Serializable]
    public class Parameter
    {
        /// <summary>
        /// Clears all slots first. Apart from an enum, whose slot gets the zero value of the
        /// declared enum type, a new Parameter holds the zero value of its kind until Value is set.
        /// </summary>
        public Parameter(ParameterInfo parameterInfo)
        {
            ResetValues();

            // Checked before the type-code switch because an enum reports the type code of its
            // underlying integer. An int-backed enum would otherwise fall into the Int32 case and
            // be tagged Int.
            if (parameterInfo.ParameterType.IsEnum)
            {
                _type = ParameterType.Enum;
                _enum = new Enum(Activator.CreateInstance(parameterInfo.ParameterType));
            }
            else
            {
                switch (System.Type.GetTypeCode(parameterInfo.ParameterType))
                {
                    case TypeCode.Object:
                        // UnityEngine.Object covers every subclass, so a Transform or Material
                        // parameter is tagged Object. The Unity value structs below are matched
                        // only by exact type.
                        if (typeof(UnityEngine.Object).IsAssignableFrom(parameterInfo.ParameterType))           _type = ParameterType.Object;
                        else if (parameterInfo.ParameterType == typeof(UnityEngine.Vector3))                    _type = ParameterType.Vector3;
                        else if (parameterInfo.ParameterType == typeof(UnityEngine.Vector2))                    _type = ParameterType.Vector2;
                        else if (parameterInfo.ParameterType == typeof(UnityEngine.Vector4))                    _type = ParameterType.Vector4;
                        else if (parameterInfo.ParameterType == typeof(UnityEngine.Rect))                       _type = ParameterType.Rect;
                        else if (parameterInfo.ParameterType == typeof(UnityEngine.Color))                      _type = ParameterType.Color;
                        else if (parameterInfo.ParameterType == typeof(UnityEngine.Quaternion))                 _type = ParameterType.Quaternion;
                        else throw new NotSupportedException();
                        
                        break;

                    case TypeCode.Boolean:  _type = ParameterType.Boolean;  break;
                    case TypeCode.Int32:    _type = ParameterType.Int;      break;
                    case TypeCode.Single:   _type = ParameterType.Float;    break;
                    case TypeCode.String:   _type = ParameterType.String;   break;

                    // Any other primitive, such as double or long, is rejected here, and
                    // IsValidParameter rejects the same types.
                    default: throw new NotSupportedException();
                }
            }

            _name = parameterInfo.Name;
            // Set only here; the Value setter never touches it, so RawType keeps naming the
            // declared type even after an assignment retags the parameter.
            _rawType = parameterInfo.ParameterType.FullName;
        }

        public ParameterType Type => _type;
        /// <summary>
        /// Returns true for a method with no parameters, otherwise only when every parameter passes
        /// IsValidParameter. Callers can use it to avoid the constructor's NotSupportedException.
        /// </summary>
        protected internal static bool HasValidParameters(MethodInfo methodInfo)
        {
            var parameters = methodInfo.GetParameters();

            return parameters.Length == 0 || 
                   parameters.All(p => IsValidParameter(p));
        }
        protected internal static bool IsValidParameter(ParameterInfo parameterInfo)
        {
            switch (System.Type.GetTypeCode(parameterInfo.ParameterType))
            {
                case TypeCode.Object:
                    if (typeof(UnityEngine.Object).IsAssignableFrom(parameterInfo.ParameterType))           return true;
                    if (parameterInfo.ParameterType == typeof(UnityEngine.Vector3))                         return true;
                    if (parameterInfo.ParameterType == typeof(UnityEngine.Vector2))                         return true;
                    if (parameterInfo.ParameterType == typeof(UnityEngine.Vector4))                         return true;
                    if (parameterInfo.ParameterType == typeof(UnityEngine.Rect))                            return true;
                    if (parameterInfo.ParameterType == typeof(UnityEngine.Color))                           return true;
                    if (parameterInfo.ParameterType == typeof(UnityEngine.Quaternion))                      return true;
                    return false;

                case TypeCode.Boolean:
                case TypeCode.Int32:
                case TypeCode.Single:
                case TypeCode.String:
                    return true;
                    
                default:
                    // Enums backed by byte, long or another non-Int32 type land here and are
                    // accepted through IsEnum; an int-backed enum has already returned true from
                    // the Int32 case.
                    if (parameterInfo.ParameterType.IsEnum) return true;
                    return false;
            }
        }

        /// <summary>
        /// Boxes the slot named by _type, so a Vector3 parameter returns its _vector3 and a Default
        /// parameter returns null. Reading never changes state.
        /// </summary>
        public object Value {
            get {
                switch (_type)
                {
                    case ParameterType.Default: return null;
                    case ParameterType.String:  return _string;
                    case ParameterType.Int:     return _int;
                    case ParameterType.Float:   return _float;
                    case ParameterType.Boolean: return _boolean;
                    case ParameterType.Object:  return _object;
                    case ParameterType.Vector2: return _vector2;
                    case ParameterType.Vector3: return _vector3;
                    case ParameterType.Vector4: return _vector4;
                    case ParameterType.Rect:    return _rect;
                    case ParameterType.Color:   return _color;
                    case ParameterType.Quaternion: return _quaternion;
                    case ParameterType.Enum:    return _enum.Value;

                    default: throw new ArgumentOutOfRangeException();
                }
            }
            set {
                // The tag follows the runtime value, not the declared parameter type, so assigning
                // an int to a float parameter switches it to Int. An enum reports the type code of its
                // underlying integer, so it is sent to the Object branch, which stores it as Enum.
                switch (value is System.Enum ? TypeCode.Object : Convert.GetTypeCode(value))
                {
                    // Null yields TypeCode.Empty, clears every slot and tags the parameter Default,
                    // so it reads back as null.
                    case TypeCode.Empty:
                        ResetValues();
                        _type = ParameterType.Default;
                        break;
                    // Each branch calls ResetValues before writing its slot, so a value held in
                    // another slot does not linger after a retag.
                    case TypeCode.Object:
                        ResetValues();

                             if(value is UnityEngine.Object)            { _object   = (UnityEngine.Object)value; _type = ParameterType.Object; }
                        else if (value is UnityEngine.Vector3)          { _vector3  = (UnityEngine.Vector3)value; _type = ParameterType.Vector3; }
                        else if (value is UnityEngine.Vector2)          { _vector2  = (UnityEngine.Vector2)value; _type = ParameterType.Vector2; }
                        else if (value is UnityEngine.Vector4)          { _vector4  = (UnityEngine.Vector4)value; _type = ParameterType.Vector4; }
                        else if (value is UnityEngine.Rect)             { _rect     = (UnityEngine.Rect)value;   _type = ParameterType.Rect; }
                        else if (value is UnityEngine.Color)            { _color    = (UnityEngine.Color)value;  _type = ParameterType.Color; }
                        else if (value is UnityEngine.Quaternion)       { _quaternion = (UnityEngine.Quaternion)value;  _type = ParameterType.Quaternion; }
                        else if (value.GetType().IsEnum)                { _enum     = new Enum(value); _type = ParameterType.Enum; }
                        else throw new NotSupportedException();

                        break;
                    case TypeCode.Boolean:
                        ResetValues();
                        _boolean = (bool)value;
                        _type = ParameterType.Boolean;
                        break;

                    case TypeCode.Int32:
                        ResetValues();
                        _int = (int)value;
                        _type = ParameterType.Int;
                        break;

                    case TypeCode.Single:
                        ResetValues();
                        _float = (float)value;
                        _type = ParameterType.Float;
                        break;

                    case TypeCode.String:
                        ResetValues();
                        _string = (string)value;
                        _type = ParameterType.String;
                        break;

                    // Unsupported runtime types end here. For example, 3.0 is a double, reports
                    // TypeCode.Double and throws, while 3f takes the Single case and stores _float
                    // = 3.
                    default:
                        throw new NotSupportedException();
                }
            }
        }
        /// <summary>
        /// Only meaningful while _type is Enum, since every other path leaves _enum null.
        /// </summary>
        public string EnumType => _enum.Type;

        public string Name => _name;
        public string RawType => _rawType;


        /// <summary>
        /// Each kind of value has its own serialized field because Unity's serializer cannot store
        /// a field typed object; _type says which field is live.
        /// </summary>
        [SerializeField] private ParameterType _type;
        [SerializeField] private string _rawType, _name;

        // Values
        [SerializeField] private string _string;
        [SerializeField] private int _int;
        [SerializeField] private float _float;
        [SerializeField] private bool _boolean;
        [SerializeField] private UnityEngine.Object _object;
        [SerializeField] private Vector2 _vector2;
        [SerializeField] private Vector3 _vector3;
        [SerializeField] private Vector4 _vector4;
        [SerializeField] private Rect _rect;
        [SerializeField] private Color _color;
        [SerializeField] private Quaternion _quaternion;
        [SerializeField] private Enum _enum;

        /// <summary>
        /// Returns every slot to its default. It runs at construction and before each write, so
        /// stale values from an earlier kind are not serialized alongside the current one.
        /// </summary>
        private void ResetValues()
        {
            _string = null;
            _int = 0;
            _float = 0;
            _boolean = false;
            _object = null;
            _vector2 = default(Vector2);
            _vector3 = default(Vector3);
            _vector4 = default(Vector4);
            _rect = default(Rect);
            _color = default(Color);
            _quaternion = default(Quaternion);
            _enum = null;
        }
    }
}
