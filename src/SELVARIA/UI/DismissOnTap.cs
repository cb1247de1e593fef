/*
 * Hooks the object's Button, while enabled, to dismiss an alert on click. The alert is named by
 * alertNameOverride or, when that is empty, by the parent GameObject's name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI {

  public class DismissOnTap : MonoBehaviour {

    private Button button;

    public string alertNameOverride = string.Empty;

    void Awake () {
      button = gameObject.GetComponent<Button>();
    }

    void OnEnable () {
      if (button != null)
        button.onClick.AddListener(Dismiss);
    }

    void OnDisable () {
      if (button != null)
        button.onClick.RemoveListener(Dismiss);
    }

    public void Dismiss () {
      if (alertNameOverride == string.Empty)
        AlertManager.Instance.DismissAlert(transform.parent.name);
      else
        AlertManager.Instance.DismissAlert(alertNameOverride);
    }
  }
}
