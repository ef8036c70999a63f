/*
 * Two method attributes that each name one property. PropertySubscriberExtension looks for them on
 * a bound target to choose which parameterless methods run when that property is about to change
 * or has changed.
 */
using System;

namespace Ixvalin.ComponentModel.Observable
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PropertyChangedCallbackAttribute : PropertyCallbackAttribute
    {
        public PropertyChangedCallbackAttribute(String property)
            : base(property)
        { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PropertyChangingCallbackAttribute : PropertyCallbackAttribute
    {
        public PropertyChangingCallbackAttribute(String property)
            : base(property)
        { }
    }
}
