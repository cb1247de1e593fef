/*
 * Hands the prefabs and icons listed in the inspector to the matching library items, then removes
 * this component. Loading runs in Awake, or one step later from Start when delayInit is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SELVARIA;

public class RoomPrefabLoader : MonoBehaviour {

	[Serializable]
	public class RoomPrefabDef
	{
		public string itemName;
		public GameObject prefab;
		[Tooltip("Will automatically be set to null if the item is marked as kept in memory from the library.")]
		public Sprite icon;
		public Sprite[] stateIcons;
		public Sprite silhouetteIcon;

		public RoomPrefabDef(string itemName, GameObject prefab)
		{
			this.itemName = itemName;
			this.prefab = prefab;
		}

	}

	public List<RoomPrefabDef> defs;

	[SerializeField] bool delayInit = false;

	/// <summary>
	/// With delayInit set, the first call only clears the flag and returns, so the Start call that
	/// follows does the loading. A missing item throws and stops the rest of the list.
	/// </summary>
	void Awake() {
		if (delayInit) {
			delayInit = false;
			return;
		}
		foreach (RoomPrefabDef def in defs) {
			LibraryItem item = Library.GetItem (def.itemName);
			if (item == null) {
				throw new UnityException (string.Format ("There is no item {0}", def.itemName));
			}	
			LibraryItem existing = Library.GetItem (def.itemName);
			// For items that keep their icon in memory, the library item's own icon overwrites the
			// def's icon before SetPrefab receives it.
			if (existing != null && existing.keepIconInMemory) {
				def.icon = existing.icon;
			}
			item.SetPrefab (def.prefab, def.icon, def.silhouetteIcon, def.stateIcons);
			SELVARIA.Logger.LogLoader ("Loaded room prefab for {0}: {1}", def.itemName, def.prefab);
		}
		Destroy (this);
	}

	void Start() {
		Awake ();
	}

	void OnValidate() {
	}



}
