/*
 * Creates one shared instance on first use, which fills a static table of hour values per zone and
 * maps the device's standard UTC offset onto one of the listed zones or Other. Callers then read
 * the zone name, its hour from the table, and whether the zone counts as supported.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SELVARIA.Core
{
	public class TimeConverter
	{
		/// <summary>
		/// Each member's value is that zone's standard UTC offset in hours, so any whole offset
		/// from -10 to -4 casts straight to a member.
		/// </summary>
		private enum LocalTimeZone
		{
			Atlantic = -4,
			Eastern = -5,
			Central = -6,
			Mountain = -7,
			Pacific = -8,
			Alaska = -9,
			Hawaii = -10,
			Other = 0,
		}
    private static TimeConverter.LocalTimeZone timeZone;
    private static Dictionary<TimeConverter.LocalTimeZone, int> localAirHour;
    private static TimeConverter _instance;

    private TimeConverter ()
    {
        Dictionary<LocalTimeZone, int> airHours = new Dictionary<LocalTimeZone,int> ();
        airHours.Add (LocalTimeZone.Atlantic, 23);
        airHours.Add (LocalTimeZone.Eastern, 22);
        airHours.Add (LocalTimeZone.Central, 21);
        airHours.Add (LocalTimeZone.Mountain, 23);
        airHours.Add (LocalTimeZone.Pacific, 22);
        airHours.Add (LocalTimeZone.Alaska, 21);
        airHours.Add (LocalTimeZone.Hawaii, 22);
        airHours.Add (LocalTimeZone.Other, 22);
        TimeConverter.localAirHour = airHours;
        this.DetermineTimeZone ();
    }

    public static TimeConverter Instance
    {
        get
        {
            // The constructor is private and only called here, so the time zone is determined once
            // per run.
            if (TimeConverter._instance == null) {
                TimeConverter._instance = new TimeConverter ();
            }
            return TimeConverter._instance;
        }
    }

    public string GetTimeZoneName ()
    {
        // Other reports the name "Eastern", and its table entry (22) matches Eastern's.
        return (TimeConverter.timeZone == LocalTimeZone.Other) ? LocalTimeZone.Eastern.ToString () : TimeConverter.timeZone.ToString ();
    }

    public int GetLocalAirHour ()
    {
        return (!TimeConverter.localAirHour.ContainsKey (TimeConverter.timeZone)) ? TimeConverter.localAirHour [LocalTimeZone.Other] : TimeConverter.localAirHour [TimeConverter.timeZone];
    }

    public bool IsSupportedTimeZone ()
    {
        return TimeConverter.timeZone != LocalTimeZone.Other;
    }

    private void DetermineTimeZone ()
    {
        Logger.LogCore ("Determining time zone...");
        // The difference is rounded to whole hours. Example: UTC-5 in summer gives -4, and the
        // daylight-saving step below turns it into -5, Eastern.
        int utcOffset = Convert.ToInt32 ((DateTime.Now - DateTime.UtcNow).TotalHours);
        Logger.LogCore ("UTC Offset = {0}", utcOffset);
        if (DateTime.Now.IsDaylightSavingTime ()) {
            utcOffset--;
            Logger.LogCore ("It's daylight savings time! New UTC Offset = {0}", utcOffset.ToString ());
        }
        // The enum values descend, so this accepts -4 down to -10.
        if (utcOffset <= (int)LocalTimeZone.Atlantic && utcOffset >= (int)LocalTimeZone.Hawaii) {
            TimeConverter.timeZone = (LocalTimeZone)utcOffset;
        } else {
            TimeConverter.timeZone = LocalTimeZone.Other;
        }
        Logger.LogCore ("Device Time Zone = {0}", TimeConverter.timeZone.ToString ());
    }
}
}
