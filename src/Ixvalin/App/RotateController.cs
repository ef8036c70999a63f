/*
 * Lets the user turn this object by dragging, through the touch hooks of Target3D. A press counts
 * only if the ray through the pointer hits this object's own collider; that sets _focused, and
 * later drag deltas then rotate the object. On release, or on a double click over the collider,
 * ResetRotation eases the object back to the local rotation saved in Start. While that runs,
 * _coroutine blocks both drags and new resets.
 */
using System.Collections;
using IxvaLin.Core.Utilities;
using UnityEngine;

namespace IxvaLin.App
{
    [RequireComponent(typeof(Collider))]
    public class RotateController:Target3D
    {
        [Header("旋转速度")]
        [SerializeField]
        private float _speed = 10;
        [Header("冻结X轴旋转")]
        [SerializeField]
        private bool _frozeX;
        [Header("冻结Y轴旋转")]
        [SerializeField]
        private bool _frozeY;
        [Header("冻结Z轴旋转")]
        [SerializeField]
        private bool _frozeZ;
        [Header("是否弹回")]
        [SerializeField]
        private bool _bounce = true;
        [Header("弹回时长")]
        [SerializeField]
        private float _bounceTime = 0.15f;

        private Collider _collider;
        private bool _focused;
        private Quaternion _rotation;
        private Coroutine _coroutine;


        protected override void Start()
        {
            base.Start();
            _collider = GetComponent<Collider>();
            _rotation = transform.localRotation;
        }

        protected override void OnTouchBegin(Vector3 pos)
        {
            // The current mouse position is used, not the pos argument.
            var ray = InputController.Instance.ToRay(Input.mousePosition);
            RaycastHit hit;
            if (_collider.Raycast(ray, out hit, distance))
            {
                _focused = true;
            }
        }

        protected override void OnTouchEnd(Vector3 pos)
        {
            // The bounce starts on any release, even one whose press began off this object, but
            // not while a reset is already running.
            if (_bounce && _coroutine == null)
            {
                _coroutine = StartCoroutine(ResetRotation());
            }
            _focused = false;
        }

        protected override void OnTouchChange(Vector3 delta)
        {
            if (!_focused || _coroutine != null) return;
            // Example: delta.x 20 at deltaTime 0.02 with _speed 10 gives a 4 degree turn.
            delta *= Time.deltaTime * _speed;
            if (!_frozeY)
            {
                // Rotate without a Space argument uses local axes; the sign of the axis flips when
                // the local up points against world up.
                transform.Rotate(Vector3.Dot(Vector3.up, transform.up) >= 0 ? Vector3.down : Vector3.up, delta.x);// 上下方向     X轴
            }
            if (!_frozeX)
            {
                // Vertical drags turn about the local right or left axis, with the sign chosen by
                // whether the local right agrees with world right.
                transform.Rotate(Vector3.Dot(Vector3.right, transform.right) >= 0 ? Vector3.right : Vector3.left, delta.y);// 左右方向    Y轴
            }
            if (!_frozeZ)
            {
                transform.Rotate(Vector3.forward, delta.z);// 中间方向      Z轴
            }
        }

        protected override void OnDoubleClick(Vector3 pos)
        {
            var ray = InputController.Instance.ToRay(Input.mousePosition);
            RaycastHit hit;
            if (_coroutine == null && _collider.Raycast(ray, out hit, distance))
            {
                _coroutine = StartCoroutine(ResetRotation());
            }
        }

        /// <summary>
        /// Waits for the nested lerp over _bounceTime, then clears _coroutine so that drags and
        /// resets are accepted again.
        /// </summary>
        private IEnumerator ResetRotation()
        {
            yield return StartCoroutine(transform.LerpToLocalRotation(_rotation, _bounceTime));
            _coroutine = null;
        }
    }
}
