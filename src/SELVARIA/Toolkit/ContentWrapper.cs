/*
 * Sets an item name as context on the IContextRelated components of an object, or of its whole
 * subtree when asked. On reset it passes its own name to PlayerManager.SetContext.
 */
using UnityEngine;

namespace SELVARIA.Toolkit
{
	[ExecuteInEditMode]
	public class ContentWrapper : MonoBehaviour, IResetable
	{
		[ItemName]
		public string name;
		public bool recurse;

		public static void SetContentContext(GameObject obj, string itemName, bool recurse)
		{
			IContextRelated[] contexters = obj.GetComponents<IContextRelated>();
			foreach(IContextRelated r in contexters)
			{
				r.SetContext(itemName);
			}

			if (recurse)
			{
				foreach (Transform child in obj.transform)
				{
					SetContentContext(child.gameObject, itemName, recurse:true);
				}
			}
		}

		public virtual void ResetContent()
		{
			PlayerManager.SetContext(name);
		}
	}
}
