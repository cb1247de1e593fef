/*
 * Empty marker attribute. As a Unity PropertyAttribute it lets a matching property drawer change
 * how the tagged field shows in the inspector.
 */
using UnityEngine;

public class ItemNameAttribute : PropertyAttribute
{
	public ItemNameAttribute ()
	{
	}
}
