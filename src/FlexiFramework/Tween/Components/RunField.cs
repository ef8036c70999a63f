/*
 * Inspector component that writes a stored value, by reflection, into a public instance field
 * named by member on the chosen component each time its runner updates.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace FlexiFramework.Tween.Components
{
    [AddComponentMenu("FlexiTween/Run Field")]
// ReSharper disable once InconsistentNaming
#pragma warning disable IDE1006 // 命名样式
    public sealed class RunField : RunMember
#pragma warning restore IDE1006 // 命名样式
    {
        [SerializeField]
        private ValueObject _value;

        protected override bool IsValid
        {
            get
            {
                return component && !string.IsNullOrEmpty(member);
            }
        }

        protected override FlexiTween.Runner Build()
        {
            var action = GetHandler();
            // The runner passes two arguments to the update callback; both are ignored.
            return new FlexiTween.Runner()
                .AddUpdate((a, b) => action());
        }

        private Action GetHandler()
        {
            const BindingFlags flag = BindingFlags.Public | BindingFlags.Instance;
            // The lookup uses the exact name and covers public instance fields only, so a property
            // or a non-public field leads to the ArgumentException below.
            if (component.GetType().GetField(member, flag) is FieldInfo field)
            {
                // The value and the target are captured here, so a later change to _value has no
                // effect until Rebuild.
                var value = _value.Value;
                var target = component;
                return () => field.SetValue(target, value);
            }

            throw new ArgumentException();
        }
    }
}
