/*
 * Inspector component that builds FlexiTween's follow-position runner for _target and _point from
 * the offset, velocity, smoothing time and speed limit set in the inspector.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace FlexiFramework.Tween.Components
{
    [AddComponentMenu("FlexiTween/Run Follow Position")]
// ReSharper disable once InconsistentNaming
#pragma warning disable IDE1006 // 命名样式
    public sealed class RunFollowPosition : RunComponent
#pragma warning restore IDE1006 // 命名样式
    {
        [SerializeField]
        private Transform _target;

        [SerializeField]
        private Transform _point;

        /// <summary>
        /// Vector3 is a value type, so Build passes a copy, and nothing the runner does to the
        /// velocity is written back to this field.
        /// </summary>
        [SerializeField]
        private Vector3 _velocity;

        [SerializeField]
        private Vector3 _distance = new Vector3(0, 5, -10);

        [SerializeField]
        private float _smoothTime = 0.3f;

        [SerializeField]
        private float _maxSpeed = Mathf.Infinity;

        public override Object Target
        {
            get
            {
                return _target;
            }
        }

        protected override bool IsValid
        {
            get
            {
                // Both transforms are required, so Run throws if either one is unassigned or
                // destroyed.
                return _target && _point;
            }
        }

        protected override void Reset()
        {
            // Unity calls Reset when the component is added or reset in the editor, so by default
            // it acts on its own object.
            _target = transform;
        }

        protected override FlexiTween.Runner Build()
        {
            return FlexiTween.RunFollowPosition(
                _target, _point, _velocity, _distance, _smoothTime, _maxSpeed);
        }
    }
}
