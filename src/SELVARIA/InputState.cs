namespace SELVARIA
{
	/// <summary>
	/// GameManager.inputState: Enabled while nobody holds GameManager.InputLock, Disabled while
	/// someone does.
	/// </summary>
	public enum InputState
	{
		Enabled,
		Touch,
		Disabled
	}
}
