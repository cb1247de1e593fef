/*
 * Opens the configured link and destroys the alert parent, or opens a market URI built from the
 * bundle identifier.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour {
	public GameObject alertParent;
	public string url;
	
	public void Open () {
		Application.OpenURL (url);
		Destroy (alertParent);
	}

	public void OpenAppStore ()
	{
		Application.OpenURL("market://details?q=pname:" + Application.bundleIdentifier);
	}
}
