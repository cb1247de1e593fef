/*
 * Opens an embedded web view sized from a window size and center offset in canvas reference units.
 * Its page callbacks, errors and loads are passed to public delegates. URLs starting with http
 * load directly; any other value is read as a path under StreamingAssets, copied to persistent
 * data and loaded as a file URL. Display must run first: Back, Forward and Close log an error when
 * no web view exists yet. The last loaded page is kept for OpenInBrowser.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using SELVARIA.Toolkit;

namespace SELVARIA.UI
{ 
  public class Webview : MonoBehaviour
  {
		/// <summary>
		/// Created by Display; null until then.
		/// </summary>
		private WebViewObject webViewObject;

		public string url;

		/// <summary>
		/// When set, iOSUrl is used on iPhone players and androidUrl on every other platform, in
		/// place of url.
		/// </summary>
		public bool useDeviceSpecificUrls;

		public string androidUrl;

		public string iOSUrl;

		/// <summary>
		/// Both in the CanvasScaler's reference-resolution units, converted to pixels in
		/// CalculateWebviewMargins.
		/// </summary>
		public Vector2 windowSize;

		public Vector2 centerOffset;


		[SerializeField]
		private Button backButton;

		[SerializeField]
		private Button forwardButton;

		[SerializeField]
		private Button browserButton;

		/// <summary>
		/// Set after each load and preferred over the configured URLs by OpenInBrowser.
		/// </summary>
		private string loadedUrl;


		public OnError onError;

		public OnLoad onLoad;

		public OnCallback onCallback;

		public OnClosed onClosed;

		public void Display()
		{

			// With device-specific URLs both must be set; the device's own one is loaded.
			if((!useDeviceSpecificUrls && string.IsNullOrEmpty(url)) ||
				(useDeviceSpecificUrls && (string.IsNullOrEmpty(androidUrl) || string.IsNullOrEmpty(iOSUrl))))
			{

				Logger.LogError($"[Webview] Can't display webview. No url given.");
				return;
			}

			webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();
			// The first handler forwards page callbacks to onCallback and the second sends network
			// errors to onError. The third refreshes the buttons, records the URL and then calls
			// onLoad.
			webViewObject.Init(
				(msg) =>
				{
					Logger.Log("[Webview] Callback: {0}", msg);
					
					if(onCallback != null)
					{
						onCallback(msg);
					}
					
				},
				false,
				"Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53",
				(msg) =>
				{
					Logger.LogError("[Webview] Network error: {0}", msg);

					if (onError != null)
					{
						onError(msg);
					}

				},
				(loadedUrl) =>
				{
					Logger.Log("[Webview] Loaded: {0}", loadedUrl);

					SetButtonState();
					this.loadedUrl = loadedUrl;

					if(onLoad != null)
					{
						onLoad(loadedUrl);
					}
				},
				false);

			float[] viewportMargins = CalculateWebviewMargins(windowSize, centerOffset);

			// CalculateWebviewMargins returns top, right, bottom, left, while SetMargins takes
			// left, top, right, bottom; its right margin is the left one here, since it takes a
			// +x offset off its left, while Unity's +x moves the window right.
			webViewObject.SetMargins((int)Mathf.Round(viewportMargins[1]), (int)Mathf.Round(viewportMargins[0]), (int)Mathf.Round(viewportMargins[3]), (int)Mathf.Round(viewportMargins[2]));
			
			// Loading is a coroutine because the Android path waits on a WWW request.
			StartCoroutine(LoadUrl());
		}

		public void Back()
		{
			if(webViewObject == null)
			{
				Logger.LogError($"[Webview] Can't go back. No webview object defined.");
				return;
			}
			webViewObject.GoBack();
		}


		public void Forward()
		{
			if (webViewObject == null)
			{
				Logger.LogError($"[Webview] Can't go forward. No webview object defined.");
				return;
			}
			webViewObject.GoForward();
		}

		public void Close()
		{
			if (webViewObject == null)
			{
				Logger.LogError($"[Webview] There is no webview object to close!");
				return;
			}
			Logger.Log($"[Webview] Closing the webview");
			Destroy(webViewObject.gameObject);

			if (onClosed != null)
			{
				onClosed();
			}
		}


		/// <summary>
		/// Opens the last loaded page if there is one, otherwise the configured URL for this
		/// platform, and does nothing if both are empty.
		/// </summary>
		public void OpenInBrowser()
		{
			string urlToUse = url;
			if (useDeviceSpecificUrls)
			{
				urlToUse = Application.platform == RuntimePlatform.IPhonePlayer ? iOSUrl : androidUrl;
			}

			if (!string.IsNullOrEmpty(loadedUrl))
			{
				Application.OpenURL(loadedUrl);
			} else if(!string.IsNullOrEmpty(urlToUse))
			{
				Application.OpenURL(urlToUse);
			}
		}

		/// <summary>
		/// Button interactivity follows the web view's history after each load; a missing button is
		/// only logged.
		/// </summary>
		private void SetButtonState()
		{
			if(backButton != null)
			{
				backButton.interactable = webViewObject.CanGoBack();
				Logger.Log("[Webview] Back button state: {0}", backButton.interactable);
			} else
			{
				Logger.Log($"[Webview] Can't set back button state: no back button defined.");
			}

			if(forwardButton != null)
			{ 
				forwardButton.interactable = webViewObject.CanGoForward();
				Logger.Log("[Webview] Forward button state: {0}", forwardButton.interactable);
			} else
			{
				Logger.Log($"[Webview] Can't set forward button state: no back button defined.");
			}
		}

		private IEnumerator LoadUrl()
		{
			string urlToUse = url;
			if (useDeviceSpecificUrls)
			{
				urlToUse = Application.platform == RuntimePlatform.IPhonePlayer ? iOSUrl : androidUrl;
			}

			Logger.Log("[Webview] Initial load for {0}", urlToUse);

			// An ordinal "http" prefix also covers https; only spaces are percent-encoded.
			if (urlToUse.StartsWith("http", StringComparison.Ordinal))
			{
				webViewObject.LoadURL(urlToUse.Replace(" ", "%20"));
			}
			else
			{
				var src = System.IO.Path.Combine(Application.streamingAssetsPath, urlToUse);
				var dst = System.IO.Path.Combine(Application.persistentDataPath, urlToUse);
				byte[] result = null;
				if (src.Contains("://"))
				{  // for Android
					var www = new WWW(src);
					yield return www;
					if (string.IsNullOrEmpty(www.error))
					{
						result = www.bytes;
						www.Dispose();
					}
					else
					{
						// A read failure stops loading before SetVisibility, so the web view stays
						// hidden.
						if (onError != null)
						{
							onError(www.error);
						}
						www.Dispose();
						yield break;
					}
				}
				else
				{
					if (!System.IO.File.Exists(src))
					{
						if (onError != null)
						{
							onError(string.Format("[Webview] The file {0} does not exist!", src));
						}
						yield break;
					}
					result = System.IO.File.ReadAllBytes(src);
				}
				// The relative path is kept under persistentDataPath; directories are created as
				// needed and an earlier copy is overwritten.
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(dst));
				System.IO.File.WriteAllBytes(dst, result);
				webViewObject.LoadURL(string.Format("file://{0}", dst.Replace(" ", "%20")));
			}

			webViewObject.SetVisibility(true);
		}

		public delegate void OnCallback(string message);

		public delegate void OnClosed();

		public delegate void OnError(string error);

		public delegate void OnLoad(string loadedUrl);


		/// <summary>
		/// Example with reference 1080x1920, size 800x1200 and offset (0,100): top = 310, bottom =
		/// 410, left = right = 140. On a 1600x2560 screen the scale is 2560/1920 ≈ 1.333 and
		/// widthDist = 80, which is added to left and right after scaling. Results come back as
		/// top, right, bottom, left.
		/// </summary>
		public static float[] CalculateWebviewMargins(Vector2 size, Vector2 offset)
		{
			var scaler = DrawerController.Instance.GetCanvas().gameObject.GetComponent<CanvasScaler>();
			Vector2 referenceRes = scaler.referenceResolution;

			float top = (int)Mathf.Round((referenceRes.y - size.y - offset.y) / 2);
			float bottom = (int)Mathf.Round((referenceRes.y - size.y + offset.y) / 2);
			float left = (int)Mathf.Round((referenceRes.x - size.x - offset.x) / 2);
			float right = (int)Mathf.Round((referenceRes.x - size.x + offset.x) / 2);

			// Only height is matched; the horizontal space left over from the scaled reference
			// width is split evenly by widthDist.
			float screenScale = Screen.height / referenceRes.y;

			float widthDist = (Screen.width - (referenceRes.x * screenScale)) / 2;

			top *= screenScale;
			bottom *= screenScale;
			left *= screenScale;
			left += widthDist;
			right *= screenScale;
			right += widthDist;

			return new float[] { top, right, bottom, left };
		}
	}
}
