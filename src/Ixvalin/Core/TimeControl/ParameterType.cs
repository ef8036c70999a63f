/*
 * Names the kinds of value a parameter can hold.
 */
using System;

namespace IxvaLin.Core.TimeControl {
    public enum ParameterType {
        /// <summary>
        /// Being first, this is zero, the value of any unassigned field.
        /// </summary>
        Default,
        String,
        Int,
        Float,
        Boolean,
        Object,
        Vector2,
        Vector3,
        Vector4,
        Rect,
        Color,
        Quaternion,
        Enum
    }
}
