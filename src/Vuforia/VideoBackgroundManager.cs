/*
 * Caches the first VideoBackgroundManager found in the scene; Instance stays null while none
 * exists.
 */
using UnityEngine;

namespace Vuforia
{
    public class VideoBackgroundManager : VideoBackgroundManagerAbstractBehaviour
    {
        private static VideoBackgroundManager mInstance = null;
        public static VideoBackgroundManager Instance
        {
            get {
                if (mInstance == null)
                {
                    // Runs a fresh search on each access until one is found.
                    mInstance = FindObjectOfType<VideoBackgroundManager>();
                }
                return mInstance;
            }
        }
    }
}
