using System.Collections.Generic;
using UnityEngine;

namespace SELVARIA
{
	/// <summary>
	/// Adds its items to the Library on Awake, announcing each with GameManager.onLibraryUpdated,
	/// then removes itself.
	/// </summary>
	public class LibraryLoader : MonoBehaviour
	{
		public List<LibraryItem> items;

		private void Awake()
		{
			foreach (LibraryItem item in items)
			{
				Library.AddItem(item);
				if (GameManager.onLibraryUpdated != null)
				{
					GameManager.onLibraryUpdated(item);
				}
			}
			Destroy(this);
		}
	}
}
