using System.Collections;

namespace SELVARIA.Toolkit
{
	/// <summary>
	/// Advances the state of the room item the target refers to. The work is in Exit, so it still
	/// runs if the listener is interrupted before this action.
	/// </summary>
	internal class AdvanceRoomStateAction : GameAction
	{
		public AdvanceRoomStateAction () { }
		
		public override GamePropertyArg[] GetArgs()
		{
			return null;
		}
		
		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			// Run only delegates to Exit. The listener runs Exit only for actions still queued, so
			// the state advances exactly once either way.
			Exit(entry, target);
			yield break;
		}
		
		// It is mission-critical that room states advance regardless of distractions, so
		// actually advancing the state is done in the Exit method which is guaranteed to run
		//
		// (So if you're pressing a button while a story screen is up or something, you don't get
		// locked out of progress because of a one-off click!)
		//
		// As this has the effect of  making room action instant (instead of instantly kicking
		// off animations, waiting for them to complete, and advancing the state), there may be
		// some other approach that preserves the illusion of the arrow action but also ensures
		// that clicking the arrow somewhere does not lock-out progress.
		public override void Exit(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			Logger.LogRoom("Event advancing room state on {0}", target.name);
			
			// As room states are const PlayerDatum, we have to look up these values rather than
			// grab the datum directly from the item context (since the UsedWithContext is the room
			// being tapped on) - seems that this refactoring is likely overdue
			IContextRelated related = target.GetComponent<IContextRelated>();
			
			if (related == null) {
				throw new UnityEngine.UnityException(string.Format("No components attached to {0} that reference an item to advance!", target.name));
			}
			
			string itemName = related.GetContext();
			PlayerDatum item = PlayerManager.GetItem(itemName);

			if (item == null) {
				throw new UnityEngine.UnityException(string.Format("Item {0} does not exist!", itemName));
			}
			
			// Throws above rather than advancing when the component or the item is missing.
			item.AdvanceState();
		}
	}
}
