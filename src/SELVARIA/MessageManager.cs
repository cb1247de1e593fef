using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using SimpleJSON;

namespace SELVARIA
{
	/// <summary> Manager library for getting and creating messages. </summary>
	public static class MessageManager
	{
		#region Fields
		/// <summary>
		/// Keyed by id. Adding a message whose id already exists replaces the earlier one.
		/// </summary>
		private static readonly Dictionary<string, MessageDef> messages;
		#endregion Fields

		#region Constructors
		/// <summary>
		/// The case handler is registered before WakeUp, which runs MessageGenerator's static
		/// constructor and hooks room events.
		/// </summary>
		static MessageManager()
		{
			messages = new Dictionary<string, MessageDef>();
			PlayerManager.onCaseChanged += ClearNonCaseMessages;

			// Instantiate MessageGenerator
			MessageGenerator.WakeUp();
		}
		#endregion Constructors

		#region Public Methods and Operators
		/// <summary>Auto-generate text message.</summary>
		/// <param name="text">Message text.</param>
		/// <param name="interrupt">If set to <c>true</c> interrupt.</param>
		public static void LegacyShowMonologue(string text, bool interrupt = true)
		{
			MessageDef txt = new MessageDef();
			txt.text = text;
			// The id is the text, so showing the same text twice reuses one entry and replaces the
			// earlier definition.
			txt.id = text;
			txt.type = MessageType.Monologue;

			// Right now it's just displaying strings
			AddMessage(txt);

			// Invoked by id after adding, so the lookup finds the instance just stored.
			InvokeMessage(txt.id, interrupt);
		}

		/// <summary>Auto-genarate character messages.</summary>
		/// <param name="character">Character.</param>
		/// <param name="text">Text.</param>
		/// <param name="interrupt">If set to <c>true</c> interrupt.</param>
		public static void ShowDialogue(string character, string text, bool interrupt = true)
		{
			MessageDef txt = new MessageDef();
			txt.text = text;
			txt.id = text;
			txt.type = MessageType.Dialogue;
			txt.characterName = character;

			// Right now it's just displaying strings
			AddMessage(txt);

			InvokeMessage(txt.id, interrupt);
		}

		/// <summary>Auto-generate debug message.</summary>
		/// <param name="text">Text.</param>
		public static void ShowDebug(string text)
		{
			MessageDef txt = new MessageDef();
			txt.text = text;
			txt.id = text;
			txt.type = MessageType.Debug;

			// Right now it's just displaying strings
			AddMessage(txt);

			InvokeMessage(txt.id);
		}

		/// <summary>Invoke the Event which will loadup UI...</summary>
		/// <param name="messageId">The identifier.</param>
		public static void InvokeMessage(string messageId, bool interrupt = true)
		{
			MessageDef msg = GetMessage(messageId);
			if (msg == null)
			{
				Logger.LogError(string.Format("Invoked non-existent message '{0}'", messageId));
				return;
			}

			InvokeMessage(msg, interrupt);
		}

		/// <summary>Invoke the Event which will loadup UI...</summary>
		/// <param name="msg">The message.</param>
		public static void InvokeMessage(MessageDef msg, bool interrupt = true)
		{
			MessagePacket pkt = new MessagePacket() { msg = msg, interrupt = interrupt };
			InvokeMessage(pkt);
		}

		/// <summary>Invoke the Event which will loadup UI...</summary>
		/// <param name="pkt">Message packet.</param>
		public static void InvokeMessage(MessagePacket pkt)
		{
			if (GameManager.onMessageInvoked != null)
			{
				GameManager.onMessageInvoked(pkt);
			}

			// Chained ids are invoked after the event, without interrupt, and followed depth-first
			// through their own chains. An unknown id logs an error and is skipped.
			if (pkt.msg.chain == null)
			{
				return;
			}

			foreach (string chainedMsg in pkt.msg.chain)
			{
				Logger.LogCore("Invoking chained message of {0}: {1}", pkt.msg.id, chainedMsg);
				InvokeMessage(chainedMsg, false);
			}
		}

		/// <summary>Adds the message.</summary>
		/// <param name="msg">Message.</param>
		public static void AddMessage(MessageDef msg)
		{
			// A missing id falls back to the text. text must be non-null, or the Replace calls
			// below throw.
			if (msg.id == null)
			{
				msg.id = msg.text;
				Logger.LogUIWarning("Message did not have an id: {0}", msg.id);
			}

			// cleanup text
			msg.text = msg.text.Replace("\n", string.Empty);
			msg.text = msg.text.Replace("\r", string.Empty);
			messages[msg.id] = msg;
		}

		/// <summary>Gets the message.</summary>
		/// <returns>The message.</returns>
		/// <param name="messageId">Identifier.</param>
		public static MessageDef GetMessage(string messageId)
		{
			// Returns null for an unknown id. A null messageId throws from the dictionary.
			if (!messages.ContainsKey(messageId))
			{
				return null;
			}

			return messages[messageId];
		}

		/// <summary>The only public thing we have for messages apparently.</summary>
		/// <returns>all message ids.</returns>
		public static string[] GetAllMessageIds()
		{
			return messages.Keys.ToArray();
		}

		/// <summary>Gets all message defs.</summary>
		/// <returns>Messages Enumerator.</returns>
		public static IEnumerable<MessageDef> All()
		{
			foreach (var pair in messages)
			{
				yield return pair.Value;
			}
		}

		/// <summary>Gets the messages matching a predicate.</summary>
		/// <returns>The messages.</returns>
		/// <param name="pred">Predicate.</param>
		public static IEnumerable<MessageDef> Where(System.Func<MessageDef, bool> pred)
		{
			// Lazy over the live dictionary, so materialize the result (as RandomFrom does) before
			// adding or removing messages.
			return messages.Values.Where(msg => pred(msg));
		}
		#endregion Public Methods and Operators

		#region Methods
		private static void ClearNonCaseMessages(int currentCase)
		{
			// Keys are collected first because removing from a dictionary while enumerating it
			// throws.
			List<string> toRemove = new List<string>();

			foreach (var kvp in messages)
			{
				// A negative caseId marks a message shared by every case, so it survives case
				// changes.
				if (kvp.Value.caseId >= 0 && kvp.Value.caseId != currentCase)
				{
					toRemove.Add(kvp.Key);
				}
			}

			foreach (var s in toRemove)
			{
				messages.Remove(s);
			}
		}
		#endregion Methods
	}

}
