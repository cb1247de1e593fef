/*
 * Shows a webview of the URL in args[0], fitted to its RectTransform. Close shuts the webview
 * before the base alert closes.
 */
using UnityEngine;

namespace SELVARIA.UI {

  public class WebviewAlert : GenericAlert {

    [SerializeField]
    private Webview webview;

    public override void Load () {
      if (args.Count == 0) {
        return;
      }

      // Naively assume that the parent box is anchored 1:1
      var rect = webview.gameObject.GetComponent<RectTransform>();
      webview.windowSize = new Vector2(rect.rect.width, rect.rect.height);
      webview.centerOffset = rect.localPosition;

      webview.url = (string)args[0];
      webview.Display();
    }

    public override void Close () {
      webview.Close();
      base.Close();
    }
  }
}
