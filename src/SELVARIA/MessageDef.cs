using UnityEngine;
using SimpleJSON;

namespace SELVARIA
{
	/// <summary>Defines a tip,hint, or loadable message</summary>
	[System.Serializable]
	public class MessageDef
	{
		/// <summary>
		/// The message id unique in its case
		/// </summary>
		public string id;

		/// <summary>
		/// The message type, important for branching and character dialogue
		/// </summary>
		public MessageType type;

		/// <summary>
		/// The text of the message
		/// </summary>
		public string text;

		/// <summary>
		/// Dialogue character name attached to this message
		/// </summary>
		public string characterName;

		/// <summary>
		/// Chain to invoke after this message is done
		/// </summary>
		public string[] chain;

		/// <summary>Case id to restrict message to</summary>
		public int caseId = -1;

		/// <summary>Message severity for failed messages</summary>
		public int severity;

		/// <summary>Target of message triggering(what to inventory or room) </summary>
		public string context;

		/// <summary>Target object to invoke on.</summary>
		public string target;

		/// <summary>
		/// Load a message triggered when object executes action
		/// </summary>
		public string conditions;

		/// <summary>
		/// Invoke action based on the item being tapped or collected.  This should match the GrabItemTrigger logic.
		/// </summary>
		public string action;

		/// <summary>
		/// How long to display this message in the UI
		/// </summary>
		public float time;

		/// <summary>
		/// The target item state to match for a message
		/// </summary>
		public int targetState = -1;

		/// <summary>
		/// The context's state to match for a message
		/// </summary>
		public int state = -1;

		/// <summary>
		/// The above message if it is an animation
		/// </summary>
		public string anim;

		/// <summary>
		/// The above message if it is a sound
		/// </summary>
		public string sound;

		/// <summary>Initializes a new instance of the SELVARIA.MessageDef class.</summary>
		public MessageDef()
		{

		}

		/// <summary>Initializes a new instance of the SELVARIA.MessageDef class.</summary>
		/// <param name="id">Identifier.</param>
		/// <param name="text">Text.</param>
		public MessageDef(string id, string text)
		{
			// Other fields keep their initializers: state and targetState -1 (match any), and
			// caseId -1 (kept across case changes).
			this.id = id;
			this.text = text;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="SELVARIA.MessageDef"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="SELVARIA.MessageDef"/>.</returns>
		public override string ToString()
		{
			return string.Format("[MessageDef] {0}: '{1}' ({2} {3})", id, text, caseId, characterName);
		}
	}

	/// <summary>Message icon.</summary>
	[System.Serializable]
	public class MessageIcon
	{
		private string name;

		private Sprite icon;

		public MessageIcon()
		{
			// Empty...
		}
	}

	/// <summary>Packet of string and bool referencing a simple message packet.
	/// Structure will live on the stack and calls directly to MessageManager for registration and invocation.</summary>
	[System.Serializable]
	public struct MessagePacket
	{
		/// <summary>The interrupt flag for the message.</summary>
		public bool interrupt;

		/// <summary>
		/// MessageDef is a class, so copies of this struct share the same message instance.
		/// </summary>
		private MessageDef _msg;
		/// <summary>Simple message wrapper for text and type.</summary>
		public MessageDef msg { get { return _msg; } set { _msg = value; } }

		/// <summary>Render this message into a string</summary>
		public string Render()
		{
			// msg must be set first; a default packet holds null and this throws.
			return msg.text;
		}
	}



}
