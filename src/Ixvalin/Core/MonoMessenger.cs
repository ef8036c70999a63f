/*
 * Lazily creates a MonoBehaviour singleton on the first read of Instance, on a hidden GameObject
 * that is not saved and is named after T's full name.
 */
namespace IxvaLin.Core
{
    using UnityEngine;

    /// <summary>
    /// Generic mono behaviour messenger.
    /// </summary>
    public abstract class MonoMessenger<T> : MonoBehaviour where T : MonoMessenger<T>
    {
        protected static T _instance;

        public static T Instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed component as null, so a new host
                // is made in that case.
                if (_instance == null)
                {
                    _instance = new GameObject(typeof(T).FullName) { hideFlags = HideFlags.HideAndDontSave }.AddComponent<T>();
                }

                return _instance;
            }
        }

        protected virtual void OnDestroy()
        {
            _instance = null;
        }

        protected abstract void OnReceive(string msg);
    }
}
