// Stand-in for gree/unity-webview's WebViewObject: a browser view that records the loaded URL, margins, visibility and history for the host's screen and renders nothing; not the plugin's code.
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public delegate void Callback(string msg);

	Callback onLoaded;
	readonly List<string> history = new List<string>();
	int current = -1;

	// Host-visible state.
	public string Url { get { return current < 0 ? null : history[current]; } }
	public int[] Margins { get; private set; } = new int[4];
	public bool Visible { get; private set; }

	public void Init(Callback cb = null, bool transparent = false, string ua = "", Callback err = null, Callback ld = null, bool enableWKWebView = false)
	{
		onLoaded = ld;
	}

	public void LoadURL(string url)
	{
		if (current < history.Count - 1) history.RemoveRange(current + 1, history.Count - current - 1);
		history.Add(url);
		Show(history.Count - 1);
	}

	public void SetMargins(int left, int top, int right, int bottom) { Margins = new[] { left, top, right, bottom }; }
	public void SetVisibility(bool v) { Visible = v; }
	public bool CanGoBack() { return current > 0; }
	public bool CanGoForward() { return current < history.Count - 1; }
	public void GoBack() { if (CanGoBack()) Show(current - 1); }
	public void GoForward() { if (CanGoForward()) Show(current + 1); }

	void Show(int index)
	{
		current = index;
		if (onLoaded != null) onLoaded(history[index]);
	}
}
