// Stand-in for the Unity engine: members the IxvaLin family (helper C's files) calls that the core stand-in lacks.
namespace UnityEngine
{
    public partial class Texture2D
    {
        /// <summary>
        /// Reads the screen into the texture: the stand-in renders nothing, so the texture becomes a blank picture of
        /// its size (its earlier image is dropped).
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            m_Encoded = null;
        }
    }
}
