/*
 * Acts as a singleton that turns TouchScript layers off while the game's input state is not touch,
 * and restores them afterwards. enabledLayers is the set of layers that should be on whenever
 * touches are allowed. Awake seeds it from the layers on at start, DisableLayers re-captures it
 * when switching off, and EnableLayer/DisableLayer add or drop single layers. The generic versions
 * then reorder the manager's layers so the UI layer is first and the fullscreen layer second. It
 * listens to GameManager events only while enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Layers;
using TouchScript;

namespace SELVARIA {

    public class TouchDisabler : MonoBehaviour {

        static TouchDisabler _instance;
        public static TouchDisabler Instance { get { return _instance; } }

        List<TouchLayer> enabledLayers;

        public bool touchesEnabled;

        void Awake() {

            // A second instance throws instead of replacing the first.
            if (_instance != null && _instance != this) {
                throw new UnityException("Cannot have more than one 'TouchDisabler'!");
            }

            _instance = this;

            enabledLayers = new List<TouchLayer>();

            foreach (TouchLayer layer in TouchScript.TouchManager.Instance.Layers) {
                if (layer.enabled)
                    enabledLayers.Add(layer);
            }

            touchesEnabled = true;
        }

        void OnEnable() {
            GameManager.onInputStateChanged += OnInputStateChange;
            GameManager.onStateChanged += OnStateChanged;
        }

        void OnDisable() {
            GameManager.onInputStateChanged -= OnInputStateChange;
            GameManager.onStateChanged -= OnStateChanged;
        }

        void OnStateChanged() {
            DisableLayer<UILayer>();
            // Toggling the UI layer off and on makes FixOrder run after every game state change.
            EnableLayer<UILayer>();
        }

        void OnInputStateChange() {

            // Touches switch off on a change away from touch input. When they are already off, a
            // change restores the recorded layers.
            if (touchesEnabled && GameManager.inputState != InputState.Touch) {
                Logger.LogCore("Disabling touches while inputState is " + GameManager.inputState);
                DisableLayers();
                touchesEnabled = false;
            }
            else if (!touchesEnabled) {
                EnableLayers();
                Logger.LogCore("Re-enabling touches.");
                touchesEnabled = true;
            }
        }

        void EnableLayers() {
            foreach (TouchLayer layer in enabledLayers) {
                layer.enabled = true;
            }
        }

        void DisableLayers() {
            // The set is re-captured here, so layers enabled since Awake are restored too, and
            // layers already off stay off.
            enabledLayers.Clear();

            foreach (TouchLayer layer in TouchScript.TouchManager.Instance.Layers) {
                if (layer.enabled) {
                    enabledLayers.Add(layer);
                    layer.enabled = false;
                }
            }
        }

        public void DisableLayer(TouchLayer layer) {
            if (enabledLayers.Contains(layer)) {
                enabledLayers.Remove(layer);
            }

            layer.enabled = false;
        }

        public void EnableLayer(TouchLayer layer) {
            if (!enabledLayers.Contains(layer)) {
                enabledLayers.Add(layer);
            }
            // While touches are off, the layer is only recorded, and EnableLayers turns it on once
            // they return.
            if (touchesEnabled) {
                layer.enabled = true;
            }
        }

        public void EnableLayer<T>() {
            EnableLayer(GetLayer<T>());
            FixOrder();
        }

        public void DisableLayer<T>() {
            DisableLayer(GetLayer<T>());
            FixOrder();
        }

        public TouchLayer GetLayer<T>() {
            foreach (TouchLayer layer in TouchScript.TouchManager.Instance.Layers) {
                if (layer is T)
                    return layer;
            }

            throw new UnityException("No TouchLayer found of type!");
        }

        void FixOrder() {
            // Moves the fullscreen layer to index 0, then moves the UI layer ahead of it. For
            // example, Camera, Fullscreen, UI becomes Fullscreen, Camera, UI and then UI,
            // Fullscreen, Camera.
            int count = 0;
            foreach (TouchLayer layer in TouchScript.TouchManager.Instance.Layers) {
                if (layer is FullscreenLayer) {
                    TouchScript.TouchManager.Instance.ChangeLayerIndex(count, 0);
                    break;
                }
                count++;
            }

            count = 0;
            foreach (TouchLayer layer in TouchScript.TouchManager.Instance.Layers) {
                if (layer is UILayer) {
                    TouchScript.TouchManager.Instance.ChangeLayerIndex(count, 0);
                    break;
                }
                count++;
            }
        }
    }   
}
