/*
 * Action that blocks the listener's action sequence until SFXManager reports that no sound is
 * playing, checking once per frame; it returns at once if nothing is playing.
 */
using System.Collections;

namespace SELVARIA.Toolkit
{
	internal class WaitSoundAction : GameAction
	{
		public WaitSoundAction () { }
		
		public override GamePropertyArg[] GetArgs()
		{
			return null;
		}

		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			while (SFXManager.Instance.IsPlaying()) {
				yield return null;
			}

			Logger.LogRoom("Sound finished playing.");
			
			yield break;
		}
	}
}
