/*
 * Action that holds its listener's coroutine until the target's Spine animation is done, checking
 * once per frame. With a SpineController it waits while the controller is in the OneOff state.
 * Otherwise it waits on track 0 of the SkeletonAnimation, and it throws if neither component
 * exists.
 */
using System.Collections;
using Spine.Unity;

namespace SELVARIA.Toolkit
{
	internal class WaitForSpineAction : GameAction
	{
		public WaitForSpineAction () { }

		public override GamePropertyArg[] GetArgs()
		{
			return null;
		}

		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			// Preferred method: SpineController is used
			SpineController animCtl = target.GetComponent<SpineController>();
			if (animCtl != null) {
				Logger.LogVideo("Waiting for animation.");
				// Returns straight away if no one-off animation is playing when the action starts.
				while (animCtl.GetAnimState() == SpineController.AnimState.OneOff) {
					yield return null;
				}
				Logger.LogVideo("SpineController has returned to idle.");
			}
			else // Fallback: directly use SkeletonAnimation, bypassing SpineController
			{
				SkeletonAnimation anim = target.GetComponent<SkeletonAnimation>();
				if (anim == null) {
					throw new UnityEngine.UnityException(string.Format("There is no SekeletonAnimation or SpineController on {0}", target.name));
				}

				Logger.LogRoomWarning("Warning - using direct animation play on SkeletonAnimation instead of using SpineController on {0}", target.name);
				// An empty track 0 ends the wait at once; otherwise the wait lasts until the
				// current entry reports IsComplete.
				while (anim.state.GetCurrent(0) != null && !anim.state.GetCurrent(0).IsComplete) {
					yield return null;
				}
				Logger.LogVideo("Spine animation complete.");
			}

			yield break;
		}
	}
}
