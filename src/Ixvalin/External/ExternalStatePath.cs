/*
 * Base for Animator state behaviours that act on an object found by a path relative to the
 * animator. On the first state entry it resolves the path and calls Init once. After that, each
 * entry and exit goes to OnEnter and OnExit while the object still exists.
 */
using UnityEngine;

namespace Ixvalin.External
{
    public abstract class ExternalStatePath : StateMachineBehaviour
    {
        [Header("Relative path to target object")]
        [SerializeField]
        private string _gameObjectPath;

        private bool _initialized;
        private GameObject _gameObject;
        
        protected virtual void Init(GameObject gameObject)
        {
        }

        protected virtual void OnEnter(GameObject gameObject)
        {
        }

        protected virtual void OnExit(GameObject gameObject)
        {
        }

        public sealed override void OnStateEnter(
            Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if(!_initialized)
            {
                // An empty path leaves the behaviour uninitialised, so every entry retries the
                // lookup and does nothing.
                if(string.IsNullOrEmpty(_gameObjectPath))
                {
                    return;
                }

                // "/" means the animator's own object; any other path is looked up under the
                // animator with Transform.Find.
                if(_gameObjectPath == "/")
                {
                    _gameObject = animator.gameObject;
                }
                else
                {
                    var target = animator.transform.Find(_gameObjectPath);

                    if (target)
                    {
                        _gameObject = target.gameObject;
                    }
                }

                // Init runs even when the lookup found nothing, receiving null, and the lookup is
                // then marked done, so a failed path is never retried.
                Init(_gameObject);
                _initialized = true;
            }

            if(_gameObject)
            {
                OnEnter(_gameObject);
            }
        }

        public sealed override void OnStateExit(
            Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if(_gameObject)
            {
                OnExit(_gameObject);
            }
        }
    }
}
