namespace SELVARIA.Proto
{
	public enum SpinnerDirection
	{
		None,
		Clockwise,
		CounterClockwise
	}
}
