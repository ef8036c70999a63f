/*
 * Method-only attribute that records one EventType value in its read-only type field.
 */
using System;
using UnityEngine;

namespace IxvaLin.App.Event
{
    [AttributeUsage(AttributeTargets.Method)]
    public class EventTypeAttribute : PropertyAttribute
    {
        public readonly EventType type;

        public EventTypeAttribute(EventType type)
        {
            this.type = type;
        }
    }
}
