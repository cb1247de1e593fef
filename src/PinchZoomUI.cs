/*
 * Pinch-zooms a UI target inside a ScrollRect using a TouchScript transform gesture. While a
 * gesture runs, scrolling on both axes is switched off; each transform step rescales the target
 * uniformly, and completion switches scrolling back on. Handlers are attached in OnEnable and
 * detached in OnDisable, so gest and scrollRect must be assigned before the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TouchScript.Gestures;
using System;

public class PinchZoomUI : MonoBehaviour {

	public UnityEngine.UI.ScrollRect scrollRect;
	public GameObject target;
	public ScreenTransformGesture gest;
	public float maxZoom;
	public Vector3 lastPosition;

	void OnEnable () {
		scrollRect.enabled = true;
		gest.TransformStarted += DisableScrollRect;
		gest.Transformed += twoFingerTransformHandler;
		gest.TransformCompleted += EnableScrollRect;
	}
	
	void OnDisable() {
		gest.TransformStarted -= DisableScrollRect;
		gest.Transformed -= twoFingerTransformHandler;
		gest.TransformCompleted -= EnableScrollRect;
	}

	void DisableScrollRect(object sender, EventArgs e)
	{
		scrollRect.horizontal = false;
		scrollRect.vertical = false;
	}

	void EnableScrollRect(object sender, EventArgs e)
	{
		scrollRect.horizontal = true;
		scrollRect.vertical = true;
	}

	void twoFingerTransformHandler(object sender, EventArgs e)
	{
				// Calculate new scale and prevent it from getting bigger than max zoom amount
		float newScale = Mathf.Clamp(target.transform.localScale.x + (gest.DeltaScale - 1), 1.0f, maxZoom);

		// The scale step is additive: a DeltaScale of 1.1 on scale 2 gives 2.1, clamped to
		// 1..maxZoom, and all three axes take that value.
		target.transform.localScale = Vector3.one * newScale;


		SELVARIA.Logger.LogWarning(target.transform.position);


		float distance = Vector3.Distance(target.transform.position,lastPosition);

		SELVARIA.Logger.LogError(distance);

		// Rescaling can push the normalized scroll positions outside 0..1, so each axis is pulled
		// back into range.
		if (scrollRect.horizontalNormalizedPosition > 1)
		{
			scrollRect.horizontalNormalizedPosition = 1;
		}
		else if (scrollRect.horizontalNormalizedPosition < 0)
		{
			scrollRect.horizontalNormalizedPosition = 0;
		}

		if (scrollRect.verticalNormalizedPosition > 1)
		{
			scrollRect.verticalNormalizedPosition = 1;
		}
		else if (scrollRect.verticalNormalizedPosition < 0)
		{
			scrollRect.verticalNormalizedPosition = 0;
		}
	}
}
