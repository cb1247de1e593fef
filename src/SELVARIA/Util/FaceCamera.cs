/*
 * Each frame, turns this object to face the same way as theCamera, using the camera's up as its
 * own up.
 */
using UnityEngine;

namespace SELVARIA.Util {
    public class FaceCamera : MonoBehaviour {
        public Camera theCamera;

        void Update() {
            transform.LookAt(transform.position + theCamera.transform.rotation * Vector3.forward,
                theCamera.transform.rotation * Vector3.up);
        }
    }
}
