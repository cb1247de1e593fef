using UnityEngine;

namespace SELVARIA.UI {
	/// <summary>
	/// Marks the icon (inventory or achievements button) that GetItemAnimation flies a new item to.
	/// </summary>
	public class InventoryIcon : MonoBehaviour {
	}
}
