namespace SELVARIA.UI {
	/// <summary>
	/// An InventorySlot is Busy while it animates and ignores taps meanwhile.
	/// </summary>
	public enum IconState {
		Idle = 0,
		Busy = 1,
	}
}
