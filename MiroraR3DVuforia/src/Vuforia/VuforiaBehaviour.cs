/*
 * Gives Vuforia a platform-specific Unity player before base setup runs, and offers a cached
 * lookup of the scene's VuforiaBehaviour, which the remote assistance code uses to switch Vuforia
 * on and off.
 */
namespace Vuforia
{
    using UnityEngine;

    public class VuforiaBehaviour : VuforiaAbstractBehaviour
    {
        /// <summary>
        /// Checks Android, then iOS, then editor play mode, then the WSA runtime; the first match
        /// wins, and otherwise the null player stays. The player and the component factory starter
        /// are set before base.Awake runs.
        /// </summary>
        protected override void Awake()
        {
            IUnityPlayer unityPlayer = new NullUnityPlayer();
            if (Application.platform == RuntimePlatform.Android)
            {
                unityPlayer = new AndroidUnityPlayer();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                unityPlayer = new IOSUnityPlayer();
            }
            else if (VuforiaRuntimeUtilities.IsPlayMode())
            {
                unityPlayer = new PlayModeUnityPlayer();
            }
            else if (VuforiaRuntimeUtilities.IsWSARuntime())
            {
                unityPlayer = new WSAUnityPlayer();
            }
            base.SetUnityPlayerImplementation(unityPlayer);
            base.gameObject.AddComponent<ComponentFactoryStarterBehaviour>();
            base.Awake();
        }
        /// <summary>
        /// Finds the scene's instance on first use and caches it; while none exists it returns null
        /// and searches again on each call.
        /// </summary>
        public static VuforiaBehaviour Instance
        {
            get
            {
                if (mVuforiaBehaviour == null)
                {
                    mVuforiaBehaviour = (VuforiaBehaviour)FindObjectOfType(typeof(VuforiaBehaviour));
                }
                return mVuforiaBehaviour;
            }
        }

        private static VuforiaBehaviour mVuforiaBehaviour = null;
    }
}
