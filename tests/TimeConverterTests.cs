using System;
using System.Reflection;
using SELVARIA.Core;
using Xunit;

public class TimeConverterTests
{
    // The converter reads the device's zone once; each case starts it anew in the given zone.
    static TimeConverter InZone(string tz)
    {
        Environment.SetEnvironmentVariable("TZ", tz);
        TimeZoneInfo.ClearCachedData();
        typeof(TimeConverter).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return TimeConverter.Instance;
    }

    [Theory]
    [InlineData("America/Chicago", "Central", 21, true)]
    [InlineData("Asia/Tokyo", "Eastern", 22, false)]
    public void UtcOffsetMapsToAUsZoneAndItsAirHour(string tz, string name, int airHour, bool supported)
    {
        var tc = InZone(tz);
        Assert.Equal(name, tc.GetTimeZoneName());
        Assert.Equal(airHour, tc.GetLocalAirHour());
        Assert.Equal(supported, tc.IsSupportedTimeZone());
    }
}
