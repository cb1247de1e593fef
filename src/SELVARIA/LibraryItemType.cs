namespace SELVARIA
{
	/// <summary>
	/// Kind of a LibraryItem. Stored as int in the player database, so the order is data.
	/// </summary>
	public enum LibraryItemType
	{
		Item,
		Achievement,
		Actor
	}
}
