using System.Collections.Generic;
using UnityEngine;

namespace SELVARIA
{
	/// <summary>
	/// Registry of the LibraryItem definitions, in the order they were added. An item added under
	/// a name that exists replaces the earlier one in its place.
	/// </summary>
	public static class Library
	{
		static readonly List<LibraryItem> items = new List<LibraryItem>();
		static readonly Dictionary<string, LibraryItem> byName = new Dictionary<string, LibraryItem>();
		static LibraryDefaults defaults;

		public static void AddItem(LibraryItem item)
		{
			LibraryItem existing;
			if (byName.TryGetValue(item.name, out existing))
			{
				items[items.IndexOf(existing)] = item;
			}
			else
			{
				items.Add(item);
			}
			byName[item.name] = item;
			Logger.LogLoader("Library item {0} (case {1}, {2})", item.name, item.caseId, item.type);
		}

		/// <summary>
		/// Null for an unknown name.
		/// </summary>
		public static LibraryItem GetItem(string name)
		{
			LibraryItem item;
			if (name == null || !byName.TryGetValue(name, out item))
			{
				return null;
			}
			return item;
		}

		public static bool ItemExists(string name)
		{
			return GetItem(name) != null;
		}

		public static IEnumerable<LibraryItem> GetAll()
		{
			return items.ToArray();
		}

		public static LibraryItem[] GetAllOfType(LibraryItemType type)
		{
			return items.FindAll(i => i.type == type).ToArray();
		}

		public static IEnumerator<LibraryItem> GetCaseItems(int caseId)
		{
			IEnumerable<LibraryItem> caseItems = items.FindAll(i => i.caseId == caseId);
			return caseItems.GetEnumerator();
		}

		/// <summary>
		/// The icon of the item's state if it has one, else the item's icon, else the default icon
		/// of the scene's LibraryDefaults (null when there is none).
		/// </summary>
		public static Sprite GetIcon(string itemName, int state = 0)
		{
			LibraryItem item = GetItem(itemName);
			if (item != null)
			{
				if (item.stateIcons != null && state >= 0 && state < item.stateIcons.Length && item.stateIcons[state] != null)
				{
					return item.stateIcons[state];
				}
				if (item.icon != null)
				{
					return item.icon;
				}
			}
			if (defaults == null)
			{
				defaults = Object.FindObjectOfType(typeof(LibraryDefaults)) as LibraryDefaults;
			}
			return defaults != null ? defaults.defaultIcon : null;
		}

		/// <summary>
		/// Drops the prefab and icons of other cases' items so their memory can be freed; the
		/// definitions stay. As ARContentManager.ClearNonCaseItems, items of case 0 or of no case
		/// (-1) are kept, and so are the icons of items with keepIconInMemory.
		/// </summary>
		public static void ClearNonCaseItems(int caseId)
		{
			foreach (LibraryItem item in items)
			{
				if (item.caseId > 0 && item.caseId != caseId)
				{
					Logger.LogLoader("Clearing library assets of {0}", item.name);
					item.prefab = null;
					if (!item.keepIconInMemory)
					{
						item.icon = null;
						item.silhouetteIcon = null;
						item.stateIcons = null;
					}
				}
			}
		}
	}
}
