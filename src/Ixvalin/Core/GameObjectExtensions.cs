namespace IxvaLin.Core
{
    using UnityEngine;

    /// <summary>
    /// Component helpers for game objects.
    /// </summary>
    public static class GameObjectExtensions
    {
        /// <summary>
        /// The first mesh filter of the object or its children; one is added to the object when there is none.
        /// </summary>
        public static MeshFilter GetMeshFilter(this GameObject gameObject)
        {
            MeshFilter filter = gameObject.GetComponentInChildren<MeshFilter>();
            return filter != null ? filter : gameObject.AddComponent<MeshFilter>();
        }

        /// <summary>
        /// The object's component of type T, added first when it has none.
        /// </summary>
        public static T AddComponentIfMissing<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }
    }
}
