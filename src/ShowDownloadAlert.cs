/*
 * Responds to Tapped game events by displaying the OpenBriefcaseAlert alert; any other event type
 * returns false.
 */
using UnityEngine;
using SELVARIA.UI;
using SELVARIA.Toolkit;

public class ShowDownloadAlert : MonoBehaviour, IEventHandler 
{
	public EventResponse HandleEvent(GameEventEntry e)
	{
		if (e.type != "Tapped")
			return false;
	
		//reveal alert that will launch playstore
		SELVARIA.UI.AlertManager.Instance.DisplayAlert("OpenBriefcaseAlert");

		return new EventResponse(true, true);
	}
}
