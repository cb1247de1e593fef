// Stand-in for the Unity engine (UnityEngine.Analytics): plain replacement so the game's code can run; not Unity's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

	public static class Analytics
	{
		// recorded as "name {k=v, ...}" for the host's screen
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			var pairs = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
			Engine.AnalyticsEvents.Add(customEventName + " {" + pairs + "}");
			return AnalyticsResult.Ok;
		}
	}
}
