/*
 * Shows a one- or two-button popup whenever the view model's Context changes, filling the title
 * and button texts from Context.Context and wiring the buttons. Each button hides the popup and
 * then, if a callback was given, calls it with the index of the option picked. A missing context
 * or option list hides the popup instead of showing it.
 */
using System;
using Ixvalin.ComponentModel.Observable;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(PopupViewModel))]
    public sealed class Popup : UIView<PopupViewModel>
    {
        [SerializeField] private GameObject _confirm = null;
        [SerializeField] private Text _confirmTitle = null;
        [SerializeField] private Button _confirmButton = null;
        [SerializeField] private Text _confirmText = null;
        [SerializeField] private GameObject _yesno = null;
        [SerializeField] private Text _yesNoTitle = null;
        [SerializeField] private Button _yesButton = null;
        [SerializeField] private Button _noButton = null;
        [SerializeField] private Text _yesText = null;
        [SerializeField] private Text _noText = null;

        [PropertyChangedCallback("Context")]
        private void OnContextChanged()
        {
            if (Context.Context == null || Context.Context.Options == null)
            {
                Hide();
                return;
            }

            // One option uses the confirm panel and two options use the yes/no panel; the other
            // panel is turned off so only one shows.
            if (Context.Context.Options.Length == 1)
            {
                _confirm.SetActive(true);
                _yesno.SetActive(false);
                _confirmTitle.text = Context.Context.Title;
                _confirmText.text = Context.Context.Options[0];
                // Listeners are cleared first so that a popup reused for a new context does not
                // also run the old context's handlers.
                _confirmButton.onClick.RemoveAllListeners();
                _confirmButton.onClick.AddListener(Hide);
                if (Context.Context.Callback != null)
                {
                    // The lambda reads Context.Context when the button is clicked, so it calls
                    // whichever context is current then, with index 0.
                    _confirmButton.onClick.AddListener(() => { Context.Context.Callback(0); });
                }
            }
            else if (Context.Context.Options.Length == 2)
            {
                _confirm.SetActive(false);
                _yesno.SetActive(true);
                _yesNoTitle.text = Context.Context.Title;
                _yesText.text = Context.Context.Options[0];
                _noText.text = Context.Context.Options[1];
                _yesButton.onClick.RemoveAllListeners();
                _noButton.onClick.RemoveAllListeners();
                _yesButton.onClick.AddListener(Hide);
                _noButton.onClick.AddListener(Hide);
                if (Context.Context.Callback != null)
                {
                    _yesButton.onClick.AddListener(() => { Context.Context.Callback(0); });
                    _noButton.onClick.AddListener(() => { Context.Context.Callback(1); });
                }
            }
            else
            {
                // Zero options, or more than two, throw here, before Show is reached.
                throw new ArgumentException("Invalid popup context");
            }
            
            Show();
        }
    }
}
