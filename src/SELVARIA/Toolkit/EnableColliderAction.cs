/*
 * Action that sets the enabled flag of the target's Collider from its 'enabled' argument in a
 * single step, and throws if the target has no Collider.
 */
using System.Collections;

namespace SELVARIA.Toolkit
{
	internal class EnableColliderAction : GameAction
	{
		public EnableColliderAction () { }

		public override GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("enabled", "0", "bool") };
		}

		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			UnityEngine.Collider col = target.GetComponent<UnityEngine.Collider>();

			if (col == null) {
				throw new UnityEngine.UnityException(string.Format("There is no collider attached to {0}, so I cannot enable it.", target));
			}

			// The string argument goes through StringToBool, so "1" or "true" enables the
			// collider, while "0", "false" or the default "0" disables it.
			col.enabled = entry.GetBoolValue("enabled");
			Logger.LogRoom("Setting collider on {0} enabled to {1}", target, col.enabled);
			
			yield break;
		}
	}
}
