/*
 * Before the room content resets, this sets the "seen_promo" key to true. If the player's item
 * named by the room context has a state below 2, it also takes the fullscreen lock and holds it
 * until the component is disabled.
 */
using SELVARIA;
using SELVARIA.DB;
using SELVARIA.Toolkit;
using UnityEngine;
using Logger = SELVARIA.Logger;

public class ArcherPromoRoom : MonoBehaviour, IPreResetable, IEventHandler, IContextRelated
{
  private bool fading;
  public string roomName;

  public void SetContext(string name)
  {
    roomName = name;
  }

  public string GetContext()
  {
    return roomName;
  }

  public void PreResetContent()
  {
    var item = PlayerManager.GetItem(roomName);

    var seen = DataService.GetKeyVal("seen_promo");
    if (seen != "true")
    {
      DataService.SetKeyVal("seen_promo", "true");
      Logger.Log("Player has not yet seen promo");
    }

    if (item.state < 2)
    {
      fading = true;
      SELVARIA.UI.DrawerController.Instance.FullscreenLock.Acquire(this);
    }
  }

  public EventResponse HandleEvent(GameEventEntry e)
  {
    return false;
  }

  private void OnDisable()
  {
    // This releases only when this instance took the lock in PreResetContent.
    if (fading)
      SELVARIA.UI.DrawerController.Instance.FullscreenLock.Release(this);
  }
}
