/*
 * Action that marks the named item invisible through PlayerManager. As in the state-advance
 * actions, the work lives in Exit, which the listener also calls on unstarted actions when it is
 * interrupted, so the change still takes effect.
 */
using System.Collections;

namespace SELVARIA.Toolkit
{
	internal class SetInvisibleAction : GameAction
	{
		public SetInvisibleAction () { }
		
		public override GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("itemName") };
		}
		
		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			Exit(entry, target);
			yield break;
		}
		
		// See AdvanceRoomStateAction for basic explanation of this.
		public override void Exit(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			string itemName = entry.GetStringValue("itemName");
			PlayerManager.SetInvisible(itemName);
		}
	}
}
