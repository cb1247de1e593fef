using System.Collections.Generic;
using UnityEngine;

namespace SELVARIA.UI {
	/// <summary>
	/// Shows alerts by name: instantiates the prefab of the AlertDefinition of that name under
	/// alertCanvas, names the instance after the alert (DismissOnTap dismisses by its parent's
	/// name), fills in texts, images and args, and calls Load().
	/// </summary>
	public class AlertManager : MonoBehaviour {

		public delegate void OnAlertDisplayed(string alertName);
		public static OnAlertDisplayed onAlertDisplayed;

		private static AlertManager _instance;
		public static AlertManager Instance {
			get {
				return _instance;
			}
		}

		public Transform alertCanvas;		// parent of shown alerts; this object when unset
		public List<AlertDefinition> alerts = new List<AlertDefinition>();

		void Awake() {
			if (_instance != null && _instance != this) {
				Destroy(this);
				return;
			}
			_instance = this;
			if (alertCanvas == null) {
				alertCanvas = transform;
			}
		}

		public void DisplayAlert(string alertName, List<string> texts = null, List<Sprite> images = null, List<object> args = null) {
			AlertDefinition def = alerts.Find(a => a != null && a.name == alertName);
			if (def == null || def.prefab == null) {
				Logger.LogUIError("[AlertManager] No alert named {0}", alertName);
				return;
			}
			GameObject obj = Instantiate(def.prefab, alertCanvas);
			obj.name = alertName;
			AlertItem item = obj.GetComponent<AlertItem>();
			if (item != null) {
				if (texts != null) {
					for (int i = 0; i < texts.Count && i < item.textComponents.Count; i++) {
						item.textComponents[i].text = texts[i];
					}
				}
				if (images != null) {
					for (int i = 0; i < images.Count && i < item.imageComponents.Count; i++) {
						item.imageComponents[i].sprite = images[i];
					}
				}
				item.args = args != null ? new List<object>(args) : new List<object>();
				item.Load();
			}
			Logger.LogUI("[AlertManager] Displaying alert: {0}", alertName);
			if (onAlertDisplayed != null) {
				onAlertDisplayed(alertName);
			}
		}

		/// <summary>
		/// Removes every shown alert of that name.
		/// </summary>
		public void DismissAlert(string alertName) {
			foreach (Transform child in alertCanvas) {
				if (child.name == alertName) {
					Destroy(child.gameObject);
				}
			}
		}
	}
}
