/*
 * Base for MonoBehaviour singletons that register themselves: Awake publishes the instance and
 * OnDestroy clears it, so overrides must call base. A later Awake replaces the earlier instance.
 */
namespace IxvaLin.Core
{
    using UnityEngine;

    /// <summary>
    /// Generic mono behaviour singleton.
    /// </summary>
    public abstract class MonoInstance<T> : MonoBehaviour where T : MonoInstance<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake()
        {
            Instance = this as T;
            hideFlags = HideFlags.DontSave;
        }

        protected virtual void OnDestroy()
        {
            Instance = null;
        }
    }
}
