namespace SELVARIA
{
	/// <summary>
	/// What the music and sound managers have in common.
	/// </summary>
	public interface IAudioManager
	{
		void SetVolume(float volume);
		float GetVolume();
		bool IsPlaying();
	}
}
