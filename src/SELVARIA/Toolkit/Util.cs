using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SELVARIA.Toolkit
{
	/// <summary>
	/// Helpers: walks over a content hierarchy, hit tests under a screen point, easing and bounce
	/// animations, the asset-bundle platform folder and dictionary text for logs.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// Calls ResetContent on every IResetable of obj and of its active descendants, parents
		/// before children. Inactive children are skipped: they are reset when they are shown.
		/// </summary>
		public static void ResetRecurse(this GameObject obj)
		{
			Recurse<IResetable>(obj, r => r.ResetContent());
		}

		public static void PreResetRecurse(GameObject obj)
		{
			Recurse<IPreResetable>(obj, r => r.PreResetContent());
		}

		public static void RoomEnterRecurse(GameObject obj)
		{
			Recurse<IRoomEnter>(obj, r => r.OnRoomEnter());
		}

		public static void RoomExitRecurse(GameObject obj)
		{
			Recurse<IRoomExit>(obj, r => r.OnRoomExit());
		}

		static void Recurse<T>(GameObject obj, Action<T> call)
		{
			foreach (T component in obj.GetComponents<T>())
			{
				call(component);
			}
			// The calls above may change the hierarchy, so children are listed first and their
			// activity is read when they are reached.
			foreach (Transform child in Children(obj))
			{
				if (child != null && child.gameObject.activeSelf)
				{
					Recurse(child.gameObject, call);
				}
			}
		}

		static List<Transform> Children(GameObject obj)
		{
			List<Transform> children = new List<Transform>();
			foreach (Transform child in obj.transform)
			{
				children.Add(child);
			}
			return children;
		}

		public static void SetLayerRecursively(GameObject obj, int layer)
		{
			obj.layer = layer;
			foreach (Transform child in obj.transform)
			{
				SetLayerRecursively(child.gameObject, layer);
			}
		}

		/// <summary>
		/// Destroys obj and each of its descendants at once, deepest first; it may be an asset.
		/// </summary>
		public static void DeepDestroy(GameObject obj)
		{
			if (obj == null)
			{
				return;
			}
			foreach (Transform child in Children(obj))
			{
				DeepDestroy(child.gameObject);
			}
			UnityEngine.Object.DestroyImmediate(obj, true);
		}

		/// <summary>
		/// The ITappable on the room object under the screen point (the collider's object or a
		/// parent), by a ray from the room camera; null when nothing is hit.
		/// </summary>
		public static ITappable TappableUnderScreenPoint(Vector3 screenPoint)
		{
			return UnderScreenPoint<ITappable>(screenPoint);
		}

		public static IUsable InteractiveScriptUnderScreenPoint(Vector3 screenPoint)
		{
			return UnderScreenPoint<IUsable>(screenPoint);
		}

		static T UnderScreenPoint<T>(Vector3 screenPoint) where T : class
		{
			AdvancedRoomCameraController controller = AdvancedRoomCameraController.Instance;
			if (controller == null)
			{
				return null;
			}
			Camera camera = controller.GetCamera();
			RaycastHit hit;
			if (camera == null || !Physics.Raycast(camera.ScreenPointToRay(screenPoint), out hit))
			{
				return null;
			}
			return hit.collider.GetComponentInParent<T>();
		}

		/// <summary>
		/// The folder under StreamingAssets/Bundles that holds the bundles built for platform
		/// (its name, e.g. "Android").
		/// </summary>
		public static string GetPlatformForAssetBundles(RuntimePlatform platform)
		{
			return platform.ToString();
		}

		/// <summary>
		/// Sine ease-out from start (t = 0) to end (t = duration).
		/// </summary>
		public static float SinusoidalEaseOut(float start, float end, float t, float duration)
		{
			return start + (end - start) * Mathf.Sin(t / duration * (Mathf.PI / 2f));
		}

		/// <summary>
		/// Pops obj in: its scale grows from 0 to scale, then settles to 1, each in duration.
		/// </summary>
		public static IEnumerator BounceAnim(GameObject obj, float duration = 0.1f, float scale = 1.1f)
		{
			yield return ScaleAnim(obj, 0f, scale, duration);
			yield return ScaleAnim(obj, scale, 1f, duration);
		}

		/// <summary>
		/// Pops obj out: its scale grows a little, then shrinks to 0.
		/// </summary>
		public static IEnumerator BounceOutAnim(GameObject obj)
		{
			yield return ScaleAnim(obj, 1f, 1.1f, 0.1f);
			yield return ScaleAnim(obj, 1.1f, 0f, 0.1f);
		}

		static IEnumerator ScaleAnim(GameObject obj, float from, float to, float duration)
		{
			float startTime = Time.time;
			while (obj != null)
			{
				float t = duration > 0f ? Mathf.Clamp01((Time.time - startTime) / duration) : 1f;
				obj.transform.localScale = Vector3.one * Mathf.Lerp(from, to, t);
				if (t >= 1f)
				{
					yield break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// "key=value, key=value" for logs.
		/// </summary>
		public static string SerializeDictionary(Dictionary<string, object> dict)
		{
			List<string> pairs = new List<string>();
			foreach (KeyValuePair<string, object> pair in dict)
			{
				pairs.Add(string.Format("{0}={1}", pair.Key, pair.Value));
			}
			return string.Join(", ", pairs);
		}
	}
}
