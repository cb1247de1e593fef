// Stand-in for UTNotifications (Universal Tools) Manager: a device notification service that records what was scheduled or posted for the host's screen; not the library's code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
	public class Manager : MonoBehaviour
	{
		// Host side: one entry per notification; TriggerTime is null for one posted at once.
		public class Record
		{
			public DateTime? TriggerTime;
			public string Title, Text;
			public int Id;
			public override string ToString() { return string.Format("#{0} {1}: {2}{3}", Id, Title, Text, TriggerTime.HasValue ? " at " + TriggerTime.Value.ToString("yyyy-MM-dd HH:mm") : ""); }
		}
		public static readonly List<Record> Notifications = new List<Record>();
		public static bool Initialized { get; private set; }

		static Manager instance;
		public static Manager Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("UTNotificationsManager");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<Manager>();
				}
				return instance;
			}
		}

		public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
		{
			Initialized = true;
			return true;
		}

		public void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
		{
			Add(new Record { Title = title, Text = text, Id = id });
		}

		public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
		{
			Add(new Record { TriggerTime = triggerDateTime, Title = title, Text = text, Id = id });
		}

		// A notification with the id of an earlier one replaces it, as on the device.
		static void Add(Record r)
		{
			Notifications.RemoveAll(n => n.Id == r.Id);
			Notifications.Add(r);
		}
	}
}
