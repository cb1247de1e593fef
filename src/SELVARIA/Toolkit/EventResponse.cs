/*
 * Carries a success flag and a stop flag, and converts implicitly to and from bool through success
 * alone.
 */
namespace SELVARIA.Toolkit
{
	public class EventResponse
	{
		public bool success;
		public bool stop;

		public EventResponse(bool success = true, bool stop = false) {
			this.success = success;
			this.stop = stop;
		}

		public static implicit operator bool(EventResponse e) {
			return e.success;
		}

		/// <summary>
		/// A plain bool becomes a response with stop false.
		/// </summary>
		public static implicit operator EventResponse(bool b) {
			return new EventResponse(b, false);
		}

		public override string ToString()
		{
			return string.Format("[EventResponse: Success={0}, Stop={1}]", success, stop);
		}
	}
}
