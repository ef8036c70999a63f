/*
 * Plays several animation clips one after another on the required Animation component, firing
 * _onStart before the first clip and _onComplete after the last. _coroutine marks a run in
 * progress. A play call made while it is set is ignored unless _interruptable is on; in that case
 * the old run is stopped and a new one starts. PlayClips walks the inspector list _clips, while
 * PlaySequence walks the states that the Animation component already holds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace IxvaLin.App
{
    [RequireComponent(typeof(Animation))]
    public class AnimationChain : MonoBehaviour
    {
        [SerializeField]
        private AnimationClip[] _clips;
        [SerializeField]
        private bool _interruptable;
        [SerializeField]
        private UnityEvent _onStart;
        [SerializeField]
        private UnityEvent _onComplete;
        private Coroutine _coroutine;

        private void OnDisable()
        {
            // Disabling the object stops its coroutines, so the next play call starts anew.
            _coroutine = null;
        }

        /// <summary>
        /// An interrupted run never reaches its _onComplete call, and the new run fires _onStart
        /// again.
        /// </summary>
        public void PlaySequence()
        {
            if (_coroutine == null)
            {
                _coroutine = StartCoroutine(PlaySequenceCoroutine());
            }
            else if (_interruptable) // 可打断
            {
                StopCoroutine(_coroutine); // 停止上一段动画播放
                _coroutine = StartCoroutine(PlaySequenceCoroutine());
            }
        }

        public void PlayClips()
        {
            if (_coroutine == null)
            {
                _coroutine = StartCoroutine(PlayClipsCoroutine());
            }
            else if (_interruptable) // 可打断
            {
                StopCoroutine(_coroutine); // 停止上一段动画播放
                _coroutine = StartCoroutine(PlayClipsCoroutine());
            }
        }

        /// <summary>
        /// Clips are played by name, so each one must also be added to the Animation component.
        /// WaitForSeconds uses scaled time, so the waits stretch or stop with Time.timeScale.
        /// </summary>
        IEnumerator PlayClipsCoroutine()
        {
            var anim = GetComponent<Animation>();
            anim.Stop();
            _onStart.Invoke(); // OnStart回调
            foreach (AnimationClip clip in _clips) // 按顺序检查动画列表
            {
                anim.Play(clip.name); // 播放动画
                yield return new WaitForSeconds(clip.length); // 等待动画播放完毕
            }
            // Cleared before _onComplete so that a listener on it can start a new run at once.
            _coroutine = null; // 释放协同对象
            _onComplete.Invoke(); // OnComplete回调
        }

        IEnumerator PlaySequenceCoroutine()
        {
            var anim = GetComponent<Animation>();
            anim.Stop();
            _onStart.Invoke(); // OnStart回调
            // The order is the Animation component's own enumeration of its states.
            foreach (AnimationState state in anim) // 按顺序检查动画列表
            {
                anim.Play(state.clip.name); // 播放动画
                yield return new WaitForSeconds(state.clip.length); // 等待动画播放完毕
            }
            _coroutine = null; // 释放协同对象
            _onComplete.Invoke(); // OnComplete回调
        }
    }
}
