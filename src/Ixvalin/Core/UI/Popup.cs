/*
 * Shared popup dialog, reached as Popup.Instance. Show fills the message and builds one button per
 * Option from the _button template under _group; a press runs that option's callback, then hides
 * the popup, its mask and this object. ShowAwait also starts an endless coroutine, which only a
 * press or the next ShowAwait stops, and returns it.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace IxvaLin.Core.UI
{
    public class Popup : MonoInstance<Popup>
    {
        /// <summary>
        /// Content is used as the language key of the button's label. The one-argument constructor
        /// leaves Callback null, and the click handler skips a null callback.
        /// </summary>
        public class Option
        {
            public string Content { get; protected set; }
            public Action Callback { get; protected set; }
            public Option(string content, Action callback)
            { Content = content; Callback = callback; }

            public Option(string content)
            { Content = content; }
        }
        
        [SerializeField]
        private GameObject _popup;

        [SerializeField]
        private MultiLangText _content;

        [SerializeField]
        private Transform _group;

        [SerializeField]
        private GameObject _button;

        [SerializeField]
        private GameObject _mask;
        
        public void Show(string content, params Option[] options)
        {
            // Destroy takes effect at the end of the frame, so removing buttons while iterating
            // _group's children does not disturb the loop.
            foreach (Transform o in _group) 
                Destroy(o.gameObject);

            _content.key = content;
            foreach (var option in options)
            {
                var go = Instantiate(_button);
                go.transform.SetParent(_group, false);

                // Each iteration gets its own option variable, so every listener calls the
                // callback of the button it belongs to.
                go.GetComponent<Button>().onClick.AddListener(() =>
                {
                    if (option.Callback != null)   option.Callback();
                    gameObject.SetActive(false);
                    _mask.SetActive(false);
                    _popup.SetActive(false);

                    if(_waitCoroutine != null)  StopCoroutine(_waitCoroutine);
                    _waitCoroutine = null;
                });

                go.GetComponentInChildren<MultiLangText>().key = option.Content;

                // Activation happens inside the loop, so with no options the popup, mask and this
                // object are not shown.
                go.SetActive(true);
                gameObject.SetActive(true);
                _mask.SetActive(true);
                _popup.SetActive(true);
            }
        }

        private Coroutine _waitCoroutine;
        public Coroutine ShowAwait(string content, params Option[] options)
        {
            if (_waitCoroutine != null)     StopCoroutine(_waitCoroutine);
            // An option press deactivates this object, and a coroutine starts only on an active one.
            gameObject.SetActive(true);
            _waitCoroutine = StartCoroutine(WaitForInput());

            Show(content, options);

            return _waitCoroutine;
        }
        private IEnumerator WaitForInput()
        {
            while (true)
                yield return null;
        }
    }
}
