/*
 * Base for Target3D buttons; each subclass runs its own hit test and invokes the inspector-set
 * onClick event when it passes.
 */
using UnityEngine;
using UnityEngine.Events;

namespace IxvaLin.App
{
    public abstract class ARButton:Target3D
    {
        [SerializeField]
        protected UnityEvent onClick;
    }
}
