using System;
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI {
	/// <summary>
	/// Card of case 0, Archer's office: opens the office or restarts the tutorial.
	/// </summary>
	public class ArchersOfficeCard : MonoBehaviour {
		public Button openButton;
		public Button restartTutorialButton;

		private Action onOpen;
		private Action onRestartTutorial;

		void Awake() {
			openButton.onClick.AddListener(Open);
			restartTutorialButton.onClick.AddListener(RestartTutorial);
		}

		public void Refresh(Action onRestartTutorial, Action onOpen) {
			this.onRestartTutorial = onRestartTutorial;
			this.onOpen = onOpen;
		}

		private void Open() {
			if (onOpen != null) {
				onOpen();
			}
		}

		private void RestartTutorial() {
			if (onRestartTutorial != null) {
				onRestartTutorial();
			}
		}
	}
}
