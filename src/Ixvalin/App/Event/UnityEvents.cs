/*
 * Declares non-generic, serializable UnityEvent subclasses for string, int, float, Vector2 and
 * bool arguments, so they can be fields set up in the Unity inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace IxvaLin.App.Event
{
    /// <summary>
    /// Unity serializes a concrete subclass marked Serializable, but not the generic
    /// UnityEvent&lt;T&gt; itself.
    /// </summary>
    [Serializable]
    public class StringUnityEvent : UnityEvent<string>
    {
    }

    [Serializable]
    public class IntUnityEvent : UnityEvent<int>
    {
    }

    [Serializable]
    public class FloatUnityEvent : UnityEvent<float>
    {
    }

    [Serializable]
    public class Vector2UnityEvent : UnityEvent<Vector2>
    {
    }

    /// <summary>
    /// A bool event that listeners may ask to get inverted.
    /// </summary>
    [Serializable]
    public class BoolUnityEvent : UnityEvent<bool>
    {
        /// <summary>
        /// The flag is only stored here; nothing in this class applies it to the value passed on
        /// invoke.
        /// </summary>
        [SerializeField]
        private bool _inverse;

        public bool Inverse
        {
            get { return _inverse; }
            set { _inverse = value; }
        }
    }
}
