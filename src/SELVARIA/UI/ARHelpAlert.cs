/*
 * A help alert that replaces itself with a technical or target sub-alert; a sub-alert with
 * isParent false reopens ARHelpAlert when backed out.
 */
using UnityEngine;

namespace SELVARIA.UI {

  public class ARHelpAlert : GenericAlert {

    public bool isParent = true;

    public override void BackAction () {
      if (!isParent) {
        AlertManager.Instance.DisplayAlert("ARHelpAlert");
      }
      Close();
    }

    public void TechnicalAlert () {
      AlertManager.Instance.DisplayAlert("ARTechnicalHelpAlert");
      Destroy(gameObject);
    }

    public void TargetAlert () {
      AlertManager.Instance.DisplayAlert("ARTargetHelpAlert");
      Destroy(gameObject);
    }
  }
}
