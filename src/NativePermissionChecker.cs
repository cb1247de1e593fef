/*
 * Asks an Android plugin whether a permission was granted, mapping each enum value to its Android
 * permission string before the call.
 */
using UnityEngine;
using System.Collections.Generic;

public class NativePermissionChecker : MonoBehaviour
{
    public enum Permission
    {
        Camera
    }

    static Dictionary<Permission, string> androidPermission = new Dictionary<Permission, string>()
    {
        { Permission.Camera, "android.permission.CAMERA" },
     };

    public static bool WasPermissionGranted(Permission permission)
    {
        // An enum value missing from the map reports not granted and never reaches the plugin.
        if (!androidPermission.ContainsKey(permission))
        {
            return false;
        }

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject current = unity.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaClass permissions = new AndroidJavaClass("tv.belrito.lanravel.unityplugins.Permission");
        return permissions.CallStatic<bool>("wasPermissionGranted", current, androidPermission[permission]);
    }
}
