/*
 * Inspector component that builds a FlexiTween look-at runner for _target, aimed at either another
 * Transform or a fixed position, as _type selects.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace FlexiFramework.Tween.Components
{
    [AddComponentMenu("FlexiTween/Run Look At")]
// ReSharper disable once InconsistentNaming
#pragma warning disable IDE1006 // 命名样式
    public sealed class RunLookAt : RunComponent
#pragma warning restore IDE1006 // 命名样式
    {
        /// <summary>
        /// Selects whether Build uses _pointTransform or _pointPosition; the other field is
        /// ignored.
        /// </summary>
        public enum PointType
        {
            Transform, 
            Position
        }

        [SerializeField]
        private Transform _target;

        [SerializeField]
        private PointType _type;

        [SerializeField]
        private Transform _pointTransform;

        [SerializeField]
        private Vector3 _pointPosition;

        /// <summary>
        /// Reset sets this to Vector3.up; a component that was never reset keeps the default
        /// Vector3.zero.
        /// </summary>
        [SerializeField]
        private Vector3 _worldUp;
        
        public override UnityEngine.Object Target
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
                switch (_type)
                {
                    case PointType.Transform:
                        return _target && _pointTransform;

                    // Position mode needs only _target because the position is a plain vector that
                    // is always present; an unknown _type falls back to the same check.
                    case PointType.Position:
                    default:
                        return _target;
                }
            }
        }

        protected override void Reset()
        {
            _type = PointType.Transform;
            _target = transform;
            _worldUp = Vector3.up;
        }

        protected override FlexiTween.Runner Build()
        {
            switch (_type)
            {
                case PointType.Transform:
                    return FlexiTween.RunLookAt(_target, _pointTransform, _worldUp);

                case PointType.Position:
                    // The position is copied when the runner is built, so later edits to
                    // _pointPosition need a Rebuild.
                    return FlexiTween.RunLookAt(_target, _pointPosition, _worldUp);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
