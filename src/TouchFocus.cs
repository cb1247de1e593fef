/*
 * Enables tap-to-focus in AR only when the tracker reports trigger autofocus. A coroutine waits
 * until the tracker exists and reports a focus mode, then either destroys this object or activates
 * it. Once active, each click or tap during the AR state triggers one autofocus, falling back to
 * normal focus mode if that fails.
 */
using UnityEngine;
using System.Collections;
using SELVARIA.AR;

public class TouchFocus : MonoBehaviour {

    bool activated = false;

	void Start () {
        StartCoroutine(CheckFocusMode());
	}

    void CheckMode() {
        if (GlobalTracker.Instance.focusMode != CameraFocusMode.Trigger) {
            SELVARIA.Logger.LogAR("Device supports continuous autofocus or does not support trigger autofocus. Destroying touch handler.");
            Destroy(gameObject);
        }
        else {
            SELVARIA.Logger.LogAR("Device does not support continuous autofocus. Activating touch handler.");
            activated = true;
        }
    }

    IEnumerator CheckFocusMode() {
        // Polls once per frame; a focus mode of None keeps it waiting.
        while (GlobalTracker.Instance == null || GlobalTracker.Instance.focusMode == CameraFocusMode.None) {
            yield return null;
        }

        CheckMode();
    }
	
	void Update () {
        if (!activated)
            return;

        if (SELVARIA.GameManager.state != SELVARIA.GameState.AR)
            return;

        if (Input.GetMouseButtonDown(0)) {
            SetFocus();
        }
    }

    void SetFocus () {
        SELVARIA.Logger.LogAR("Attempting to refocus.");

        // Setting trigger mode again on each tap is what starts a new focus pass.
        bool focused = Vuforia.CameraDevice.Instance.SetFocusMode(Vuforia.CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO);

        if (!focused) {
            SELVARIA.Logger.LogWarning("Failed to trigger autofocus! It may not be supported on this device. Attempting to fall back to normal mode.");
            bool success = Vuforia.CameraDevice.Instance.SetFocusMode(Vuforia.CameraDevice.FocusMode.FOCUS_MODE_NORMAL);
            if (!success) {
                SELVARIA.Logger.LogError("Something wen't wrong when trying to set the camera's focus mode. Normal mode couldn't be set.");
            }
        }
    }
}
