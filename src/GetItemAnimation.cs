using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SELVARIA;
using SELVARIA.UI;

/// <summary>
/// One pooled 'you got an item' pop-up of ItemPopupEffectManager: shows the icon, flies it to the
/// target icon, then deactivates its GameObject, which is how the manager sees it is free again.
/// </summary>
public class GetItemAnimation : MonoBehaviour {
	public InventoryIcon invIcon;		// set by ItemPopupEffectManager; target when none is given
	public Image icon;					// the image that flies
	public float showTime = 1.0f;		// seconds the icon stays where it appears
	public float flyTime = 0.5f;		// seconds to reach the target
	public float endScale = 0.3f;		// icon scale on arrival

	private Vector3 startLocalPosition;
	private Vector3 startScale;

	void Awake() {
		startLocalPosition = icon.transform.localPosition;
		startScale = icon.transform.localScale;
	}

	public void Play(Sprite sprite, InventoryIcon target, LibraryItemType type) {
		icon.sprite = sprite;
		icon.enabled = sprite != null;
		StartAnim(target != null ? target : invIcon);
	}

	/// <summary>
	/// The pop-up without an icon (a partial achievement, whose alert shows the progress).
	/// </summary>
	public void PlayEmpty() {
		icon.sprite = null;
		icon.enabled = false;
		StartAnim(null);
	}

	private void StartAnim(InventoryIcon target) {
		StopAllCoroutines();
		icon.transform.localPosition = startLocalPosition;
		icon.transform.localScale = startScale;
		StartCoroutine(Anim(target));
	}

	private IEnumerator Anim(InventoryIcon target) {
		yield return new WaitForSeconds(showTime);
		if (target != null && icon.enabled) {
			Vector3 from = icon.transform.position;
			float t = 0f;
			while (t < 1f) {
				t = flyTime > 0 ? Mathf.Min(1f, t + Time.deltaTime / flyTime) : 1f;
				icon.transform.position = Vector3.Lerp(from, target.transform.position, t);
				icon.transform.localScale = startScale * Mathf.Lerp(1f, endScale, t);
				yield return null;
			}
		}
		gameObject.SetActive(false);
	}
}
