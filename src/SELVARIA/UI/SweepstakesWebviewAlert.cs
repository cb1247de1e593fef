/*
 * Shows a webview fitted to its RectTransform and loading the URL from args[0], which
 * RegistrationAlert supplies. When a page under the registration URL loads, or the alert closes,
 * it raises onWebviewLoaded, so SweepstakesButton asks the server again about registration.
 */
using SELVARIA.Networking;
using UnityEngine;

namespace SELVARIA.UI {

  public class SweepstakesWebviewAlert : AlertItem {

    [SerializeField]
    private Webview webview;

    public override void Load () {
      // With no URL argument nothing is set up and the webview is never displayed.
      if (args.Count == 0) {
        return;
      }

      // Naively assume that the parent box is anchored 1:1
      var rect = webview.gameObject.GetComponent<RectTransform>();
      webview.windowSize = new Vector2(rect.rect.width, rect.rect.height);
      webview.centerOffset = rect.localPosition;

      webview.onError = delegate(string error) {
        AlertManager.Instance.DisplayAlert("ErrorAlert", new System.Collections.Generic.List<string>() { "NETWORK ERROR", "Couldn't display page. Please try again later." });
      };

      webview.onLoad = delegate(string loadedUrl) {
        // Contains also matches registration pages that carry a query string or a deeper path.
        if (loadedUrl.Contains(SweepstakesBehavior.registrationUrl))
          CheckRegistration();
      };

      webview.url = (string)args[0];
      webview.Display();
    }

    public void CheckRegistration () {
      if (SweepstakesBehavior.onWebviewLoaded != null)
        SweepstakesBehavior.onWebviewLoaded();

    }

    public void CloseWebview () {
      CheckRegistration();
      webview.Close();
      Destroy(gameObject);
    }
  }
}
