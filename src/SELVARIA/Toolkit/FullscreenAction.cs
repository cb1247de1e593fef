/*
 * Action that acquires or releases the drawer's fullscreen lock for the target, and releases it
 * again when the listener cleans up its finished actions.
 */
using System.Collections;
using SELVARIA.UI;

namespace SELVARIA.Toolkit
{
	internal class FullscreenAction : GameAction
	{
		public FullscreenAction () { }

		public override GamePropertyArg[] GetArgs() {
			return new GamePropertyArg[] { new GamePropertyArg("enabled", "0", "bool") };
		}

		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			// An entry with no 'enabled' argument at all counts as true and acquires the lock.
			if (entry.GetArg("enabled") == null || entry.GetBoolValue("enabled")) {
				DrawerController.Instance.FullscreenLock.Acquire(target);
			} else {
				DrawerController.Instance.FullscreenLock.Release(target);
			}

			yield break;
		}

		/// <summary>
		/// Releases the lock no matter whether Run acquired or released it.
		/// </summary>
		public override void Cleanup(GameActionEntry entry, UnityEngine.GameObject target = null) {
			DrawerController.Instance.FullscreenLock.Release(target);
		}
	}
}
