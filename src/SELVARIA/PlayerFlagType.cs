using System;

namespace SELVARIA
{
	/// <summary>
	/// Bit flags kept in PlayerDatum.flags.
	/// </summary>
	[Flags]
	public enum PlayerFlagType
	{
		Seen = 1
	}
}
