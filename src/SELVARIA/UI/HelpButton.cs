/*
 * A single help button that, while the game is in AR, binds its callback to show ARHelpAlert and
 * unbinds when it leaves AR. A second instance destroys only its own component, not its
 * GameObject, and skips Init.
 */
using UnityEngine;

namespace SELVARIA.UI {

  public class HelpButton : RegisterCallbackButton {

    private static HelpButton _instance = null;
    public static HelpButton Instance {
      get { return _instance; }
    }

    void Awake () {
      if (_instance != null && _instance != this) {
        Destroy(this);
      } else {
        _instance = this;
        Init();
      }
    }

    void OnEnable () {
      GameManager.onStateChanged += StateHelp;
      GameManager.onStateTransition += UnSetStateHelp;
    }

    void OnDisable () {
      GameManager.onStateChanged -= StateHelp;
      GameManager.onStateTransition -= UnSetStateHelp;
    }

    private void StateHelp () {
      if (GameManager.state == GameState.AR)
        SetAction(this, ShowARHelp);
    }

    /// <summary>
    /// Checking prevState means only a transition out of AR clears the action.
    /// </summary>
    private void UnSetStateHelp () {
      if (GameManager.prevState == GameState.AR)
        UnsetAction(this);
    }

    private void ShowARHelp () {
      AlertManager.Instance.DisplayAlert("ARHelpAlert");
      Logger.LogUI("[HelpButton] Displaying alert: {0}", "ARHelpAlert");
    }
  }
}
