/*
 * Forwards each tween call to every tween in its list, in list order; with an empty list each call
 * does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Ixvalin.Tween
{
	[Obsolete, DisallowMultipleComponent]
	public class TweenGroup : MonoBehaviour
	{
		protected internal List<TweenBase> tweens = new List<TweenBase>();

		void Reset()
		{
			throw new InvalidOperationException("TweenGroup is depracated");
		}

		public void Tween()
		{
			foreach (var t in tweens)
				t.Tween();
		}

		public void ToggleTween()
		{
			foreach (var t in tweens)
				t.ToggleTween();
		}

		/// <summary>
		/// value is the wanted backward flag; members already going that way ignore it.
		/// </summary>
		public void ToggleTween(bool value)
		{
			foreach (var t in tweens)
				t.ToggleTween(value);
		}

		public void StopTween()
		{
			foreach (var t in tweens)
				t.StopTween();
		}
	}
}
