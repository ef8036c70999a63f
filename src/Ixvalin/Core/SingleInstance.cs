/*
 * Holds one instance of T, created through its parameterless constructor when the type
 * initializes.
 */
namespace IxvaLin.Core
{
    using System;

    /// <summary>
    /// Generic single instance.
    /// </summary>
    public abstract class SingleInstance<T> where T : SingleInstance<T>, new()
    {
        public static readonly T Instance = Activator.CreateInstance<T>();
    }
}
