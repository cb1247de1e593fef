using System;

namespace SELVARIA
{
	/// <summary>
	/// The player holds itemName in state.
	/// </summary>
	[Serializable]
	public class ItemCondition
	{
		public string itemName;
		public int state;
	}
}
