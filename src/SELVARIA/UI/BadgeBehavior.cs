using UnityEngine;

namespace SELVARIA.UI {
	/// <summary>
	/// Shows or hides a 'new' badge object.
	/// </summary>
	public class BadgeBehavior : MonoBehaviour {
		public GameObject badge;

		public void EnableBadge() {
			badge.SetActive(true);
		}

		public void DisableBadge() {
			badge.SetActive(false);
		}
	}
}
