/*
 * Action that waits for the number of seconds in its float 'secs' argument, checking once per
 * frame.
 */
using System.Collections;
using UnityEngine;

namespace SELVARIA.Toolkit
{
	internal class WaitSecsAction : GameAction
	{
		public WaitSecsAction () { }
		
		
		public override GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("secs", "1", "float") };
		}
		
		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			float secs =  entry.GetFloatValue("secs");
			Logger.LogRoom("Waiting for {0} seconds. ({1})", secs, entry.GetStringValue("secs"));
			
			float startTime = Time.time;
			
			// Time.time is scaled game time. A secs value of 0 or less ends without waiting, while
			// 1.5 keeps yielding until 1.5 scaled seconds have passed.
			while (Time.time < startTime + secs) {
				yield return null;
			}
		}
	}
}
