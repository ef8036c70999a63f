/*
 * A Toggle that fades its targetGraphic out when on and back in when off, applying the current
 * state on enable and on each later change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvaLin.Core.UI
{
    public class Switch : Toggle
    {
        protected override void Start()
        {
            onValueChanged.AddListener(ToggleSelf);
            base.Start();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ToggleSelf(isOn);
        }

        private void ToggleSelf(bool value)
        {
            // The fade is instant only outside play mode with no toggle transition, otherwise it
            // lasts 0.1 s; the final true makes it ignore Time.timeScale.
            if (targetGraphic)
                targetGraphic.CrossFadeAlpha(
                    value? 0 : 1, 
                    toggleTransition == ToggleTransition.None && !Application.isPlaying? 0 : 0.1f, 
                    true);
        }
    }
}
