using System;
using UnityEngine;

namespace SELVARIA.Networking
{

	/// <summary>
	/// A class for storing player credentials; its fields are not readonly, so that JsonUtility fills them
	/// </summary>
	[Serializable]
	public class Credentials
	{
		public string playerId;
		public string token;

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
