/*
 * Keeps a single instance that checks the camera permission and, when it is missing, shows an
 * alert after alertDelay seconds. The alert's button hides the alert and opens the app settings
 * page. CheckPermissions drives both paths: granted hides the alert, and denied starts the delayed
 * show unless one is already pending.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA
{
	public class PermissionValidation : MonoBehaviour
	{
		[SerializeField] GameObject alertObj = null;
		[SerializeField] Button alertBtn = null;
		[SerializeField] float alertDelay;

		Coroutine alertCoroutine;

		static PermissionValidation _instance;
		public static PermissionValidation Instance {
			get { return _instance; }
		}

		void Awake()
		{
			// A second copy destroys its own GameObject and returns before touching the alert, so
			// Instance keeps reporting the first one.
			if (_instance != null && _instance != this)
			{
				Destroy(this.gameObject);
				return;
			}
			else
			{
				_instance = this;
			}

			alertObj.SetActive(false);
		}

		public void Show()
		{
			CheckPermissions();
		}

		void OnEnable()
		{
			alertBtn.onClick.AddListener(OpenAppSettings);
		}

		void OnDisable()
		{
			alertBtn.onClick.RemoveListener(OpenAppSettings);
		}

		public bool CheckPermissions()
		{
			Logger.LogCore("[PermissionValidation] Checking camera permissions...");
			bool permitted = NativePermissionChecker.WasPermissionGranted(NativePermissionChecker.Permission.Camera);
			if (permitted)
			{
				HideAlert();
				Logger.LogCore("User has given permission to use camera.");
			}
			else
			{
				Logger.LogCore("User has NOT given permission to use camera.");
				ShowAlert();
			}

			return permitted;
		}

		void OpenAppSettings()
		{
			HideAlert();
			DeepSettings.OpenAppSettings();
		}

		IEnumerator PollForCameraPermission()
		{
			yield return new WaitForSeconds(0.25f);
			while (!CheckPermissions())
			{
				yield return new WaitForSeconds(0.25f);
			}
		}

		IEnumerator AlertDelay()
		{
			yield return new WaitForSeconds(alertDelay);
			alertObj.SetActive(true);
		}

		void ShowAlert()
		{
			// The stored coroutine marks an alert as pending or shown, so repeated denied checks
			// don't restart the delay.
			if (alertCoroutine == null)
			{
				alertCoroutine = StartCoroutine(AlertDelay());
			}
			else
			{
				Logger.LogCore("Camera permission alert already on screen.");
			}
		}

		void HideAlert()
		{
			if (alertCoroutine != null)
			{
				Logger.LogCore("Dismissing camera permission alert.");
				StopCoroutine(alertCoroutine);
			}
			else
			{
				Logger.LogCore("Cannot dismiss camera permission alert.");
			}

			// Clearing the handle lets the next denied check start a fresh delay.
			alertCoroutine = null;
			alertObj.SetActive(false);
		}
	}
}
