/*
 * Registers its messages with MessageManager on Awake. On reset it invokes the one chosen by the
 * current state of the item named itemName.
 */
using UnityEngine;
using SELVARIA;
using SELVARIA.Toolkit;
using Logger = SELVARIA.Logger;

public class ConditionalMessage : MonoBehaviour, SELVARIA.Toolkit.IResetable
{
	public string itemName;
	public MessageDef[] messages;

	private void Awake()
	{
		foreach (MessageDef m in messages)
		{
			SELVARIA.MessageManager.AddMessage(m);
		}
	}

	#region IResetable implementation
	public void ResetContent()
	{
		PlayerDatum item = PlayerManager.GetItem(itemName);
		MessageDef m;
		// A missing item uses messages[0]; otherwise the index is state + 1, so state 0 gives
		// messages[1] and the highest state served is Length - 2.
		if (item == null)
		{
			m = messages[0];
		}
		else
		{
			if (item.state + 1 >= messages.Length)
			{
				Logger.LogError("No message defined for {0} state {1}", itemName, item.state);
				return;
			}
			m = messages[item.state + 1];
			Logger.Log(string.Format("Invoking message for {0} state {1}: {2}", itemName, item.state, m.id));
		}
		MessageManager.InvokeMessage(m.id);
	}
	#endregion
}
