/*
 * Action that starts a one-off Spine animation on the target. It prefers the target's
 * SpineController and falls back to track 0 of the SkeletonAnimation. It returns right after
 * starting the animation without waiting for it to finish.
 */
using System.Collections;
using Spine.Unity;

namespace SELVARIA.Toolkit
{
	internal class PlaySpineAction : GameAction
	{
		public PlaySpineAction () { }
		
		public override GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("animName"), new GamePropertyArg("loop", "0", "bool") };
		}

		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			string animName = entry.GetArgValue("animName");

			// Preferred method: SpineController is used
			SpineController animCtl = target.GetComponent<SpineController>();
			// The loop argument is read only on the fallback path; PlayOneOff takes just the
			// animation name.
			if (animCtl != null)
			{
				Logger.LogRoom("Playing animation {0}", animName);
				animCtl.PlayOneOff(animName);
			}
			else // Fallback: directly use SkeletonAnimation, bypassing SpineController
			{
				SkeletonAnimation anim = target.GetComponent<SkeletonAnimation>();
				if (anim == null) {
					throw new UnityEngine.UnityException(string.Format("There is no SekeletonAnimation or SpineController on {0}", target.name));
				}

				Logger.LogRoomWarning("Warning - using direct animation play on SkeletonAnimation instead of using SpineController on {0}", target.name);
				// SetAnimation replaces whatever is playing on track 0 immediately.
				anim.state.SetAnimation(0, animName, entry.GetBoolValue("loop"));
			}

			yield break;
		}
	}
}
