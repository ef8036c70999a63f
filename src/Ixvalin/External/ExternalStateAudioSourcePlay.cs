/*
 * Animator state behaviour that plays the AudioSource on the resolved target object when the state
 * is entered and stops it when the state is exited.
 */
using UnityEngine;

namespace Ixvalin.External
{
    public sealed class ExternalStateAudioSourcePlay : ExternalStatePath
    {
        private AudioSource _audioSource;

        protected override void Init(GameObject gameObject)
        {
            // Looked up only once, so if the object has no AudioSource at that point, enter and
            // exit do nothing.
            if(gameObject && !_audioSource)
            {
                _audioSource = gameObject.GetComponent<AudioSource>();
            }
        }

        protected override void OnEnter(GameObject gameObject)
        {
            if(_audioSource)
            {
                _audioSource.Play();
            }
        }

        protected override void OnExit(GameObject gameObject)
        {
            if(_audioSource)
            {
                _audioSource.Stop();
            }
        }
    }
}
