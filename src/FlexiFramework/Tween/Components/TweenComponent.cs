using System.Collections;
using UnityEngine;

namespace FlexiFramework.Tween.Components
{
    /// <summary>
    /// A tween set up in the scene: fades the CanvasGroup on its object from one alpha to
    /// another, started by Tween() or by itself (AutoTween), looping if asked; Stop() ends it.
    /// </summary>
    public class TweenComponent : MonoBehaviour
    {
        [SerializeField] protected AutoTween autoTween;
        [SerializeField] protected float duration = 1;
        [SerializeField] protected float delay;
        [SerializeField] protected EasingCurve.EaseType easeType;
        [SerializeField] protected bool loop;
        [SerializeField] protected float from;
        [SerializeField] protected float to = 1;

        protected virtual void Awake()
        {
            if (autoTween == AutoTween.Awake) Tween();
        }

        protected virtual void OnEnable()
        {
            if (autoTween == AutoTween.OnEnable) Tween();
        }

        protected virtual void Start()
        {
            if (autoTween == AutoTween.Start) Tween();
        }

        public void Tween()
        {
            Stop();
            StartCoroutine(Play());
        }

        public void Stop()
        {
            StopAllCoroutines();
        }

        private IEnumerator Play()
        {
            do
            {
                var tween = FlexiTween.TweenEase(Apply).SetDuration(duration).SetDelay(delay).SetEase(easeType).Play();
                while (tween.MoveNext())
                    yield return tween.Current;
            } while (loop);
        }

        /// <summary>
        /// Shows the eased fraction (0 to 1) of the way.
        /// </summary>
        protected virtual void Apply(float value)
        {
            var group = GetComponent<CanvasGroup>();
            if (group)
                group.alpha = from + (to - from) * value;
        }
    }
}
