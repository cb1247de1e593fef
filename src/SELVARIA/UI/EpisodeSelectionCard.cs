using System;
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI {
	/// <summary>
	/// Card of one episode in the episode selector: number, name and description, and a button
	/// that opens the episode.
	/// </summary>
	public class EpisodeSelectionCard : MonoBehaviour {
		public Text epNumber;
		public Text epName;
		public Text epDescription;
		public Button openButton;

		private Action onOpen;

		void Awake() {
			openButton.onClick.AddListener(Open);
		}

		public void Refresh(EpisodeInfoItem episode, Action onOpen) {
			this.onOpen = onOpen;
			epNumber.text = episode.epNumber + ".";
			epName.text = episode.epName.ToUpper();
			// A "|" in the description is a line break, as on EpisodeButton.
			epDescription.text = episode.epDescription.Replace("|", Environment.NewLine);
			openButton.interactable = episode.isReleased;
		}

		private void Open() {
			if (onOpen != null) {
				onOpen();
			}
		}
	}
}
