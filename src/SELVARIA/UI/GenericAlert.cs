/*
 * A base popup that bounces in when enabled, and bounces out and then destroys itself when closed.
 * While enabled, it sends clicks on the close button, and on a Button on the root if one exists,
 * to Close. It also registers BackAction with the shared BackButton, keyed by this alert, and
 * releases it in OnDisable. Subclasses that override Awake need the base call, because OnEnable
 * uses the buttons found there.
 */
using SELVARIA.Toolkit;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI {
    public class GenericAlert : AlertItem {
        private Button outsideBoundsButton = null;
        private Button closeButton = null;
        
        protected virtual void Awake() {
            if (gameObject.GetComponent<CanvasGroup>() == null) {
                gameObject.AddComponent<CanvasGroup>();
            }

            outsideBoundsButton = GetComponent<Button>();
            // The close button must exist at Panel/CloseButton; otherwise the GetComponent call
            // throws here.
            closeButton = transform.Find("Panel/CloseButton").GetComponent<Button>();
        }

        #region Handlers
        protected virtual void OnEnable() {
            if (outsideBoundsButton != null) {
                outsideBoundsButton.onClick.AddListener(Close);
            }

            closeButton.onClick.AddListener(Close);
            BackButton.Instance.SetAndroidOnly(this, BackAction);
            StartCoroutine(OpenAnim());
        }

        protected virtual void OnDisable() {
            if (outsideBoundsButton != null) {
                outsideBoundsButton.onClick.RemoveListener(Close);
            }

            closeButton.onClick.RemoveListener(Close);
            BackButton.Instance.UnsetAction(this);
        }

        public virtual void BackAction() {
            Close();
        }

        public virtual void Close() {
            StartCoroutine(CloseAnim());
        }
        #endregion

        #region Coroutines

        private IEnumerator OpenAnim() {
            yield return Toolkit.Util.BounceAnim(gameObject);
        }

        /// <summary>
        /// Destruction waits for the bounce-out to finish. Destroying the active object then runs
        /// OnDisable, which unregisters the back action.
        /// </summary>
        private IEnumerator CloseAnim() {
            yield return Toolkit.Util.BounceOutAnim(gameObject);
            Destroy(gameObject);
        }
        #endregion
    }
}
