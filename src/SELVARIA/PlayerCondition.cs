using System;

namespace SELVARIA
{
	/// <summary>Defines player conditions for an interaction</summary>
	[System.Serializable]
	public class PlayerCondition
	{
		/// <summary>
		/// Defines all the conditions to be true
		/// </summary>
		public ItemCondition[] and;
		
		/// <summary>
		/// Defines all the conditions to be false
		/// </summary>
		public ItemCondition[] not;

		/// <summary>
		/// The case (all or a specific one) to test for this condition
		/// </summary>
		public int caseId;

		/// <summary>
		/// The room to test that we're in for this condition
		/// </summary>
		public string roomContext;

		/// <summary>
		/// Determine if the condition is true or false
		/// </summary>
		/// <returns><c>true</c>, if the conditions were met, <c>false</c> otherwise.</returns>
		public bool True()
		{
			// Check (optional) room and case restrictions
			if (caseId > 0 && PlayerManager.currentCase != caseId)
				return false;

			// A null roomContext means any room. An empty string is still compared.
			if (roomContext != null && PlayerManager.currentContext != roomContext)
				return false;

			// Validates conditions in conditions + state
			foreach (ItemCondition cond in and)
			{
				// and and not must be non-null arrays; foreach over null throws. Every listed item
				// must be held in the given state.
				if (!PlayerManager.HasItem(cond.itemName, cond.state)) return false;
			}

			// Validates conditions in not + state
			foreach (ItemCondition cond in not)
			{
				// Holding any listed item in its state fails the whole condition.
				if (PlayerManager.HasItem(cond.itemName, cond.state)) return false;
			}

			return true;
		}
	}
}
