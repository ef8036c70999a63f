using System;

namespace Ixvalin.ComponentModel.EventSystem
{
    /// <summary>
    /// Marks a method to be called when a command or event is sent: either one value of a command
    /// or event enum, or (given a Type) every value of that enum, in which case the method takes
    /// an EventArgs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class EventCallbackAttribute : Attribute
    {
        public EventCallbackAttribute(object eventValue)
        {
            EventValue = eventValue;
            EventType = eventValue.GetType();
        }

        public EventCallbackAttribute(Type eventType)
        {
            EventType = eventType;
        }

        /// <summary>
        /// The enum value listened for; null when the whole enum type is listened for.
        /// </summary>
        public object EventValue { get; private set; }

        public Type EventType { get; private set; }

        /// <summary>
        /// Both the enum type and the value must agree, so a command and an event with the same
        /// number never match each other.
        /// </summary>
        public bool Matches(object value)
        {
            return value != null && value.GetType() == EventType && (EventValue == null || EventValue.Equals(value));
        }
    }
}
