using System.Collections;
using System.Collections.Generic;
using SELVARIA;
using SELVARIA.Core;
using SELVARIA.DB;
using SELVARIA.Toolkit;
using SELVARIA.UI;
using UnityEngine;
using Logger = SELVARIA.Logger;

/// <summary>
/// Guide that runs the tutorial: a tap or a room entry shows the current tutorial step while the
/// archer_nexus item's state is 0, and random talk once it is 1 or more.
/// </summary>
public class Archer_Nexus : GameEventDispatcher, IRoomEnter, IPreResetable, IResetable, IEventHandler
{
  private const string itemName = "archer_nexus";
  private PlayerDatum playerItem;
  public string msgHelp = "tut_d4";

  /// <summary>
  ///   Remothe tutorial messaging and allow for playthrough of the experience from the beguinning.
  /// </summary>
  public static void RestartTutorial()
  {
    // Re-adds the interior establishing shot at state 0 so the intro plays again from the start.
    PlayerManager.AddItem("intro_int_est", 0);
    if (PlayerManager.HasItem("promo_rocksglass")) PlayerManager.RemoveItem("promo_rocksglass");
    if (PlayerManager.HasItem("promo_whiskey")) PlayerManager.RemoveItem("promo_whiskey");
    // Resetting archer_nexus to state 0 puts taps and room entry back into tutorial mode.
    PlayerManager.AddItem(itemName, 0);
    PlayerManager.SetStartedCase(0, false);

    // Removed before being added again so the exterior shot comes back at state 0 whatever state
    // it had.
    if (PlayerManager.HasItem("intro_ext_est")) PlayerManager.RemoveItem("intro_ext_est");
    PlayerManager.AddItem("intro_ext_est", 0);
    // Marks the exterior shot as the most recent item so the replay begins there.
    PlayerManager.SetLastItem("intro_ext_est");
  }

  /// <summary>
  ///   Skip over the established shots cutscenes.
  /// </summary>
  public static void SkipEstablishingShots()
  {
    PlayerManager.SetStartedCase(0, true);
    if (PlayerManager.HasItem("intro_ext_est")) PlayerManager.RemoveItem("intro_ext_est");
    if (PlayerManager.HasItem("intro_int_est")) PlayerManager.RemoveItem("intro_int_est");
    if (PlayerManager.HasItem("promo_ar_room")) PlayerManager.RemoveItem("promo_ar_room");
    // Added only when missing, so an archer_nexus item that is already finished keeps its state.
    if (!PlayerManager.HasItem(itemName)) AddTutorialItem(itemName);
  }

  /// <summary>
  ///   Skip over the tutorial dialog by granting the player items as if they
  ///   have completed the tutorial and then adding it as the most recently
  ///   interacted with item so that it's still in their portfolio.
  /// </summary>
  public static void SkipTutorial()
  {
    Logger.LogPlayer("Skipping tutorial by giving player items as if they completed the tutorial.");

    PlayerManager.SetStartedCase(0, true);
    // This also clears the intro items, which SkipTutorial does not handle itself.
    SkipEstablishingShots();

    // The glass is granted at state 2; ShowHelp treats any state other than 0 as past the
    // find-the-glass step.
    if (!PlayerManager.HasItem("promo_rocksglass")) AddTutorialItem("promo_rocksglass", 2);
    if (!PlayerManager.HasItem("promo_whiskey")) AddTutorialItem("promo_whiskey");
    if (!PlayerManager.HasItem("briefcase")) AddTutorialItem("briefcase");
    // Raises the item to state 1 when it is missing or still at 0, which ends tutorial mode in
    // OnTapped and ShowHelp.
    if (!PlayerManager.HasItem(itemName) || PlayerManager.GetItem(itemName).state < 1)
      AddTutorialItem(itemName, 1);
    // Makes archer_nexus the most recent item so it stays in the portfolio.
    PlayerManager.SetLastItem(itemName);
  }

  /// <summary>
  ///   Grant the player a specific item.
  /// </summary>
  /// <param name="itemName">The name of the item to grant to the player.</param>
  /// <param name="state"></param>
  public static void AddTutorialItem(string itemName, int state = 0)
  {
    var item = new PlayerDatum(itemName, state, 0);
    PlayerManager.AddItem(item, true);
  }

  /// <summary>
  ///   Check for the presence of several items before showing the tutorial dialog.
  /// </summary>
  public void PreResetContent()
  {
    // Makes sure the item exists before it is cached; OnRoomEnter, OnTapped and ShowHelp read
    // playerItem without a null check.
    if (!PlayerManager.HasItem(itemName)) PlayerManager.AddItem(itemName, 0, true);
    playerItem = PlayerManager.GetItem(itemName);

    if (!PlayerManager.HasItem("promo_whiskey")) PlayerManager.AddItem("promo_whiskey", 0, true);

    // get rid of some uneeded tutorial stuff
    if (PlayerManager.HasItem("intro_int_est"))
    {
      PlayerManager.RemoveItem("intro_int_est");
      PlayerManager.RemoveItem("intro_ext_est");
      PlayerManager.RemoveItem("promo_ar_room");

      StartCoroutine(WaitExitFullscreen()); // will be under the animations
    }
  }

  /// <summary>
  ///   Register Archer's action with the help button.
  /// </summary>
  public void ResetContent()
  {
    HelpButton.Instance.SetAction(this, ShowHelp);
  }

  /// <summary>
  ///   Deregister Archer with the help button.
  /// </summary>
  public void OnDisable()
  {
    HelpButton.Instance.UnsetAction(this);
    DrawerController.Instance.FullscreenLock.Release(this);
  }

  // Hold the fullscreen lock for two seconds.
  private IEnumerator WaitExitFullscreen()
  {
    DrawerController.Instance.FullscreenLock.Acquire(this);
    yield return new WaitForSeconds(2f);
    DrawerController.Instance.FullscreenLock.Release(this);
  }

  /// <summary>
  ///   If the player is new and hasn't got the glass yet, trigger the first entry event, otherwise show the greeting.
  /// </summary>
  public void OnRoomEnter()
  {
    // A new player with no glass gets the first_entry event; anyone else goes through
    // ShowGreeting, which stays silent once the tutorial is done.
    if (playerItem.state == 0 && !PlayerManager.HasItem("promo_rocksglass"))
      TriggerCustom("first_entry");
    else
      ShowGreeting();
  }

  private void TriggerCustom(string name)
  {
    var customEvent = new GameEventEntry(GameEventType.Custom);
    customEvent.SetArg("name", name);
    TriggerListeners(customEvent);
  }

  public EventResponse HandleEvent(GameEventEntry e)
  {
    // Tapped is reported as handled; every other event type is passed on as unhandled.
    if (e.type == "Tapped")
    {
      OnTapped();
      return new EventResponse(true, true);
    }

    return false;
  }

  /// <summary>
  ///   If the player hasn't finished the tutorial yet, show the help, otherwise say something random.
  /// </summary>
  public void OnTapped()
  {
    if (playerItem.state == 0)
      ShowHelp();
    else
      RandomTalk();
  }

  /// <summary>
  ///   Show the help while the tutorial is not finished.
  /// </summary>
  private void ShowGreeting()
  {
    if (playerItem.state == 0) ShowHelp();
  }

  /// <summary>
  ///   Pick a random message from all of the appropriate messages and then play it.
  /// </summary>
  private void RandomTalk()
  {
    var messageDefs = new List<MessageDef>();
    // The pool grows with each story item the player holds, so later finds add more possible
    // lines.
    messageDefs.AddRange(MessageManager.Where(arg => arg.id.StartsWith("nexus_after_tutorial")));
    if (PlayerManager.HasItem("first_ar_target"))
      messageDefs.AddRange(MessageManager.Where(arg => arg.id.StartsWith("nexus_after_ar")));
    if (PlayerManager.HasItem("foil_swan"))
      messageDefs.AddRange(MessageManager.Where(arg => arg.id.StartsWith("nexus_after_swan")));
    if (PlayerManager.HasItem("flask"))
      messageDefs.AddRange(MessageManager.Where(arg => arg.id.StartsWith("nexus_after_flask")));
    if (PlayerManager.HasItem("warbook"))
      messageDefs.AddRange(MessageManager.Where(arg => arg.id.StartsWith("nexus_after_warbook")));
    if (PlayerManager.HasItem("cashwad"))
      messageDefs.AddRange(MessageManager.Where(arg => arg.id.StartsWith("nexus_after_money")));


    // If no message ids match, the help message is shown so a tap never goes unanswered.
    if (messageDefs.Count == 0)
    {
      Logger.LogError("No archer talk messages!");
      ShowHelp();
      return;
    }

    var messageDef = MessageGenerator.RandomFrom(messageDefs);
    if (messageDef == null)
    {
      Logger.LogError("Failed to get random Archer talk message!");
      ShowHelp();
      return;
    }

    MessageManager.InvokeMessage(messageDef, true);
  }


  /// <summary>
  ///   During the tutorial, show the step the player is on; afterwards show the help message.
  /// </summary>
  private void ShowHelp()
  {
    // The else branches pair from the innermost if; the outer else runs only when state is not 0.
    if (playerItem.state == 0)
      // find your bag
      if (!PlayerManager.HasItem("promo_rocksglass"))
        TriggerCustom("first_entry");
      else if (PlayerManager.GetItem("promo_rocksglass").state == 0)
        MessageManager.InvokeMessage("tut_c2", true);
      else
        MessageManager.InvokeMessage("tut_d1a", true);
    else
      MessageManager.InvokeMessage(msgHelp, true);
  }
}
