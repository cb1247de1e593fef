/*
 * Action that writes its message argument to the room log and finishes at once without waiting a
 * frame.
 */
using System.Collections;

namespace SELVARIA.Toolkit
{
	internal class LogAction : GameAction
	{
		public LogAction () { }

		public override GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("message") };
		}
		
		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{			
			Logger.LogRoom("Event message: {0}", entry.GetArgValue("message"));

			yield break;
		}
	}
}
