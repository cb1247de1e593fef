/*
 * Steps a room through gates indexed by the state of a player item. ResetContent ensures the item
 * exists, subscribes to item changes and starts the gate for its state. A tap, the right given
 * item or an Auto gate calls AdvanceRoom, which bumps the item's state now or once displayed
 * messages end. When PlayerManager reports a state other than currentState, OnAdvanced runs the
 * finished gate's actions and starts the next gate. OnDeactivated completes a pending advance in
 * data only and drops every subscription.
 */
using UnityEngine;
using Spine;
using SELVARIA;
using SELVARIA.Toolkit;
using SELVARIA.UI;
using Logger = SELVARIA.Logger;

public class GatePuzzle : MonoBehaviour, IEventHandler, SELVARIA.Toolkit.IResetable, IContextRelated, IRoomEnter, IRoomExit 
{
	SELVARIA.Toolkit.SpineController spineCtl;
	SELVARIA.PlayerDatum roomItem;

	[System.Serializable]
	public enum PuzzleState
	{
		Idle,
		Advancing
	}

	/// <summary>
	/// Stop matches no branch in StartState, OnTapped or OnUsed, so only an outside change to the
	/// item's state moves past it.
	/// </summary>
	[System.Serializable]
	public enum GateType
	{
		Auto = 0,
		Tap = 1,
		GiveItem = 2,
		Stop = 3
	}

	public string itemName, charName;

	[System.Serializable]
	public class TimedEvent
	{
		public float secs;
		public string displayMessage;

	}

	/// <summary>
	/// actionGiveItem is a comma list of "name" or "name:state" entries, and entries without a
	/// state use actionGiveItemState. A condGiveItemState below zero accepts the given item in any
	/// state.
	/// </summary>
	[System.Serializable]
	public class Gate
	{
		public GateType gateType = GateType.Tap;
		public string condGiveItem;
		public int condGiveItemState = -1;
		public bool giveItemDestroy;
		public string actionGiveItem;
		public int actionGiveItemState;
		public string actionGoToRoom;
		public string actionMessage;
		public string actionNotification;
		// Local message triggered when entering this specific gate
		public string startMessage;
		// Local message triggered when leaving this Gate (due to another gate being triggered)
		public string exitMessage;
		public bool holdForMessages = true;
	}

	public Gate[] gates;
	GatePuzzle.PuzzleState puzzleState;
	/// <summary>
	/// Gate index copied from roomItem.state by StartState. It lags behind the item while an
	/// advance is pending, so curGate still names the gate being left.
	/// </summary>
	private int currentState = 0;

	Gate curGate
	{
		get
		{
			if (gates.Length == 0)
			{
				throw new UnityException("There are no gates!");
			}
			if (roomItem == null)
			{
				throw new UnityException(string.Format("There is no roomItem for {0}!", itemName));
			}
			// Clamped to the gates array: with 3 gates, currentState 5 selects gates[2] and -1
			// selects gates[0].
			int gateIdx = Mathf.Max(0, Mathf.Min(currentState, gates.Length - 1));
			return gates[gateIdx];
		}
	}


	#region Unity Events

	private void Awake()
	{
		Logger.LogAwake(this);
	}

	private void OnDisable()
	{
		OnDeactivated();
	}

	#endregion

	public void ResetContent()
	{
		waitingForMessages = false;
		Logger.LogResetContent(this);

		// Creating the item at state 0 guarantees that roomItem is non-null for curGate and the
		// advance logic.
		if (!PlayerManager.HasItem(itemName))
		{
			PlayerManager.AddItem(itemName, 0);
		}
		roomItem = PlayerManager.GetItem(itemName);
		Log("{0} Gate Puzzle Reset.  Item {1}, state {2}", gameObject.name, roomItem.name, roomItem.state);

		PlayerManager.onItemChanged += CheckOnItemChanged;
		StartState();
	}

	public void OnDeactivated()
	{
		// Leaving mid-advance still advances a held room item and applies the gate's item grants
		// so saved state stays consistent.
		if (puzzleState == PuzzleState.Advancing)
		{
			// We're navigating away before the gate transaction was complete, so we need to execute the gate actions
			PlayerManager.onItemChanged -= CheckOnItemChanged;
			// Only a held advance still needs the state bump, because the immediate path in
			// AdvanceRoom already called AdvanceState. The change handler was removed above, so
			// the gate actions are invoked directly rather than through OnAdvanced.
			if (waitingForMessages)
			{
				roomItem.AdvanceState();
			}
			InvokeAdvanceActions(active:false);
		}
		PlayerManager.onItemChanged -= CheckOnItemChanged;
		MessageDisplayManager.Instance.onMessagesEnd -= AdvanceAfterMessages;
		waitingForMessages = false;
	}

	void CheckOnItemChanged(string newItem, int state)
	{
		if (itemName != newItem)
		{
			return;
		}
		// A state equal to the cached gate index means this puzzle has nothing to advance.
		if (state == currentState)
		{
			return;
		}
		OnAdvanced();
	}

	void InvokeStartMessage()
	{
		if (!string.IsNullOrEmpty(curGate.startMessage))
		{
			MessageManager.InvokeMessage(curGate.startMessage);
		}
	}

	void InvokeExitMessage()
	{
		if (!string.IsNullOrEmpty(curGate.exitMessage))
		{
			MessageManager.InvokeMessage(curGate.exitMessage);
		}
	}

	void StartState()
	{
		puzzleState = PuzzleState.Idle;
		currentState = roomItem.state;
		Logger.LogRoom("Starting state {0}", currentState);
		InvokeStartMessage();

		if (curGate.gateType == GateType.Auto)
		{
			Log("Automatically advancing to state {0}", currentState + 1);
			AdvanceRoom();
		}
	}

	#region IRoomEnter implementation

	public void OnRoomEnter()
	{
	}

	#endregion

	#region IRoomExit implementation

	public void OnRoomExit()
	{
		OnDeactivated();
	}

	private void AdvanceRoom()
	{
		puzzleState = PuzzleState.Advancing;

		Logger.LogHeaderChannel("Room", "GatePuzzle is advancing room.");

		// Local message, for execute when we advance
		InvokeExitMessage();

		// This check runs after the exit message is invoked, so any messages opened by that call
		// are waited on as well.
		if (curGate.holdForMessages && MessageDisplayManager.Instance != null && MessageDisplayManager.Instance.isActive)
		{
			Log("Waiting for messages before advancing state.");
			if (waitingForMessages)
			{
				throw new UnityException("Already waiting for messages!");
			}
			waitingForMessages = true;
			MessageDisplayManager.Instance.onMessagesEnd += AdvanceAfterMessages;
		}
		else
		{
			Log("----> Player triggered advancement to {0}.  Not holding for messages, so immediately moving to next state.", roomItem.state + 1);
			roomItem.AdvanceState();
		}
	}

	private void InvokeAdvanceActions(bool active = true)
	{
		// Outside the Room game state only the item grants below run; messages, notifications and
		// room changes are skipped.
		if (GameManager.state != GameState.Room)
		{
			active = false;
		}
		Log("Advancing state to {0}", roomItem.state);
		// curGate still uses the old currentState, so the actions come from the gate just
		// completed. For example, with the item now at state 2, gates[1]'s actions run, then
		// StartState moves on to gates[2].
		Gate g = curGate;

		// Significant:
		// These PlayerManager local mods must execute even if a non-active game state, as
		// these states need to match.  We have exited an active game state; let's just get the data in order.

		Log("State changed to {0}", roomItem.state);
		if (!string.IsNullOrEmpty(g.actionGiveItem))
		{
			// Example: "key,map:2" gives key at actionGiveItemState and map at state 2. A
			// non-numeric state makes int.Parse throw a FormatException.
			string[] a = g.actionGiveItem.Split(',');
			foreach (string x in a)
			{
				var subA = x.Split(':');
				string name = subA[0];
				int state = curGate.actionGiveItemState;
				if (subA.Length > 1)
				{
					state = int.Parse(subA[1]);
				}
				Log("Giving item {0}", name);
				PlayerManager.AddItem(name, state);
			}
		}

		if (!active)
		{
			return;
		}
		if (!string.IsNullOrEmpty(g.actionMessage))
		{
			Log("Invoking message {0}", g.actionMessage);
			MessageManager.InvokeMessage(g.actionMessage);
		}
		if (!string.IsNullOrEmpty(g.actionNotification))
		{
			Log("Showing notification {0}", g.actionNotification);
			GameManager.SendNotification("tooltip", new string[] { "show", g.actionNotification });
		}
		// A room change takes the place of StartState, so the next gate is not started and
		// puzzleState is not reset here.
		if (!string.IsNullOrEmpty(g.actionGoToRoom))
		{
			Log("Going to room {0}", g.actionGoToRoom);
			RoomManager.Instance.showRoom(g.actionGoToRoom);
		}
		else
		{
			StartState();
		}
	}

	private void Log(object message, params object[] par)
	{
		Logger.LogRoom(message, par);
	}

	#endregion

	#region IEventHandler implementation

	/// <summary>
	/// The bool returned by OnTapped or OnUsed converts to the EventResponse. Unknown event types
	/// return null, which TriggerListeners does not count as handled.
	/// </summary>
	public EventResponse HandleEvent(GameEventEntry e)
	{
		if (e.type == "Tapped")
		{
			return OnTapped();
		}
		else if (e.type == "UsedWith")
		{
			PlayerDatum x = PlayerManager.GetItem(e.GetArgValue("itemName"));
			return OnUsed(x);
		}
		return null;
	}

	#endregion

	#region Tappable implementation
	public bool OnTapped()
	{
		// A tap while the gate is advancing is ignored, as item use is.
		if (curGate.gateType == GateType.Tap && puzzleState != PuzzleState.Advancing)
		{
			Log("User tapped to advance state");
			AdvanceRoom();
			return true;

		}
		return false;
	}
	#endregion

	#region Usable implementation

	public bool OnUsed(PlayerDatum usedWith)
	{
		if (puzzleState == PuzzleState.Advancing)
		{
			Log("Cannot used items while advancing!");
			return false;
		}

		if (curGate.gateType == GateType.GiveItem && curGate.condGiveItem == usedWith.name)
		{
			// A negative condGiveItemState accepts the item in any state; otherwise the states
			// must match, so a condition of 2 rejects the item at state 1.
			if (curGate.condGiveItemState < 0 || usedWith.state == curGate.condGiveItemState)
			{
				Log("Player gave correct item {0}:{1}!", usedWith.name, usedWith.state);
				if (curGate.giveItemDestroy)
				{
					PlayerManager.SetInvisible(usedWith.name);
				}
				AdvanceRoom();
				return true;
			}
		}
		return false;
	}
	#endregion
	public void OnAdvanced()
	{
		Logger.LogRoom("OnAdvanced");
		// Past the last gate no actions run: with 3 gates, a state of 3 or higher does nothing.
		if (roomItem.state >= gates.Length)
		{
			return;
		}
		InvokeAdvanceActions();
	}


	private bool waitingForMessages = false;
	private void AdvanceAfterMessages()
	{
		// The flag makes late or repeated onMessagesEnd calls do nothing once the advance has
		// finished or been cancelled by OnDeactivated or ResetContent.
		if (!waitingForMessages)
		{
			return;
		}
		waitingForMessages = false;
		MessageDisplayManager.Instance.onMessagesEnd -= AdvanceAfterMessages;
		if (puzzleState != PuzzleState.Advancing)
		{
			Logger.LogRoomWarning("Was waiting for messages to advance state, but state already advanced!");
			return;
		}
		Log("Messages complete - advancing");
		roomItem.AdvanceState();
	}



	public int GetState()
	{
		// Before ResetContent has set roomItem, state 0 is reported.
		if (roomItem == null)
		{
			return 0;
		}
		else
		{
			return roomItem.state;
		}
	}

	public PuzzleState GetPuzzleState()
	{
		return puzzleState;
	}


	#region IContextRelated implementation
	/// <summary>
	/// ContentWrapper.SetContentContext can set this, pointing the puzzle at another item before
	/// ResetContent reads it.
	/// </summary>
	public void SetContext(string context)
	{
		itemName = context;
	}

	public string GetContext()
	{
		return itemName;
	}
	#endregion
}
