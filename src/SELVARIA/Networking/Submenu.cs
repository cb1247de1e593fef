namespace SELVARIA.Networking
{
	public enum Submenu
	{
		Legal,
		Settings,
		Sweepstakes
	}
}
