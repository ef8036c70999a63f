/*
 * Replays key frames at a fixed rate. Run starts a coroutine that steps a frame counter from 0 to
 * the highest KeyFrame.Frame, invokes every key frame whose Frame matches the counter, and waits
 * one sample period between steps. Pause and Stop act only on a replay that has started, and _loop
 * restarts the count from 0 after the last frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace IxvaLin.Core.TimeControl
{
    public class Timeline : MonoBehaviour
    {
        public int SampleRate => _sampleRate;
        public bool Started => _started;
        public bool Paused => _paused;

        [SerializeField] private bool _runOnStart  = true;
        [SerializeField] private int _sampleRate   = 60;
        [SerializeField] private bool _loop        = false;
        [SerializeField] private List<KeyFrame> _keyFrames;

        // Runtime
        [SerializeField] private bool _started = false;
        [SerializeField] private bool _paused  = false;
        [SerializeField] private int _currentFrame;

        private void Start()
        {
            if (_runOnStart)
                Run();
        }

        public void Run()
        {
            // _keyFrames must hold at least one entry, since Max has no value for an empty list.
            // StartCoroutine runs the coroutine up to its first yield, so _started is already true
            // when Run returns.
            if (!_started && _coroutine == null)   _coroutine = StartCoroutine(ReplayCoroutine(_keyFrames.Max(p => p.Frame)));
            else if (_paused)   _paused = false;
        }
        public void Pause()
        {
            if (_started && _coroutine != null)
            {
                if (!_paused)   _paused = true;
            }
        }
        public void Stop()
        {
            if (_started && _coroutine != null)
            {
                StopCoroutine(_coroutine);
                _coroutine = null;
                _started = false;
                _paused = false;
                _currentFrame = 0;
            }
        }

        private Coroutine _coroutine;
        /// <summary>
        /// With _sampleRate 60 and a highest frame of 2, frames 0, 1 and 2 fire, separated by two
        /// waits of 1/60 s; no wait follows the last frame.
        /// </summary>
        private IEnumerator ReplayCoroutine(int max)
        {
            _started = true;

            do
            {
                _currentFrame = 0;

                while (_currentFrame <= max)
                {
                    _keyFrames
                        .FindAll(f => f.Frame == _currentFrame)
                        .ForEach(f => f.Invoke());

                    // Incremented before the pause check, so a paused replay resumes at the next
                    // frame rather than replaying the current one.
                    _currentFrame++;

                    while (_paused) yield return null;

                    if (_currentFrame <= max)
                        yield return new WaitForSeconds(1f / _sampleRate);
                }

            } while (_loop);
            
            // Reached only when _loop is false at the end of a pass. Clearing _coroutine lets Run
            // start a fresh replay.
            _started = false;
            _coroutine = null;
            _currentFrame = 0;
        }
    }
}
