namespace Vuforia
{
    using UnityEngine;

    public class VuforiaBehaviour : VuforiaAbstractBehaviour
    {
        protected override void Awake()
        {
            // Falls back to the null player when no branch matches. Android and iOS are checked
            // before play mode, so a device build never gets the play-mode player.
            IUnityPlayer nullUnityPlayer = new NullUnityPlayer();
            if (Application.platform == RuntimePlatform.Android)
            {
                nullUnityPlayer = new AndroidUnityPlayer();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                nullUnityPlayer = new IOSUnityPlayer();
            }
            else if (VuforiaRuntimeUtilities.IsPlayMode())
            {
                nullUnityPlayer = new PlayModeUnityPlayer();
            }
            else if (VuforiaRuntimeUtilities.IsWSARuntime())
            {
                nullUnityPlayer = new WSAUnityPlayer();
            }
            base.SetUnityPlayerImplementation(nullUnityPlayer);
            base.gameObject.AddComponent<ComponentFactoryStarterBehaviour>();
            base.Awake();
        }
        public static VuforiaBehaviour Instance
        {
            get
            {
                // Cached after the first successful search; while no instance exists, every access
                // searches the scene again.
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
