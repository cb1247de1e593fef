namespace SELVARIA
{
	/// <summary>
	/// Named values of PlayerDatum.state.
	/// </summary>
	public static class LibraryItemState
	{
		public const int undiscovered = 0;
	}
}
