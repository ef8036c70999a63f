/*
 * Shows the slider and button whenever the player is enabled and hides them after three seconds.
 * _coroutine is set while the hide timer runs, so Show reports whether the controls were already
 * visible. Each public action first shows the controls and restarts the timer, and raises its
 * event only if the controls were visible. The first tap therefore only reveals the controls, and
 * a second tap within three seconds acts.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace IxvaLin.App
{
    public class FullScreenVideoPlayer : MonoBehaviour
    {
        [SerializeField] private RawImage _image;
        [SerializeField] private Slider _slider;
        [SerializeField] private Button _button;

        public RawImage Image
        {
            get { return _image; }
        }

        public event Action OnPlayHandler;
        public event Action OnPauseHandler;
        public event Action OnCloseHandler;
        public event Action OnTogglePlayHandler;

        private Coroutine _coroutine;
        
        void OnEnable()
        {
            _slider.gameObject.SetActive(true);
            _button.gameObject.SetActive(true);
            _coroutine = StartCoroutine(Hide());
        }

        IEnumerator Hide()
        {
            yield return new WaitForSeconds(3f);
            _slider.gameObject.SetActive(false);
            _button.gameObject.SetActive(false);
            _coroutine = null;
        }

        bool Show()
        {
            var result = _coroutine != null;
            if (result)
            {
                // Restarting the timer keeps the controls visible for three seconds after the
                // latest tap.
                StopCoroutine(_coroutine);
            }
            _slider.gameObject.SetActive(true);
            _button.gameObject.SetActive(true);
            _coroutine = StartCoroutine(Hide());
            return result;
        }

        public void Play()
        {
            if (Show())
            {
                if (OnPlayHandler != null) OnPlayHandler();
            }
        }
        
        public void Pause()
        {
            if (Show())
            {
                if (OnPauseHandler != null) OnPauseHandler();
            }            
        }

        public void TogglePlay()
        {
            if (Show())
            {
                if (OnTogglePlayHandler != null) OnTogglePlayHandler();
            } 
        }

        public void Close()
        {
            if (Show())
            {
                if (OnCloseHandler != null) OnCloseHandler();
            }            
        }

        public float Progress
        {
            // Reads as 0 and ignores writes when no slider is assigned.
            get { return _slider ? _slider.value : 0f; }
            set
            {
                if (_slider)
                {
                    _slider.value = value;                
                }
            }
        }
    }
}
