/*
 * Slides an options panel and its header horizontally as the panel shows and hides, on top of what
 * the base view does. Show moves both to the LeftOnLeft alignment and hide moves both to
 * RightOnLeft. Each tween uses the duration and ease handed in, so the panel and header move
 * together.
 */
using FlexiFramework.Tween;
using static FlexiFramework.Tween.EasingCurve;
using UnityEngine;

namespace Ixvalin.ComponentModel.View
{
    public class Options : UIView
    {
        [SerializeField] private RectTransform _header = null;

        protected override AlphaType AlphaTransition
        {
            get { return AlphaType.DirectBeforeShowDirectAfterHide; }
        }

        protected override void OnShow(float duration, EaseType easeType)
        {
            base.OnShow(duration, easeType);
            FlexiTween.TweenAlignmentTo(RectTransform, FlexiTween.HorizontalAlignment.LeftOnLeft).SetDuration(duration).SetEase(easeType).StartWith(this);
            FlexiTween.TweenAlignmentTo(_header, FlexiTween.HorizontalAlignment.LeftOnLeft).SetDuration(duration).SetEase(easeType).StartWith(this);
        }

        protected override void OnHide(float duration, EaseType easeType)
        {
            base.OnHide(duration, easeType);
            // Hide targets RightOnLeft, the opposite of the show alignment, for both the panel and
            // the header.
            FlexiTween.TweenAlignmentTo(RectTransform, FlexiTween.HorizontalAlignment.RightOnLeft).SetDuration(duration).SetEase(easeType).StartWith(this);
            FlexiTween.TweenAlignmentTo(_header, FlexiTween.HorizontalAlignment.RightOnLeft).SetDuration(duration).SetEase(easeType).StartWith(this);
        }
    }
}
