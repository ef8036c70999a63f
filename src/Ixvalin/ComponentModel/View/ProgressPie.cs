/*
 * Shows the view model's Progress as a whole-number percentage without the percent sign, and
 * reports Ignore for raycast blocking.
 */
using Ixvalin.ComponentModel.Observable;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(ProgressPieViewModel))]
    public sealed class ProgressPie : UIView<ProgressPieViewModel>
    {
        [SerializeField] private Text _text = null;

        protected override BlockRaycastType BlockRaycasts
        {
            get { return BlockRaycastType.Ignore; }
        }

        [PropertyChangedCallback("Progress")]
        private void OnProgressChanged()
        {
            // For example, 0.42 formats as "42%" and is trimmed to "42".
            _text.text = Context.Progress.ToString("P0").TrimEnd('%');
        }
    }
}
