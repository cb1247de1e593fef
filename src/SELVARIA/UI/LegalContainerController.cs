using UnityEngine;

namespace SELVARIA.UI {
	/// <summary>
	/// The legal section of the settings; closes the web views of its pages.
	/// </summary>
	public class LegalContainerController : MonoBehaviour {

		private static LegalContainerController _instance;
		public static LegalContainerController Instance {
			get {
				return _instance;
			}
		}

		void Awake() {
			if (_instance != null && _instance != this) {
				Destroy(this);
				return;
			}
			_instance = this;
		}

		/// <summary>
		/// Closes every Webview in the active pages under this object.
		/// </summary>
		public void DismissAllWebViews() {
			foreach (Webview webview in gameObject.GetComponentsInChildren<Webview>()) {
				webview.Close();
			}
		}
	}
}
