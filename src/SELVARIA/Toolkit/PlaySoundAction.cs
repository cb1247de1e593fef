/*
 * Action that logs the sound named by its 'name' argument and plays it through SFXManager, then
 * finishes at once without waiting for the sound to end.
 */
using System.Collections;

namespace SELVARIA.Toolkit
{
	internal class PlaySoundAction : GameAction
	{
		public PlaySoundAction () { }

		public override GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("name", "soundName", "sound") };
		}
		
		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			Logger.LogRoom ("Event playing sound: {0}", entry.GetArgValue("name"));
			SFXManager.Instance.PlaySound(entry.GetArgValue("name"));
			
			yield break;
		}
	}
}
