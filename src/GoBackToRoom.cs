/*
 * Binds the UI back button to showing parentRoom. ResetContent registers GoToRoom with this
 * component as key, OnDisable removes it, and both Awake and GoToRoom add parentRoom to the
 * player's items when it is missing.
 */
using SELVARIA.Toolkit;
using UnityEngine;
using SELVARIA;
using Logger = SELVARIA.Logger;

/// <summary>
/// This component will reset the parent room, allowing users to return.
/// </summary>
public class GoBackToRoom : MonoBehaviour, IResetable
{
    public string parentRoom;

    private void Awake()
    {
        if (string.IsNullOrEmpty(parentRoom))
        {
            return;
        }

        if (!PlayerManager.HasItem(parentRoom))
        {
            PlayerManager.AddItem(parentRoom);
        }
    }

    public void ResetContent()
    {
        // Without a BackButton instance nothing is registered.
        if (SELVARIA.UI.BackButton.Instance != null)
        {
            SELVARIA.UI.BackButton.Instance.SetAction(this, GoToRoom);
        }
    }

    public void OnDisable()
    {
        if (SELVARIA.UI.BackButton.Instance != null)
        {
            SELVARIA.UI.BackButton.Instance.UnsetAction(this);
        }
    }

    private void GoToRoom()
    {
        // An empty parentRoom only logs; no room is shown.
        if (string.IsNullOrEmpty(parentRoom))
        {
            Logger.LogRoom("Invalid parent room.");
            return;
        }

        if (!PlayerManager.HasItem(parentRoom))
        {
            Logger.LogRoom("Adding parent room as item first: {0}.", parentRoom);
            PlayerManager.AddItem(parentRoom);
        }

        Logger.LogRoom("Going to parent room: {0}", parentRoom);
        RoomManager.Instance.showRoom(parentRoom);
    }
}
