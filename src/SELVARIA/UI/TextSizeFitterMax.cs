using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI
{
	//text box is originally set to a certain width and is anchored at either the left or center of the box.
	//We want the text box to expand in width to fit the contents, but not the set width, which it may not.
	public class TextSizeFitterMax : MonoBehaviour 
	{
		public float textWidth;
		public float textHeight;
		public float maxWidth = 400;
		
		/// <summary>
		/// Sizes once at Start, so later text changes do not resize it. Preferred width 250 stays
		/// 250, while 600 becomes maxWidth 400.
		/// </summary>
		void Start () 
		{
			RectTransform panel = GetComponent<RectTransform>();

			textWidth = LayoutUtility.GetPreferredWidth(panel);
			textHeight = LayoutUtility.GetPreferredHeight(panel);
			
			//fit preferred width, capped at maxWidth
			if (textWidth < maxWidth)
			{				
				panel.sizeDelta = new Vector2(textWidth, textHeight);		
			}
			else
			{
				panel.sizeDelta = new Vector2(maxWidth, textHeight);
			}
		}
	}
}
