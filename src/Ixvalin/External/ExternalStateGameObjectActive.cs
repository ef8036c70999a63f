/*
 * Animator state behaviour that sets the resolved object's active flag to enter on state entry and
 * to exit on state exit.
 */
using UnityEngine;

namespace Ixvalin.External
{
    public sealed class ExternalStateGameObjectActive : ExternalStatePath
    {
        public bool enter;
        public bool exit;

        protected override void OnEnter(GameObject gameObject)
        {
            if (gameObject)
            {
                gameObject.SetActive(enter);
            }
        }

        /// <summary>
        /// A deactivated object is not destroyed, so exit still applies after enter has turned the
        /// object off.
        /// </summary>
        protected override void OnExit(GameObject gameObject)
        {
            if (gameObject)
            {
                gameObject.SetActive(exit);
            }
        }
    }
}
