/*
 * Keeps the sweepstakes client state and server calls in static members, with a small instance
 * side for the play alert. The seen, registered and pressed flags are stored through DataService
 * as strings, and any non-empty value means set. Setting registered or pressed raises a static
 * delegate that SweepstakesButton listens to. The three checks post form requests and report
 * through an optional bool callback. PlayAlert runs on an alert instance: it posts the play
 * request, shows a win or lose alert and destroys that alert.
 */
using UnityEngine;

using SELVARIA.DB;
using SELVARIA.UI;
using SimpleJSON;
using System;
using System.Collections.Generic;

namespace SELVARIA.Networking {

  public class SweepstakesBehavior : MonoBehaviour {

    /// <summary>
    /// Static events outlive any instance, so each subscriber must remove its handler when
    /// disabled; SweepstakesWebviewAlert raises onWebviewLoaded, and the setters and PlayAlert
    /// below raise the others.
    /// </summary>
    public static OnWebviewLoaded onWebviewLoaded;
    public static OnRegistration onRegistration;
    public static OnPressedStateChanged onPressedStateChanged;
    public static OnPlayed onPlayed;

    public static readonly string registrationUrl = "https://sweeps.example/game/app_reg/";
    public static readonly string rulesUrl = "https://sweeps.example/game/rules.html";
    private static readonly string baseApiUrl = "https://sweeps.example/v1/game";

    /// <summary>
    /// UnsetHasPressed clears a flag by storing an empty string, which the getters read the same as
    /// a missing key.
    /// </summary>
    private static string registrationKey = "sweepstakes_registration";
    private static string hasSeenKey = "has_seen_sweepstakes";
    private static string lastPressedKey = "last_pressed_sweepstakes";
    private static string hasPressedKey = "has_pressed_sweepstakes";

    /// <summary>
    /// CloseWebview dismisses by the same name that RegistrationAlert displays under.
    /// </summary>
    private static string webviewAlert = "SweepstakesWebviewAlert";
    private static string tryAlert = "SweepstakesTryAlert";
    private static string winAlert = "SweepstakesWinAlert";
    private static string loseAlert = "SweepstakesLoseAlert";
    private static string errorAlert = "ErrorAlert";

    /// <summary>
    /// Parsed once when the type initializes; IsWithinPromotionWindow compares the clock against
    /// it.
    /// </summary>
    public static readonly DateTime endDate = DateTime.Parse("2017-06-01T12:00:00Z");

    public delegate void OnWebviewLoaded();
    public delegate void OnRegistration();
    public delegate void OnPressedStateChanged(bool isPressed);
    public delegate void OnPlayed();

    /// <summary>
    /// Destroys the whole alert GameObject; PlayAlert and its error paths end here.
    /// </summary>
    public void Close () {
      Destroy(gameObject);
    }

    public void OpenRulesUrl () {
      Application.OpenURL(rulesUrl);
    }

    public void OpenRulesAlert () {
      // The URL travels as args[0], which WebviewAlert.Load reads.
      AlertManager.Instance.DisplayAlert("WebviewAlert", null, null, new List<object>() { rulesUrl });
    }

    public static string GetFullRegistrationUrl () {
      // Adds the player's id as the appid query parameter: userId 42 gives registrationUrl
      // followed by "?appid=42".
      return string.Format("{0}?appid={1}", registrationUrl, ApplicationManager.Instance.userId);
    }

    public static void RegistrationAlert () {
      // SweepstakesWebviewAlert raises onWebviewLoaded for pages whose URL contains
      // registrationUrl, which this URL still does with its appid suffix.
      AlertManager.Instance.DisplayAlert(webviewAlert, null, null, new List<object>() { GetFullRegistrationUrl() });
    }

    public static void CloseWebview () {
      AlertManager.Instance.DismissAlert(webviewAlert);
    }

    public static void TryInstantWinAlert () {
      AlertManager.Instance.DisplayAlert(tryAlert);
    }

    public static bool GetHasSeen () {
      // Null and empty both mean never seen; any stored text counts as seen.
      string hasSeen = DataService.GetKeyVal(hasSeenKey);
      if (!string.IsNullOrEmpty(hasSeen))
        return true;
      return false;
    }

    public static void SetHasSeen () {
      DataService.SetKeyVal(hasSeenKey, "true");
    }

    public static bool GetHasRegistered () {
      string hasRegistered = DataService.GetKeyVal(registrationKey);
      if (!string.IsNullOrEmpty(hasRegistered))
        return true;
      return false;
    }

    public static void SetHasRegistered () {
      DataService.SetKeyVal(registrationKey, "true");
      // The flag is stored before listeners run, so a handler that calls GetHasRegistered already
      // sees true.
      if (onRegistration != null) onRegistration();
    }

    public static DateTime? GetLastPressed () {
      // Returns null when nothing was recorded; otherwise Parse reads back the text that
      // SetLastPressed wrote with ToString.
      string lastPressed = DataService.GetKeyVal(lastPressedKey);
      if (string.IsNullOrEmpty(lastPressed))
        return null;
      return DateTime.Parse(lastPressed);
    }

    public static void SetLastPressed () {
      DataService.SetKeyVal(lastPressedKey, DateTime.UtcNow.ToString());
    }

    public static bool IsWithinPromotionWindow () {
      // True only strictly before endDate; no server call is made.
      DateTime now = DateTime.Now;
      return now < endDate;
    }

    public static bool GetHasPressed () {
      string hasPressed = DataService.GetKeyVal(hasPressedKey);
      if (!string.IsNullOrEmpty(hasPressed))
        return true;
      return false;
    }

    public static void SetHasPressed () {
      DataService.SetKeyVal(hasPressedKey, "true");
      // Listeners run after the store, in the same order as in SetHasRegistered.
      if (onPressedStateChanged != null) onPressedStateChanged(true);
    }

    public static void UnsetHasPressed () {
      DataService.SetKeyVal(hasPressedKey, string.Empty);
      if (onPressedStateChanged != null) onPressedStateChanged(false);
    }

    /// <summary>
    /// Posts an empty JSON object. A result.promo_active above zero reports true and any other
    /// value reports false, so 0 gives false. A missing result or a network error is only logged,
    /// and isActive is then never called.
    /// </summary>
    public static void PromotionCheck (Action<bool> isActive = null) {
      JSONRequest request = ApplicationManager.Instance.Network.PostRequest<JSONRequest>(string.Format("{0}/promo_active", baseApiUrl), "{}",
        (AbstractRequest r) => {

          JSONNode result = ((JSONRequest)r).data["result"];
          if (result == null) {
            UnexpectedResponseErrorlog(((JSONRequest)r).data);
            return;
          }

          if (result["promo_active"].AsInt > 0) {
            if (isActive != null) isActive(true);
            return;
          }

          if (isActive != null) isActive(false);
        },
        NetworkErrorLog,
        null
      );

      // Headers are added before Start sends the request, as at the end of every request here.
      request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
      request.Start();
    }

    /// <summary>
    /// Uses the same endpoint as PlaysAvailableCheck but reads it differently: any plays_available
    /// of zero or more counts as registered, so 0 plays left still reports true. A negative value
    /// or a missing result is only logged and gets no callback. A network failure reports false,
    /// while the other checks only log.
    /// </summary>
    public static void RegistrationCheck (Action<bool> isRegistered = null) {
      JSONRequest request = ApplicationManager.Instance.Network.PostRequest<JSONRequest>(string.Format("{0}/can_play_iw", baseApiUrl), string.Format("appid={0}", ApplicationManager.Instance.userId),
        (AbstractRequest r) => {

          JSONNode result = ((JSONRequest)r).data["result"];
          if (result == null) {
            Logger.LogNetError("[SweepstakesBehavior] Unexpected response: {0}", ((JSONRequest)r).data);
            return;
          }

          if (result["plays_available"].AsInt >= 0) {
            // SetHasRegistered runs only while the stored flag is unset, so onRegistration fires
            // just once until storage is cleared.
            if (!GetHasRegistered())
              SetHasRegistered();
            if (isRegistered != null) isRegistered(true);
            return;
          }

          UnexpectedResponseErrorlog(((JSONRequest)r).data);
        },
        (string message) => {
          if (isRegistered != null) isRegistered(false);
        },
        null
      );

      request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
      request.Start();
    }

    /// <summary>
    /// Only a positive plays_available counts: 1 gives true, while 0 or a negative number gives
    /// false. A missing result or a network error is only logged and leaves playsAvailable
    /// uncalled.
    /// </summary>
    public static void PlaysAvailableCheck (Action<bool> playsAvailable = null) {
      JSONRequest request = ApplicationManager.Instance.Network.PostRequest<JSONRequest>(string.Format("{0}/can_play_iw", baseApiUrl), string.Format("appid={0}", ApplicationManager.Instance.userId),
        (AbstractRequest r) => {

          JSONNode result = ((JSONRequest)r).data["result"];
          if (result == null) {
            UnexpectedResponseErrorlog(((JSONRequest)r).data);
            return;
          }

          if (result["plays_available"].AsInt > 0) {
            if (playsAvailable != null) playsAvailable(true);
            return;
          }

          if (playsAvailable != null) playsAvailable(false);
        },
        NetworkErrorLog,
        null
      );

      request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
      request.Start();
    }

    /// <summary>
    /// Swaps the try panel for the checking panel while it waits. On success it clears the pressed
    /// flag, raises onPlayed, shows the win or lose alert and closes this alert. A missing result
    /// or a network failure shows ErrorAlert and also closes it, so the alert closes whichever
    /// callback runs.
    /// </summary>
    public void PlayAlert () {
      transform.FindChild("Panel/TryContent").gameObject.SetActive(false);
      transform.FindChild("Panel/CheckingContent").gameObject.SetActive(true);

      JSONRequest request = ApplicationManager.Instance.Network.PostRequest<JSONRequest>(string.Format("{0}/play_iw", baseApiUrl), string.Format("appid={0}", ApplicationManager.Instance.userId),
        (AbstractRequest r) => {

          JSONNode result = ((JSONRequest)r).data["result"];
          if (result == null) {
            UnexpectedResponseErrorAlert(((JSONRequest)r).data);
            return;
          }

          // UnsetHasPressed runs before onPlayed, so SweepstakesButton first clears its pressed
          // look and then marks that no plays are left.
          UnsetHasPressed();
          if (onPlayed != null) onPlayed();

          // result.game.winner above zero picks the win alert; 0 picks lose.
          if (result["game"]["winner"].AsInt > 0)
            AlertManager.Instance.DisplayAlert(winAlert);
          else
            AlertManager.Instance.DisplayAlert(loseAlert);

          Close();
        },
        NetworkErrorAlert,
        null
      );

      request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

      // Logged and tracked before Start sends the play request.
      Logger.LogCore("SWEEPSTAKES: Playing...");
      ApplicationManager.Instance.Analytics.TrackPageView("sweepstakes", "instantwin", null, null);
      request.Start();
    }

    private void ErrorAlert (string title, string message) {
      // The title and message become the ErrorAlert's two string arguments.
      AlertManager.Instance.DisplayAlert(errorAlert, new List<string>() { title, message });
    }

    /// <summary>
    /// These instance error handlers also close the alert; the static checks use the log-only
    /// variants below because they have no alert to close.
    /// </summary>
    private void NetworkErrorAlert (string message) {
      ErrorAlert("NETWORK ERROR", "Maybe you don't have internet right now?");
      NetworkErrorLog(message);
      Close();
    }

    private void UnexpectedResponseErrorAlert (JSONNode data) {
      ErrorAlert("SWEEPSTAKES ERROR", "Something strange happened. Try again later.");
      UnexpectedResponseErrorlog(data);
      Close();
    }

    private static void NetworkErrorLog (string message) {
      Logger.LogNetError("[SweepstakesBehavior] Network error: {0}", message);
    }

    private static void UnexpectedResponseErrorlog (JSONNode data) {
      Logger.LogNetError("[SweepstakesBehavior] Unexpected response: {0}", data);
    }
  }
}
