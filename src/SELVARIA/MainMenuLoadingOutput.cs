using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA {
	/// <summary>
	/// Loading console and progress bar of the main menu. The static helpers keep the text and the
	/// progress even with no instance in the scene; an instance shows them when it wakes.
	/// </summary>
	public class MainMenuLoadingOutput : MonoBehaviour {

		private static MainMenuLoadingOutput _instance;
		public static MainMenuLoadingOutput Instance {
			get {
				return _instance;
			}
		}

		public Text consoleText;
		public Image progressBar;	// filled image: fillAmount = steps done / steps in total

		private static string text = "";
		private static int quantity;
		private static int loaded;

		void Awake() {
			if (_instance != null && _instance != this) {
				Destroy(this);
				return;
			}
			_instance = this;
			Refresh();
		}

		public static void SetConsoleText(string line) {
			text = line;
			Refresh();
		}

		public static void SetLoadQuantity(int total) {
			quantity = total;
			loaded = 0;
			Refresh();
		}

		public static void IncrementLoadQuantity() {
			loaded++;
			Refresh();
		}

		public static void Clear() {
			text = "";
			quantity = 0;
			loaded = 0;
			Refresh();
		}

		private static void Refresh() {
			if (_instance == null) {
				return;
			}
			if (_instance.consoleText != null) {
				_instance.consoleText.text = text;
			}
			if (_instance.progressBar != null) {
				_instance.progressBar.fillAmount = quantity > 0 ? Mathf.Clamp01((float)loaded / quantity) : 0f;
			}
		}
	}
}
