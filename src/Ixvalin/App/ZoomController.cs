/*
 * Pinch-zooms an object that has a collider. A two-finger gesture that starts over the collider
 * scales the object from its starting scale, kept within the min and max ratios. On release the
 * object can lerp back to its original scale, and a double-click resets it when bounce is off.
 * _coroutine blocks zooming and new resets while a reset runs.
 */
using IxvaLin.Core.Utilities;
using UnityEngine;

namespace IxvaLin.App
{
	[RequireComponent(typeof(Collider))]
	public class ZoomController : Target3D
	{
		private Vector3 _scale;
		private Collider _collider;
		private bool _focused;
		private Coroutine _coroutine;

		[Header ("缩放速度")]
		[SerializeField]
		private float _speed = 2.0F;		// 缩放速度
		[SerializeField]
		[Header ("最小缩放比")]
		private float _minZoom = 0.5f;		// 最小缩放比
		[Header ("最大缩放比")]
		[SerializeField]
		private float _maxZoom = 1.5f;		// 最大缩放比
		[Header ("是否弹回")]
		[SerializeField]
		private bool _bounce = true;		// 关闭后是否弹回
		[Header ("弹回时长")]
		[SerializeField]
		private float _bounceTime = 0.15f;	// 弹回时间

		private float _zoom = 1.0F;			// 缩放比

		protected override void Start ()
		{
			base.Start ();

			// The scale captured at Start is the base that every zoom ratio multiplies.
			_scale = transform.localScale;
			_collider = GetComponent<Collider> ();
		}

		protected override void OnDuoTouchChanged (float delta)
		{
			if (_focused && _coroutine == null) {
				// With zoom 1, delta 10, deltaTime 0.02 and speed 2, this gives 1 + 0.4 = 1.4,
				// which is inside the clamp range 0.5 to 1.5.
				_zoom = Mathf.Clamp (_zoom + delta * Time.deltaTime * _speed, _minZoom, _maxZoom);
				transform.localScale = _scale * _zoom;
			}
		}

		protected override void OnDuoTouchBegin (Vector3 touchA, Vector3 touchB)
		{
			RaycastHit hit;
			// A hit by either finger focuses the object. The shared hit value is overwritten and
			// never read.
			bool hitA = _collider.Raycast (InputController.Instance.ToRay (touchA), out hit, distance);
			bool hitB = _collider.Raycast (InputController.Instance.ToRay (touchB), out hit, distance);
			if (hitA || hitB)
				_focused = true;
		}

		protected override void OnDuoTouchEnd (Vector3 touchA, Vector3 touchB)
		{
			if (_bounce && _coroutine == null) {
				_coroutine = StartCoroutine (ResetScale ());
				// The ratio is reset at once, so the next pinch after the lerp starts from 1.
				_zoom = 1;
			}
			// Focus is cleared even when bounce is off, so each pinch needs a new hit to begin.
			_focused = false;
		}

		protected override void OnDoubleClick (Vector3 pos)
		{
			Ray ray = InputController.Instance.ToRay (Input.mousePosition);

			RaycastHit hit;
			// Acts only when bounce is off, because with bounce on the release already resets the
			// scale.
			if (_collider.Raycast (ray, out hit, distance) && !_bounce && _coroutine == null) {
				_coroutine = StartCoroutine (ResetScale ());
				_zoom = 1;
			}
		}

		private System.Collections.IEnumerator ResetScale ()
		{
			yield return StartCoroutine (transform.LerpToLocalScale (_scale, _bounceTime));
			// Clearing the handle after the lerp lets zooming and further resets work again.
			_coroutine = null;
		}
	}
}
