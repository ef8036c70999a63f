/*
 * Drives a progress value over time and hands each frame's eased value to a subclass through
 * OnUpdateTween. Tween and ToggleTween set the direction flag, then BeginTween fires the begin
 * event and starts the UpdateTween coroutine. That coroutine optionally waits the delay, runs
 * forward and/or backward passes according to the loop type, and fires the end event. Time is
 * either scaled deltaTime or unscaled realtime.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using FlexiFramework.Tween;

namespace Ixvalin.Tween
{
	/// <summary>
	/// Tween base.
	/// </summary>
	[ExecuteInEditMode, Obsolete]
	public abstract class TweenBase : MonoBehaviour
	{
		protected enum AutoTween
		{
			None, Awake, OnEnable, Start,
		}

		/// <summary>
		/// None runs one pass in the current direction and Bounce runs there and back once. Loop
		/// repeats the same pass and Pingpong alternates, both without end.
		/// </summary>
		protected enum LoopType
		{
			None, Bounce, Loop, Pingpong,
		}

		protected enum State
		{
			Idle, Wait, Forward, Backward, Paused, Stop,
		}

		/// <summary>
		/// Invoked with the backward flag, negated when inversed is set, and only while enabled is
		/// set.
		/// </summary>
		[Serializable]
		protected class BoolEvent : UnityEvent<bool>
		{
			public bool enabled;
			public bool inversed;
		}

		[Serializable]
		protected class TweenEvents
		{
			public BoolEvent onTweenBegin;
			public BoolEvent onTweenEnd;
		}

		/// <summary>
		/// True means progress runs from 1 down to 0. The constructor sets it true, so the first
		/// ToggleTween goes forward.
		/// </summary>
		protected bool backward;
		protected State state;

		[SerializeField] protected float duration;
		[SerializeField] protected float delay;
		[SerializeField] protected bool realTime;
		[SerializeField] protected EasingCurve.EaseType easeType;
		[SerializeField] protected AnimationCurve curve;
		[SerializeField] protected LoopType loopType;
		[SerializeField] protected AutoTween autoTween;
		[SerializeField] protected TweenGroup tweenGroup;
		[SerializeField] protected TweenEvents tweenEvents;

		protected TweenBase()
		{
			backward = true;
		}

		protected virtual bool IsValid { 
			get { return gameObject.activeSelf; } 
		}

		protected virtual void Reset()
		{
			throw new InvalidOperationException("UITween is deprecated");
		}

		protected virtual void Awake()
		{
			
			throw new InvalidOperationException("UITween is deprecated");
		}

		protected virtual void OnEnable()
		{
			if (autoTween == AutoTween.OnEnable)
				Tween();
		}

		protected virtual void Start()
		{
			if (autoTween == AutoTween.Start)
				Tween();
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnBeginTween()
		{
		}

		protected virtual void OnEndTween()
		{
		}

		/// <summary>
		/// Receives the eased progress each frame; every pass finishes with an exact call of 1
		/// going forward or 0 going backward.
		/// </summary>
		protected abstract void OnUpdateTween(float percent);

		#region Private Methods
		// ----------------------------| Private |-------------------------------------
		
		/// <summary>
		/// Iterator method of tween
		/// </summary>
		private IEnumerator UpdateTween()
		{
			// With no positive duration the end value is applied at once (0 when backward, 1 when
			// forward), and the end event fires with no delay or looping.
			if (this.duration <= 0f)
			{
				this.OnUpdateTween(this.backward ? 0 : 1);
				this.EndTween();
				yield break;
			}

			if (this.delay > 0f)
			{
				this.state = State.Wait;
				if (this.realTime)
					yield return this.UpdateWaitForRealSeconds(delay);
				else
					yield return new WaitForSeconds(this.delay);
			}
			
			// update per loop type
			switch (this.loopType)
			{
				case LoopType.None:
					if (this.backward)
						yield return this.UpdateTweenBackward();
					else
						yield return this.UpdateTweenForward();
					break;
				case LoopType.Bounce:
					if (this.backward)
					{
						yield return this.UpdateTweenBackward();
						yield return this.UpdateTweenForward();
					}
					else
					{
						yield return this.UpdateTweenForward();
						yield return this.UpdateTweenBackward();
					}
					break;
				case LoopType.Loop:
					if (this.backward)
						while (true)
							yield return this.UpdateTweenBackward();
					else
						while (true)
							yield return this.UpdateTweenForward();
				case LoopType.Pingpong:
					if (this.backward)
						while (true)
						{
							yield return this.UpdateTweenBackward();
							yield return this.UpdateTweenForward();
						}
					else
						while (true)
						{
							yield return this.UpdateTweenForward();
							yield return this.UpdateTweenBackward();
						}
				default:
					throw new ArgumentOutOfRangeException();
			}
			
			// Only None and Bounce reach this; Loop and Pingpong run until StopTween, which skips
			// the end event.
			this.EndTween();
		}

		private IEnumerator UpdateWaitForRealSeconds(float seconds)
		{
			float time = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup < time + seconds)
				yield return null;
		}

		private IEnumerator UpdateTweenForward()
		{
			this.state = State.Forward;
			if (realTime)
			{
				float time = Time.realtimeSinceStartup;
				// The loop exits once elapsed time reaches duration, so the last eased sample is
				// below 1; the call after the loop lands exactly on 1.
				while (Time.realtimeSinceStartup < time + duration)
				{
					this.OnUpdateTween(this.EaseValue(0, 1, (Time.realtimeSinceStartup - time) / this.duration));
					yield return null;
				}
				this.OnUpdateTween(1f);
			}
			else
			{
				// Time advances only after each frame is yielded, so the first sample is always t
				// = 0.
				float time = 0f;
				while (time < this.duration)
				{
					this.OnUpdateTween(this.EaseValue(0, 1, time / this.duration));
					yield return null;
					time += Time.deltaTime;
				}
				this.OnUpdateTween(1f);
			}
		}

		private IEnumerator UpdateTweenBackward()
		{
			this.state = State.Backward;
			if (realTime)
			{
				float time = Time.realtimeSinceStartup;
				while (Time.realtimeSinceStartup < time + duration)
				{
					this.OnUpdateTween(this.EaseValue(0, 1, 1f - (Time.realtimeSinceStartup - time) / this.duration));
					yield return null;
				}
				this.OnUpdateTween(0f);
			}
			else
			{
				// Counts down from duration: with duration 2 the first sample is t = 1, and t
				// falls toward 0 as deltaTime is subtracted.
				float time = this.duration;
				while (time > 0f)
				{
					this.OnUpdateTween(EaseValue(0, 1, time / this.duration));
					yield return null;
					time -= Time.deltaTime;
				}
				this.OnUpdateTween(0f);
			}
		}

		private float EaseValue(float from, float to, float t)
		{
			// Custom reshapes t through the serialized curve and then lerps from to to; other
			// types go to EasingCurve.
			if (this.easeType == EasingCurve.EaseType.Custom)
				return Mathf.Lerp(from, to, this.curve.Evaluate(t));

			return EasingCurve.GetValue(this.easeType, from, to, t);
		}

		private void EndTween()
		{
			this.state = State.Stop;
			if (tweenEvents.onTweenEnd.enabled)
				tweenEvents.onTweenEnd.Invoke(tweenEvents.onTweenEnd.inversed ? !this.backward : this.backward);
			OnEndTween();
		}
		
		private void BeginTween()
		{
			// Inactive objects get no begin event and no coroutine, but the backward flag set by
			// the caller stays changed.
			if (!IsValid)
				return;
			
			if (tweenEvents.onTweenBegin.enabled)
				tweenEvents.onTweenBegin.Invoke(tweenEvents.onTweenBegin.inversed ? !this.backward : this.backward);
			OnBeginTween();
			StartCoroutine(UpdateTween());
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Tween this instance forward mode
		/// </summary>
		public void Tween()
		{
			this.backward = false;
			BeginTween();
		}

		/// <summary>
		/// Tween this instance toggle mode
		/// </summary>
		public void ToggleTween()
		{
			this.backward = !this.backward;
			BeginTween();
		}
		
		/// <summary>
		/// Tween the specified value.
		/// </summary>
		public void ToggleTween(bool value)
		{
			// value is the wanted backward flag; a call matching the current direction does
			// nothing, so repeated calls don't restart the tween.
			if (this.backward == value)
				return;
			this.backward = value;
			BeginTween();
		}

		/// <summary>
		/// Stops the tweening immediately.
		/// </summary>
		public void StopTween()
		{
			// Halts every coroutine on this component, including the delay wait, without setting
			// state or firing the end event.
			StopAllCoroutines();
		}
		#endregion
	}
}
