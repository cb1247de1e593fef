/*
 * Schedules local episode reminders once, after the player first reaches AR mode or dismisses one
 * particular tutorial message. A persisted key-value flag records whether this has happened. Awake
 * seeds it to "false", and OnEnable subscribes the two triggers only while it is not "true".
 * DelayedRequest waits, initialises the notification manager, schedules every episode's reminders,
 * sets the flag to "true" and unsubscribes. The instance is kept in a static field, and any extra
 * copy destroys its game object.
 */
using UnityEngine;
using System.Collections;
using SELVARIA.DB;
using SELVARIA.Core;
using UTNotifications;
using System;
using System.Collections.Generic;
using SELVARIA.UI;
using SELVARIA.Toolkit;


namespace SELVARIA.Core
{

	public class PushNotifications : MonoBehaviour
	{

		/// <summary>
		/// Incremented for each notification scheduled or posted, so notifications in one run get
		/// distinct ids.
		/// </summary>
		static int notificationId = 0;
		private Manager manager;

		private static PushNotifications _instance;
		private const string notificationKey = "scheduled_notifications";


		/// <summary>
		/// Seconds DelayedRequest waits before it initialises the notification manager.
		/// </summary>
		float delayNotificationTime = 2;

		public static PushNotifications Instance {
			get {
				return _instance;
			}
		}

		void Awake ()
		{

			if (_instance != null && _instance != this) {
				Destroy (this.gameObject);
			} else {
				_instance = this;

				string state = DataService.GetKeyVal (notificationKey);
				if (state == null) {
					DataService.SetKeyVal (notificationKey, "false");
				}

			}



		}
		void OnEnable() {
			string state = DataService.GetKeyVal (notificationKey);
			if (state != "true") {
				SubscribePermissionListeners ();
			}
		}
		void OnDisable() {
			string state = DataService.GetKeyVal (notificationKey);
			if (state != "true") {
				UnsubscribePermissionListeners ();
			}
		}

		/// <summary>
		/// The message display singleton may not exist yet, so the subscription waits one frame at
		/// a time until it does.
		/// </summary>
		IEnumerator WaitSubscribePermissionListeners() {
			while (MessageDisplayManager.Instance == null) {
				yield return null;
			}
			MessageDisplayManager.Instance.onMessageDismissed += RegisterNotifications_Tutorial;
		}

		void SubscribePermissionListeners( )
		{
			StartCoroutine (WaitSubscribePermissionListeners());
			GameManager.onStateChanged += RegisterNotifications_AR;
		}

		void UnsubscribePermissionListeners()
		{
			MessageDisplayManager.Instance.onMessageDismissed -= RegisterNotifications_Tutorial;
			GameManager.onStateChanged -= RegisterNotifications_AR;
		}

		void RegisterNotifications() {

			StartCoroutine (DelayedRequest ());

		}

		void RegisterNotifications_AR () {
			if (GameManager.state == GameState.AR) {
				RegisterNotifications ();
			}
		}

		/// <summary>
		/// Only the dismissal of the message with this id triggers registration. Packets without a
		/// message are ignored.
		/// </summary>
		void RegisterNotifications_Tutorial(MessagePacket pkt) {
			if (pkt.msg != null && pkt.msg.id == "tut_d10") {
				RegisterNotifications ();
			}
		}

		//use this to display the permission dialog on iOS or Android
		IEnumerator DelayedRequest ()
		{

			yield return new WaitForSeconds (delayNotificationTime);

			manager = Manager.Instance;
			manager.Initialize (false, 0, false);

			// A run that starts after the flag is already "true" only initialises the manager and
			// schedules nothing.
			if (DataService.GetKeyVal (notificationKey) == "false") {
				Instance.ScheduleAllEpisodeNotifications ();
				DataService.SetKeyVal (notificationKey, "true");
				UnsubscribePermissionListeners ();
			}

		}

		void ScheduleAllEpisodeNotifications() {
			Logger.LogNotification ("About to schedule all episode notifications for the season...",  TimeConverter.Instance.GetTimeZoneName());
			int airHour = TimeConverter.Instance.GetLocalAirHour ();

			Logger.LogNotification ("Time Zone={0}, we expect the episode to air at {1} local time in this zone.",  TimeConverter.Instance.GetTimeZoneName(), airHour.ToString ());

			List<EpisodeInfoItem> episodes = ApplicationManager.Instance.Episodes.GetEpisodes ();
			foreach (EpisodeInfoItem episode in episodes) {

				// Episodes numbered 0 or below get no reminders. The air time is built from the
				// episode's month and day in a fixed year, at the local air hour on minute 0.
				if (episode.epNumber > 0) {
					ScheduleEpisodeNotification (episode.epName, new DateTime (2017, episode.airMonth, episode.airDay,airHour,0,0));
				}
			}

		}

		/// <summary>
		/// Schedules up to two reminders: three days before airDate, and 30 minutes before it only
		/// in a supported time zone. Either is skipped once its time has passed. For example, an
		/// air time of 20:00 gives a reminder at 20:00 three days earlier and one at 19:30.
		/// </summary>
		void ScheduleEpisodeNotification(string epName, DateTime airDate) {
			DateTime preDay = airDate.AddDays (-3); //three days before airdate
			DateTime preTime = airDate.AddMinutes (-30);//30 min before air time
			string format = "MMM d yyyy";

			if (DateTime.Now < preDay) {
				// Turns the 24-hour value into AM/PM text: 20 gives "8PM" and 9 gives "9AM".
				string hourEmbellish = airDate.Hour > 12 ? (airDate.Hour - 12) + "PM" : airDate.Hour + "AM";
				string message = string.Format ("'{0}' airs on {1} at {2} {3} on ZENSATRO", epName, airDate.ToString (format), hourEmbellish, TimeConverter.Instance.GetTimeZoneName ());
				manager.ScheduleNotification (preDay, "NEW EPISODE", message, notificationId++, null, null, -1);
				Logger.LogNotification ("Scheduled Notification: message={0} time={1}", message, preDay.ToString ());
			}
			if (DateTime.Now < preTime && TimeConverter.Instance.IsSupportedTimeZone()) {
				string message = string.Format ("'{0}' airs in 30 minutes on ZENSATRO", epName);
				manager.ScheduleNotification (preTime, "NEW EPISODE", message, notificationId++, null, null, -1);
				Logger.LogNotification ("Scheduled Notification: message={0} time={1}", message, preTime.ToString ());
			}



		}

		void DisplayBetaThankYou ()
		{

			manager.PostLocalNotification ("ARCHER PI BETA", "Thank you for participating in the ARCHER PI Beta!  Please fill out a bug report!", notificationId++, null, null, -1);

		}

	}

}
