using UnityEngine;

namespace SELVARIA {
	/// <summary>
	/// Shows the room background behind the stage: the default sprite (or its spotlit version), a
	/// room's own sprite with an offset and scale, or nothing.
	/// </summary>
	public class BackgroundManager : MonoBehaviour {

		private static BackgroundManager _instance;
		public static BackgroundManager Instance {
			get {
				return _instance;
			}
		}

		public SpriteRenderer background;
		public Sprite defaultBG;
		public Sprite spotlightBG;	// default background when spotlit; defaultBG when unset

		private Vector3 basePosition;
		private Vector3 baseScale;

		void Awake() {
			if (_instance != null && _instance != this) {
				Destroy(this);
				return;
			}
			_instance = this;
			basePosition = background.transform.localPosition;
			baseScale = background.transform.localScale;
			ReleaseBG();
		}

		public void ShowDefaultBG(bool spotlight) {
			Show(spotlight && spotlightBG != null ? spotlightBG : defaultBG, Vector3.zero, 1f);
		}

		public void ShowBG(Sprite bg, Vector3 offset, float scale) {
			Show(bg, offset, scale);
		}

		public void ReleaseBG() {
			background.sprite = null;
			background.enabled = false;
		}

		private void Show(Sprite sprite, Vector3 offset, float scale) {
			background.sprite = sprite;
			background.transform.localPosition = basePosition + offset;
			background.transform.localScale = baseScale * scale;
			background.enabled = sprite != null;
		}
	}
}
