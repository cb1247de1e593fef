/*
 * Shows popups from a prefab as children of this transform, one per named TooltipItem, pointing at
 * a fixed transform, an inventory entry or an object in the room scene. Requests arrive as
 * "tooltip" notifications or as message display and dismiss events. The popups are cleared when
 * the game state changes, on new content and when the state leaves Room. The children are the only
 * record of what is shown: RefreshAll and ClearItem find popups by GameObject name. The reused
 * "dummy" child serves as the screen anchor for scene items and is skipped by every clear.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SELVARIA.Toolkit;



namespace SELVARIA.UI
{
	public class ToolTip : MonoBehaviour
	{

		/// <summary>
		/// Searched by GetItem with List.Find, so if two entries share a name the first one wins.
		/// </summary>
		public List<TooltipItem> tooltipItems;

		/// <summary>
		/// Passed to every popup's Init; it is only instantiated for items whose highlight flag is
		/// set.
		/// </summary>
		public GameObject highlight;

		/// <summary>
		/// Must carry TooltipBehavior or the new instance is destroyed again; a CanvasGroup is
		/// optional and only needed for the fade.
		/// </summary>
		public GameObject popup;

		public string testItem;

		/// <summary>
		/// One shared anchor for all scene-item popups, so each GetSceneItemRectTransform call
		/// moves it to the newest scene item's screen point.
		/// </summary>
		private GameObject dummyObject;

		[SerializeField]
		private float fadeInDuration;


		/// <summary>
		/// True when this transform has any child at all; popups and the dummy anchor both count.
		/// </summary>
		private bool itemActive => transform.childCount > 0;


		private void OnEnable()
		{
			GameManager.onNotificationReceived += GameManager_OnNotificationReceived;
			GameManager.onStateTransition += ClearAll;
			GameManager.onStateChanged += GameManager_OnStateChanged;
			GameManager.onNewContent += ClearAll;
			DrawerController.onViewportHeightChanged += OnViewportRectChanged;

			// Reuses an existing "dummy" child so repeated enables don't stack anchors.
			var dummy = transform.FindChild("dummy");
			if (dummy == null)
			{
				dummyObject = new GameObject("dummy");
				dummyObject.transform.SetParent(transform);
				dummyObject.AddComponent<RectTransform>();
			}
			else
			{
				dummyObject = dummy.gameObject;
			}
			// Reset on every enable, so a reused anchor starts at the origin again.
			dummyObject.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
		}

		private void Start()
		{
			// Subscribed once in Start, when the message display exists, and removed in OnDestroy.
			MessageDisplayManager.Instance.onMessageDisplayed += OnMessageDisplayed;
			MessageDisplayManager.Instance.onMessageDismissed += OnMessageDismissed;
		}

		private void OnDestroy()
		{
			MessageDisplayManager.Instance.onMessageDisplayed -= OnMessageDisplayed;
			MessageDisplayManager.Instance.onMessageDismissed -= OnMessageDismissed;
		}


		private void OnDisable()
		{
			GameManager.onNotificationReceived -= GameManager_OnNotificationReceived;
			GameManager.onStateTransition -= ClearAll;
			GameManager.onStateChanged -= GameManager_OnStateChanged;
			GameManager.onNewContent -= ClearAll;
			DrawerController.onViewportHeightChanged -= OnViewportRectChanged;
		}

		private void GameManager_OnStateChanged()
		{
			// Popups belong to the room view, so any other state removes them all.
			if(GameManager.state != GameState.Room)
			{
				ClearAll();
			}
		}

		/// <summary>
		/// Only messages with caseId 0 and a target act here, and only items without afterMessage;
		/// those items wait for the dismissal instead. A target of "clearall" just clears.
		/// </summary>
		private void OnMessageDisplayed(MessagePacket pkt)
		{

			if (pkt.msg.caseId == 0 && !string.IsNullOrEmpty(pkt.msg.target))
			{
				if (pkt.msg.target == "clearall")
				{
					ClearAll();
					return;
				}
				var item = GetItem(pkt.msg.target);
				if (item == null)
				{
					Logger.LogUI("No tooltip with name {0}", pkt.msg.target);
					return;
				}

				if (item.afterMessage)
				{
					return;
				}

				Logger.LogUI("[Tooltip] Message displayed in tutorial room with notification request: {0} - {1}", pkt.msg.id, pkt.msg.target);

				// Shown popups are replaced, not stacked, when a message brings in a new item.
				if (itemActive)
				{
					ClearAll();
				}
				if (pkt.msg.target != "clearall")
				{
					ShowItem(item);
				}
			}
		}

		/// <summary>
		/// Mirror of OnMessageDisplayed for afterMessage items: they appear once the message is
		/// dismissed.
		/// </summary>
		private void OnMessageDismissed(MessagePacket pkt)
		{

			if (pkt.msg.caseId == 0 && !string.IsNullOrEmpty(pkt.msg.target))
			{
				if (pkt.msg.target == "clearall")
				{
					ClearAll();
					return;
				}
				var item = GetItem(pkt.msg.target);
				if (item == null)
				{
					Logger.LogUI("No tooltip with name {0}", pkt.msg.target);
					return;
				}

				if (!item.afterMessage)
				{
					return;
				}

				Logger.LogUI("[Tooltip] Message displayed in tutorial room with notification request: {0} - {1}", pkt.msg.id, pkt.msg.target);

				if (itemActive)
				{
					ClearAll();
				}
				if (pkt.msg.target != "clearall")
				{
					ShowItem(item);
				}
			}
		}

		private void OnViewportRectChanged(float yPosition)
		{
			if(GameManager.state != GameState.Room)
			{
				return;
			}

			// Rebuilding the popups recomputes inventory anchors after the drawer viewport has
			// moved.
			RefreshAll();
		}


		/// <summary>
		/// Expects args[0] to be a command and args[1] an item name; for example ("tooltip",
		/// ["show", "door"]) calls ShowItem("door"). Unknown commands, and show or clear without a
		/// name, are ignored.
		/// </summary>
		private void GameManager_OnNotificationReceived(string recipient, string[] args)
		{
			Logger.LogUI("[Tooltip] Notification received: {0}, [{1}]", recipient, string.Join(", ", args));
			if (recipient != "tooltip" || args.Length < 1)
			{
				return;
			}

			switch(args[0])
			{
				case "show":
					if(args.Length < 2)
					{
						return;
					}
					ShowItem(args[1]);
					break;
				case "clear":
					if (args.Length < 2)
					{
						return;
					}
					ClearItem(args[1]);
					break;
				case "clearall":
					ClearAll();
					break;
			}
		}

		/// <summary>
		/// Looks for the first InteractionEventMessenger on the stage with a matching itemName and
		/// projects it to a screen point through the room camera. It returns the moved dummy
		/// anchor, or null if nothing matches, and throws if the camera is missing.
		/// </summary>
		private RectTransform GetSceneItemRectTransform(string itemName)
		{
			foreach(var item in StageManager.Instance.stage.GetComponentsInChildren<InteractionEventMessenger>())
			{
				if(item.itemName == itemName)
				{
					Logger.LogUI("Found item in scene: {0}", item.gameObject);
					var cam = AdvancedRoomCameraController.Instance.GetCamera();
					if (cam == null)
					{
						throw new UnityException("Room camera is null!");
					}
					var position = cam.WorldToScreenPoint(item.gameObject.transform.position);
					Logger.LogUI("Scene item {0} screen position: {1}", item.gameObject, position);

					RectTransform rect = dummyObject.GetComponent<RectTransform>();
					rect.position = position;

					Logger.LogUI("Scene item {0} RectTransform: {1}", item.gameObject, rect);

					return rect;
				}
			}
			Logger.LogWarning("Unable to find item {0} in current room scene.", itemName);
			return null;
		}

		private TooltipItem GetItem(string tooltipItemName)
		{
			return tooltipItems.Find(obj => obj.name == tooltipItemName);
		}

		/// <summary>
		/// Resolves the anchor in order: the item's own targetTransform, then the inventory entry
		/// (scrolling the inventory to it), then the scene item. If none resolves, no popup is
		/// created.
		/// </summary>
		public void ShowItem(TooltipItem item)
		{
			Logger.LogUI("[Tooltip] Showing tooltip item: {0}", item.name);

			var itemTransform = item.targetTransform;

			if (itemTransform == null && !string.IsNullOrEmpty(item.inventoryItem))
			{
				itemTransform = DrawerController.Instance.GetInventoryItemRectTransform(item.inventoryItem);
				if (itemTransform != null)
				{
					DrawerController.Instance.inventoryMenu.GetComponent<InventoryMenu>().ScrollToItem(item.inventoryItem);
				}
			}

			if (itemTransform == null && !string.IsNullOrEmpty(item.sceneItem))
			{
				itemTransform = GetSceneItemRectTransform(item.sceneItem);
			}


			if (itemTransform == null)
			{
				Logger.LogUI("[Tooltip] Couldn't find transform for {0}", item.name);
				return;
			}

			// The popup is named after the item just below, so ClearItem and RefreshAll can find
			// it again by name.
			var instance = Instantiate(popup, transform);
			if(instance == null)
			{
				Logger.LogUI("[Tooltip] Popup not created for {0}", item.name);
				return;
			}

			var behavior = instance.GetComponent<TooltipBehavior>();
			if(behavior == null)
			{
				Logger.LogUI($"[Tooltip] Popup prefab doesn't have TooltipBehavior component");
				Destroy(instance);
				return;
			}

			instance.name = item.name;

			behavior.Init(item, itemTransform, highlight);

			// The fade runs on this component, which lives on after the popup, hence the null
			// checks inside FadeIn.
			StartCoroutine(FadeIn(instance));
		}

		public void ShowItem(string tooltipItemName)
		{
			var item = GetItem(tooltipItemName);

			if (item == null)
			{
				Logger.LogUI("[Tooltip] No tooltip item found with name {0}", tooltipItemName);
				return;
			}
			ShowItem(item);
		}


		/// <summary>
		/// Destroy takes effect at the end of the frame, so for that frame the old and the new
		/// popup share one name.
		/// </summary>
		public void RefreshItem(string tooltipItemName)
		{
			ClearItem(tooltipItemName);
			ShowItem(tooltipItemName);
		}

		public void RefreshAll()
		{
			// The names are collected first because ClearAll destroys the children. Each name is
			// then resolved again through GetItem, which recomputes the anchors.
			List<string> tooltipItems = new List<string>();
			foreach(Transform child in transform)
			{
				if(child.gameObject != dummyObject)
				{
					tooltipItems.Add(child.gameObject.name);
				}
			}

			ClearAll();

			foreach(var item in tooltipItems)
			{
				ShowItem(item);
			}
		}


		/// <summary>
		/// Only the first direct child with this name is destroyed.
		/// </summary>
		public void ClearItem(string tooltipItemName)
		{
			Transform child = transform.FindChild(tooltipItemName);

			if (child == null)
			{
				return;
			}

			Destroy(child.gameObject);
		}

		public void ClearAll()
		{
			Logger.LogUI("Clearing all tooltips.");
			foreach (Transform child in transform)
			{
				if (child.gameObject != dummyObject)
				{
					Logger.LogUI("Destroying tooltip {0}", child.gameObject);
					Destroy(child.gameObject);
				}
			}
		}


		/// <summary>
		/// Raises alpha with an eased curve in 0.01 s steps. For example, a duration of 0.5 s gives
		/// about 50 steps before the final snap to 1.
		/// </summary>
		private IEnumerator FadeIn(GameObject tooltipObj)
		{
			float delta = 0.01f;
			float t = 0;

			CanvasGroup popupCanvas = tooltipObj.GetComponent<CanvasGroup>();
			if(popupCanvas == null)
			{
				yield break;
			}

			popupCanvas.alpha = 0.0f;

			while (t <= fadeInDuration)
			{
				// The popup may be destroyed mid-fade by a clear; Unity's null check on the
				// destroyed component ends the loop.
				if (popupCanvas == null)
				{
					yield break;
				}

				popupCanvas.alpha = Toolkit.Util.SinusoidalEaseOut(0.0f, 1.0f, t, fadeInDuration);

				t += delta;
				yield return new WaitForSeconds(delta);
			}
			// Float steps can stop just short of the duration, so alpha is set to exactly 1 at the
			// end.
			if (popupCanvas != null)
			{
				popupCanvas.alpha = 1f;
			}
			yield break;
		}
	}
}
