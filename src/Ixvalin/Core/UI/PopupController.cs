/*
 * Lets a scene configure a popup in the inspector. Show turns each serialized Option into a
 * Popup.Option whose callback invokes that entry's UnityEvent, then hands the message key and
 * these options to the shared Popup instance.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace IxvaLin.Core.UI
{
    public class PopupController : MonoBehaviour
    {
        [Serializable]
        private class Option
        {
            public string content;
            public UnityEvent @event;
        }

        [SerializeField]
        private string _content;

        [SerializeField]
        private Option[] _options;

        public void Show()
        {
            Popup.Instance.Show(
                _content, 
                _options.Select(opt => new Popup.Option(
                    opt.content, 
                    () => opt.@event.Invoke())
                ).ToArray());
        }
    }
}
