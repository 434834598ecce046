// Stand-in for the Vuforia AR tracking SDK: the base classes and members the wrapper scripts in
// MiroraR3DVuforia/src/Vuforia use. No camera image is tracked: a target's status is what the host
// reports through TrackableBehaviour.SetStatus, and the registered handlers are told of each change.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public interface IUnityPlayer
    {
    }

    public class NullUnityPlayer : IUnityPlayer
    {
    }

    public class AndroidUnityPlayer : IUnityPlayer
    {
    }

    public class IOSUnityPlayer : IUnityPlayer
    {
    }

    public class PlayModeUnityPlayer : IUnityPlayer
    {
    }

    public class WSAUnityPlayer : IUnityPlayer
    {
    }

    /// <summary>
    /// This stand-in is a player, neither the editor's play mode nor a WSA runtime.
    /// </summary>
    public static class VuforiaRuntimeUtilities
    {
        public static bool IsPlayMode()
        {
            return false;
        }

        public static bool IsWSARuntime()
        {
            return false;
        }
    }

    public class VuforiaAbstractBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The platform player chosen in Awake.
        /// </summary>
        public IUnityPlayer UnityPlayer { get; private set; }

        protected virtual void Awake()
        {
        }

        public void SetUnityPlayerImplementation(IUnityPlayer implementation)
        {
            UnityPlayer = implementation;
        }
    }

    public class ComponentFactoryStarterBehaviour : MonoBehaviour
    {
    }

    public class VideoBackgroundAbstractBehaviour : MonoBehaviour
    {
    }

    public class VideoBackgroundManagerAbstractBehaviour : MonoBehaviour
    {
    }

    public class VirtualButtonAbstractBehaviour : MonoBehaviour
    {
    }

    public class VuMarkAbstractBehaviour : MonoBehaviour
    {
    }

    public class WebCamAbstractBehaviour : MonoBehaviour
    {
    }

    public class WordAbstractBehaviour : MonoBehaviour
    {
    }

    public class WireframeBehaviour : MonoBehaviour
    {
    }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status
        {
            NOT_FOUND,
            UNKNOWN,
            DETECTED,
            TRACKED,
            EXTENDED_TRACKED
        }

        private readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

        public string TrackableName { get { return name; } }
        public Status CurrentStatus { get; private set; } = Status.NOT_FOUND;

        public void RegisterTrackableEventHandler(ITrackableEventHandler trackableEventHandler)
        {
            handlers.Add(trackableEventHandler);
        }

        /// <summary>
        /// The tracker's report for this target: a change of status goes to every handler.
        /// </summary>
        public void SetStatus(Status newStatus)
        {
            Status previous = CurrentStatus;
            CurrentStatus = newStatus;
            if (previous != newStatus)
            {
                handlers.ForEach(h => h.OnTrackableStateChanged(previous, newStatus));
            }
        }
    }
}
