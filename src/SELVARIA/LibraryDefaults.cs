/*
 * Holds a default icon sprite assigned in the inspector.
 */
using UnityEngine;

namespace SELVARIA
{
	public class LibraryDefaults : MonoBehaviour
	{
		public Sprite defaultIcon;
	}
}
