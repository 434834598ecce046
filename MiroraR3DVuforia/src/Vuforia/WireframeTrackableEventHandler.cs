/*
 * Shows or hides a tracked target's child content as Vuforia reports tracking changes. Start
 * registers this handler with the TrackableBehaviour on the same object; OnTrackableStateChanged
 * then sends DETECTED and TRACKED to OnTrackingFound and every other status to OnTrackingLost.
 * Those two switch all child renderers, colliders and wireframe components on or off together.
 */
namespace Vuforia
{
    using UnityEngine;

    public class WireframeTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
    {
        private TrackableBehaviour mTrackableBehaviour;

        private void OnTrackingFound()
        {
            // The true argument includes inactive children, so their components are switched too
            // and take effect when those objects become active.
            Renderer[] renderers = base.GetComponentsInChildren<Renderer>(true);
            Collider[] colliders = base.GetComponentsInChildren<Collider>(true);
            WireframeBehaviour[] wireframes = base.GetComponentsInChildren<WireframeBehaviour>(true);
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = true;
            }
            foreach (Collider collider in colliders)
            {
                collider.enabled = true;
            }
            foreach (WireframeBehaviour wireframe in wireframes)
            {
                wireframe.enabled = true;
            }
            Debug.Log("Trackable " + this.mTrackableBehaviour.TrackableName + " found");
        }

        private void OnTrackingLost()
        {
            Renderer[] renderers = base.GetComponentsInChildren<Renderer>(true);
            Collider[] colliders = base.GetComponentsInChildren<Collider>(true);
            WireframeBehaviour[] wireframes = base.GetComponentsInChildren<WireframeBehaviour>(true);
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = false;
            }
            foreach (Collider collider in colliders)
            {
                collider.enabled = false;
            }
            foreach (WireframeBehaviour wireframe in wireframes)
            {
                wireframe.enabled = false;
            }
            Debug.Log("Trackable " + this.mTrackableBehaviour.TrackableName + " lost");
        }

        public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
        {
            // Any other status, whatever the previous one was, hides the content.
            if ((newStatus == TrackableBehaviour.Status.DETECTED) || (newStatus == TrackableBehaviour.Status.TRACKED))
            {
                this.OnTrackingFound();
            }
            else
            {
                this.OnTrackingLost();
            }
        }

        private void Start()
        {
            this.mTrackableBehaviour = base.GetComponent<TrackableBehaviour>();
            // Without a TrackableBehaviour no events are registered, and the children keep
            // whatever enabled state they start with.
            if (this.mTrackableBehaviour)
            {
                this.mTrackableBehaviour.RegisterTrackableEventHandler(this);
            }
        }
    }
}
