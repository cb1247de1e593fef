namespace SELVARIA.UI {
	/// <summary>
	/// Kind of an AlertDefinition (serialized). Nothing in the code tells kinds apart yet.
	/// </summary>
	public enum AlertType {
		Generic = 0,
	}
}
