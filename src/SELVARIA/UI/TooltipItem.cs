using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI
{
	[System.Serializable]
	public class TooltipItem
	{
		public string name;
		public string message;
		public bool highlight;
		public bool reverse;
		public RectTransform targetTransform; //target transform; has priority over target name
		public Vector2 offset;
		public bool offsetHighlight;
		public bool clearOnInteraction;
		public string inventoryItem;
		public string sceneItem;
		
		//false: display tooltip when shown, true: display tooltip after message
		public bool afterMessage;
	}
}
