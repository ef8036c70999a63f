/*
 * Empty marker attribute placed on string fields that hold an event name.
 */
using System;
using UnityEngine;

namespace IxvaLin.App.Event
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventFiledAttribute : PropertyAttribute
    {
    }
}
