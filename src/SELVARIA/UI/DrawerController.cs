using UnityEngine;

namespace SELVARIA.UI {
	/// <summary>
	/// The inventory drawer at the bottom of the screen. It is shown (Collapsed) unless someone
	/// holds FullscreenLock, which hides it (Invisible). yPosition is the part of the screen height
	/// the drawer takes; it slides over simulated time and every change is reported through
	/// onViewportHeightChanged, so cameras and pop-ups keep above it.
	/// </summary>
	public class DrawerController : MonoBehaviour {

		public delegate void OnViewportHeightChanged(float yPosition);
		public static OnViewportHeightChanged onViewportHeightChanged;

		private static DrawerController _instance;
		public static DrawerController Instance {
			get {
				return _instance;
			}
		}

		public RectTransform canvas;		// the UI canvas (with its CanvasScaler)
		public RectTransform drawer;		// drawer panel: anchored and pivoted at the bottom
		public GameObject inventoryMenu;	// holds the InventoryMenu component
		public float referenceHeight = 1920f;	// canvas height in reference pixels
		public float collapsedHeight = 0.15f;	// yPosition when shown
		public float slideSpeed = 1f;		// screen heights per second

		public FirstInLastOutLock FullscreenLock = new FirstInLastOutLock("FullscreenLock");

		public InventoryState inventoryState { get; private set; }
		public float yPosition { get; private set; }

		void Awake() {
			if (_instance != null && _instance != this) {
				Destroy(this);
				return;
			}
			_instance = this;
			FullscreenLock.onAcquired += FullscreenLock_OnAcquired;
			FullscreenLock.onReleased += FullscreenLock_OnReleased;
			inventoryState = FullscreenLock.Locked ? InventoryState.Invisible : InventoryState.Collapsed;
			yPosition = TargetPosition();
			PlaceDrawer();
		}

		private void FullscreenLock_OnAcquired() {
			inventoryState = InventoryState.Invisible;
		}

		private void FullscreenLock_OnReleased() {
			inventoryState = InventoryState.Collapsed;
		}

		private float TargetPosition() {
			return inventoryState == InventoryState.Invisible ? 0f : collapsedHeight;
		}

		void Update() {
			float target = TargetPosition();
			if (yPosition == target) {
				return;
			}
			float step = Time.deltaTime * slideSpeed;
			yPosition = target > yPosition ? Mathf.Min(target, yPosition + step) : Mathf.Max(target, yPosition - step);
			PlaceDrawer();
			if (onViewportHeightChanged != null) {
				onViewportHeightChanged(yPosition);
			}
		}

		private void PlaceDrawer() {
			if (drawer != null) {
				drawer.anchoredPosition = new Vector2(drawer.anchoredPosition.x, (yPosition - collapsedHeight) * referenceHeight);
			}
		}

		public RectTransform GetCanvas() {
			return canvas;
		}

		/// <summary>
		/// The slot of the item in the inventory grid (slots are named after their item), or null.
		/// </summary>
		public RectTransform GetInventoryItemRectTransform(string itemName) {
			InventoryMenu menu = inventoryMenu == null ? null : inventoryMenu.GetComponent<InventoryMenu>();
			if (menu == null || menu.grid == null) {
				return null;
			}
			Transform slot = menu.grid.transform.FindChild(itemName);
			return slot == null ? null : slot.gameObject.GetComponent<RectTransform>();
		}
	}
}
