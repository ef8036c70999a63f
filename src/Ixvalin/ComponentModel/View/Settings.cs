/*
 * Settings screen that shows the cache size in KB or MB and hides its content on a right swipe
 * inside the boundary.
 */
using FlexiFramework.Tween;
using static FlexiFramework.Tween.EasingCurve;
using UnityEngine;
using UnityEngine.UI;
using Ixvalin.ComponentModel.Observable;
using Ixvalin.ComponentModel.View;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(SettingsViewModel))]
    public sealed class Settings : UISwipeView<SettingsViewModel>
    {
        [SerializeField] private Text _cacheText = null;
        [SerializeField] private Content _content = null;

        protected override void OnShow(float duration, EaseType easeType)
        {
            base.OnShow(duration, easeType);

            // Refreshes the cache text on every show, not only when CacheSize changes.
            OnCacheSizeChanged();
        }

        [PropertyChangedCallback("CacheSize")]
        private void OnCacheSizeChanged()
        {
            // Converts bytes to KB, then to MB from 1024 KB up. For example, 512000 gives "500.00
            // KB" and 5242880 gives "5.00 MB" with two-digit "F" formatting.
            var size = Context.CacheSize / 1024;
            _cacheText.text = size < 1024
                ? string.Format("{0} KB", size.ToString("F"))
                : string.Format("{0} MB", (size / 1024).ToString("F"));
        }

        protected override void OnSwipe(bool inBoundary, bool right)
        {
            if (inBoundary && right)
            {
                _content.Hide();
            }
        }
    }
}
