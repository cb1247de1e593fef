using System;
using System.Reflection;
using SELVARIA.Core;
using Xunit;

public class TimeConverterTests : IDisposable
{
    static readonly string tzBefore = Environment.GetEnvironmentVariable("TZ");

    // The converter reads the device's zone once; each case starts it anew in the given zone.
    internal static TimeConverter InZone(string tz)
    {
        Environment.SetEnvironmentVariable("TZ", tz);
        TimeZoneInfo.ClearCachedData();
        typeof(TimeConverter).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return TimeConverter.Instance;
    }

    // Later tests (and the hosts they start) get the machine's zone back.
    public void Dispose() => InZone(tzBefore);

    // Chicago keeps daylight saving in the northern summer, Santiago in the southern one: whatever
    // today's date, one of them needs the hour taken off to land on its zone.
    [Theory]
    [InlineData("America/Chicago", "Central", 21, true)]
    [InlineData("America/Santiago", "Atlantic", 23, true)]
    [InlineData("Pacific/Honolulu", "Hawaii", 22, true)]
    [InlineData("Asia/Tokyo", "Eastern", 22, false)]
    public void UtcOffsetMapsToAUsZoneAndItsAirHour(string tz, string name, int airHour, bool supported)
    {
        var tc = InZone(tz);
        Assert.Equal(name, tc.GetTimeZoneName());
        Assert.Equal(airHour, tc.GetLocalAirHour());
        Assert.Equal(supported, tc.IsSupportedTimeZone());
    }
}
