/*
 * Binds a music slider and a sound-effect slider to their volume managers. Start copies each
 * manager's current volume into its slider, and while the component is enabled, each slider change
 * is pushed back through SetVolume.
 */
using SELVARIA;
using UnityEngine;

namespace SELVARIA.UI {
    /// <summary>
    /// Attach to a Slider element so that it updates audio preferences when the user drags it.
    /// </summary>
    public class AudioSettingsListener : MonoBehaviour {
        [SerializeField]
        private UnityEngine.UI.Slider musicVolSlider;
        [SerializeField]
        private UnityEngine.UI.Slider sfxVolSlider;

        private void Awake() {
        }

        private void Start() {
            // Runs after OnEnable has added the listeners, so this assignment fires onValueChanged
            // whenever the value changes and writes the same volume back to the manager.
            musicVolSlider.value = MusicManager.Instance.GetVolume();
            sfxVolSlider.value = SFXManager.Instance.GetVolume();
        }

        private void OnEnable() {
            musicVolSlider.onValueChanged.AddListener(AdjustMusicVolume);
            sfxVolSlider.onValueChanged.AddListener(AdjustSfxVolume);
        }

        private void OnDisable() {
            musicVolSlider.onValueChanged.RemoveListener(AdjustMusicVolume);
            sfxVolSlider.onValueChanged.RemoveListener(AdjustSfxVolume);
        }

        private void AdjustMusicVolume(float val) {
            MusicManager.Instance.SetVolume(val);
        }

        private void AdjustSfxVolume(float val) {
            SFXManager.Instance.SetVolume(val);
        }
    }
}
