/*
 * Event descriptions that are matched against listeners. A static library maps each event type
 * name to a GameEvent that produces the argument template for that type. Constructing an entry
 * with a type name copies that template into the entry's args, where the sender fills in the
 * values. Types registered without a GameEvent get no args.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELVARIA.Toolkit
{
	public class GameEventType {
		public const string PreReset = "PreReset";
		public const string Reset = "Reset";
		public const string EnterRoom = "EnterRoom";
		public const string Tapped = "Tapped";
		public const string Dragged = "Dragged";
		public const string UsedWith = "UsedWith";
		public const string Custom = "Custom";
		public const string SpineEvent = "SpineEvent";
		public const string RoomStateEnter = "RoomStateEnter";
		public const string RoomStateExit = "RoomStateExit";
		public const string MessageInvokedFor = "MsgInvokedFor";
		public const string AnimatorEvent = "AnimatorEvent";
	}

	[System.Serializable]
	public class GameEventEntry : GameProperty
	{
		/// <summary>
		/// Holds one GameEvent per registered type name; RoomStateEnter and RoomStateExit share the
		/// same argument shape but use separate instances.
		/// </summary>
		public static readonly Dictionary<string, GameEvent> library;
		
		static GameEventEntry()
		{
			library = new Dictionary<string, GameEvent >();
			
			AddEntry(GameEventType.PreReset);
			AddEntry(GameEventType.Reset);
			AddEntry(GameEventType.EnterRoom);
			AddEntry(GameEventType.Tapped);
			AddEntry(GameEventType.Dragged);
			AddEntry(GameEventType.UsedWith, new GameEvent(
				new GamePropertyArg[] { new GamePropertyArg("itemName") }
			));
			AddEntry(GameEventType.Custom, new CustomGameEvent());
			AddEntry(GameEventType.SpineEvent, new SpineEventEvent());
			AddEntry(GameEventType.RoomStateEnter, new RoomStateEvent());
			AddEntry(GameEventType.RoomStateExit, new RoomStateEvent());
		}
		
		public GameEventEntry (string type)
		{
			SetTypeName(type);
		}
		
		/// <summary>
		/// Defaults to whichever registered type the dictionary enumerates first.
		/// </summary>
		public GameEventEntry ()
		{
			if (library.Count > 0) {
				KeyValuePair<string, GameEvent> kvp = library.First();
				SetTypeName(kvp.Key);
			}
		}
		
		/// <summary>
		/// A null eventArgs becomes a plain GameEvent with no template, so entries of that type end
		/// up with null args.
		/// </summary>
		public static void AddEntry (string name, GameEvent eventArgs = null)
		{
			if (eventArgs == null)
				eventArgs = new GameEvent();
			
			library[name] = eventArgs;
		}
		
		public static GamePropertyArg[] GetGamePropertyArgs (string type)
		{
			return library[type].GetArgs();
		}
		
		public override void ResetArgs ()
		{
			args = GetGamePropertyArgs(type);
		}
		
		public override string[] GetClassTypes ()
		{
			return library.Keys.ToArray();
		}

		// wrapper class to facilitate passing arguments
		public class GameEvent
		{
			/// <summary>
			/// The template; each entry gets its own copies of it, so a value set on one entry
			/// leaves the others alone.
			/// </summary>
			GamePropertyArg[] args;

			public GameEvent(GamePropertyArg[] args = null)
			{
				this.args = args;
			}

			public virtual GamePropertyArg[] GetArgs()
			{
				// Each copy is rebuilt from name, defaultValue and className, so its value resets
				// to the default instead of taking the template's current value.
				return args == null ? null : args.Select(a => new GamePropertyArg(a.name, a.defaultValue, a.className)).ToArray();
			}
		}

		public class CustomGameEvent : GameEvent
		{
			public CustomGameEvent() : base(null) { }

			/// <summary>
			/// Builds a new array on every call instead of copying a stored template.
			/// </summary>
			public override GamePropertyArg[] GetArgs()
			{
				return new GamePropertyArg[] { new GamePropertyArg("name") };
			}
		}

		public class SpineEventEvent : GameEvent
		{
			public SpineEventEvent() : base(null) { }

			public override GamePropertyArg[] GetArgs()
			{
				return new GamePropertyArg[] { new GamePropertyArg("name", "spineEvent", "spineEvent") };
			}
		}

		public class RoomStateEvent : GameEvent
		{
			public RoomStateEvent() : base(null) { }

			public override GamePropertyArg[] GetArgs()
			{
				return new GamePropertyArg[] { new GamePropertyArg("state", "0", "int") };
			}
		}

	}
}
