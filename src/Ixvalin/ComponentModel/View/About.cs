/*
 * A swipe view that shows a configurable about text. On Start it turns the configured string into
 * display text by replacing inline markers. Showing or hiding also slides the panel horizontally,
 * with a tween run on this component in addition to whatever the base class does. Swiping right,
 * or calling Back, hides this view and shows the options view.
 */
using System;
using System.Text.RegularExpressions;

using FlexiFramework.Tween;

using UnityEngine;
using UnityEngine.UI;

using Ixvalin.ComponentModel.Configuration;

using EasingCurve = FlexiFramework.Tween.EasingCurve;

namespace Ixvalin.ComponentModel.View
{
    public class About : UISwipeView
    {
        [Configurable("interface.about")]
        private String _info;

        [SerializeField]
        private Text _text;

        [SerializeField]
        private Options _options;

        protected override AlphaType AlphaTransition => AlphaType.DirectBeforeShowDirectAfterHide;

        protected override void OnShow(Single duration, EasingCurve.EaseType easeType)
        {
            base.OnShow(duration, easeType);

            FlexiTween.TweenAlignmentTo(RectTransform, FlexiTween.HorizontalAlignment.LeftOnLeft)
                .SetDuration(duration)
                .SetEase(easeType)
                .StartWith(this);
        }

        protected override void OnHide(Single duration, EasingCurve.EaseType easeType)
        {
            base.OnHide(duration, easeType);

            FlexiTween.TweenAlignmentTo(RectTransform, FlexiTween.HorizontalAlignment.LeftOnRight)
                .SetDuration(duration)
                .SetEase(easeType)
                .StartWith(this);
        }

        public void Back()
        {
            Hide();
            // Options is shown right after this view starts hiding, so the two transitions
            // overlap.
            _options.Show();
        }

        protected override void Start()
        {
            base.Start();

            // The pattern matches only a one-letter lowercase tag such as <s/> or <n/>; any other
            // matched tag is left as written. For example, "a<s/>b<n/>c" becomes a, a non-breaking
            // space, b, a newline, c.
            _text.text = Regex.Replace(_info, @"<[a-z]/>",
                value =>
                {
                    switch (value.Value)
                    {
                        // A non-breaking space, so the Text component does not wrap the line at
                        // that point.
                        case "<s/>": return new String('\u00A0', 1);
                        case "<n/>": return Environment.NewLine;

                        default:     return value.Value;
                    }
                });
        }

        protected override void OnSwipe(Boolean inBoundary, Boolean right)
        {
            // inBoundary is ignored here, unlike in Account, so any right swipe goes back.
            if (right)
                Back();
        }
    }
}
