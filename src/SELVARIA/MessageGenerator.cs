/*
 * Responds to game events (entering a room, tapping an item, using one item on another, collecting
 * an item) by choosing one matching message and passing it to MessageManager.InvokeMessage. Each
 * handler looks up the relevant state, then hands RandomMessage a list of predicates ordered from
 * most to least specific. The first predicate that matches any message wins, and one of its
 * matches is chosen at random from a shared System.Random. The static constructor subscribes
 * OnRoomChanged to GameManager.onRoomActive, so room messages only fire once this class has been
 * initialized.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using SimpleJSON;

namespace SELVARIA
{
	public static class MessageGenerator
	{
		#region Fields
		private static MessageDef lastMessage;

		private static MessageEventType[] validTypes;

		private static System.Random rand;
		#endregion Fields

		#region Constructors
		static MessageGenerator()
		{
			GameManager.onRoomActive += OnRoomChanged;

			// Create our internal stateful random
			rand = new System.Random();

			Logger.LogUI("MessageGenerator Manager initialized");
		}
		#endregion Constructors

		#region Methods
		/// <summary>
		/// Has no body; calling it forces the static constructor to run, which registers the room
		/// handler and creates the random generator.
		/// </summary>
		public static void WakeUp()
		{
			// Empty
		}
		#endregion Methods

		#region Public Methods and Operators
		/// <summary>Gets the message types.</summary>
		/// <returns>The message types.</returns>
		public static string[] GetMessageTypes()
		{
			return new string[] { MessageEventType.Enter, MessageEventType.Used, MessageEventType.Tap, MessageEventType.Collect, MessageEventType.Achievement };
		}

		/// <summary>Picks a random message from the given set.</summary>
		/// <returns>The message, or null if the set is empty.</returns>
		/// <param name="e">Candidate messages.</param>
		public static MessageDef RandomFrom(IEnumerable<MessageDef> e)
		{
			// Materializes the sequence once, so a lazy query such as MessageManager.Where is
			// evaluated a single time before counting and indexing.
			List<MessageDef> validMessages = e.ToList();			
			int sz = validMessages.Count;
			if (sz == 0)
			{
				return null;
			}
			else if (sz == 1)
			{
				return validMessages[0];
			}

			// Next(sz) returns a value from 0 to sz-1; for three candidates, idx is 0, 1 or 2.
			int idx = rand.Next(sz);

			return validMessages[idx];
		}
		#endregion Public Methods and Operators

		#region Methods
		/// <summary>Random message from given predicates.</summary>
		/// <returns>The message.</returns>
		/// <param name="preds">Preds.</param>
		public static MessageDef RandomMessage(params System.Func<MessageDef, bool>[] preds)
		{
			// Predicates are tried in order, and a later one is consulted only if every earlier
			// one matched nothing. The result is null if none match or if no predicates are
			// passed.
			foreach (var p in preds)
			{
				var msg = RandomFrom(MessageManager.Where(p));
				if (msg != null)
				{
					return msg;
				}
			}

			return null;
		}

		/// <summary>Raises the item tapped event.</summary>
		/// <param name="itemName">Item name.</param>
		public static void OnItemTapped(string itemName)
		{
			PlayerDatum item = PlayerManager.GetItem(itemName);
			// Items the player does not hold produce neither a message nor a warning.
			if (item == null)
			{
				return;
			}

			// Tries messages for this item first. A message state of -1 means any state, so an
			// item in state 2 matches state 2 or -1 but not state 1. If nothing matches, it falls
			// back to generic tap messages that have no context and no state restriction.
			MessageDef itemsMsg = RandomMessage(
									msg => (msg.context == itemName) &&
											(msg.state == item.state || msg.state < 0) &&
											msg.action == MessageEventType.Tap,
									msg => string.IsNullOrEmpty(msg.context) &&
											msg.state < 0 &&
											msg.action == MessageEventType.Tap
									);

			if (itemsMsg != null)
			{
				MessageManager.InvokeMessage(itemsMsg);
			}
			else
			{
				Logger.LogWarning("No tap message for {0}:{1}!", itemName, item.state);
			}
		}

		/// <summary>Raises the item used with event.</summary>
		/// <param name="item1">Item1.</param>
		/// <param name="item2">Item2.</param>
		public static void OnItemUsedWith(string item1, string item2)
		{
			PlayerDatum item1DatumPlayer = PlayerManager.GetItem(item1);
			PlayerDatum item2DatumPlayer = PlayerManager.GetItem(item2);
			// Both items must be known to the player, because their states feed the predicates
			// below.
			if (item1DatumPlayer == null)
			{
				Logger.LogWarning("Unknown item: {0}", item1);
				return;
			}
			if (item2DatumPlayer == null)
			{
				Logger.LogWarning("Unknown item: {0}", item2);
				return;
			}

			// Four tiers from specific to generic: item1 used on item2, item1 used on anything
			// (empty target), anything used on item2 (empty context), and finally fully generic.
			// Throughout, state or targetState below zero matches any state.
			MessageDef usedMsg = RandomMessage(	
			                    msg =>	msg.context == item1 &&
										(msg.state < 0 || msg.state == item1DatumPlayer.state) &&
										(msg.targetState < 0 || msg.targetState == item2DatumPlayer.state) &&
										msg.target == item2 && 
										msg.action == MessageEventType.Used,

									msg => msg.context == item1 && 
									    string.IsNullOrEmpty(msg.target) && 
										(msg.state < 0 || msg.state == item1DatumPlayer.state) &&
										msg.action == MessageEventType.Used, 
									msg => msg.target == item2 && 
										string.IsNullOrEmpty(msg.context) && 
										(msg.targetState < 0 || msg.targetState == item2DatumPlayer.state) && 
										msg.action == MessageEventType.Used,

									msg => string.IsNullOrEmpty(msg.context) && 
										string.IsNullOrEmpty(msg.target) &&
										msg.state < 0 &&									
										msg.action == MessageEventType.Used
									);

			if (usedMsg != null)
			{
				MessageManager.InvokeMessage(usedMsg);
			}
			else
			{
				Logger.LogWarning("No used message for {0}:{1} on {2}:{3}!", item1DatumPlayer.name, item1DatumPlayer.state, item2DatumPlayer.name, item2DatumPlayer.state);
			}
		}

		/// <summary>Raises the item collected event.</summary>
		/// <param name="itemName">Item name.</param>
		public static void OnItemCollected(string itemName, int itemState = 0)
		{
			var libItem = Library.GetItem(itemName);

			// Checks the library rather than the player inventory, and only items of type Item get
			// collect messages. The collect predicates ignore state.
			if (libItem == null)
				return;

			if (libItem.type != LibraryItemType.Item)
				return;

			MessageDef itemsMsg = RandomMessage(
				msg => msg.context == itemName && msg.action == MessageEventType.Collect,
				msg => string.IsNullOrEmpty(msg.context) && msg.action == MessageEventType.Collect
				);

			if (itemsMsg != null)
			{
				MessageManager.InvokeMessage(itemsMsg);
			}
			else
			{
				Logger.LogWarning("No collect message for {0}!", itemName);

			}
		}

		/// <summary>Raises the room entered event.</summary>
		/// <param name="roomName">Room name.</param>
		public static void OnRoomChanged(string roomName)
		{
			// Don't fire if empty
			if (string.IsNullOrEmpty(roomName))
			{
				Logger.LogUIWarning("Empty room name enter");
				return;
			}

			Logger.LogUI("Attempting to load message for entering room {0}", roomName);
			// A room's state is read from the player item that has the room's name. If the player
			// has no such item, state 0 is used.
			PlayerDatum itemRoom = PlayerManager.GetItem(roomName);
			var itemState = 0;
			if (itemRoom == null)
			{
				Logger.LogUI("Player entered room '{0}' but does not have item.", roomName);
			}
			else
			{
				itemState = itemRoom.state;
			}

			OnRoomEnter(roomName, itemState);
		}

		/// <summary>Raises the room entered event.</summary>
		/// <param name="roomName">Room name.</param>
		public static void OnRoomEnter(string roomName, int roomState = -1)
		{
			Logger.LogUI("Player entered room {0} with state {1}.  Invoking any messages.", roomName, roomState);
			// There is no generic fallback here. With the default roomState of -1, only messages
			// whose state is below zero can match, because the equality test would need state -1,
			// which is also below zero.
			MessageDef enterMsg = RandomMessage(
									msg => (msg.context == roomName) &&
											(msg.state < 0 || msg.state == roomState) &&
											msg.action == MessageEventType.Enter
									);
			if (enterMsg != null)
			{
				MessageManager.InvokeMessage(enterMsg);
			}
			else
			{
				Logger.LogUIWarning("No room enter message for {0}:{1}!", roomName, roomState);
			}
		}
		#endregion Methods
	}

}
