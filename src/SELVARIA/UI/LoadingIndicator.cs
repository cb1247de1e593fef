/*
 * Hides its own GameObject once the game is activated: at once in Awake if ApplicationManager
 * already reports it, otherwise when onGameActivated fires while enabled; hiding triggers
 * OnDisable, which unsubscribes.
 */
using UnityEngine;
using SELVARIA.UI;

namespace SELVARIA.UI
{
public class LoadingIndicator : MonoBehaviour
{
   void Awake()
   {
      if(ApplicationManager.Instance.gameIsActivated)
      {
         ApplicationManager_OnGameActivated();
      }
   }
   
   void OnEnable()
   {
      ApplicationManager.Instance.onGameActivated += ApplicationManager_OnGameActivated;
   }

   void OnDisable()
   {
      ApplicationManager.Instance.onGameActivated -= ApplicationManager_OnGameActivated;
   }

   void ApplicationManager_OnGameActivated()
   {
      gameObject.SetActive(false);
   }


}
}
