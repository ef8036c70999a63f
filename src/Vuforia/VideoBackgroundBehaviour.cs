/*
 * Concrete subclass that adds nothing to its base; RequireComponent makes Unity add a Camera
 * alongside it.
 */
using UnityEngine;

namespace Vuforia
{
    [RequireComponent(typeof(Camera))]
    public class VideoBackgroundBehaviour : VideoBackgroundAbstractBehaviour
    {
    }
}
