/*
 * Registers every message with non-empty text with MessageManager on Awake, then removes itself.
 * GetMessageDefs exposes the full array, including skipped entries.
 */
using UnityEngine;
using SELVARIA;

namespace SELVARIA.Toolkit
{
	public class MessagesLoader : MonoBehaviour, IContainsMessageDefs
	{
		public MessageDef[] messages;

		private void Awake()
		{
			foreach (MessageDef m in messages)
			{
				if (!string.IsNullOrEmpty(m.text))
				{
					Logger.LogLoader("Loading message {0}: {1}", m.id, m.text);
					MessageManager.AddMessage(m);
				}
			}
			Destroy(this);
		}

		public MessageDef[] GetMessageDefs()
		{
			return messages;
		}
	}
}
