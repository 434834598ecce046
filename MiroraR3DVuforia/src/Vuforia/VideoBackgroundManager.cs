/*
 * Concrete Vuforia video background manager with a lazily found scene instance.
 */
namespace Vuforia
{
    using System;
    using UnityEngine;

    public class VideoBackgroundManager : VideoBackgroundManagerAbstractBehaviour
    {
        /// <summary>
        /// Searches the scene only while the cache is null, so a missing manager returns null and
        /// is searched for again next call.
        /// </summary>
        public static VideoBackgroundManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = (VideoBackgroundManager) UnityEngine.Object.FindObjectOfType(typeof(VideoBackgroundManager));
                }
                return mInstance;
            }
        }

        private static VideoBackgroundManager mInstance = null;
    }
}
