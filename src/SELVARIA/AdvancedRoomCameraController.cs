using UnityEngine;
using TouchScript.Gestures;
using System;
using TouchScript.Layers;
using SELVARIA.Toolkit;
using SELVARIA.UI;

/// <summary>
/// A class that contains information for configuring rooms.
/// </summary>
namespace SELVARIA
{
    /// <summary>
    /// An object representing a configuration of an in-game room.
    /// </summary>
    [System.Serializable]
    public class RoomCameraConfig
    {

        /// <summary>
        /// Toggles orthographic vs perspective projection.
        /// </summary>
        public bool isOrthographic;

        /// <summary>
        /// Toggles default vs custom camera location and orientation.
        /// </summary>
        public bool defaultOrigin;

        /// <summary>
        /// The separate origin for this room, if not using the default origin.
        /// </summary>
        public Vector3 origin;

        /// <summary>
        /// Determines if this room uses touch controls.
        /// </summary>
        public bool enableTouches = true;
        
        /// <summary>
        /// Determines if this room enables the tap gesture.
        /// </summary>
        public bool tapEnabled = true;

        /// <summary>
        /// Determines if this room enables the pan gesture.
        /// </summary>
        public bool panEnabled = true;

        /// <summary>
        /// Determines if this room enables the zoom gesture.
        /// </summary>
        public bool zoomEnabled = true;

        /// <summary>
        /// Rooms can have unique rotation values.
        /// </summary>
        public float PanRotateX = 5f;

        /// <summary>
        /// Rooms can have unique rotation values.
        /// </summary>
        public float PanRotateY = -5f;

        /// <summary>
        /// Rooms can have unique rotation values.
        /// </summary>
        public float PanSpeed = 0.001f;

        /// <summary>
        /// Rooms can have unique rotation values.
        /// </summary>
        public float RotationSpeed = 200f;

        /// <summary>
        /// Rooms can have unique rotation values.
        /// </summary>
        public float ZoomSpeed = 1;
        
        /// <summary>
        /// Rooms can have unique rotation values.
        /// </summary>
        public float PanZoomDamp = 0.5f;
        
        /// <summary>
        /// Rooms can have unique rotation values.
        /// </summary>
        public float maxPan = 0.5f;
        
        /// <summary>
        /// Rooms can have unique rotation values.
        /// </summary>
        public float maxZoom = 1;

        /// <summary>
        /// Creates a new configuration.
        /// </summary>
        public RoomCameraConfig()
        {

            origin = new Vector3(0, 0, -17);

        }

    }

}

namespace SELVARIA
{


    /// <summary>
    /// Handles the user camera mechanism in case Room states.
    /// </summary>
    [ExecuteInEditMode]
    public class AdvancedRoomCameraController : MonoBehaviour
    {      

        /// <summary>
        /// A reference to our tap gesture.
        /// </summary>
        public TapGesture tapGesture;

        /// <summary>
        /// A reference to a two finger move gesture.
        /// </summary>
        public ScreenTransformGesture TwoFingerMoveGesture;
        
        /// <summary>
        /// A reference to a manipulation gesture.
        /// </summary>
        public ScreenTransformGesture ManipulationGesture;

        /// <summary>
        /// A reference to our fullscreen layer.
        /// </summary>
        public FullscreenLayer fullscreenLayer;

        /// <summary>
        /// Our running room camera configuration.
        /// </summary>
        [SerializeField]
        RoomCameraConfig config;

        /// <summary>
        /// The default room camera configuration.
        /// </summary>
        [SerializeField]
        RoomCameraConfig defaultConfig;

        /// <summary>
        /// Our current pan vector.
        /// </summary>
        public Vector3 pan;

        /// <summary>
        /// Our current zoom value.
        /// </summary>
        public float zoom;

        /// <summary>
        /// A reference to the pivot that we use to rotate the camera in place.
        /// </summary>
        Transform pivot;

        /// <summary>
        /// A reference to the transform of our camera, which is a child of the pivot.
        /// </summary>
        Transform cam;

        /// <summary>
        /// The camera's original rotation.
        /// </summary>
        Quaternion originRot;

        /// <summary>
        /// The camera object itself.
        /// </summary>
        Camera camera;

        /// <summary>
        /// A public camera variable for confiring effects.
        /// </summary>
        public bool disableEffects;

        /// <summary>
        /// Singleton implementation.
        /// </summary>
        static AdvancedRoomCameraController _instance;

        /// <summary>
        /// Returns the class instnace.
        /// </summary>
        public static AdvancedRoomCameraController Instance
        {

            get
            {

                return _instance;

            }

        }

        /// <summary>
        /// Called when this object is awoken - use for self-initialization.
        /// </summary>
        void Awake()
        {

            if (_instance != null && _instance != this)
            {
                Logger.LogError("You cannot have two room camera controllers!");
                // Unlike GlobalTracker, only this component is destroyed, so the GameObject and
                // its cameras survive.
                Destroy(this);
                return;
            }

            Logger.LogAwake(this);
            _instance = this;

            Init();

        }

        public Camera GetCamera()
        {

            // Expects the first child of this object to be the pivot with a child named
            // RoomCamera; any other hierarchy gives a null reference.
            return GetPivot().FindChild("RoomCamera").gameObject.GetComponent<Camera>();
              
        }

        private Transform GetCameraTransform()
        {

            return GetPivot().FindChild("RoomCamera");

        }

        private Transform GetPivot()
        {

            return transform.GetChild(0);

        }

        /// <summary>
        /// Called from the object's awake function.  Initializes objects.
        /// </summary>
        private void Init()
        {

            camera = GetCamera();
            pivot = GetPivot();

            cam = GetCameraTransform();

            // The starting local rotation is captured once, so ApplyConfig resets to the rotation
            // seen at Awake.
            originRot = cam.localRotation;
            pan = Vector3.zero;
            zoom = 0;

            defaultConfig = new RoomCameraConfig();
            // config and defaultConfig start as the same object, so changes to config before
            // Configure is called also change the default origin.
            config = defaultConfig;

            GameManager_OnStateChanged();

        }

        private void OnViewportRectChanged(float yPosition)
        {

            Logger.LogWarning("Viewport Rect changing to {0}!", yPosition);
            camera = GetCamera();
            
            // The bottom edge is moved 0.01 below the drawer and kept within 0 to 0.4; for a
            // yPosition of 0.3 the viewport starts at 0.29.
            camera.rect = new Rect(0, Mathf.Clamp(yPosition - 0.01f, 0, 0.4f), 1, 1);
            
        }

        private void onInventoryChanged()
        {

            if (camera == null)
            {
                return;
            }

            DrawerController dc = (DrawerController)FindObjectOfType(typeof(DrawerController));

            if (dc == null)
            {
                return;
            }

            // Reads the singleton for state but the found instance for position; both are assumed
            // to be the same drawer.
            if (DrawerController.Instance.inventoryState != InventoryState.Collapsed)
            {
                camera.rect = new Rect(0, Mathf.Clamp(dc.yPosition, 0, 0.4f), 1, 1);
            }
            else
            {
                camera.rect = new Rect(0, 0, 1, 1);
            }

        }

        /// <summary>
        /// A configuration method to use multiple pre-defined configurations to control absolute settings.
        /// </summary>
        /// <param name="newConfig"></param>
        public void Configure(RoomCameraConfig newConfig)
        {
            Logger.LogRoom("Setting new room camera config");
            config = newConfig;

            ApplyConfig();

        }

        /// <summary>
        /// Applies a configuration to the camera.
        /// </summary>
        private void ApplyConfig()
        {

            if (cam == null)
            {
                cam = GetCameraTransform();
            }

            if (pivot == null)
            {
                pivot = GetPivot();
            }

            if (config == null)
            {
                Logger.LogError("Cannot apply config - there is no config");
                return;
            }

            // Both branches write the camera's local position; only the source of the origin
            // differs.
            if (!config.defaultOrigin)
            {
                cam.localPosition = config.origin;
            }
            else
            {
                cam.localPosition = defaultConfig.origin;
            }

            cam.localRotation = originRot;

            // Set the initial position of the pivot to origin, and the gestures' pan and zoom with it.
            pivot.position = Vector3.zero;
            pivot.localRotation = Quaternion.identity;
            pan = Vector3.zero;
            zoom = 0;

            // Swap the projection of the camera.
            camera.orthographic = config.isOrthographic;

            // Without TouchDisabler the camera setup above still applies but the touch layer is
            // left as it was.
            if (TouchDisabler.Instance == null) { Logger.LogWarning("TouchDisabler not instanced, unable to modify layer settings"); return; }

            if (config.enableTouches)
            {
                Logger.LogUI("Enabling Fullscreen Layer");
                    TouchDisabler.Instance.EnableLayer<FullscreenLayer>();

            }
            else
            {
                Logger.LogUI("Disabling Fullscreen Layer");
                TouchDisabler.Instance.DisableLayer<FullscreenLayer>();

            }

        }

        /// <summary>
        /// Disables the touch input for a specified layer.
        /// </summary>
        /// <param name="layer"></param>
        void DisableTouchLayer(TouchScript.Layers.TouchLayer layer)
        {

            TouchDisabler.Instance.DisableLayer(layer);

        }

        /// <summary>
        /// Enables the touch input for a specified layer.
        /// </summary>
        /// <param name="layer"></param>
        void EnableTouchLayer(TouchScript.Layers.TouchLayer layer)
        {

            TouchDisabler.Instance.EnableLayer(layer);

        }

        /// <summary>
        /// Called when this object is enabled - use for listening to external events, like input.
        /// </summary>
        protected void OnEnable()
        {

            tapGesture.Tapped += OnTapped; 
            ManipulationGesture.Transformed += manipulationTransformedHandler;
            TwoFingerMoveGesture.Transformed += twoFingerTransformHandler;

            GameManager.onInventoryChanged += onInventoryChanged;
            DrawerController.onViewportHeightChanged += OnViewportRectChanged;

            GameManager.onStateChanged += GameManager_OnStateChanged;

            Logger.Log("Enabling RoomCameraController.");

            // Applied before the viewport update so the origin and projection are set before the
            // rect changes.
            ApplyConfig();

            if (DrawerController.Instance != null)
            {
                OnViewportRectChanged(DrawerController.Instance.yPosition);
            }
            else
            {

                OnViewportRectChanged(0);

            }


        }

        private void GameManager_OnStateChanged()
        {

            Logger.LogRoom("RoomCamera reacting to state changed to {0}", GameManager.state);

            if (GameManager.state == GameState.Room)
            {
                SetCameraEnabled(true);
            }
            else
            {
                SetCameraEnabled(false);
            }
        }

        private void SetCameraEnabled(bool enabled)
        {

            // Touch gestures follow the camera state so no pan, zoom or tap is processed outside
            // the Room state.
            camera.enabled = enabled;
            tapGesture.enabled = enabled;
            TwoFingerMoveGesture.enabled = enabled;
            ManipulationGesture.enabled = enabled;

            // Only the disable path touches the fullscreen layer; enabling it is left to
            // ApplyConfig.
            if (!enabled && TouchDisabler.Instance != null)
            {
                TouchDisabler.Instance.DisableLayer(fullscreenLayer);
            }

            if (DrawerController.Instance != null)
            {
                OnViewportRectChanged(DrawerController.Instance.yPosition);
            }
        }

        /// <summary>
        /// Called when this object is disabled - use for unlistening to external eventss.
        /// </summary>
        void OnDisable()
        {
            tapGesture.Tapped -= OnTapped;
            GameManager.onStateChanged -= GameManager_OnStateChanged;
            TwoFingerMoveGesture.Transformed -= twoFingerTransformHandler;
            ManipulationGesture.Transformed -= manipulationTransformedHandler;
            GameManager.onInventoryChanged -= onInventoryChanged;
            DrawerController.onViewportHeightChanged -= OnViewportRectChanged;
        }

        /// <summary>
        /// Called when the user pinches on the canvas, which zooms the camera accordingly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void manipulationTransformedHandler(object sender, EventArgs e)
        {

            if (!config.zoomEnabled)
            {
                return;
            }

            // A pinch scale of 1 means no change; with ZoomSpeed 1 a scale of 1.2 adds 0.2, and
            // zoom stays within 0 to 1.
            zoom = Mathf.Clamp(zoom + (ManipulationGesture.DeltaScale - 1) * config.ZoomSpeed, 0, 1);
            // Zoom is measured from the origin ApplyConfig placed the camera at.
            Vector3 origin = config.defaultOrigin ? defaultConfig.origin : config.origin;
            cam.localPosition = new Vector3(cam.localPosition.x,
                                            cam.localPosition.y,
                                            Mathf.Lerp(origin.z,
                                                       origin.z + config.maxZoom,
                                                       EaseIn(zoom)));
        }


        /// <summary>
        /// Eases the value of zoom in the desired direction.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        float EaseIn(float t)
        {
            // Maps 0 to 1 onto a quarter sine, so 0.5 gives about 0.71: fast near zero, flattening
            // at full zoom.
            return Mathf.Sin(t * Mathf.PI * 0.5f);
        }

        /// <summary>
        /// Called when the user triggers a two-finger-move, which pans the camera accordingly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void twoFingerTransformHandler(object sender, EventArgs e)
        {
            if (!config.panEnabled)
            {
                return;
            }

            // At full zoom pan speed is scaled by PanZoomDamp, so the default 0.5 halves panning
            // when zoomed in.
            float damp = Mathf.Lerp(1, config.PanZoomDamp, EaseIn(zoom));

            // The pan vector is kept within radius 0.5 so the +0.5 below maps each axis into 0 to
            // 1 for SmoothStep.
            pan = Vector3.ClampMagnitude(pan - (pivot.rotation * TwoFingerMoveGesture.DeltaPosition * config.PanSpeed * damp), 0.5f);
            // With maxPan 0.5 a pan of 0 stays centred and a pan.x of 0.5 moves the pivot to 0.5.
            pivot.localPosition = new Vector3(Mathf.SmoothStep(-config.maxPan, config.maxPan, pan.x + 0.5f),
                                              Mathf.SmoothStep(-config.maxPan, config.maxPan, pan.y + 0.5f),
                                              pivot.localPosition.z);

            // The tilt follows the clamped position, so with PanRotateX 5 a pivot height of 0.5
            // tilts by 2.5 degrees.
            pivot.localRotation = Quaternion.Euler((pivot.localPosition.y) * config.PanRotateX,
                                                   (pivot.localPosition.x) * config.PanRotateY,
                                                   0);


        }

        /// <summary>
        /// Called when the user taps the screen, which triggers any tappable under the touch.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTapped(object sender, EventArgs e)
        {

            if (!config.tapEnabled)
            {
                return;
            }


            // Determines if we've hit an alibi trigger.
            Vector3 touchPosition = tapGesture.ScreenPosition;

            // Get any touchable alibi item at this touch location.
            ITappable tappable = Toolkit.Util.TappableUnderScreenPoint(touchPosition);

            // Taps on empty space are only logged and do nothing else.
            if (tappable == null)
            {

                Logger.Log("No tappable at {0}", touchPosition);
                return;

            }

            Logger.Log("Tappable at {0}", tappable);
            tappable.OnTapped();            

        }

    }

}
