/*
 * Shows the current case's inventory as a horizontally scrolling grid of slots and lets the player
 * drag an item out of a slot. Whole-grid rebuilds from the library happen on entering the room
 * state or when the current case's library updates, while single-item changes create, update or
 * remove one slot found by its GameObject name. A press raycasts to the slot under the pointer.
 * Movement within an angle and distance threshold toward the message display starts a drag and
 * locks scrolling, and release hands the item back to the slot. slotObject is the pressed slot,
 * shared by the gesture handlers and cleared by state transitions and GetSlotItem.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using TouchScript.Gestures;

namespace SELVARIA.UI {
	public class InventoryMenu : MonoBehaviour {
		public GameObject grid;
		public ScrollRect scrollView;
		public GameObject inventorySlot;
		public Text caseName;

		/// <summary>
		/// Fraction of the distance from the slot to slotTargetPosition the pointer must cover
		/// before a drag starts.
		/// </summary>
		public float dragThreshold;
		/// <summary>
		/// Largest angle, in degrees, between the pointer's movement and the direction toward
		/// slotTargetPosition that still counts as a drag.
		/// </summary>
		public float angleThreshold;

		private ScreenTransformGesture transformGesture;
		private InventorySlot slotObject;
		/// <summary>
		/// Stays at the origin when a press lands on no slot, so the threshold test then measures
		/// from the origin.
		/// </summary>
		private Vector3 slotStartPosition;
		/// <summary>
		/// Screen position of the message display, read once in Start and used only as the
		/// direction drags must head toward.
		/// </summary>
		private Vector3 slotTargetPosition;

		/// <summary>
		/// Static events hold a reference to this component, so each subscription here has a
		/// matching removal in OnDisable.
		/// </summary>
		void OnEnable () {
			PlayerManager.onItemChanged += ChangeItem;
			PlayerManager.onCaseChanged += PlayerManager_OnCaseChanged; 
			PlayerManager.onCaseComplete += PlayerManager_OnCaseComplete;
			PlayerManager.onItemFlagSet += PlayerManager_OnItemFlagSet;

			GameManager.onRoomChanged += GameManager_OnRoomChanged;
			GameManager.onLibraryUpdated += GameManager_OnLibraryLoaderUpdated;
			GameManager.onStateTransition += GameManager_OnStateTransition;
			GameManager.onStateChanged += GameManager_OnStateChanged;
		}

		void OnDisable() {
			PlayerManager.onItemChanged -= ChangeItem;
			PlayerManager.onCaseChanged -= PlayerManager_OnCaseChanged;
			PlayerManager.onCaseComplete -= PlayerManager_OnCaseComplete;
			PlayerManager.onItemFlagSet -= PlayerManager_OnItemFlagSet;

			GameManager.onRoomChanged -= GameManager_OnRoomChanged;
			GameManager.onLibraryUpdated -= GameManager_OnLibraryLoaderUpdated;
			GameManager.onStateTransition -= GameManager_OnStateTransition;
			GameManager.onStateChanged -= GameManager_OnStateChanged;

			// Gesture handlers are attached separately when the room state begins, so they are
			// dropped here as well.
			DisableTransformHandlers();
		}

		void Start () {
			slotTargetPosition = MessageDisplayManager.Instance.gameObject.GetComponent<RectTransform>().position;
		}

		/// <summary>
		/// The gesture component is fetched on first use; each call adds the three handlers with
		/// +=.
		/// </summary>
		private void EnableTransformHandlers() {
			if (transformGesture == null) {
				transformGesture = GetComponent<ScreenTransformGesture>();
			}

			transformGesture.TransformStarted += transformStartHandler;
			transformGesture.Transformed += transformHandler;
			transformGesture.TransformCompleted += transformCompleteHandler;
		}

		private void DisableTransformHandlers() {
			if (transformGesture != null) {
				transformGesture.TransformStarted -= transformStartHandler;
				transformGesture.Transformed -= transformHandler;
				transformGesture.TransformCompleted -= transformCompleteHandler;
			}
		}

		// Called when pointer goes down
		private void transformStartHandler(object sender, EventArgs e) {
			// Scrolling is re-enabled on every press, since a previous drag may have turned it
			// off.
			scrollView.horizontal = true;

			// Set assumed start position to origin in case we find no slot
			slotStartPosition = Vector3.zero;
			
			// Find the inventory slot that the touch/mouse is currently pressing
			PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
			List<RaycastResult> results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

			foreach (var raycast in results) {
				// Only direct children of the grid are slots; the first such hit ends the search
				// even if it has no InventorySlot. When no hit is a grid child, slotObject keeps
				// its previous value.
				if (raycast.gameObject.transform.parent == grid.transform) {
					// Its inventory object from the test, find the current pos
					slotObject = raycast.gameObject.GetComponent<InventorySlot>();
					if (slotObject != null) {
						slotStartPosition = slotObject.itemPosition;
						// The slot's item position is read before Reset so the threshold test
						// measures from where the item was.
						slotObject.Reset();
					}
					break;
				}
			}
		}

		// Called repeatedly while pointer is down
		private void transformHandler(object sender, EventArgs e) {
			if (slotObject == null || !slotObject.isDraggable) {
				return;
			}

			// Until a drag starts, each move is only tested against the threshold; once IsDragging
			// is set, every move places the item at the pointer and runs HoverCheck.
			if (!GameManager.IsDragging) {
				// Not currently dragging
				if (GesturePassedThreshold (transformGesture.ScreenPosition)) {
					// Gesture has passed threshold, drag!!!
					scrollView.horizontal = false; // disable scroller while dragging
					GameManager.IsDragging = true;
					slotObject.GrabItem();
				}
				// Gesture is not yet exceeding threshold, do nothing
			}	else {
				// Dragging object, run hover checker
				slotObject.itemPosition = transformGesture.ScreenPosition;
				slotObject.HoverCheck();
			}
		}

		/// <summary>
		/// Example: start (100,100), target (500,100), pointer (160,120): the movement (60,20) is
		/// about 18.4 degrees off the target direction, and 63.2 / 400 gives a ratio of 0.158. With
		/// angleThreshold 30 and dragThreshold 0.1, the drag starts.
		/// </summary>
		private bool GesturePassedThreshold(Vector3 endPosition) {
			Vector3 distScale = endPosition - slotStartPosition;
			Vector3 vectorStartToEnd = slotTargetPosition - slotStartPosition;
			float angle = Vector3.Angle(vectorStartToEnd, distScale);
			
			return (angle < angleThreshold && (distScale.magnitude / vectorStartToEnd.magnitude) > dragThreshold);
		}

		// Called when pointer is released
		private void transformCompleteHandler(object sender, EventArgs e) {
			// Release always restores scrolling; a press without a draggable slot only clears the
			// drag flag.
			scrollView.horizontal = true; // put scroller function back

			if (slotObject == null || !slotObject.isDraggable) {
				if (GameManager.IsDragging) {
					GameManager.IsDragging = false;
				}
				return;
			}

			// Place HexItem or return to slot
			slotObject.ReleaseItem();
			slotObject = null;
		}

		private void SetCaseHeader() {
			SetCaseHeader(PlayerManager.currentCase);
		}

		private void SetCaseHeader(int caseNum) {
			caseName.text = GetCaseName(caseNum);
		}

		private string GetCaseName() {
			return GetCaseName(PlayerManager.currentCase);
		}

		/// <summary>
		/// Episode 0 returns its plain name. Other episodes get colored markup built from caseNum,
		/// not epNumber, and the episode's caseName; for case 3 it reads "EPISODE 3 / " followed by
		/// that name. An unknown episode is logged and shown as a placeholder.
		/// </summary>
		private string GetCaseName(int caseNum) {
			EpisodeInfoItem ep = ApplicationManager.Instance.Episodes.GetEpisode(caseNum);
			if (ep == null) {
				Logger.LogError("Inventory drawer tried to query unknown episode {0}", caseNum);
				return "UNKNOWN EPISODE";
			}

			// Return the episode name if episode number is 0
			if (ep.epNumber == 0) {
				return ep.epName;
			}

			return String.Format("<color=#767067>EPISODE {0} / </color><color=#47413c>{1}</color>", caseNum, ep.caseName);
		}

		private void PlayerManager_OnCaseChanged(int caseId) {
			// A new case's slots start from the left edge.
			scrollView.horizontalNormalizedPosition = 0f;

			// fixes issue with current room not being marked as seen when inventory opens after change
			if (GameManager.state == GameState.Room) {
				PlayerDatum item = PlayerManager.GetItem(RoomManager.Instance.currentRoom);
				// With no data for the current room, only the header is updated.
				if (item != null) {
					PlayerManager.SetItemFlag(item, PlayerFlagType.Seen);
				}
			}

			SetCaseHeader();
		}

		private void PlayerManager_OnCaseComplete(int caseId) {
			scrollView.horizontalNormalizedPosition = 0f;
		}

		/// <summary>
		/// Only the Seen flag matters; the slot named after the item loses its highlight, and a
		/// missing slot is ignored.
		/// </summary>
		private void PlayerManager_OnItemFlagSet(string itemName, PlayerFlagType flag) {
			if (flag != PlayerFlagType.Seen) {
				return;
			}

			Transform itemTransform = grid.transform.FindChild(itemName);
			if (itemTransform == null) {
				return;
			}

			InventorySlot slot = itemTransform.gameObject.GetComponent<InventorySlot>();
			if (slot == null) {
				return;
			}
			
			slot.Unhighlight();
		}

		private void GameManager_OnRoomChanged(string itemName) {
			PlayerDatum item = PlayerManager.GetItem(itemName);
			// Entering a room marks that room's player datum as seen.
			PlayerManager.SetItemFlag(item, PlayerFlagType.Seen);
		}

		private void GameManager_OnStateTransition() {
			// Handlers are detached and any pressed slot is reset, so no press carries across a
			// state change.
			DisableTransformHandlers();

			if (slotObject != null) {
				slotObject.Reset();
				slotObject = null;
			}
		}

		private void GameManager_OnLibraryLoaderUpdated(LibraryItem item) {
			// Library updates for other cases leave the grid alone; one for the current case
			// rebuilds every slot.
			if (item.caseId == PlayerManager.currentCase) {
				RefreshItems();
			}
		}

		private void GameManager_OnStateChanged() {
			// The header is refreshed in every state. In the room state the gesture is attached
			// and slots are rebuilt; any other state empties the grid.
			SetCaseHeader();

			if (GameManager.state == GameState.Room) {
				EnableTransformHandlers();
				RefreshItems();
			} else {
				ClearItems();
			}
		}

		/// <summary>
		/// Checks run in order: a library item is required, it must have a name and belong to the
		/// current case, a secret item needs a player datum, and an item sitting in its invisible
		/// state is skipped. An invisibleState of NONE never hides an item.
		/// </summary>
		private void CreateInventorySlot(LibraryItem libraryItem, PlayerDatum playerItem) {
			// New item has been found, build a new button
			if (libraryItem == null) {
				Logger.LogUI("Can't create inventory slot: no library item given.");
				return;
			}

			if (String.IsNullOrEmpty(libraryItem.name)) {
				Logger.LogUI("Won't create inventory slot: Library item is bad.");
				return;
			}

			if (libraryItem.caseId != PlayerManager.currentCase) {
				Logger.LogUI("Won't create inventory slot: Item {0} doesn't belong in this case.", libraryItem.name);
				return;
			}

			if (libraryItem.secret && playerItem == null) {
				Logger.LogUI("Won't create inventory slot: Item {0} is secret.", libraryItem.name);
				return;
			}

			// Don't create slot if item is in the invisible state 
			if (playerItem != null && libraryItem.invisibleState != StateID.NONE && libraryItem.invisibleState == playerItem.state) {
				Logger.LogUI("Can't create inventory slot: {0} is invisible.", libraryItem.name);
				return;	
			}

			Logger.LogUI("Creating slot for {0} in inventory", libraryItem.name);

			if (inventorySlot == null || grid == null) {
				return;
			}

			GameObject item = Instantiate (inventorySlot);
			InventorySlot slot = item.GetComponent<InventorySlot>();

			// The slot is named after the library item so FindChild(itemName) can find it later.
			item.name = libraryItem.name;
			slot.SetLibraryItem(libraryItem);

			if (playerItem != null) {
				slot.SetPlayerDatum(playerItem);
			}

			// Passing false keeps the prefab's local layout values instead of preserving its world
			// position under the grid.
			item.transform.SetParent(grid.transform, false);
		}

		// Scroll to item if:
		// - it is a room
		// - it is in the current case
		// - it is unseen
		private void ScrollToItemIfUnseen(PlayerDatum item) {
			if (GameManager.state != GameState.Room) {
				return;
			}

			if (item.caseId != PlayerManager.currentCase) {
				return;
			}

			if (PlayerManager.ItemIsUnseen(item)) {
				ScrollToItem(item.name);
			}
		}

		/// <summary>
		/// Reached through onItemChanged; itemState is only logged. With no player datum, no
		/// definition or a non-Item type, nothing changes. A missing slot is built through the
		/// usual filters. An existing slot is destroyed if its item is now invisible, or else it
		/// gets the new datum. A created or updated slot is scrolled to when its room item is
		/// unseen.
		/// </summary>
		public void ChangeItem (string itemName, int itemState) {
			if (String.IsNullOrEmpty(itemName)) {
				Logger.LogUIError("ChangeItem FIRED WITH BAD INPUT: item name is blank, state is {0}", itemState);
				return;
			}

			Logger.LogUI("Changing {0} in inventory", itemName);

			PlayerDatum playerItem = PlayerManager.GetItem(itemName);
			if (playerItem != null) {
				LibraryItem libItem = playerItem.def;

				if (libItem == null) {
					Logger.LogUI("Can't change item icon for {0}. PlayerDatum.def returns null.", itemName);
					return;
				}

				// Only Item items have slots, the same filter LoadItems uses, so other types
				// never get created here.
				if (libItem.type != LibraryItemType.Item) {
					Logger.LogUI("Can't change item icon for {0}. LibraryItem type is {1}", itemName, libItem.type);
					return;
				}

				Transform itemTransform = grid.transform.FindChild(itemName);	

				if (itemTransform == null) {
					Logger.LogUI("Item '{0}' not found. Creating new inventory slot.", playerItem.name);
					CreateInventorySlot(libItem, playerItem);
					// The slot was parented just before, so the scroll coroutine can find it by
					// name.
					ScrollToItemIfUnseen(playerItem);
				} else {
					InventorySlot slot = itemTransform.gameObject.GetComponent<InventorySlot>();
					if (slot == null) {
						Logger.LogUI("Couldn't find inventory slot to change for '{0}'", playerItem.name);
						return;
					}

					// Destroy this slot if its become invisible
					if (libItem.invisibleState != StateID.NONE && libItem.invisibleState == playerItem.state) {
						Logger.LogUI("Destroying current inventory slot: {0} is invisible.", libItem.name);
						slot.DestroySlot();
						return;
					}

					Logger.LogUI("Item '{0}' found. Changing state to {1}", playerItem.name, playerItem.state);
					slot.SetPlayerDatum(playerItem);
					ScrollToItemIfUnseen(playerItem);
				}
			} else {
				Logger.LogUI("Item {0} not found in player data", itemName);
			}
		}

		/// <summary>
		/// Returns the named slot's GameObject, or null. If that slot is the one being pressed, it
		/// is reset and released so the gesture handlers stop acting on it.
		/// </summary>
		public GameObject GetSlotItem(string itemName) {
			Transform itemTransform = grid.transform.FindChild(itemName);	

			if (itemTransform == null) {
				return null;
			}

			if (slotObject != null) {
				InventorySlot returnedItem = itemTransform.GetComponent<InventorySlot>();
				if (slotObject == returnedItem) {
					slotObject.Reset();
					slotObject = null;
				}
			}

			return itemTransform.gameObject;
		}

		public void RefreshItems() {
			Logger.LogUI("Refreshing items...");
			ClearItems();
			LoadItems();
		}

		public void ClearItems() {
			if (grid == null) {
				return;
			}

			// Destroy takes effect at the end of the frame, so old slots stay children of the grid
			// alongside any LoadItems adds in the same frame.
			foreach(Transform inventorySlot in grid.transform) {
				GameObject.Destroy(inventorySlot.gameObject);
			}
		}

		/// <summary>
		/// Every Item-type library entry of the current case is paired with its player datum, which
		/// may be null; CreateInventorySlot decides which entries get a slot.
		/// </summary>
		public void LoadItems () {
			Logger.LogUI("Loading items for {0}", PlayerManager.currentCase);
			IEnumerator<LibraryItem> itemIter = Library.GetCaseItems(PlayerManager.currentCase);

			while (itemIter.MoveNext()) {
				LibraryItem libItem = itemIter.Current;
				Logger.LogUI("Found library item: {0}", libItem.name);

				if (libItem.type != LibraryItemType.Item) {
					continue;
				}

				PlayerDatum playerItem = PlayerManager.GetItem(libItem.name);
				CreateInventorySlot(libItem, playerItem);
			}
		}

		public void ScrollToItem(string itemName) {
			
			// Stopping all coroutines on this component first means at most one scroll animation
			// runs at a time.
			StopAllCoroutines();
			StartCoroutine( ScrollToItemAnim(itemName) );
		}

		public void ScrollToPosition(float position) {
			StopAllCoroutines();
			StartCoroutine( ScrollToPositionAnim(position) );
		}

		private static Vector2 GetWorldCenter(RectTransform rectTransform) {
			return rectTransform.TransformPoint(rectTransform.rect.center);
		}

		/// <summary>
		/// The band scales with the reference's x coordinate, not its width. With a reference
		/// center at x 500 and threshold 0.01, the item counts as centered between 495 and 505.
		/// </summary>
		private static bool PositionIsWithinThreshold(RectTransform testRect, RectTransform refRect, float threshold) {
			float testWorldX = GetWorldCenter(testRect).x;
			float refWorldX = GetWorldCenter(refRect).x;

			float thresholdMax = refWorldX * (1.0f + threshold);
			float thresholdMin = refWorldX * (1.0f - threshold);

			return (testWorldX <= thresholdMax && testWorldX >= thresholdMin);
		}

		/// <summary>
		/// Example: an item at x 700, a reference at 500, speed 0.1 and scale 1 give (200 / 500) *
		/// 0.1 = 0.04 of normalized scroll per step, shrinking as the item nears the center.
		/// </summary>
		private static float GetPositionDelta(RectTransform testRect, RectTransform refRect, float speedMultiplier, float scale) {
			float refWorldX = GetWorldCenter(refRect).x;
			return (GetWorldCenter(testRect).x - refWorldX) / refWorldX * speedMultiplier * scale;
		}

		/// <summary>
		/// The viewport is the grid's parent. The position is tracked in a local variable, so each
		/// step overwrites any scrolling the player does meanwhile, and it stops when centered or
		/// clamped at an edge.
		/// </summary>
		public IEnumerator ScrollToItemAnim(string itemName) {
			Transform itemTransform = grid.transform.FindChild(itemName);

			if (itemTransform == null) {
				Logger.LogUI("No item '{0}' exists in the inventory menu. Can't scroll.", itemName);
				yield break;
			}

			RectTransform itemRect = itemTransform.gameObject.GetComponent<RectTransform>();

			RectTransform viewportRect = grid.transform.parent.gameObject.GetComponent<RectTransform>();

			float threshold = 0.01f; // 1% away from ideal position
			float timeDelta = 0.01f;
			float speedMultiplier = 0.1f;
			float canvasScale = DrawerController.Instance.GetCanvas().localScale.y;

			float startPosition = scrollView.horizontalNormalizedPosition;
			float currentPosition = startPosition;

			// check if target item is within threshold and scroll to center accordingly
			while (! PositionIsWithinThreshold(itemRect, viewportRect, threshold)) {
				currentPosition += GetPositionDelta(itemRect, viewportRect, speedMultiplier, canvasScale);

				// clamp position to 0f
				if (currentPosition <= 0f) {
					scrollView.horizontalNormalizedPosition = 0f;
					Logger.LogUI("Clamping scroll position to left at 0 for {0}", itemName);
					yield break;
				}

				// clamp position to 1f
				if (currentPosition >= 1f) {
					scrollView.horizontalNormalizedPosition = 1f;
					Logger.LogUI("Clamping scroll position to right at 1 for {0}", itemName);
					yield break;
				}

				scrollView.horizontalNormalizedPosition = currentPosition;
				// Waiting lets the layout move, so the item's world position is re-read on the
				// next step.
				yield return new WaitForSeconds(timeDelta);
			}

			Logger.LogUI("Finished scrolling to {0}", itemName);
		}

		// for scrolling to left (0f) or right (1f) in a very simple manner
		IEnumerator ScrollToPositionAnim(float endPosition) {
			float startPosition = scrollView.horizontalNormalizedPosition;

			float delta = 0.01f; // animation step
			float duration = 0.5f;
			float t = 0f;

			while (t < duration) {
				scrollView.horizontalNormalizedPosition = Toolkit.Util.SinusoidalEaseOut(startPosition, endPosition, t, duration);
				t += delta;
				yield return new WaitForSeconds(delta);
			}
		}
	}
}
