/*
 * Lowercase string constants for kinds of message event, used as plain string keys instead of an
 * enum.
 */
namespace SELVARIA
{
	public class MessageEventType {
		public const string Enter = "enter";
		public const string Used = "used";
		public const string Tap = "tap";
		public const string Collect = "collect";
		public const string Achievement = "achievement";
	}
}
