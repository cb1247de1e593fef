namespace SELVARIA
{
	/// <summary>
	/// Named values of LibraryItem.invisibleState; NONE means the item has no invisible state.
	/// </summary>
	public static class StateID
	{
		public const int NONE = 0;
	}
}
