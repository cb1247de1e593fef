/*
 * Lets a serialized button open the app's system settings page by passing the current Unity
 * Android activity to a static Java plugin method. The click listener is added on enable and
 * removed on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeepSettings : MonoBehaviour
{
	[SerializeField] GameObject permissionsButton = null;

	void OnEnable()
	{
		permissionsButton.GetComponent<Button>().onClick.AddListener(OpenAppSettings);
	}

	void OnDisable()
	{
		permissionsButton.GetComponent<Button>().onClick.RemoveListener(OpenAppSettings);
	}

	public static void OpenAppSettings()
	{
		AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		// The running activity is read from UnityPlayer's static currentActivity field and is the
		// plugin call's only argument.
		AndroidJavaObject current = unity.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaClass permissions = new AndroidJavaClass("tv.belrito.lanravel.unityplugins.Permission");
		permissions.CallStatic("openAppSettings", current);
	}
}
