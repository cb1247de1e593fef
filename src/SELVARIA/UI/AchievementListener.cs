using System;
using System.Linq;
using SELVARIA.AR;
using SELVARIA.DB;
using UnityEngine;

namespace SELVARIA.UI
{
  /// <summary>
  ///   Attached to the main achievements panel. Listens to PlayerManager for actions which signify
  ///   that some achievements have been unlocked.
  /// </summary>
  public class AchievementListener : MonoBehaviour
  {
    public static OnProgressUpdate onProgressUpdate;

    private bool registered;

    private void OnEnable()
    {
      // RegisterAll runs before UpdateAll because both are added to onInitialized in this order.
      AchievementsMenu.onInitialized += RegisterAll;
      AchievementsMenu.onInitialized += UpdateAll;

      PlayerManager.onItemChanged += CheckQuantityAchievement;

      // update episode progress when items change
      PlayerManager.onItemAdded += Check_EpisodeProgress;
      // Check_EpisodeProgress is subscribed to both events through two overloads; the state
      // argument is not used.
      PlayerManager.onItemChanged += Check_EpisodeProgress;

      // track achievements related to game states
      GameManager.onStateChanged += OnStateChanged;
      GameManager.onGameReset += GameManager_OnGameReset;

      // Track achievements related to completing cases
      PlayerManager.onCaseComplete += Check_Partner;

      // Track achievements related to AR
      ARContentManager.onTargetFound += Check_Swan;
    }

    private void OnDisable()
    {
      AchievementsMenu.onInitialized -= RegisterAll;
      AchievementsMenu.onInitialized -= UpdateAll;

      PlayerManager.onItemChanged -= CheckQuantityAchievement;

      // update episode progress when items change
      PlayerManager.onItemAdded -= Check_EpisodeProgress;
      PlayerManager.onItemChanged -= Check_EpisodeProgress;

      // track achievements related to game states
      GameManager.onStateChanged -= OnStateChanged;
      ARContentManager.onTargetFound -= OnTargetFound;
      GameManager.onGameReset -= GameManager_OnGameReset;

      // Track achievements related to completing cases
      PlayerManager.onCaseComplete -= Check_Partner;

      // Track achievements related to AR
      ARContentManager.onTargetFound -= Check_Swan;

      UnregisterAll();
    }

    // every time something changes while in AR, is it the one we need?
    private void OnStateChanged()
    {
      if (GameManager.state == GameState.AR) // if in AR
        if (!PlayerManager.HasItem("first_ar_target")) // and haven't unlocked this achievement yet
          ARContentManager.onTargetFound += OnTargetFound; // check on every target found during AR
    }

    // if found any interactive swan while in AR
    private void OnTargetFound(string targetName)
    {
      PlayerManager.AddItem("first_ar_target");
      ARContentManager.onTargetFound -= OnTargetFound; // cancel this achievement listener for the rest of the session
    }

    // Listen to events after the AchievementsMenu has been initialized
    private void RegisterAll()
    {
      // Guards against a second subscription when the menu is initialized again after a library
      // update.
      if (registered)
        return;
      Logger.LogUI("Registering all achievement listeners.");
      PlayerManager.onItemAdded += Check_AllItems;
      registered = true;
    }

    // Stop listening to all events from the PlayerManager
    private void UnregisterAll()
    {
      Logger.LogUI("Unregistering all achievement listeners.");
      PlayerManager.onItemAdded -= Check_AllItems;
      registered = false;
    }


    /// <summary>
    ///   Consult the scores when the listeners are registered since the signal
    ///   that the achievements menu is initialized is too late for the actions below that occurred
    ///   before this class was enabled but that are still true.
    /// </summary>
    public void UpdateAll()
    {
      Check_AllItems();
    }

    /// <summary>
    ///   When the player gains an item, update the all-items achievement with the share of
    ///   items collected so far.
    /// </summary>
    /// <param name="id"></param>
    private void Check_AllItems(string id = null)
    {
      // Example: 12 of 48 items gives 0.25. A total of zero makes this NaN or infinity, and only
      // infinity reaches 1.
      var progressPct = (float)Core.Stats.GetCurrentItems() / Core.Stats.GetTotalItems();
      if (TryUnlock("achievement_allitems", progressPct))
        PlayerManager.onItemAdded -= Check_AllItems;
    }


    /// <summary>
    ///   When a case is completed, count the episode achievements the player holds
    ///   and update the game over achievement.
    /// </summary>
    /// <param name="caseNumber"></param>
    private void Check_Partner(int caseNumber)
    {
      var achievementCount = 0;
      foreach (var achievement in Library.GetAllOfType(LibraryItemType.Achievement))
        if (achievement.name.StartsWith("episode", StringComparison.Ordinal) && PlayerManager.HasItem(achievement.name))
          achievementCount++;

      // If you've completed all the episodes
      TryUnlock("gameover", achievementCount / 9f);
    }

    /// <summary>
    ///   Check the progress of the episode condition based on whichever item changed in
    ///   the portfolio. We'll be using the case number as the seed to look up the item
    ///   which could contain that key as a member.
    /// </summary>
    /// <param name="item"></param>
    private void Check_EpisodeProgress(string item, int state)
    {
      Check_EpisodeProgress(item);
    }

    /// <summary>
    ///   Catch custom AR trackables. Count the found AR trackables which
    ///   belong to no case and advance the swan achievement.
    /// </summary>
    /// <param name="trackableName"></param>
    private void Check_Swan(string trackableName)
    {
      var arItem = ARContentManager.Instance.GetItemByTarget(trackableName);
      var swanDatum = PlayerManager.GetItem("ach_swan");
      // Once the swan achievement is unlocked, this listener is removed until the game is reset.
      if (swanDatum != null && swanDatum.IsAchUnlocked())
      {
        ARContentManager.onTargetFound -= Check_Swan; // cancel until a reset
        return;
      }

      // Only targets that belong to no case (caseId -1) count toward the swan.
      if (arItem.caseId == -1)
      {
        // don't check this for maldito targets
        // if you walk away from one and find a different one, that's good
        var found = 0;
        var key = string.Format("found_ar_{0}", arItem.name);

        // have to check this or it counts the episodes again...
        if (DataService.GetKeyVal(key) == null)
        {
          DataService.SetKeyVal(key, "true");

          var arItems = from x in ARContentManager.Instance.items
            select x.Value;
          foreach (var item in arItems)
            if (item.caseId == -1)
              if (DataService.GetKeyVal(string.Format("found_ar_{0}", item.name)) == "true")
                found++;

          // The achievement state is one less than the count of distinct targets found, so the
          // first target gives state 0. Example: 3 found gives state 2.
          PlayerManager.AddItem("ach_swan", found - 1);

          // The foil_swan item is granted exactly when the fourth distinct target is found.
          if (found == 4)
            PlayerManager.AddItem("foil_swan");
        }
      }
    }

    /// <summary>
    ///   Only items which belong to an unfinished case count towards episodes. As an item
    ///   changes, this method determines the case of the item (library ID)
    ///   and then calculates the new pie chart progress in the achievement prefab.
    /// </summary>
    /// <param name="item"></param>
    private void Check_EpisodeProgress(string item)
    {
      var achieve = Library.GetItem(item);
      if (achieve == null)
        return;
      if (achieve.type != LibraryItemType.Item)
        return;
      if (achieve.caseId < 0)
        return;

      // Progress is not sent for finished cases, so their charts stay as they are.
      if (PlayerManager.HasCompletedCase(achieve.caseId))
        return;

      Logger.LogUI("An item has changed in case {0}: updating pie chart.", achieve.caseId);

      var achievementProgressPct = CalculateCaseProgressPct(achieve.caseId);
      if (onProgressUpdate != null)
        onProgressUpdate(PlayerManager.EpisodeItemFromCase(achieve.caseId), achievementProgressPct);
    }

    /// <summary>
    ///   Given the current state of the case, loop through all of its LibraryItems
    ///   to see if it's trackable adn calculate the total value of all parts
    ///   of the case. Then, do the same for the player's portfolio progress and compare.
    /// </summary>
    /// <param name="caseId">The ID for the current case.</param>
    /// <returns>The percent complete where 0.33 is one third done, 0.70 is 7/10ths done, etc.</returns>
    private float CalculateCaseProgressPct(int caseId)
    {
      var progress = 0;
      var max = 0;
      var caseStartItems = Library.GetCaseItems(caseId);
      while (caseStartItems.MoveNext())
        if (caseStartItems.Current.isTrackable)
          max += caseStartItems.Current.maxState + 1;

      var caseItems = PlayerManager.GetCaseItems(caseId);
      foreach (var datum in caseItems)
        if (datum.def.isTrackable)
          progress += datum.state + 1;

      // Avoids dividing by zero when a case has no trackable items.
      if (max == 0)
        return 0;
      return (float)progress / max;
    }

    /// <summary>
    ///   See if the player has the achievement item or not. If not, they haven't
    ///   unlocked it, but it may be a progress-based one. In that case, we need to let
    ///   the UI object with the pie chart know that the progress is ongoing so that it can
    ///   show this achievement in the list.
    /// </summary>
    /// <param name="id">The ID of the item to check in the library</param>
    /// <param name="progressPct"></param>
    private bool TryUnlock(string id, float progressPct)
    {
      var datum = PlayerManager.GetItem(id);

      // if we've seen the flag that this achievement was unlocked on a previous session, don't show it again
      if (datum != null && PlayerManager.ItemHasFlag(datum, PlayerFlagType.Seen))
        return false;

      if (onProgressUpdate != null)
        onProgressUpdate(id, progressPct);

      // Unlock once the progress is complete.
      if (progressPct >= 1f)
      {
        // The HasItem check keeps a repeat call at 1.0 from adding the achievement a second time.
        if (!PlayerManager.HasItem(id))
          PlayerManager.AddAchievement(id);
        return true;
      }

      return false;
    }

    /// <summary>
    ///   For an item which has an achievement, check the achievement maximum state/progress (if any) to see if the
    ///   achievement should be unlocked based on the state of the game item in the player's portfolio.
    /// </summary>
    /// <param name="achName">The ID of the achievement in the library.</param>
    /// <param name="state">The new progress.</param>
    private void CheckQuantityAchievement(string achName, int state)
    {
      var ach = Library.GetItem(achName);
      if (ach == null)
        return;
      var type = ach.type;
      if (type != LibraryItemType.Achievement)
        return;

      var maxState = ach.maxState;
      // Skips achievements without steps, and a state of 0 or below, which would divide to zero or
      // less.
      if (maxState < 1)
        return;
      if (state < 1)
        return;

      // Example: state 3 with maxState 5 gives 0.6.
      var progressPct = (float)state / maxState;
      Logger.LogUI("Player advanced achievement {0}: {1} of {2}: {3}", achName, state, maxState, progressPct);
      TryUnlock(achName, progressPct);
    }


    /// <summary>
    ///   Update the achievements UI with the result.
    /// </summary>
    /// <param name="achName"></param>
    /// <param name="state"></param>
    private void CheckEpisodeAchievement(string achName, int state)
    {
      var ach = Library.GetItem(achName);
      if (ach.type != LibraryItemType.Achievement)
        return;

      MessageManager.ShowDebug(string.Format("Got Achievement! {0} - {1}", ach.name, ach.description));
      if (achName.StartsWith("episode", StringComparison.Ordinal))
      {
        var caseNumber = PlayerManager.CaseFromEpisodeItem(achName);
        if (caseNumber < 0)
          return;
        if (onProgressUpdate != null)
          onProgressUpdate(achName, 1f);
      }
    }

    private void GameManager_OnGameReset()
    {
      // A reset game counts again: the listeners removed once their achievement unlocked come back.
      UnregisterAll();
      RegisterAll();
      ARContentManager.onTargetFound -= Check_Swan;
      ARContentManager.onTargetFound += Check_Swan;
      UpdateAll();
    }

    public delegate void OnProgressUpdate(string id, float pct);
  }
}
