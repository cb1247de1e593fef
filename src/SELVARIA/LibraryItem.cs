using System;
using UnityEngine;

namespace SELVARIA
{
	/// <summary>
	/// Definition of one piece of content (room, item, actor, achievement). LibraryLoader brings
	/// the definition; RoomPrefabLoader attaches the prefab and icons with SetPrefab.
	/// </summary>
	[Serializable]
	public class LibraryItem
	{
		public string name;
		public string displayName;
		public string description;
		public string extraText;
		public LibraryItemType type;
		public int caseId;
		public bool defaultItem;
		public bool secret;
		public bool isTrackable;
		public bool keepIconInMemory;
		public int maxState;
		public int invisibleState;

		public GameObject prefab;
		public Sprite icon;
		public Sprite silhouetteIcon;
		public Sprite[] stateIcons;

		public void SetPrefab(GameObject prefab, Sprite icon, Sprite silhouetteIcon, Sprite[] stateIcons)
		{
			this.prefab = prefab;
			this.icon = icon;
			this.silhouetteIcon = silhouetteIcon;
			this.stateIcons = stateIcons;
		}
	}
}
