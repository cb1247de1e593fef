/*
 * Keeps one BackButton as a static instance. A later duplicate destroys only its own component in
 * Awake, while the first one runs Init. SetAndroidOnly stores an owner and an action while hiding
 * the button image and disabling clicks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI {
    public class BackButton : RegisterCallbackButton {
        static BackButton _instance;

        public static BackButton Instance {
            get { return _instance; }
        }

        void Awake() {
            if (_instance != null && _instance != this) {
                Destroy(this);
                return;
            }

            _instance = this;
            Init();
        }

        public void SetAndroidOnly(object identifier, System.Action action) {
            controllerId = identifier;
            this.action = action;

            SetImageEnabled(false);
            button.interactable = false;
        }
    }
}
