using UnityEngine;
using FlexiFramework.Tween;

namespace Ixvalin.ComponentModel.View
{
    /// <summary>
    /// The panel holding the side screens (account, settings, sign-in); they hide it when swiped
    /// away at the edge; hiding it hides them.
    /// </summary>
    public sealed class Content : UIView
    {
        protected override void OnHide(float duration, EasingCurve.EaseType easeType)
        {
            base.OnHide(duration, easeType);
            foreach (Transform screen in transform)
            {
                var view = screen.GetComponent<UIView>();
                if (view) view.Hide();
            }
        }
    }
}
