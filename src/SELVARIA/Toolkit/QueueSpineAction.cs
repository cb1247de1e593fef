/*
 * Action that queues a Spine animation to follow the current one on the target and finishes at
 * once. It goes through SpineController when one is present, and otherwise works directly on track
 * 0 of the SkeletonAnimation.
 */
using System.Collections;
using Spine.Unity;

namespace SELVARIA.Toolkit
{
	internal class QueueSpineAction : GameAction
	{
		public QueueSpineAction () { }
		
		public override GamePropertyArg[] GetArgs()
		{
			// loop has no default value, so it must be filled in on the entry before the fallback
			// path parses it.
			return new GamePropertyArg[] { new GamePropertyArg("animName"), new GamePropertyArg("loop") };
		}

		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			string animName = entry.GetArgValue("animName");
			
			// Preferred method: SpineController is used
			SpineController animCtl = target.GetComponent<SpineController>();
			if (animCtl != null) {
				Logger.LogRoom("Playing animation {0}", animName);
				animCtl.QueueAnim(animName);
			}
			else // Fallback: directly use SkeletonAnimation, bypassing SpineController
			{
				SkeletonAnimation anim = target.GetComponent<SkeletonAnimation>();
				if (anim == null) {
					throw new UnityEngine.UnityException(string.Format("There is no SekeletonAnimation or SpineController on {0}", target.name));
				}
				
				Logger.LogRoomWarning("Warning - using direct animation play on SkeletonAnimation instead of using SpineController on {0}", target.name);
				// AddAnimation with a delay of 0 appends to track 0 after the current entry
				// instead of replacing it, unlike PlaySpineAction.
				anim.state.AddAnimation(0, animName, entry.GetBoolValue("loop"), 0f);
			}
			
			yield break;
		}
	}
}
