/*
 * Action that shows or hides the target's Renderer based on its 'enabled' argument; the target
 * must have a Renderer.
 */
using System.Collections;

namespace SELVARIA.Toolkit
{
	internal class RenderVisibilityAction : GameAction
	{
		public RenderVisibilityAction () { }

		public override GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("enabled", "0", "bool") };
		}
		
		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			UnityEngine.Renderer rend = target.GetComponent<UnityEngine.Renderer>();

			// Logs both the parsed bool and the raw string, so a value that parsed differently
			// than expected can be seen.
			Logger.LogRoom("Setting renderer visibly on {0} to {1} ({2})",
				target.name, entry.GetBoolValue("enabled"), entry.GetStringValue("enabled"));
			rend.enabled = entry.GetBoolValue("enabled");
			
			yield break;
		}
	}
}
