/*
 * Copies position, rotation, viewport rect and clip planes, and optionally field of view, from a
 * source camera onto this object's camera, using the main camera when no source is assigned. It
 * runs every frame while the game is in AR, once on each GameManager state change, and also in
 * edit mode.
 */
using UnityEngine;

namespace SELVARIA.Util
{
    [ExecuteInEditMode]
    public class AGLinkCamera : MonoBehaviour
    {
        public Camera matchCamera;

        private Camera camera;

        public Camera useCam;

        public bool linkFOV = false;

        private void Start()
        {
            camera = GetComponent<Camera>();
        }

        void OnEnable()
        {
            GameManager.onStateChanged += Match;
        }

        void OnDisable()
        {
            GameManager.onStateChanged -= Match;
        }

        void Update()
        {
            if (GameManager.state == GameState.AR)
            {
                Match();
            }
        }

        public void Match()
        {
            // Fetched again here because a state change can call Match before Start has run.
            camera = GetComponent<Camera>();

            if (matchCamera == null)
            {
                useCam = Camera.main;
            }
            else
            {
                useCam = matchCamera;
            }

            // Skips the copy when neither an assigned camera nor a main camera exists.
            if (useCam == null) return;

            if (linkFOV)
            {
                camera.fieldOfView = useCam.fieldOfView;
            }

            camera.transform.position = useCam.transform.position;
            camera.transform.rotation = useCam.transform.rotation;

            camera.rect = useCam.rect;
            camera.farClipPlane = useCam.farClipPlane;
            camera.nearClipPlane = useCam.nearClipPlane;
        }
    }
}
