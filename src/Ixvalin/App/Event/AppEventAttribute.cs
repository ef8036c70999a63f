/*
 * Field attribute that names an event type and a parameter string; the parameterless constructor
 * sets the type to Void and leaves parameter null.
 */
using System;
using UnityEngine;

namespace IxvaLin.App.Event
{
    [AttributeUsage(AttributeTargets.Field)]
    public class AppEventAttribute : PropertyAttribute
    {
        public readonly EventType type;
        public readonly string parameter;
        
        public AppEventAttribute()
        {
            type = EventType.Void;
        }
        
        public AppEventAttribute(EventType type, string parameter)
        {
            this.type = type;
            this.parameter = parameter;
        }
    }
}
