/*
 * Applies a room's camera and background settings on reset. The serialized config goes to the
 * AdvancedRoomCameraController instance, then BackgroundManager shows the default background, this
 * object's own sprite, or nothing. When disabled, a room that set its own sprite releases the
 * background again.
 */
using SELVARIA;
using UnityEngine;
using SELVARIA.UI;

namespace SELVARIA.Toolkit {
    public class RoomCameraConfiguration : MonoBehaviour, IResetable {
        [SerializeField]
        private RoomCameraConfig config;
        public RoomCameraConfig Config { get { return config; } }

        public bool defaultBG = true;
        public bool defaultBGSpotlight = false;
        public Vector3 bgOffset;
        public Sprite bg;

        void OnDisable() {
            OnDeactivated();
        }

        public void ApplyConfig() {
            
            // This throws rather than skipping, so ResetContent stops before the background is
            // applied.
            if (AdvancedRoomCameraController.Instance == null) {
                throw new UnityException("Room Camera Controller is null!");
            }

            AdvancedRoomCameraController.Instance.Configure(config);
        }

        public void ResetContent() {
            ApplyConfig();
            ApplyBGConfig();
        }

        /// <summary>
        /// mgr defaults to the BackgroundManager instance. If there is none, the call only logs.
        /// </summary>
        public void ApplyBGConfig(BackgroundManager mgr = null) {
            if (mgr == null) {
                mgr = BackgroundManager.Instance;
            }
            if (mgr != null) {
                if (defaultBG) {
                    mgr.ShowDefaultBG(defaultBGSpotlight);
                }
                else if (bg != null) {
                    Logger.Log("Showing BG: {0}", bg);
                    // Scale grows as the sprite narrows: a width of 2048 gives 1.5, and a width of
                    // 1024 gives 3.0.
                    float scale = 1.0f / (bg.rect.width / 2048f) * 1.5f;
                    mgr.ShowBG(bg, bgOffset, scale);
                }
                else {
                    Logger.Log("Releasing BG");
                    mgr.ReleaseBG();
                }
            }
            else {
                Logger.Log("No bg yo");
            }
        }

        public void OnDeactivated() {
            // Only a custom sprite is released; the default background is left showing.
            if (bg != null) {
                //this will fail once Modloader trucks through
                //an object during Exit in Level Selector
                if (BackgroundManager.Instance == null) {
                    return;
                }
                BackgroundManager.Instance.ReleaseBG();
            }
        }
    }
}
