using System;
using UnityEngine;

namespace SELVARIA.Networking
{

	/// <summary>
	/// An immutable class for storing player credentials
	/// </summary>
	[Serializable]
	public class Credentials
	{
		public readonly string playerId;
		public readonly string token;

		/// <summary>
		/// Both values are fixed here. Nothing in this class changes them afterwards.
		/// </summary>
		public Credentials(string aPlayerId, string aToken)
		{
			playerId = aPlayerId;
			token = aToken;
		}

		public static Credentials CreateFromJson(string jsonString)
		{
			return JsonUtility.FromJson<Credentials>(jsonString);
		}
	}

}
