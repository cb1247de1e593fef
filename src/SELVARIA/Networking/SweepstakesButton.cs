/*
 * Shows the sweepstakes button in one of four looks: invisible, disabled, plain enabled, or shiny
 * with its Animator on. SetButtonVisibility picks the look from a player state, the stored seen
 * and pressed flags, and the server's plays count. Awake fills the state from local storage and
 * hides the button. Start and each resume run PromotionCheck, which chains the promotion,
 * registration and plays checks, and each step ends in a visibility update. Events from
 * SweepstakesBehavior, GameManager and MessageDisplayManager change these fields and redraw; until
 * the button has been explained it stays invisible whatever the state.
 */
using UnityEngine;
using UnityEngine.UI;

using SELVARIA.UI;
using System;

namespace SELVARIA.Networking {

  public class SweepstakesButton : MonoBehaviour {

    [SerializeField]
    private Sprite disabledButton;

    [SerializeField]
    private Sprite enabledButton;

    private Image image;
    private Button button;
    private Animator animator;

    /// <summary>
    /// Set locally by SyncPlayerState, then overwritten by server replies and events.
    /// </summary>
    private SweepstakesPlayerState playerState;
    private bool playerHasPressed;
    /// <summary>
    /// Stays false until PlaysAvailableCheck answers, so a registered player would see a disabled
    /// button until then.
    /// </summary>
    private bool playsAvailable;
    private bool buttonHasBeenExplained;
    private bool tooltipIsOn;
    private DateTime lastPlayed;

    void Awake () {
      // The face Image is the first child, while the Button and Animator sit on this object; all
      // three must exist because the look methods use them without checks.
      image = transform.GetChild(0).GetComponent<Image>();
      button = GetComponent<Button>();
      animator = GetComponent<Animator>();

      // The state comes from local data first, so it has a value before the async checks return.
      SyncPlayerState();
      playerHasPressed = SweepstakesBehavior.GetHasPressed();

      // Stays hidden until PromotionCheck or an event calls SetButtonVisibility.
      InvisibleButton();
    }

    void Start () {
      // Outside the window or without a network object this does nothing, and the button stays
      // hidden.
      PromotionCheck();
      // Subscribed here once the manager exists, and again in OnEnable after a disable; removing
      // first keeps one subscription when OnEnable already added it.
      MessageDisplayManager.Instance.onMessageDisplayed -= HandleOnMessageDisplayed;
      MessageDisplayManager.Instance.onMessageDisplayed += HandleOnMessageDisplayed;
    }

    void OnEnable () {
      // Paired with the removals in OnDisable, so a disabled button reacts to no event.
      SweepstakesBehavior.onWebviewLoaded += SweepstakesBehavior_OnWebviewLoaded;
      SweepstakesBehavior.onRegistration += SweepstakesBehavior_OnRegistration;
      SweepstakesBehavior.onPressedStateChanged += SweepstakesBehavior_OnPressedStateChanged;
      SweepstakesBehavior.onPlayed += SweepstakesBehavior_OnPlayed;
      GameManager.onStateChanged += GameManager_OnStateChanged;
      GameManager.onRoomTransition += GameManager_OnRoomTransition;
      if (MessageDisplayManager.Instance != null)
        MessageDisplayManager.Instance.onMessageDisplayed += HandleOnMessageDisplayed;
    }

    void OnDisable () {
      SweepstakesBehavior.onWebviewLoaded -= SweepstakesBehavior_OnWebviewLoaded;
      SweepstakesBehavior.onRegistration -= SweepstakesBehavior_OnRegistration;
      SweepstakesBehavior.onPressedStateChanged -= SweepstakesBehavior_OnPressedStateChanged;
      SweepstakesBehavior.onPlayed -= SweepstakesBehavior_OnPlayed;
      GameManager.onStateChanged -= GameManager_OnStateChanged;
      GameManager.onRoomTransition -= GameManager_OnRoomTransition;
      MessageDisplayManager.Instance.onMessageDisplayed -= HandleOnMessageDisplayed;
    }

    /// <summary>
    /// Uses local data only. Outside the promotion window the state is NotActive; otherwise the
    /// stored registered flag picks Registered or NotRegistered. The seen flag is read first either
    /// way.
    /// </summary>
    private void SyncPlayerState () {
      buttonHasBeenExplained = SweepstakesBehavior.GetHasSeen();

      if (!SweepstakesBehavior.IsWithinPromotionWindow()) {
        playerState = SweepstakesPlayerState.NotActive;
        return;
      }

      if (SweepstakesBehavior.GetHasRegistered()) {
        playerState = SweepstakesPlayerState.Registered;
        return;
      }

      playerState = SweepstakesPlayerState.NotRegistered;
    }

    /// <summary>
    /// For example, a seen button that is Registered with playsAvailable false gets DisabledButton.
    /// NotRegistered shows the enabled or shiny look whatever the plays count.
    /// </summary>
    private void SetButtonVisibility () {
      Logger.Log("[SweepstakesButton] Button visibility: state {0}; plays available {1}; has been demonstrated: {2}", playerState, playsAvailable, buttonHasBeenExplained);

      if (!buttonHasBeenExplained) {
        InvisibleButton();
        return;
      }

      switch (playerState) {
        case SweepstakesPlayerState.NotActive:
          InvisibleButton();
          break;
        case SweepstakesPlayerState.NotRegistered:
          EnabledOrShinyButton();
          break;
        case SweepstakesPlayerState.Registered:
          if (playsAvailable)
            EnabledOrShinyButton();
          else
            DisabledButton();
          break;
      }
    }

    void OnApplicationPause (bool isPaused) {
      if (!isPaused) {
        // The window may have ended while paused, and PromotionCheck asks nothing outside it.
        if (!SweepstakesBehavior.IsWithinPromotionWindow()) {
          playerState = SweepstakesPlayerState.NotActive;
          InvisibleButton();
        }
        // Asks the server again on every resume, so a promotion or registration change made while
        // away is picked up.
        PromotionCheck();
      }
    }

    #region Game Manager
    private void GameManager_OnStateChanged () {

      // Entering AR counts as the explanation and shows the button in AR too, before the Room-only
      // rule below.
      if (GameManager.state == GameState.AR) {
        SweepstakesBehavior.SetHasSeen();
        buttonHasBeenExplained = true;
        SetButtonVisibility();
        return;
      }

      // Don't show the button in this state
      if (GameManager.state != GameState.Room) {
        InvisibleButton();
        return;
      }

      // If the player got the trigger, mark the sweeps as seen.
      if (PlayerManager.currentCase > 0 && !buttonHasBeenExplained) {
        SweepstakesBehavior.SetHasSeen();
        buttonHasBeenExplained = true;
      }

      SetButtonVisibility();
    }
    #endregion

    #region Behavior
    /// <summary>
    /// Raised when the webview loads a registration page or closes. A true reply needs nothing
    /// here, because the first SetHasRegistered raises onRegistration. A false reply sets
    /// NotRegistered without redrawing, so the look changes at the next SetButtonVisibility.
    /// </summary>
    private void SweepstakesBehavior_OnWebviewLoaded () {
      SweepstakesBehavior.RegistrationCheck(delegate(bool isRegistered) {
        if (isRegistered) {
          Logger.Log("[SweepstakesButton] Player is registered.");
          return;
        }

        Logger.Log("[SweepstakesButton] Player is not registered.");
        playerState = SweepstakesPlayerState.NotRegistered;
      });
    }

    /// <summary>
    /// Clearing pressed makes the button shiny again after registration. Its event redraws once
    /// with the old playsAvailable, and the button redraws again when PlaysAvailableCheck answers.
    /// </summary>
    private void SweepstakesBehavior_OnRegistration () {
      playerState = SweepstakesPlayerState.Registered;
      SweepstakesBehavior.UnsetHasPressed();
      PlayerIsRegistered();
    }

    private void SweepstakesBehavior_OnPressedStateChanged (bool isPressed) {
      playerHasPressed = isPressed;
      SetButtonVisibility();
    }

    /// <summary>
    /// Assumes the play used the last one instead of asking the server; the next PromotionCheck or
    /// plays check replaces this value.
    /// </summary>
    private void SweepstakesBehavior_OnPlayed () {
      playsAvailable = false;
      SetButtonVisibility();
    }
    #endregion

    #region Message Display Manager
    void HandleOnMessageDisplayed (MessagePacket pkt) {
      // Trigger the sweepstakes after the tip
      if (pkt.msg.id == "tut_d9") {
        Logger.Log("[SweepstakesButton] Trigger message invoked: {0}", pkt.msg.id);

        // Either the held state or the clock can rule the promotion out, and then the tutorial
        // moves to tut_d10 instead of the sweepstakes message.
        if (playerState == SweepstakesPlayerState.NotActive || !SweepstakesBehavior.IsWithinPromotionWindow()) {
          MessageManager.InvokeMessage("tut_d10", false);
          return;
        }

        SweepstakesBehavior.SetHasSeen();
        buttonHasBeenExplained = true;
        SetButtonVisibility();
        MessageManager.InvokeMessage("tut_sweeps", false);
      }
    }
    #endregion

    private void GameManager_OnRoomTransition (string itemName) {
      // First room load, unsub once
      if (PlayerManager.currentCase > 0) {
        GameManager.onRoomTransition -= GameManager_OnRoomTransition;
      }

      // Redraws on each transition until the player reaches a case.
      SetButtonVisibility();
    }

    /// <summary>
    /// A promotion request that fails or returns no result never calls back, so the state stays as
    /// Awake or an earlier event left it. A false registration reply only redraws with the state
    /// already held.
    /// </summary>
    private void PromotionCheck () {

      if (SweepstakesBehavior.IsWithinPromotionWindow() && ApplicationManager.Instance.Network != null) {
        SweepstakesBehavior.PromotionCheck(delegate(bool isActive) {
          if (isActive) {

            Logger.Log("[SweepstakesButton] Promotion is active. Checking player registration...");
            SweepstakesBehavior.RegistrationCheck(delegate(bool isRegistered) {

              if (isRegistered) {
                playerState = SweepstakesPlayerState.Registered;
                PlayerIsRegistered();
                return;
              }

              SetButtonVisibility();
            });
            return;
          }

          playerState = SweepstakesPlayerState.NotActive;
          InvisibleButton();
        });
      }
    }

    /// <summary>
    /// Stores the server's answer and redraws; an error leaves playsAvailable unchanged.
    /// </summary>
    private void PlayerIsRegistered () {
      SweepstakesBehavior.PlaysAvailableCheck(delegate(bool hasPlaysAvailable) {
        playsAvailable = hasPlaysAvailable;
        SetButtonVisibility();
      });
    }

    private void EnabledOrShinyButton () {
      // The button is shiny until the first press. The pressed flag is stored, so the plain look
      // survives restarts until registration or a play clears it.
      if (playerHasPressed) {
        EnabledButton();
        return;
      }

      ShinyButton();
    }

    private void EnabledButton () {
      Logger.Log("[SweepstakesButton] Enabling button.");
      image.enabled = true;
      image.sprite = enabledButton;
      button.interactable = true;
      animator.enabled = false;
    }

    /// <summary>
    /// Same as EnabledButton except the Animator is turned on.
    /// </summary>
    private void ShinyButton () {
      Logger.Log("[SweepstakesButton] Enabling shiny button.");
      image.enabled = true;
      image.sprite = enabledButton;
      button.interactable = true;
      animator.enabled = true;
    }

    private void DisabledButton () {
      Logger.Log("[SweepstakesButton] Disabling button.");
      image.enabled = true;
      image.sprite = disabledButton;
      button.interactable = false;
      animator.enabled = false;
    }

    /// <summary>
    /// Leaves the sprite and Animator as they were, so the next look method must set them.
    /// </summary>
    private void InvisibleButton () {
      image.enabled = false;
      button.interactable = false;
    }

    /// <summary>
    /// The first press stores the pressed flag, and its event switches the shiny look to plain
    /// before the alert opens. In the NotActive state both checks below fail, so nothing else
    /// happens.
    /// </summary>
    public void ButtonPressed () {

      // Kill the tooltip
      if (tooltipIsOn) {
        GameManager.SendNotification("tooltip", "clear", "sweepstakes");
        tooltipIsOn = false;
      }

      if (!playerHasPressed) {
        SweepstakesBehavior.SetHasPressed();
      }

      if (playerState == SweepstakesPlayerState.Registered) {
        SweepstakesBehavior.TryInstantWinAlert();
        return;
      }

      if (playerState == SweepstakesPlayerState.NotRegistered) {
        SweepstakesBehavior.RegistrationAlert();
      }
    }
  }
}
