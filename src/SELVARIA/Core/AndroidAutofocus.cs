/*
 * Switches the device camera to autofocus at startup through a Java plugin reached over JNI. It
 * logs the supported modes and the mode before and after the switch. The plugin object is kept in
 * a field, and Start does nothing when that field is already set.
 */
using UnityEngine;

namespace SELVARIA.Core
{
	public class AndroidAutofocus : MonoBehaviour
	{
		AndroidJavaObject autofocusCamera;
	
		void Start()
		{
			if (autofocusCamera == null)
			{
				using (var camClass = new AndroidJavaClass("tv.belrito.plugin.Autofocus"))
				{
					if(camClass != null) {
						Debug.Log("Enabling Android autofocus");
						autofocusCamera = camClass.CallStatic<AndroidJavaObject>("instance");
						string currentMode = autofocusCamera.Call<string>("getAutofocusMode");
						AndroidJavaObject modes = autofocusCamera.Call<AndroidJavaObject>("getSupportedAutofocusModes");
	            		// A null Java array comes back as a zero raw pointer, so conversion and
	            		// logging of modes are skipped then.
	            		if(modes.GetRawObject() != System.IntPtr.Zero) {
							string[] supportedModes = AndroidJNIHelper.ConvertFromJNIArray<string[]>(modes.GetRawObject());
							foreach(string s in supportedModes) {
								Debug.Log("___Mode: " + s);
							}
						}
						Debug.Log("___Camera autofocus mode = " + currentMode);
						Debug.Log("%TEST_" + autofocusCamera.Call<string>("enableAutofocus"));
						currentMode = autofocusCamera.Call<string>("getAutofocusMode");
						Debug.Log("___Camera autofocus mode = " + currentMode);
					}
				}
			}
		}
	}
}
