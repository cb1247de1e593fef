/*
 * Shows one GameObject out of stages: the one whose index equals the state of the player item
 * named after this object. PreResetContent switches stages at once. Later item changes go through
 * SetState, which runs a coroutine that waits for input to be enabled, takes the input and
 * black-screen locks, swaps stages while the screen is black, then releases both locks in turn.
 * This component is the owner for every lock acquire and release.
 */
using SELVARIA.UI;
using Spine.Unity;
using UnityEngine;

namespace SELVARIA.Toolkit {
    public class TransitionRoom : ContentWrapper, IContextRelated, IPreResetable {
        public GameObject[] stages;
        public int state;
        private float fadeTime = 1.0f;

        // Use this for initialization
        void Awake() {
            SetState(state);
        }

        void OnEnable() {
            PlayerManager.onItemChanged += CheckNewItem;
        }

        void OnDisable() {
            PlayerManager.onItemChanged -= CheckNewItem;
            // Releasing here frees input and the black screen if the object is disabled
            // mid-transition and the coroutine stops.
            GameManager.InputLock.Release(this);
            Fader.Instance.BlackScreenLock.Release(this);
        }

        /// <summary>
        /// Stages are keyed by this GameObject's name, which SetContext can replace.
        /// </summary>
        void CheckNewItem(string newItem, int itemState) {
            if (newItem != this.name) {
                return;
            }
            if (itemState == state) {
                return;
            }

            Logger.Log(string.Format("Item {0} changed state from {1} to {2}.  Syncing room transition.", name, state, itemState));
            SetState(itemState);
        }

        /// <summary>
        /// Switches stages without a fade. If the item is missing, state keeps its current value.
        /// </summary>
        public void PreResetContent() {
            var item = PlayerManager.GetItem(this.name);
            if (item == null) {
                Logger.LogError("Transition room state item is null: {0}", this.name);
            }
            else {
                state = item.state;
            }

            syncState();
        }

        public void SetContext(string contextName) {
            name = contextName;
        }

        public string GetContext() {
            return name;
        }

        void ValidateStates() {
            foreach (var t in stages) {
                if (t == null) {
                    throw new UnityException("There is a null state!" + gameObject.name);
                }
            }
        }

        protected virtual void syncState() {
            ValidateStates();
            Logger.Log("Syncing room state of {0}:{1}", name, state);

            // Example with three stages and state 1: stages 0 and 2 are disabled, and stage 1 is
            // enabled and reset. A state outside 0–2 leaves every stage disabled.
            int index = 0;
            foreach (var t in stages) {
                if (state != index) {
                    t.SetActive(false);
                }
                else {
                    t.SetActive(true);
                    Util.ResetRecurse(t);
                }
                ++index;
            }
        }

        public virtual void SetState(int newState) {
            if (newState == state) {
                return;
            }
            // state changes before the fade starts, so a repeated change to the same state during
            // the transition is ignored.
            state = newState;
            StartCoroutine(StateTransition());
        }

        protected System.Collections.IEnumerator StateTransition() {
            Logger.Log("Beginning transition.");

            // Polls every frame until input is Enabled, and only then takes the input lock.
            while (GameManager.inputState != InputState.Enabled) {
                yield return null;
            }
            GameManager.InputLock.Acquire(this);

            Fader.Instance.BlackScreenLock.Acquire(this);
            // Stages swap only once the screen is fully black, so the change is hidden.
            while (Fader.Instance.state != Fader.FadeState.Black) {
                yield return null;
            }

            syncState();

            Fader.Instance.BlackScreenLock.Release(this);
            // Input stays locked until the fade back reaches Clear.
            while (Fader.Instance.state != Fader.FadeState.Clear) {
                yield return null;
            }
            GameManager.InputLock.Release(this);
            Logger.Log("Transition complete.");
        }
    }
}
