using UnityEngine;
using System.Collections;
using SELVARIA;
using SELVARIA.Toolkit;
using SELVARIA.AR;

/// <summary>
/// Associated an ARContentItem with its AR content file, and loads it into the AR content manager
/// </summary>
public class ARContentLoader : MonoBehaviour {

	public int caseId;
	public bool prePool;
	public ARContentItem[] items;

	void Awake () {
		StartCoroutine(WaitStart());
	}

	IEnumerator WaitStart () {
		// The manager may wake after this loader, so registration waits frame by frame for its
		// singleton.
		while (ARContentManager.Instance == null) {
			yield return null;
		}
		foreach (ARContentItem item in items) {
			// Entries without a name or prefab are skipped. caseId is stamped so ClearNonCaseItems
			// can find them.
			if (item != null && !string.IsNullOrEmpty(item.name) && item.prefab != null) {
				item.caseId = caseId;
				ARContentManager.Instance.AddARContentItem(item);
				if (prePool) {
					ContentPool.Instance.PreLoad(item.name, item.prefab);
				}
			}
		}
		// Removes only this component once registration is done; the GameObject stays.
		Destroy(this);
	}
}
