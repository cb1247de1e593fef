using System.Collections;

namespace SELVARIA.Toolkit
{
	/// <summary>
	/// Fires a named custom trigger through InteractionEventMessenger. The call is in Exit, so the
	/// trigger still fires when the listener is cut off.
	/// </summary>
	internal class TriggerAction : GameAction
	{
		public TriggerAction () { }		
		
		public override GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("name") };
		}
		
		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			Exit(entry, target);

			yield break;
		}

		// Particularly valuable for triggering animations or sounds off the Go Home button,
		// which otherwise abruptly close the room before completion
		public override void Exit(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			InteractionEventMessenger.InvokeTrigger(entry.GetArgValue("name"));
		}
	}
}
