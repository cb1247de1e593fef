namespace SELVARIA.UI {
	/// <summary>
	/// Visibility of the inventory drawer (DrawerController.inventoryState).
	/// </summary>
	public enum InventoryState {
		Invisible = 0,
		Collapsed = 1,
	}
}
