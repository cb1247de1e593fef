/*
 * Condition entries that a listener checks before it runs its actions. Each entry stores a type
 * name that keys into a static library of GameCondition objects. The library supplies the argument
 * template when the type is set, and it performs the check in Eval by reading the entry's own
 * argument values. The six concrete conditions test item ownership, item state, the global game
 * state, or the state of the room item that the target refers to.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace SELVARIA.Toolkit
{
	public class GameConditionType
	{
		public const string HasItem = "HasItem";
		public const string NotHasItem = "NotHasItem";
		public const string HasItemState = "HasItemState";
		public const string NotHasItemState = "NotHasItemState";
		public const string GameIsState = "GameIsState";
		public const string RoomIsState = "RoomIsState";
	}

	[System.Serializable]
	public class GameConditionEntry : GameProperty
	{
		/// <summary>
		/// Maps each GameConditionType name to one shared, stateless instance that evaluates it;
		/// entries hold only the name and their own args.
		/// </summary>
		public static readonly Dictionary<string, GameCondition> library;
		
		static GameConditionEntry()
		{
			library = new Dictionary<string, GameCondition>();
			
			AddEntry(GameConditionType.HasItem, new HasItem());
			AddEntry(GameConditionType.HasItemState, new HasItemState());
			AddEntry(GameConditionType.GameIsState, new GameIsState());
			
			AddEntry(GameConditionType.NotHasItem, new NotHasItem());
			AddEntry(GameConditionType.NotHasItemState, new NotHasItemState());
			AddEntry(GameConditionType.RoomIsState, new RoomIsState());
		}
		
		public GameConditionEntry (string type)
		{
			SetTypeName(type);
		}
		
		/// <summary>
		/// Falls back to whichever type the dictionary enumerates first, so a newly added condition
		/// starts with a valid type and args.
		/// </summary>
		public GameConditionEntry ()
		{
			if (library.Count > 0) {
				KeyValuePair<string, GameCondition> kvp = library.First();
				SetTypeName(kvp.Key);
			}
		}
		
		/// <summary>
		/// Assigning by index replaces an existing condition with the same name instead of
		/// throwing.
		/// </summary>
		public static void AddEntry (string name, GameCondition condition)
		{
			library[name] = condition;
		}
		
		public static GamePropertyArg[] GetGamePropertyArgs (string type)
		{
			return library[type].GetArgs();
		}

		/// <summary>
		/// The dictionary lookup throws KeyNotFoundException when type is not a registered name.
		/// </summary>
		public bool Eval (GameObject target = null)
		{
			return library[type].Eval(this, target);
		}

		/// <summary>
		/// Replaces args with a fresh template, which discards any values already set.
		/// </summary>
		public override void ResetArgs ()
		{
			args = GetGamePropertyArgs(type);
		}

		public override string[] GetClassTypes ()
		{
			return library.Keys.ToArray();
		}
	}

	public class HasItem : GameCondition
	{
		public HasItem () { }
		
		public GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("itemName") };
		}
		
		public bool Eval(GameConditionEntry entry, UnityEngine.GameObject target = null)
		{
			// Only whether the item is present matters here; NotHasItem below returns the exact
			// negation.
			return PlayerManager.HasItem(entry.GetArgValue("itemName"));
		}	
	}
	
	public class NotHasItem : GameCondition
	{
		public NotHasItem () { }
		
		public GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("itemName") };
		}
		
		public bool Eval(GameConditionEntry entry, UnityEngine.GameObject target = null)
		{
			return !PlayerManager.HasItem(entry.GetArgValue("itemName"));
		}	
	}

	public class GameIsState : GameCondition
	{
		public GameIsState() { }

		public GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("state", "0", "gameState") };
		}

		public bool Eval(GameConditionEntry entry, UnityEngine.GameObject target = null)
		{
			// The enum is cast to int and compared with the parsed argument; an argument that
			// cannot be parsed reads as 0.
			return ((int)GameManager.state == entry.GetIntValue("state"));
		}
	}

	public class HasItemState : GameCondition
	{
		public HasItemState () { }

		public GamePropertyArg[] GetArgs() {
			return new GamePropertyArg[] {
				new GamePropertyArg("itemName"),
				new GamePropertyArg("itemState", "0", "int")
			};
		}

		public bool Eval(GameConditionEntry entry, UnityEngine.GameObject target = null)
		{
			// Passes the parsed state to the two-argument form of PlayerManager.HasItem;
			// NotHasItemState below is its exact negation.
			return PlayerManager.HasItem(entry.GetArgValue("itemName"), entry.GetIntValue("itemState"));
		}
	}

	public class NotHasItemState : GameCondition
	{
		public NotHasItemState () { }

		public GamePropertyArg[] GetArgs() {
			return new GamePropertyArg[] {
				new GamePropertyArg("itemName"),
				new GamePropertyArg("itemState", "0", "int")
			};
		}

		public bool Eval(GameConditionEntry entry, UnityEngine.GameObject target = null)
		{
			return !PlayerManager.HasItem(entry.GetArgValue("itemName"), entry.GetIntValue("itemState"));
		}
	}

	public class RoomIsState : GameCondition
	{
		public RoomIsState () { }

		public GamePropertyArg[] GetArgs() {
			return new GamePropertyArg[] {
				new GamePropertyArg("state", "-1", "int")
			};
		}

		/// <summary>
		/// Needs a target: the room item is found through the IContextRelated component on it, and
		/// a missing component or an unknown item throws instead of returning false.
		/// </summary>
		public bool Eval(GameConditionEntry entry, UnityEngine.GameObject target = null) {
			Logger.LogRoom("Checking room state on {0}", target.name);

			// As room states are const PlayerDatum, we have to look up these values rather than
			// grab the datum directly from the item context (since the UsedWithContext is the room
			// being tapped on) - seems that this refactoring is likely overdue
			IContextRelated related = target.GetComponent<IContextRelated>();

			if (related == null) {
				throw new UnityException(string.Format("No components attached to {0} that reference an item to advance!", target.name));
			}

			string itemName = related.GetContext();
			PlayerDatum item = PlayerManager.GetItem(itemName);

			if (item == null) {
				throw new UnityException(string.Format("Item {0} does not exist!", itemName));
			}

			// Example: a room item in state 2 gives true for the argument "2" and false for "3".
			return item.state == entry.GetIntValue("state");
		}
	}
}
