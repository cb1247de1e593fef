using System;
using System.Collections.Generic;
using System.Linq;
using SELVARIA.Core;
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI
{
  /// <summary>
  ///   Handles the UI for the Achievements panel by listening for the AchievementListener's delegate.
  /// </summary>
  public class AchievementsMenu : MonoBehaviour
  {
    // the dictionary containing all the AchievementListing prefab objects.
    // we can lookup an achievement gameobject by getting its name.
    private readonly Dictionary<string, GameObject> achievementListings = new Dictionary<string, GameObject>();

    // size of the description text. Some phones require a smaller font size to fit on screen.
    private int fontSize = 40;
    public GameObject achievementListingPrefab;
    private RectTransform progressBarFill;
    private Text progressText;
    private int unlockedCount;
    private int achievementCount;

    public static OnInitialized onInitialized;

    private void Awake()
    {
      try
      {
        // Narrow screens with an aspect below 0.75 use the smaller font.
        fontSize = Camera.main.aspect < .75f ? 40 : 45;
      }
      catch (Exception e)
      {
        Logger.LogUIWarning("Cannot check aspect ratio for determining achievement text size. The main camera was not found! Exception: " + e.Message);
      }

      progressBarFill = transform.Find("Overview/ProgressBar/Foreground").GetComponent<RectTransform>();
      progressText = transform.Find("Overview/AchievementsUnlockedText").GetComponent<Text>();

      // Builds the list here as well because OnEnable subscribes to library updates only after
      // Awake.
      GameManager_OnLibraryLoaderUpdated();
    }

    private void OnEnable()
    {
      AchievementListener.onProgressUpdate += UpdateProgress;
      PlayerManager.onAchievement += UnlockAchievement;
      GameManager.onGameReset += Reset;
      GameManager.onLibraryUpdated += GameManager_OnLibraryLoaderUpdated;
    }

    private void OnDisable()
    {
      AchievementListener.onProgressUpdate -= UpdateProgress;
      PlayerManager.onAchievement -= UnlockAchievement;
      GameManager.onGameReset -= Reset;
      GameManager.onLibraryUpdated -= GameManager_OnLibraryLoaderUpdated;
    }

    private void GameManager_OnLibraryLoaderUpdated(LibraryItem data = null)
    {
      PopulateAchievementList();
      UpdateOverallProgressUI();
    }

    /// <summary>
    ///   Used by the game manager to fill out the percentage of the AchievementListing progress wheel.
    ///   An achievement will listen for the ID of the achievement and update its progress if the
    ///   pct completed is greater than 0 but less than 1.
    ///   The achievement dictionary will have the AchievementListing for the specified achievement.
    /// </summary>
    private void UpdateProgress(string achName, float progressPct)
    {
      if (achievementListings.ContainsKey(achName))
        achievementListings[achName].GetComponent<AchievementListingHelper>().UpdateProgress(progressPct);
    }

    /// <summary>
    ///   Update the progress bar shown at the top of the achievements window to reflect how many
    ///   achievements the player has acquired.
    /// </summary>
    private void UpdateOverallProgressUI()
    {
      progressText.text = string.Format("Achievements {0}/{1}", unlockedCount, achievementCount);
      // With zero achievements the bar is empty. Any nonzero share under 10% is raised to 10% so
      // the bar stays visible.
      var progressPct = achievementCount > 0 ? unlockedCount / (float)achievementCount : 0;
      if (progressPct > 0 && progressPct < .1f)
        progressPct = .1f;
      progressBarFill.anchorMin = new Vector2(0, 0);
      progressBarFill.anchorMax = new Vector2(progressPct, 1);
      progressBarFill.pivot = new Vector2(0, .5f);
      progressBarFill.offsetMin = Vector3.zero;
      progressBarFill.offsetMax = Vector3.zero;
    }

    /// <summary>
    ///   Given an achievement unlocked from the PlayerManager, set the appropriate
    ///   panel to its unlocked state.
    /// </summary>
    /// <param name="achName">The ID of the achievement in the library.</param>
    private void UnlockAchievement(string achName)
    {
      if (achievementListings.ContainsKey(achName))
      {
        Logger.LogUI("Updating achievement {0} in achievements page - Unlocked!", achName);
        if (achievementListings[achName].GetComponent<AchievementListingHelper>().IsUnlocked) return;
        achievementListings[achName].GetComponent<AchievementListingHelper>().Unlock();
        unlockedCount++;
        UpdateOverallProgressUI();
      }
      else
      {
        Logger.LogUIError("No achievement found for '{0}'.", achName);
      }
    }

    /// <summary>
    ///   Populate the scroll window listing with all achievements from the library.
    /// </summary>
    private void PopulateAchievementList()
    {
      var content = transform.Find("Achievement Scroll View/Viewport/Content");

      var achievements = Library.GetAllOfType(LibraryItemType.Achievement);
      // The total counts every achievement, but unlockedCount only grows for new listings, so
      // repeated populates do not double it.
      achievementCount = achievements.Length;
      foreach (var ach in achievements)
      {
        // It's not a new one.
        if (achievementListings.ContainsKey(ach.name))
          continue;

        var pfab = Instantiate(achievementListingPrefab, content);
        pfab.transform.localScale = achievementListingPrefab.transform.localScale;
        var helper = pfab.GetComponent<AchievementListingHelper>();
        if (helper != null)
        {
          var playerState = PlayerManager.GetItem(ach.name);
          var prevUnlocked = playerState != null && playerState.IsAchUnlocked();
          if (prevUnlocked)
            unlockedCount++;
          helper.Initialize(ach, fontSize, prevUnlocked);
        }
        else
        {
          Logger.LogUIError("The AchievementListing does not have a helper attached to it. No data will be assigned.");
        }

        achievementListings.Add(ach.name, pfab);
      }

      // Fires after every populate, including library updates; RegisterAll's guard keeps that from
      // subscribing twice.
      if (onInitialized != null)
        onInitialized();
    }

    /// <summary>
    ///   Reset all achievements.
    /// </summary>
    private void Reset()
    {
      Logger.LogUI("Resetting achievements menu.");
      foreach (var ach in achievementListings.Values)
        ach.GetComponent<AchievementListingHelper>().Reset();
      // The listings are reset first, then the count and the bar.
      unlockedCount = 0;
      UpdateOverallProgressUI();
    }

    public delegate void OnInitialized();
  }
}
