using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI {
	/// <summary>
	/// Full-screen black image. While BlackScreenLock is held it fades to black and stays there;
	/// once the last holder releases it, it fades back to clear.
	/// </summary>
	public class Fader : MonoBehaviour {

		public enum FadeState {
			Clear = 0,
			Black = 1,
			Black_Fade = 2,		// fading back from black to clear
			FadingToBlack = 3,
		}

		private static Fader _instance;
		public static Fader Instance {
			get {
				return _instance;
			}
		}

		public Image image;				// full-screen black image
		public float fadeTime = 0.5f;	// seconds for a whole fade either way

		public FirstInLastOutLock BlackScreenLock = new FirstInLastOutLock("BlackScreenLock");

		public FadeState state { get; private set; }

		private float alpha;

		void Awake() {
			if (_instance != null && _instance != this) {
				Destroy(this);
				return;
			}
			_instance = this;
			state = FadeState.Clear;
			Apply();
		}

		/// <summary>
		/// Black_Fade lasts at least one frame: Clear is set only in the frame after the alpha
		/// reached zero, so a caller that waits for Black_Fade after releasing always sees it.
		/// </summary>
		void Update() {
			float step = fadeTime > 0 ? Time.deltaTime / fadeTime : 1f;
			if (BlackScreenLock.Locked) {
				alpha = Mathf.Min(1f, alpha + step);
				state = alpha >= 1f ? FadeState.Black : FadeState.FadingToBlack;
			} else if (state != FadeState.Clear) {
				if (alpha <= 0f) {
					state = FadeState.Clear;
				} else {
					alpha = Mathf.Max(0f, alpha - step);
					state = FadeState.Black_Fade;
				}
			}
			Apply();
		}

		private void Apply() {
			if (image == null) {
				return;
			}
			Color c = image.color;
			c.a = alpha;
			image.color = c;
			// A clear fader must not catch taps meant for what is under it.
			image.enabled = alpha > 0f;
		}
	}
}
