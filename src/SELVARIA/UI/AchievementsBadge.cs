/*
 * This shows the badge on the same GameObject's BadgeBehavior when the player unlocks an
 * achievement, and hides it once the game state becomes Achievements. Both handlers stay
 * subscribed only while the component is enabled.
 */
using SELVARIA.Toolkit;
using UnityEngine;

namespace SELVARIA.UI
{
  public class AchievementsBadge : MonoBehaviour
  {
    private void OnEnable()
    {
      // Update with a badge when an achievement unlocks
      PlayerManager.onAchievement += PlayerManager_OnAchievement;
      // Hide it when we open the page
      GameManager.onStateChanged += GameManager_OnStateChanged;
    }

    private void OnDisable()
    {
      PlayerManager.onAchievement -= PlayerManager_OnAchievement;
      GameManager.onStateChanged -= GameManager_OnStateChanged;
    }

    private void PlayerManager_OnAchievement(string itemName)
    {
      GetComponent<BadgeBehavior>().EnableBadge();
    }

    private void GameManager_OnStateChanged()
    {
      if (GameManager.state == GameState.Achievements) GetComponent<BadgeBehavior>().DisableBadge();
    }
  }
}
