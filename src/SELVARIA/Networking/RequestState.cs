namespace SELVARIA.Networking
{
	public enum RequestState
	{
		Pending,
		Processing,
		Success,
		Error
	}
}
