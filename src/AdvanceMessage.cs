/*
 * When this object's collider is clicked or tapped, tells the message display to advance.
 */
using UnityEngine;

using SELVARIA;
using SELVARIA.UI;
using Logger = SELVARIA.Logger;

public class AdvanceMessage : MonoBehaviour {
    void OnMouseDown() {
        Logger.Log("User tapped to advance messages.");
        MessageDisplayManager.Instance.OnTapped();
    }
}
