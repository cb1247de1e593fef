/*
 * Game action that advances the state of a named player item, creating the item first if the
 * player does not have it. Run only calls Exit, so the change happens either when the action runs
 * or when an interrupted listener calls Exit on actions it has not started, and the advance is not
 * skipped either way.
 */
using System.Collections;

namespace SELVARIA.Toolkit
{
	internal class AdvanceItemStateAction : GameAction
	{
		public AdvanceItemStateAction () { }

		public override GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("itemName") };
		}
		
		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			Exit(entry, target);
			yield break;
		}
		
		// See AdvanceRoomStateAction.Exit for basic justification of this approach, at least economically!
		public override void Exit(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			string itemName = entry.GetStringValue("itemName");
			
			Logger.LogRoom("Event advancing item state of {0} on gameobject {1}", itemName, target.name);

			// An item not yet held is added with 0 before advancing, so the log below reports 0 to
			// 1 for it.
			if (!PlayerManager.HasItem(itemName)) {
				PlayerManager.AddItem(itemName, 0);
			}

			PlayerDatum item = PlayerManager.GetItem(itemName);
			
			Logger.LogRoom("Advancing state of item {0} from {1} to {2}", itemName, item.state, item.state + 1);

			item.AdvanceState();
		}
	}
}
