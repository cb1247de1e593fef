namespace SELVARIA
{
	/// <summary>
	/// Kind of a MessageDef; serialized, so the order is data.
	/// </summary>
	public enum MessageType
	{
		Monologue,
		Dialogue,
		Debug
	}
}
