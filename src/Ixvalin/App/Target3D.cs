/*
 * Abstract base that turns InputController events into virtual hooks for subclasses. It records
 * the last touch position and the last two-finger distance, so moves reach subclasses as deltas.
 * Awake makes sure an InputController exists before Start subscribes, and OnDestroy unsubscribes.
 */
using IxvaLin.Core;
using UnityEngine;

namespace IxvaLin.App
{
	public abstract class Target3D : MonoBehaviour
	{
		/// <summary>
		/// Null means no gesture is in progress, and move events that arrive without a preceding
		/// down are ignored.
		/// </summary>
		private Vector3? _lastPos;
		private float? _lastDist;

		[SerializeField]
		[Header("检测深度")]
		protected int distance = 10000;

		protected virtual void Awake () {
			// Adds an InputController to this object when the singleton reports none.
			if (!MonoInstance<InputController>.Instance)
				gameObject.AddComponent<InputController> ();
		}

		protected virtual void Start () {
			MonoInstance<InputController>.Instance.OnClick += OnClick;
			MonoInstance<InputController>.Instance.OnDoubleClick += OnDoubleClick;
			MonoInstance<InputController>.Instance.OnTouchDown += OnTouchDown;
			MonoInstance<InputController>.Instance.OnTouchMove += OnTouchMove;
			MonoInstance<InputController>.Instance.OnTouchUp += OnTouchUp;
			MonoInstance<InputController>.Instance.OnDuoTouchDown += OnDuoTouchDown;
			MonoInstance<InputController>.Instance.OnDuoTouchMove += OnDuoTouchMove;
			MonoInstance<InputController>.Instance.OnDuoTouchUp += OnDuoTouchUp;
		}

		protected virtual void OnDestroy ()
		{
			// If the controller is already destroyed, there is nothing left to unsubscribe from.
			if (!MonoInstance<InputController>.Instance)
				return;
			MonoInstance<InputController>.Instance.OnClick -= OnClick;
			MonoInstance<InputController>.Instance.OnDoubleClick -= OnDoubleClick;
			MonoInstance<InputController>.Instance.OnTouchDown -= OnTouchDown;
			MonoInstance<InputController>.Instance.OnTouchMove -= OnTouchMove;
			MonoInstance<InputController>.Instance.OnTouchUp -= OnTouchUp;
			MonoInstance<InputController>.Instance.OnDuoTouchDown -= OnDuoTouchDown;
			MonoInstance<InputController>.Instance.OnDuoTouchMove -= OnDuoTouchMove;
			MonoInstance<InputController>.Instance.OnDuoTouchUp -= OnDuoTouchUp;
		}

        private void OnDuoTouchUp(Vector3 touchA, Vector3 touchB)
        {
            // Clearing the distance means a later pinch needs a fresh down before any delta is
            // reported.
            _lastDist = null;
            OnDuoTouchEnd(touchA, touchB);
        }

        private void OnDuoTouchMove(Vector3 touchA, Vector3 touchB)
        {
            // Ignored unless a two-touch down recorded a starting distance.
            if (_lastDist != null)
            {
                var dis = Vector3.Distance(touchA, touchB);
                // _lastDist advances after each move, so the delta covers only the last step:
                // 200 to 210 gives +10, then 210 to 215 gives +5.
                OnDuoTouchChanged(dis - _lastDist.Value);
                _lastDist = dis;
            }
        }

        private void OnDuoTouchDown(Vector3 touchA, Vector3 touchB)
        {
            _lastDist = Vector3.Distance(touchA, touchB);
            OnDuoTouchBegin(touchA, touchB);
        }

        private void OnTouchUp(Vector3 pos)
        {
            _lastPos = null;
            OnTouchEnd(pos);
        }

        private void OnTouchDown(Vector3 pos)
        {
            _lastPos = pos;
            OnTouchBegin(pos);
        }

        private void OnTouchMove(Vector3 pos)
        {
            // A down at (100,50) then a move to (110,55) passes (10,5), and (110,55) becomes the
            // new baseline.
            if (_lastPos != null)
            {
                OnTouchChange(pos - _lastPos.Value);
                _lastPos = pos;
            }
        }

        /// <summary>
        /// The default hooks are empty, so subclasses override only the gestures they use.
        /// </summary>
        protected virtual void OnDuoTouchBegin(Vector3 touchA, Vector3 touchB) { }
        protected virtual void OnDuoTouchEnd(Vector3 touchA, Vector3 touchB) { }
        protected virtual void OnDuoTouchChanged(float delta) { }
        protected virtual void OnTouchBegin(Vector3 pos) { }
        protected virtual void OnTouchEnd(Vector3 pos) { }
        protected virtual void OnTouchChange(Vector3 delta) { }
        protected virtual void OnClick(Vector3 pos) { }
        protected virtual void OnDoubleClick(Vector3 pos) { }
	}
}
