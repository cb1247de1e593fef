/*
 * Sets the message popup location on Start and on every reset, and clears it when disabled. A
 * room's popup placement therefore lasts only while this object stays enabled.
 */
using SELVARIA.UI;
using UnityEngine;
using SELVARIA.Toolkit;
using Logger = SELVARIA.Logger;

public class UIConfiguration : MonoBehaviour, IResetable {

    public MessageDisplayManager.PopupLocation messageLocation;

    void Start() {
        ResetContent();
    }

    void OnDisable() {
        OnDeactivated();
    }

    #region IResetable implementation
    public void ResetContent() {
        Logger.LogRoom("{0} requesting popup location {1}", gameObject.name, messageLocation);
        MessageDisplayManager.Instance.SetLocation(messageLocation);
    }
    #endregion

    public void OnDeactivated() {
        Logger.LogRoom("{0} resetting popup location.", gameObject.name);
        MessageDisplayManager.Instance.ClearLocation();
    }
}
