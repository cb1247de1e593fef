namespace SELVARIA
{
	/// <summary>
	/// Top-level game mode. Saved as its int value (lastGameState, GameIsState), so the order is
	/// data: keep it.
	/// </summary>
	public enum GameState
	{
		AppInitialization,
		MainMenu,
		Room,
		AR,
		Achievements,
		Transition
	}
}
