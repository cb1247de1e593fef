/*
 * Turns game events into analytics custom events sent through UnityEngine.Analytics. While
 * enabled, the component listens to state, AR target, achievement, case and alert events and maps
 * each to a page view or an action. Each event carries a dictionary of page.* keys that always
 * includes the build version string made in Awake. Page views also carry a colon-joined page name
 * hierarchy plus the weekday and half-hour of local time, and every event is logged before it is
 * sent.
 */
using System;
using SELVARIA.Toolkit;
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using SELVARIA.UI;
using Util = SELVARIA.Toolkit.Util;
using Logger = SELVARIA.Logger;

namespace SELVARIA.Networking
{
	public class ArcherAnalytics : MonoBehaviour
	{
		/// <summary>
		/// Unity does not serialize static fields, so appName keeps its initializer value and
		/// prefixes every page name.
		/// </summary>
		[SerializeField]
		static private string appName = "archerpi";
		[SerializeField]
		private DisplayVersion versionPrefab;

		private string buildVersion;

		#region Initialization

		void Awake()
		{
			// Without a version prefab the build number falls back to "1"; with app version 2.0
			// and build 57 the string becomes appName followed by "|v2.0 (57)".
			var buildNumber = "1";
			if (versionPrefab != null)
			{
				buildNumber = versionPrefab.buildNumber;
			}

			buildVersion = string.Format("{0}|v{1} ({2})", appName, Application.version, buildNumber);
		}

		void OnEnable()
		{
			// Handlers are added here and removed in OnDisable, so a disabled component sends
			// nothing and is no longer referenced by these static events.
			GameManager.onStateChanged += GameManager_OnStateChanged;
			SELVARIA.AR.ARContentManager.onTargetFound += ARContentManager_OnTargetFound;
			PlayerManager.onAchievement += PlayerManager_OnAchievement;
			PlayerManager.onCaseChanged += PlayerManager_OnCaseChanged;
			AlertManager.onAlertDisplayed += AlertManager_OnAlertDisplayed;
		}

		void OnDisable()
		{
			GameManager.onStateChanged -= GameManager_OnStateChanged;
			SELVARIA.AR.ARContentManager.onTargetFound -= ARContentManager_OnTargetFound;
			PlayerManager.onAchievement -= PlayerManager_OnAchievement;
			PlayerManager.onCaseChanged -= PlayerManager_OnCaseChanged;
			AlertManager.onAlertDisplayed -= AlertManager_OnAlertDisplayed;
		}

		#endregion

		#region Private Methods

		void GameManager_OnStateChanged()
		{
			// States other than these three send nothing.
			switch (GameManager.state)
			{
			case GameState.MainMenu:
				TrackPageView("main menu");
				break;
			case GameState.AR:
				TrackPageView("episodes", PlayerManager.currentCase.ToString(), "camera");
				break;
			case GameState.Achievements:
				TrackPageView("achievements");
				break;
			}
		}

		void ARContentManager_OnTargetFound(string trackableName)
		{
			// Nothing is tracked when there is no content manager instance or when the target has
			// no content item.
			if (SELVARIA.AR.ARContentManager.Instance == null)
				return;

			var contentItem = SELVARIA.AR.ARContentManager.Instance.GetItemByTarget(trackableName);
			if (contentItem == null)
				return;

			// Negative case ids are sent as episode 0.
			TrackTarget(trackableName, Mathf.Max(contentItem.caseId, 0));
		}

		void PlayerManager_OnAchievement(string itemName)
		{
			TrackAchievement(itemName);
		}

		void PlayerManager_OnCaseChanged(int caseId)
		{
			// Zero and negative ids map to the office page; a positive id such as 4 gives the page
			// episodes:4:file.
			if (caseId > 0)
			{
				TrackPageView("episodes", caseId.ToString(), "file");
			}
			else
			{
				TrackPageView("archer office");
			}
		}

		void AlertManager_OnAlertDisplayed(string alertName)
		{
			if (alertName == "EpisodeSelectionAlert")
			{
				TrackPageView("episodes list");
			}
		}

		#endregion

		#region Dictionary Helpers

		/// <summary>
		/// Returns the current weekday formatted for analytics tracking
		/// </summary>
		/// <returns>The time parting day.</returns>
		static string GetPartingDay()
		{
			return DateTime.Now.DayOfWeek.ToString().ToLower();
		}

		/// <summary>
		/// Gets the current hour, as well as which 30 minute section of the hour
		/// </summary>
		/// <returns>The time parting hour.</returns>
		static string GetPartingHour()
		{
			var now = DateTime.Now;
			// The minute is rounded down to the half hour, so 14:47 gives "14:30" and 09:05 gives
			// "09:00".
			return string.Format("{0}:{1}", now.Hour.ToString("D2"), (now.Minute - now.Minute % 30).ToString("D2"));
		}

		void AddBuildVersion(Dictionary<string, object> contextData)
		{
			contextData["page.buildVersion"] = buildVersion;
		}

		void AddPageName(Dictionary<string, object> contextData, string pageName)
		{
			contextData["page.name"] = pageName;
		}

		void AddTimeContext(Dictionary<string, object> contextData)
		{
			contextData["page.timePartingDay"] = GetPartingDay();
			contextData["page.timePartingHour"] = GetPartingHour();
		}

		#endregion

		#region Public API

		/// <summary>
		/// This reuses the case-change handler, so activation is tracked as the page for that case.
		/// </summary>
		public void TrackGameActivation(int currentCase)
		{
			PlayerManager_OnCaseChanged(currentCase);
		}

		public void TrackSubmenu(Submenu submenu)
		{
			string pageNameExtension;
			switch (submenu)
			{
			case Submenu.Legal:
				pageNameExtension = "legal";
				break;
			case Submenu.Settings:
				pageNameExtension = "settings";
				break;
			case Submenu.Sweepstakes:
				pageNameExtension = "sweepstakes";
				break;
			// Other submenus send nothing.
			default:
				return;
			}
			TrackPageView(pageNameExtension);
		}

		public void TrackAchievement(string achievementName)
		{
			var contextData = new Dictionary<string, object>();
			var action = "achievement complete";

			contextData["page.action"] = action;
			AddBuildVersion(contextData);
			contextData["page.achievement"] = achievementName;

			Logger.Log("[Analytics] TrackAction call to '{0}': {1}", action, Toolkit.Util.SerializeDictionary(contextData));
			TrackAction(action, contextData);
		}

		public void TrackTarget(string targetName, int episode)
		{
			var contextData = new Dictionary<string, object>();
			var action = "target acquired";

			contextData["page.action"] = action;
			AddBuildVersion(contextData);
			contextData["page.targetname"] = targetName;
			contextData["page.episodenumber"] = episode;

			Logger.Log("[Analytics] TrackAction call to '{0}': {1}", action, Toolkit.Util.SerializeDictionary(contextData));
			TrackAction(action, contextData);
		}

		public void TrackButton(string buttonName)
		{
			var contextData = new Dictionary<string, object>();

			// The button name serves as both the event name and the page.action value.
			contextData["page.action"] = buttonName;
			AddBuildVersion(contextData);
			contextData["page.button"] = buttonName;

			Logger.Log("[Analytics] TrackAction call to '{0}': {1}", buttonName, Toolkit.Util.SerializeDictionary(contextData));
			TrackAction(buttonName, contextData);
		}

		/// <summary>
		/// TrackState and TrackAction send the same kind of custom event; only the key sets their
		/// callers build differ.
		/// </summary>
		public void TrackState(string name, Dictionary<string, object> data)
		{
			Analytics.CustomEvent(name, data);
		}

		public void TrackAction(string name, Dictionary<string, object> data)
		{
			Analytics.CustomEvent(name, data);
		}


		/// <summary>
		/// Wrapper to send a page view with a standardized page name.
		/// </summary>
		/// <param name="level1">Level1.</param>
		/// <param name="level2">Level2.</param>
		/// <param name="level3">Level3.</param>
		/// <param name="level4">Level4.</param>
		public void TrackPageView(string level1, string level2 = null, string level3 = null, string level4 = null)
		{
			Dictionary<string, object> contextData = new Dictionary<string, object>();
			AddBuildVersion(contextData);
			var pageName = string.Format("{0}:{1}", appName, level1);
			string level1name, level2name, level3name, level4name;
			var contentLevel = pageName;
			// Every content level starts as the level-1 name, and each non-empty deeper level
			// overwrites its own slot, the page name and the page type. For ("episodes", "3",
			// "file") levels 1 to 4 are appName:episodes, appName:episodes:3,
			// appName:episodes:3:file and, since level 4 is empty, appName:episodes again. The
			// page name is then the level-3 string and the page type is "file".
			level4name = level3name = level2name = level1name = pageName;
			var pageType = level1;
			if (!string.IsNullOrEmpty(level2))
			{
				contentLevel = level2name = string.Format("{0}:{1}:{2}", appName, level1, level2);
				pageType = level2;
			}
			// Each level is checked on its own, so a null level2 with a set level3 gives a name
			// with an empty segment, such as appName:x::y.
			if (!string.IsNullOrEmpty(level3))
			{
				contentLevel = level3name = string.Format("{0}:{1}:{2}:{3}", appName, level1, level2, level3);
				pageType = level3;
			}
			if (!string.IsNullOrEmpty(level4))
			{
				contentLevel = level4name = string.Format("{0}:{1}:{2}:{3}:{4}", appName, level1, level2, level3, level4);
				pageType = level4;
			}
			AddPageName(contextData, contentLevel);
			contextData.Add("page.contentLevel1", level1name);
			contextData.Add("page.contentLevel2", level2name);
			contextData.Add("page.contentLevel3", level3name);
			contextData.Add("page.contentLevel4", level4name);
			// Spaces in the page type become hyphens, so "main menu" is sent as "main-menu".
			contextData.Add("page.type", pageType.Replace(' ', '-'));
			AddTimeContext(contextData);

			Logger.Log("[Analytics] TrackState call to '{0}': {1}", contentLevel, Toolkit.Util.SerializeDictionary(contextData));
			// The deepest page name is used as the event name.
			TrackState(contentLevel, contextData);
		}
		#endregion
	}
}
