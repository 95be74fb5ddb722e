/*
 * Reacts to Vuforia tracking changes on its own object. Found states turn on all child renderers
 * and colliders, any other state turns them off, and onObjectTracked reports the trackable's name.
 * Reporting happens once per detection cycle, guarded by detected; with useMinimumTrackingTime
 * set, FixedUpdate reports only after the target has been tracked for trackingCountMin seconds.
 * Redetect lets the next detection be reported again.
 */
using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// A custom handler that implements the ITrackableEventHandler interface.
    /// </summary>

    public class CLTrackableEventHandler : MonoBehaviour,
                                                ITrackableEventHandler
    {
        #region PRIVATE_MEMBER_VARIABLES
 
        private TrackableBehaviour mTrackableBehaviour;
        private bool reinforcedTracking = false;
        /// <summary>
        /// Seconds accumulated in FixedUpdate while counting is true; cleared on loss.
        /// </summary>
        private double count = 0;        
        private bool counting = true;
        private double trackingCountMin = 0.25;
        private bool detected = false;
        public bool useMinimumTrackingTime = false;

        #endregion // PRIVATE_MEMBER_VARIABLES

        /// <summary>
        /// Starts as an empty lambda, so it can be invoked without a null check and subscribers can
        /// add with +=.
        /// </summary>
        public System.Action<string> onObjectTracked = (val) => { };

        #region UNTIY_MONOBEHAVIOUR_METHODS

        void Awake()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
          
            // Without a TrackableBehaviour on the same object, no events are registered and the
            // handler stays inert.
            if (mTrackableBehaviour)
            {
                mTrackableBehaviour.RegisterTrackableEventHandler(this);
            }
        }

        public void Redetect()
        {
            // Only detected is cleared and count keeps running, so with useMinimumTrackingTime the
            // next FixedUpdate may report at once if the target has already been tracked long
            // enough.
            detected = false;
        }

        #endregion // UNTIY_MONOBEHAVIOUR_METHODS



        #region PUBLIC_METHODS

        /// <summary>
        /// Implementation of the ITrackableEventHandler function called when the
        /// tracking state changes.
        /// </summary>
        public void OnTrackableStateChanged(
                                        TrackableBehaviour.Status previousStatus,
                                        TrackableBehaviour.Status newStatus)
        {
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

        #endregion // PUBLIC_METHODS



        #region PRIVATE_METHODS


        private void OnTrackingFound()
        {
            // Passing true includes inactive children, so their components are switched too.
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);

            // Enable rendering:
            foreach (Renderer component in rendererComponents)
            {
                component.enabled = true;
            }

            // Enable colliders:
            foreach (Collider component in colliderComponents)
            {
                component.enabled = true;
            }

            // Loss never resets detected, so a cup that reappears is not reported again until
            // Redetect. With useMinimumTrackingTime set, FixedUpdate reports instead.
            if (!detected &&  !useMinimumTrackingTime)
            {
                onObjectTracked(mTrackableBehaviour.TrackableName);
                detected = true;
            }

            counting = true;
        }
        private void OnTrackingLost()
        {
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
            
            // Disable rendering:
            foreach (Renderer component in rendererComponents)
            {
                component.enabled = false;
            }

            // Disable colliders:
            foreach (Collider component in colliderComponents)
            {
                component.enabled = false;
            }

            // Resetting count makes the minimum time start over on the next detection.
            counting = false;
            reinforcedTracking = false;
            count = 0;
        }

        #endregion // PRIVATE_METHODS

        void FixedUpdate()
        {
            if (counting)
            {
                // Inside FixedUpdate, Time.deltaTime gives the fixed step; with a 0.02 s step, the
                // 0.25 s minimum is reached after 13 steps (0.26 s).
                count += Time.deltaTime;
                // Reported once the target has stayed tracked for trackingCountMin seconds.
                if (useMinimumTrackingTime && !detected && count >= trackingCountMin)
                {
                    onObjectTracked(mTrackableBehaviour.TrackableName);
                    detected = true;
                }
            }
        }
    }
}
