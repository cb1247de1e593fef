/*
 * Action that displays a named alert through AlertManager, and dismisses the same alert when the
 * listener cleans up its finished actions.
 */
using System.Collections;

namespace SELVARIA.Toolkit
{
	internal class ShowAlertAction : GameAction
	{		
		public ShowAlertAction () { }
		
		
		public override GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("alert", "EpisodeSelectionAlert", "alert") };
		}
		
		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			Logger.LogRoom("Showing alert by action: {0}", entry.GetStringValue("alert"));
			SELVARIA.UI.AlertManager.Instance.DisplayAlert(entry.GetStringValue("alert"));
			yield break;
		}
		
		public override void Cleanup(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			// Reads the same argument as Run, so it targets the alert name that this entry
			// displayed.
			SELVARIA.UI.AlertManager.Instance.DismissAlert(entry.GetStringValue("alert"));
		}
	}
}
