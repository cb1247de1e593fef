// Stand-in for the Unity engine (Android Java bridge): plain replacement so the game's code can run; not Unity's code.
// There is no device: every call returns its type's default (null, false, 0, IntPtr.Zero), but the permission plugin's
// wasPermissionGranted, which answers from the device's settings (Engine.DeniedPermissions); static calls are recorded.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string className;
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) => default;
		public void CallStatic(string methodName, params object[] args) => Engine.AndroidCalls.Add(className + "." + methodName);
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			CallStatic(methodName, args);
			if (methodName == "wasPermissionGranted" && args.Length > 1 && args[1] is string permission && typeof(ReturnType) == typeof(bool))
				return (ReturnType)(object)!Engine.DeniedPermissions.Contains(permission);
			return default;
		}
		public FieldType GetStatic<FieldType>(string fieldName) => default;
		public IntPtr GetRawObject() => IntPtr.Zero;
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class AndroidJNIHelper
	{
		public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array) => default;
	}
}
