using System.Collections;

namespace SELVARIA.Toolkit
{
	/// <summary>
	/// Starts a music track under a lock keyed to the target.
	/// </summary>
	internal class PlayTrackAction : GameAction
	{
		public PlayTrackAction () { }
		
		
		public override GamePropertyArg[] GetArgs()
		{
			return new GamePropertyArg[] { new GamePropertyArg("name") };
		}
		
		public override IEnumerator Run(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			Logger.LogRoom("Event playing track: {0}", entry.GetArgValue("name"));
			
			if (MusicManager.Instance == null) {
				Logger.LogRoomWarning("MusicManager not instantiated. Can't play track.");
				yield break;
			}

			// Pre-emptively release the music lock in case it's being held with the wrong target
			MusicManager.Instance.MusicLock.Release(target);
			
			MusicManager.Instance.Play(entry.GetArgValue("name"), target);
			yield break;
		}

		// Release the 'music lock' so we don't suppress subsequent audio events
		public override void Cleanup(GameActionEntry entry, UnityEngine.GameObject target = null)
		{
			// Like Run, does nothing without a MusicManager.
			if (MusicManager.Instance != null) {
				MusicManager.Instance.MusicLock.Release(target);
			}
		}
	}
}
