/*
 * Shows a pooled get-item popup when the player gains an item or advances an achievement. Awake
 * tops the children up to maxEffects and parks each one inactive, so an active child means a popup
 * is playing. Accepted events start WaitPlay, which waits until no child is active, checks
 * ValidateState again and calls Play to claim a child. A game state transition deactivates every
 * child, which also releases waiting coroutines to recheck the state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SELVARIA;
using Logger = SELVARIA.Logger;

public class ItemPopupEffectManager : MonoBehaviour
{
   public float lastEffectTime = 0;
   public GameObject zeldaEffectPrefab;
   /// <summary>
   /// Awake only adds children while the count is below this, so the pool is the larger of the
   /// existing child count and maxEffects; with one child already present and the default 4, three
   /// are created.
   /// </summary>
   public int maxEffects = 4;
   public SELVARIA.UI.InventoryIcon invIcon;
   public SELVARIA.UI.InventoryIcon achIcon;

   /// <summary>
   /// True when any direct child is active; WaitPlay polls it so only one popup starts at a time.
   /// </summary>
   public bool IsActive
   {
      get {
         foreach (Transform child in transform) {
            if(child.gameObject.activeSelf) {
               return true;
            }
         }
         return false;
      }
   }

   void Awake()
   {
      for(int i = transform.childCount; i < maxEffects; i++) {
         var zEffect = Instantiate(zeldaEffectPrefab);
         zEffect.transform.SetParent(transform, false);
      }
      foreach(Transform child in transform) {
         // Each child is switched on once so its components have woken before invIcon is assigned,
         // then switched off as an idle pool entry.
         if(!child.gameObject.activeSelf) {
            child.gameObject.SetActive(true);
         }
         var anim = GetScript(child);
         anim.invIcon = invIcon;
         child.gameObject.SetActive(false);
      }
   }

   void OnEnable()
   {
      PlayerManager.onItemAdded += OnItemAdded;
      PlayerManager.onItemChanged += OnItemChanged;
      GameManager.onStateTransition += GameManager_OnStateChanged;
   }

   void OnDisable()
   {
      PlayerManager.onItemAdded -= OnItemAdded;
      PlayerManager.onItemChanged -= OnItemChanged;
      GameManager.onStateTransition -= GameManager_OnStateChanged;
   }

   /// <summary>
   /// Blocks popups unless the game is in an active state and the inventory drawer is not
   /// Invisible; it runs when the event arrives and again after WaitPlay's wait.
   /// </summary>
   private bool ValidateState()
   {
      if(!GameManager.inActiveState) {
         return false;            
      }
      if(SELVARIA.UI.DrawerController.Instance.inventoryState == SELVARIA.UI.InventoryState.Invisible) {
         return false;
      }
      return true;
   }

   private void OnItemChanged(string itemName, int itemState = 0)
   {
      Logger.LogUI("ItemPopup checking itemchanged {0} to {1}", itemName, itemState);
      if(!ValidateState()) return;
      // Items for which CaseFromEpisodeItem returns 0 or more get no popup.
      if(PlayerManager.CaseFromEpisodeItem(itemName) > -1) return;
      LibraryItem item = Library.GetItem(itemName);
      if(item == null) {
         Logger.LogError("No library item found with name: {0}", itemName);
         return;
      }
      // Only achievements react to state changes; plain items are shown from OnItemAdded.
      if(item.type == LibraryItemType.Achievement) {
         var icon = Library.GetIcon(itemName, 0); // only show icons for first found state
         StartCoroutine(WaitPlay(item));
      }
   }

   private void OnItemAdded(string itemName)
   {
      if(!ValidateState()) return;
      LibraryItem item = Library.GetItem(itemName);
      if(item == null) {
         Logger.LogError("No library item found with name: {0}", itemName);
         return;
      }
      if(item.defaultItem) {
         Logger.LogUIWarning("Not showing get item anmation for {0} because it is a default item.", itemName);
         return;
      }
      if(item.type == LibraryItemType.Item) {
         var icon = Library.GetIcon(itemName, 0); // only show icons for first found state
         StartCoroutine(WaitPlay(item));
      }
   }

   private GetItemAnimation GetScript(Transform child)
   {
      return child.gameObject.GetComponent<GetItemAnimation>();
   }

   /// <summary>
   /// Claims the first inactive child in hierarchy order and returns after one, so each call starts
   /// at most one popup; if every child is active it only logs.
   /// </summary>
   private void Play(LibraryItem item)
   {
      Sprite icon = item.icon;
      LibraryItemType itemType = item.type;
      foreach(Transform child in transform) {
         if(!child.gameObject.activeSelf) {
            child.gameObject.SetActive(true);
            var anim = GetScript(child);
            if(itemType == LibraryItemType.Item) {
               SFXManager.Instance.PlaySound("got_item");
               anim.Play(icon, invIcon, itemType);
            }
            else if(itemType == LibraryItemType.Achievement && !item.name.StartsWith("episode", System.StringComparison.Ordinal)) {
               Logger.LogWarning("Displaying alert for ach {0}", item.name);
               var playerItem = PlayerManager.GetItem(item.name);
               // A fully unlocked achievement plays the achievement sound, animates toward achIcon
               // and raises the unlocked alert with the display name.
               if(playerItem.IsAchUnlocked()) {
                  Logger.LogUI("Displaying alert for achievement unlock");
                  SFXManager.Instance.PlaySound("achievement");
                  anim.Play(icon, achIcon, itemType);
                  SELVARIA.UI.AlertManager.Instance.DisplayAlert("AchievementUnlockedAlert", new List<string>{item.displayName}, null, null);
               }
               else if(!string.IsNullOrEmpty(item.extraText))
               {
                  Logger.LogUI("Displaying alert for achievement partial unlock");
                  SFXManager.Instance.PlaySound("achievement");
                  
                  // The cast keeps the division in floating point: state 1 of maxState 3 gives 2 /
                  // 4 = 0.5, and the same 2 and 4 fill extraText's {0} and {1}.
                  float percentage = ((float)(playerItem.state + 1) / (item.maxState + 1));
                  Logger.LogUI("Displaying partial achievement pie chart with percentage: {0}", percentage);
                  SELVARIA.UI.AlertManager.Instance.DisplayAlert("PartialAchievementUnlockedAlert", new List<string>{item.displayName, string.Format(item.extraText, playerItem.state + 1, item.maxState + 1)}, new List<Sprite>{item.icon, item.icon}, new List<object>{percentage});
                  anim.PlayEmpty();
               }
               else
               {
                  Logger.LogUIWarning("Not displaying popup for achievement because it is not unlocked, and it does not have extra text to describe a multi-stage achievement");
                  // With neither an unlock nor extraText, the claimed child is switched off again
                  // so it returns to the pool.
                  child.gameObject.SetActive(false);
               }
            }
            lastEffectTime = Time.time;
            return; // only one item animation at a time
         }
      }
      Logger.LogUIWarning("Unable to play get item animation for {0} because there are already {1} animations displaying.", icon, maxEffects);
   }

   private IEnumerator WaitPlay(LibraryItem item)
   {
      while(IsActive == true) {
         // Coroutines resume one after another within a frame, so once one calls Play and
         // activates a child, the others see IsActive again and keep waiting.
         yield return null;
      }
      if(!ValidateState()) yield break;
      Play(item);
   }

   //force stop all animations
   private void StopAll()
   {
      foreach(Transform child in transform) {
         child.gameObject.SetActive(false);
      }

   }

   private void GameManager_OnStateChanged()
   {
      StopAll();
   }


}
