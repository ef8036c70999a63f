/*
 * Before running the base Awake, picks a Unity player implementation for the current platform,
 * hands it to the base class and adds a ComponentFactoryStarterBehaviour. Instance lazily finds
 * and caches the scene's VuforiaBehaviour.
 */
using UnityEngine;

namespace Vuforia
{
    public class VuforiaBehaviour : VuforiaAbstractBehaviour
    {
        private static VuforiaBehaviour mVuforiaBehaviour = null;

        protected override void Awake()
        {
            // Stays the NullUnityPlayer when none of the four checks below match.
            IUnityPlayer playerImpl = new NullUnityPlayer();
            if (Application.platform == RuntimePlatform.Android)
            {
                playerImpl = new AndroidUnityPlayer();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                playerImpl = new IOSUnityPlayer();
            }
            else if (VuforiaRuntimeUtilities.IsPlayMode())
            {
                playerImpl = new PlayModeUnityPlayer();
            }
            else if (VuforiaRuntimeUtilities.IsWSARuntime())
            {
                playerImpl = new WSAUnityPlayer();
            }
            SetUnityPlayerImplementation(playerImpl);

            gameObject.AddComponent<ComponentFactoryStarterBehaviour>();

            base.Awake();
        }

        public static VuforiaBehaviour Instance
        {
            get {
                if (mVuforiaBehaviour == null)
                {
                    mVuforiaBehaviour = FindObjectOfType<VuforiaBehaviour>();
                }
                return mVuforiaBehaviour;
            }
        }

    }
}
