/*
 * Base for inspector components that drive a FlexiTween runner: subclasses supply Build and
 * IsValid, and Rebuild applies this class's delay, time-scale, tick and counter settings to the
 * built runner. Run starts a coroutine that steps the runner until it finishes. Pause freezes
 * stepping without ending the coroutine. Stop, or disabling the component, ends the coroutine and
 * resets the runner. The runner is built on first use and then kept, so inspector edits take
 * effect only after Rebuild.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

namespace FlexiFramework.Tween.Components
{
    public abstract class RunComponent : MonoBehaviour
    {
        [SerializeField]
        protected float delay;

        [SerializeField]
        protected FlexiTween.TickType tick;

        [SerializeField]
        protected int tickFrames = 1;

        [SerializeField]
        protected float tickSeconds;

        /// <summary>
        /// Selects which one of callCount, frameCount or timeDuration Rebuild applies; None removes
        /// the counter and ignores all three.
        /// </summary>
        [SerializeField]
        protected FlexiTween.CounterType counter;

        [SerializeField]
        protected int callCount;

        [SerializeField]
        protected int frameCount;

        [SerializeField]
        protected float timeDuration;

        /// <summary>
        /// Chooses whether Awake, OnEnable or Start calls Run; for any other value, Run happens
        /// only when code calls it.
        /// </summary>
        [SerializeField]
        protected AutoTween auto;
        
        [SerializeField]
        protected bool ignoreTimeScale;

        /// <summary>
        /// Set by Pause and cleared by Run; while it is set, the coroutine yields every frame
        /// without advancing the runner.
        /// </summary>
        [SerializeField, HideInInspector]
        protected bool paused;

        [HideInInspector]
        [SerializeField]
        protected bool running;

        [CanBeNull]
        public abstract UnityEngine.Object Target
        {
            get;
        }

        protected abstract bool IsValid
        {
            get;
        }

        /// <summary>
        /// Non-null while a run is in progress; Run checks it so that it never starts a second
        /// coroutine.
        /// </summary>
        private Coroutine _coroutine;

        private FlexiTween.Runner _runnable;

        protected virtual void Awake()
        {
            if (auto == AutoTween.Awake)
            {
                Run();
            }
        }

        protected virtual void OnEnable()
        {
            if (auto == AutoTween.OnEnable)
            {
                Run();
            }
        }

        /// <summary>
        /// Stop resets the runner, so re-enabling the component starts over instead of resuming,
        /// and only when auto is OnEnable.
        /// </summary>
        protected virtual void OnDisable()
        {
            Stop();
        }

        protected virtual void Start()
        {
            if (auto == AutoTween.Start)
            {
                Run();
            }
        }

        protected abstract void Reset();

        protected abstract FlexiTween.Runner Build();

        /// <summary>
        /// Builds the runner on first access; later accesses return the same instance until Rebuild
        /// replaces it.
        /// </summary>
        private FlexiTween.Runnable Runnable
        {
            get
            {
                if (_runnable == null)
                {
                    Rebuild();
                }

                return _runnable;
            }
        }

        protected IEnumerator RunCoroutine()
        {
            // The coroutine keeps this instance, so a Rebuild during a run only affects the next
            // Run.
            var runnable = Runnable;
            running = true;

            while (true)
            {
                if (paused)
                {
                    yield return null;
                }
                else if (runnable.MoveNext())
                {
                    yield return runnable.Current;
                }
                else
                {
                    // Finished: reset so the next Run starts from the beginning, and clear the
                    // handle so Run can start a new coroutine.
                    runnable.Reset();
                    _coroutine = null;
                    break;
                }
            }

            running = false;
        }

        public void Run()
        {
            if (!IsValid)
            {
                throw new InvalidOperationException();
            }

            if (!enabled || !gameObject.activeSelf)
            {
                throw new InvalidOperationException("Component is not active");
            }

            // If a coroutine is already running, Run only clears the pause and the run continues
            // where it was.
            paused = false;

            if (_coroutine == null)
            {
                _coroutine = StartCoroutine(RunCoroutine());
            }
        }

        public void Stop()
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
                // Resetting here makes a later Run start from the beginning instead of where Stop
                // interrupted it.
                Runnable.Reset();
            }

            _coroutine = null;
            running = false;
        }

        public void Pause()
        {
            paused = true;
        }

        /// <summary>
        /// Builds a new runner and applies settings in this order: delay and time scale, then the
        /// tick mode, then the counter. Example: tick Frames with tickFrames 2 and counter Seconds
        /// with timeDuration 1.5 leads to SetFrameTick(2), then SetTimeCounter(1.5).
        /// </summary>
        public void Rebuild()
        {
            _runnable = Build();
            _runnable.SetDelay(delay)
                .SetIgnoreTimeScale(ignoreTimeScale);

            switch (tick)
            {
                case FlexiTween.TickType.Frames:
                    _runnable.SetFrameTick(tickFrames);
                    break;

                case FlexiTween.TickType.Seconds:
                    _runnable.SetTimeTick(tickSeconds);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (counter)
            {
                case FlexiTween.CounterType.None:
                    _runnable.RemoveCounter();
                    break;

                case FlexiTween.CounterType.Calls:
                    _runnable.SetCallCounter(callCount);
                    break;

                case FlexiTween.CounterType.Frames:
                    _runnable.SetFrameCounter(frameCount);
                    break;

                case FlexiTween.CounterType.Seconds:
                    _runnable.SetTimeCounter(timeDuration);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
