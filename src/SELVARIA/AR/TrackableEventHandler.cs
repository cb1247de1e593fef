/*
 * Forwards Vuforia tracking changes for the trackable on this object to GlobalTracker. On Start it
 * registers with the object's TrackableBehaviour, and each status change becomes a found or lost
 * report by trackable name.
 */
using UnityEngine;
using Vuforia;

namespace SELVARIA.AR
{
    public class TrackableEventHandler : MonoBehaviour, ITrackableEventHandler
    {

        TrackableBehaviour mTrackableBehaviour;

        void Start()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
            // With no TrackableBehaviour on the object, nothing registers and no reports are sent.
            if (mTrackableBehaviour)
            {
                mTrackableBehaviour.RegisterTrackableEventHandler(this);
                name = mTrackableBehaviour.TrackableName;
            }
        }

        public void OnTrackableStateChanged(
            TrackableBehaviour.Status previousStatus,
            TrackableBehaviour.Status newStatus)
        {
            // Any status other than these three reports a loss, so a loss can arrive for a target
            // that was never found.
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED ||
                newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                OnTrackingFound();
            }
            else
            {
                OnTrackingLost();
            }
        }


        private void OnTrackingFound()
        {

            // Needs GlobalTracker.Instance to be set.
            GlobalTracker.Instance.FoundTrackable(mTrackableBehaviour.TrackableName);

        }


        private void OnTrackingLost()
        {

            GlobalTracker.Instance.LostTrackable(mTrackableBehaviour.TrackableName);

        }
    }
}
