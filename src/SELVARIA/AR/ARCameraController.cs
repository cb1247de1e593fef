using UnityEngine;
using System.Collections;
using SELVARIA.UI;

namespace SELVARIA.AR
{

    /// <summary>
    /// Controls the AR Camera and the video camera used by vuforia.
    /// </summary>
    public class ARCameraController : MonoBehaviour
    {

        /// <summary>
        /// A reference to the AR Camera.
        /// </summary>
        public Camera ARCamera;

        /// <summary>
        /// A reference to the Video Camera used by vuforia.
        /// </summary>
        public Camera VideoCamera;

        /// <summary>
        /// A reference to our global fullscreen layer.
        /// </summary>
        public TouchScript.Layers.FullscreenLayer fullscreenLayer;

        /// <summary>
        /// A reference to our background object used for fades.
        /// </summary>
        public GameObject backgroundObj;

        /// <summary>
        /// Called when this object is enabled.
        /// </summary>
        void OnEnable()
        {
            GameManager.onStateTransition += OnStateTransition;
            GameManager.onStateChanged += onStateChanged;
        }

        /// <summary>
        /// Called when this object is disabled.
        /// </summary>
        void OnDisable()
        {
            GameManager.onStateTransition -= OnStateTransition;
            GameManager.onStateChanged -= onStateChanged;
        }

        /// <summary>
        /// Sets up the camera object when game state changes.
        /// </summary>
        protected void EnableCamera()
        {

            ARCamera.enabled = true;
            VideoCamera.enabled = true;

            TouchDisabler.Instance.EnableLayer(fullscreenLayer);

        }

        /// <summary>
        /// Disables the camera.
        /// </summary>
        protected void DisableCamera()
        {

            VideoCamera.enabled = false;
            ARCamera.enabled = false;

            TouchDisabler.Instance.DisableLayer(fullscreenLayer);

            backgroundObj.GetComponent<MeshRenderer>().enabled = false;

        }

        /// <summary>
        /// Called when the game state transitions to a new state.
        /// </summary>
        protected void OnStateTransition()
        {
            // Only a visible AR camera needs the fade-out; otherwise there is nothing to hide.
            if (ARCamera.enabled)
            {
                StartCoroutine(stateExitAnim());
            }
        }

        /// <summary>
        /// Playes the AR enter animation when the app enters AR state.
        /// </summary>
        protected void onStateChanged()
        {

            // Entering AR starts two coroutines at once, so the fade background turns on one frame
            // later while the enter animation already waits for black.
            if (!ARCamera.enabled && GameManager.state == GameState.AR)
            {

                StartCoroutine(WaitForOneFrame());
                StartCoroutine(stateEnterAnim());

            }
            else if (ARCamera.enabled)
            {

                // Any other state change while the camera is on switches it off immediately
                // without a fade.
                DisableCamera();

            }

        }
             
        /// <summary>
        /// Waits 1 frame to enable the fade layer.
        /// Vuforia is slow to load and has a flicker problem, so we only bring it on right after loading.
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator WaitForOneFrame()
        {

            yield return null;
            backgroundObj.GetComponent<MeshRenderer>().enabled = true;

        }

        /// <summary>
        /// Continues the state transition out of AR.
        /// </summary>
        /// <returns></returns>
        protected IEnumerator stateExitAnim()
        {

            Logger.Log("Beginning camera exit {0}.", this.gameObject.name);

            GameManager.TransitionLock.Acquire(this);
            // The black-screen lock is acquired here and, in the else branch, again but released
            // only once below; whether that leaves the screen held depends on how the lock counts
            // per owner.
            Fader.Instance.BlackScreenLock.Acquire(this);

            // If the drawer holds its fullscreen lock, the AR camera is left enabled and the
            // transition lock is released without fading.
            if (DrawerController.Instance != null && DrawerController.Instance.FullscreenLock.Locked)
            {
                Logger.LogRoom("Case Intro is doing its thing.  I won't fade out from AR.");
            }
            else
            {
                Logger.LogRoom("Doesnt seem like CaseIntro is doing anyhting.  Proceeding with transition");

                Fader.Instance.BlackScreenLock.Acquire(this);

                // Disabling the camera only once the screen is fully black hides the switch from
                // the player.
                while (Fader.Instance.state != Fader.FadeState.Black)
                {
                    yield return null;
                }

                DisableCamera();

            }

            Fader.Instance.BlackScreenLock.Release(this);
            GameManager.TransitionLock.Release(this);

            Logger.Log("Camera exit complete for {0}.", this.gameObject.name);

        }

        /// <summary>
        /// Continues the state transition into AR.
        /// </summary>
        /// <returns></returns>
        protected IEnumerator stateEnterAnim()
        {

            Logger.Log("Beginning camera enter for {0}", this.gameObject.name);

            Fader.Instance.BlackScreenLock.Acquire(this);

            while (Fader.Instance.state != Fader.FadeState.Black)
            {
                yield return null;
            }

            EnableCamera();

            Fader.Instance.BlackScreenLock.Release(this);

            Logger.Log("Camera enter compltete for {0}", this.gameObject.name);

        }

    }



}
