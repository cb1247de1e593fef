namespace SELVARIA.Networking
{
	public enum SweepstakesPlayerState
	{
		NotActive,
		NotRegistered,
		Registered
	}
}
