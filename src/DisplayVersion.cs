/*
 * Shows the application's version on this object's Text component as "VERSION" plus
 * Application.version when the object awakes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SELVARIA;


public class DisplayVersion : MonoBehaviour
{
	public string versionPrefix;
	public string buildNumber;
	public string buildHash;
	public string buildBundleNumber;
	public string buildDate = DateTime.Now.ToShortDateString();

	void Awake()
	{
		string paddedBuildNumber = buildNumber.PadLeft(3, '0');
		gameObject.GetComponent<Text>().text = string.Format("VERSION {0}", Application.version);
	}
}
