using SELVARIA.Toolkit;
using UnityEngine;

namespace SELVARIA.Proto
{
	/// <summary>
	/// On the iron's "UsedWith" event, sends the iron message and hides this trigger so it fires only once.
	/// </summary>
	public class PaintingStartEvent : MonoBehaviour, IEventHandler
	{
		public EventResponse HandleEvent(GameEventEntry e)
		{
			if (e.type == "UsedWith" && e.GetArgValue("itemName") == "iron")
			{
				MessageManager.InvokeMessage("use_iron_on_painting", true);
				gameObject.SetActive(false);
				return true;
			}

			return false;
		}
	}
}
