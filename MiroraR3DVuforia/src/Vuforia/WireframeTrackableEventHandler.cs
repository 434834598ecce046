namespace Vuforia
{
    using UnityEngine;

    /// <summary>
    /// Shows child renderers, colliders and wireframes while the target is detected or tracked, and
    /// hides them otherwise.
    /// </summary>
    public class WireframeTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
    {
        private TrackableBehaviour mTrackableBehaviour;

        private void OnTrackingFound()
        {
            // Passing true includes inactive children, so switched-off objects still get toggled.
            Renderer[] componentsInChildren = base.GetComponentsInChildren<Renderer>(true);
            Collider[] colliderArray = base.GetComponentsInChildren<Collider>(true);
            WireframeBehaviour[] behaviourArray = base.GetComponentsInChildren<WireframeBehaviour>(true);
            foreach (Renderer renderer in componentsInChildren)
            {
                renderer.enabled = true;
            }
            foreach (Collider collider in colliderArray)
            {
                collider.enabled = true;
            }
            foreach (WireframeBehaviour behaviour in behaviourArray)
            {
                behaviour.enabled = true;
            }
            Debug.Log("Trackable " + this.mTrackableBehaviour.TrackableName + " found");
        }

        private void OnTrackingLost()
        {
            Renderer[] componentsInChildren = base.GetComponentsInChildren<Renderer>(true);
            Collider[] colliderArray = base.GetComponentsInChildren<Collider>(true);
            WireframeBehaviour[] behaviourArray = base.GetComponentsInChildren<WireframeBehaviour>(true);
            foreach (Renderer renderer in componentsInChildren)
            {
                renderer.enabled = false;
            }
            foreach (Collider collider in colliderArray)
            {
                collider.enabled = false;
            }
            foreach (WireframeBehaviour behaviour in behaviourArray)
            {
                behaviour.enabled = false;
            }
            Debug.Log("Trackable " + this.mTrackableBehaviour.TrackableName + " lost");
        }

        public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
        {
            // Every other status counts as lost, including any status not named here.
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
            // Without a TrackableBehaviour on this object, no events arrive and the children keep
            // whatever state they had.
            if (this.mTrackableBehaviour)
            {
                this.mTrackableBehaviour.RegisterTrackableEventHandler(this);
            }
        }
    }
}
