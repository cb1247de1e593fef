using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI
{
  /// <summary>
  ///   Attached to the prefab that appears in the scrollable list on the achievements page.
  /// </summary>
  public class AchievementListingHelper : MonoBehaviour
  {
    private int totalFrames;

    [SerializeField]
    private GameObject pieChart;

    [SerializeField]
    private Text titleTextComp;

    [SerializeField]
    private Text subtitleTextComp;

    [SerializeField]
    private Image badgeImageComp;
    private bool isTrackingProgress;
    public string ID { get; private set; }
    public bool IsUnlocked { get; private set; }


    public void Initialize(LibraryItem ach, int textSize, bool wasPreviouslyUnlocked = false)
    {
      ID = ach.name;

      badgeImageComp.sprite = ach.icon;
      pieChart.GetComponent<Image>().sprite = ach.icon;

      // The size may change depending on the ratio of the achievements window.
      titleTextComp.fontSize = textSize;
      titleTextComp.text = ach.displayName;
      subtitleTextComp.fontSize = textSize;
      subtitleTextComp.text = ach.description;

      // Show a piechart if there are steps to the achievement
      isTrackingProgress = ach.isTrackable || ach.maxState > 0;
      if (!isTrackingProgress)
        pieChart.SetActive(false);
      else
      {
        var state = PlayerManager.GetItem(ach.name);
        if (state == null)
          UpdateProgress(0);
        else
          UpdateProgress(Mathf.Max(0, state.state) / (float)ach.maxState);
      }

      if (!wasPreviouslyUnlocked)
      {
        Logger.LogUI("Setting achievement listing to locked color status: {0}", ach.name);
        // Alpha 0.4 dims the listing to show it is still locked.
        SetAlpha(0.4f);
      }
      else
      {
        Logger.LogUI("Setting achievement listing to UNlocked color status: {0}", ach.name);
        Unlock();
      }
    }

    private void SetAlpha(float val)
    {
      var color = badgeImageComp.color;
      color.a = val;
      badgeImageComp.color = color;
      color = titleTextComp.color;
      color.a = val;
      titleTextComp.color = color;
      color = subtitleTextComp.color;
      color.a = val;
      subtitleTextComp.color = color;
    }


    /// <summary>
    /// Updates the achievement's progress.
    /// </summary>
    /// <param name="pct">0.75 representing 75% complete</param>
    public void UpdateProgress(float pct)
    {
      if (IsUnlocked || !isTrackingProgress)
        return;

      // Capped at 0.95 so the chart never looks complete until Unlock hides it.
      pct = Mathf.Clamp(pct, 0, 0.95f);

      pieChart.GetComponent<Image>().fillAmount = pct;
    }

    /// <summary>
    /// Show the listing as unlocked.
    /// </summary>
    public void Unlock()
    {
      // Already unlocked this one
      if (IsUnlocked)
        return;
      // true achievements have no progress chart
      if (isTrackingProgress)
        pieChart.SetActive(false);
      // Set after the chart is hidden; UpdateProgress ignores every call from then on.
      IsUnlocked = true;

      // clear the not unlocked yet effect
      SetAlpha(1f);
    }

    public void Reset()
    {
      // teamstory achievements don't track progress
      if (isTrackingProgress)
        pieChart.SetActive(true);
      // Cleared before UpdateProgress, which returns early while the listing is unlocked.
      IsUnlocked = false;
      UpdateProgress(0);
      SetAlpha(0.4f);
    }
  }
}
