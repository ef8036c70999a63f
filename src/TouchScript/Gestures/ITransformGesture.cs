using System;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

namespace TouchScript.Gestures
{
	public interface ITransformGesture
	{
		event EventHandler<EventArgs> TransformStarted;
		// Fires when any transform happens - the gesture enters Changed or Ended states. 
		event EventHandler<EventArgs> Transformed;
		// Fires when any transform ends - the gesture enters Ended or Cancelled states.  
		event EventHandler<EventArgs> TransformCompleted;

		/// <summary>
		/// Takes the target explicitly, so the transform can be applied to any Transform, not only
		/// the gesture's own.
		/// </summary>
		void ApplyTransform(Transform target);
	}
}
