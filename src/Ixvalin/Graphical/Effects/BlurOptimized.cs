using UnityEngine;

namespace Ixvalin.Graphical.Effects
{
    /// <summary>
    /// The blur image effect on a camera: holds the shader and the blur size that the background
    /// view sets and tweens. (Nothing is rendered here.)
    /// </summary>
    public sealed class BlurOptimized : MonoBehaviour
    {
        public Shader blurShader;

        [Range(0, 10)]
        public float blurSize = 3;
    }
}
