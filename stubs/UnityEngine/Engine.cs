// Stand-in for the Unity engine (the engine's own loop): plain replacement so the game's code can run; not Unity's code.
//
// Host-side API. The host does what Unity's player does: builds scenes and bundle prefabs, runs frames, feeds input.
// - Frames: Step() runs one frame of 1/Application.targetFrameRate s (30 fps when unset); RunSeconds(s).
//   Order in a frame: Start (pending ones), FixedUpdate, Update, coroutines, LateUpdate, OnGUI, WaitForEndOfFrame
//   coroutines, due scene loads/unloads and bundle requests, end-of-frame Destroy, input down/up flags cleared.
// - Scenes: RegisterScene(name, build); LoadScene(name) builds one at once (single mode, for the boot scene);
//   SceneManager.LoadSceneAsync builds it on a later frame. Objects created inside `build` belong to that scene;
//   Awake/OnEnable are deferred until `build` returns, so the builder can AddComponent and then set fields.
// - Prefabs: CreatePrefab(name, build) makes an asset (no lifecycle, not found, in no scene); Instantiate copies it.
//   RegisterBundle(fileName, build): www.assetBundle of a file with that name yields the prefab `build` returns; each
//   load of the file calls `build` again (fresh assets, as Unity's after Unload).
// - RectTransform: a GameObject gets one with `go.AddComponent<RectTransform>()` (the Transform is replaced in place,
//   as in Unity), with `new GameObject(name, typeof(RectTransform))`, or by adding a component whose class carries
//   [RequireComponent(typeof(RectTransform))]. The topmost RectTransform is a screen-space canvas filling Screen;
//   world space under it is screen pixels. RectTransform.GetScreenRect() gives the rectangle in pixels.
// - Input: SetPointer(pos, down), PressKey(key). OnApplicationPause: SendApplicationPause(paused).
// - Device: DeniedPermissions, the Android permissions the player turned off (the permission plugin answers from it).
// - Records: OpenedUrls, AnalyticsEvents, AndroidCalls (static plugin calls, "class.method"). RootObjects() lists live roots in scene load order.
// - Exceptions thrown by game callbacks and coroutines are caught and printed to stderr (Unity logs and goes on).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		// settings
		public static string PersistentDataPath = Path.GetFullPath("data");
		public static string StreamingAssetsPath = Path.GetFullPath("StreamingAssets");
		public static int ScreenWidth = 1080, ScreenHeight = 1920;
		public static string AppVersion = "1.0", BundleIdentifier = "com.Company.ProductName";
		public static readonly HashSet<string> DeniedPermissions = new HashSet<string>();   // the device's settings: permissions turned off (others are granted)

		// records for the host's screen
		public static readonly List<string> OpenedUrls = new List<string>();
		public static readonly List<string> AnalyticsEvents = new List<string>();
		public static readonly List<string> AndroidCalls = new List<string>();
		public static int WwwInFlight => wwwInFlight;   // http requests still running in the background

		internal static int wwwInFlight;
		internal static double time;
		internal static float deltaTime;
		internal static int frame;
		internal static bool inEndOfFrame;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly Dictionary<string, Func<GameObject>> bundles = new Dictionary<string, Func<GameObject>>();
		internal static readonly HashSet<string> loadedBundles = new HashSet<string>();
		static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<(int frame, Action act)> later = new List<(int, Action)>();
		static readonly Stack<SceneData> building = new Stack<SceneData>();
		static readonly Stack<List<Component>> defers = new Stack<List<Component>>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static List<GameObject> made;   // prefab roots created while a bundle loads

		// frames ----------------------------------------------------------------------------------------
		public static void Step()
		{
			int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
			deltaTime = 1f / fps;
			time += 1.0 / fps;
			frame++;
			RunStarts();
			Dispatch("FixedUpdate");
			if (Input.GetMouseButtonDown(0)) MouseDown();
			Dispatch("Update");
			Coroutine.Pass(false);
			Dispatch("LateUpdate");
			Dispatch("OnGUI");
			Coroutine.Pass(true);
			RunLater();
			FlushDestroys();
			Input.EndFrame();
			objects.RemoveAll(g => g.destroyed);
			components.RemoveAll(c => c.destroyed);
			coroutines.RemoveAll(c => c.done);
		}

		public static void RunSeconds(float s)
		{
			double end = time + s - 1e-6;
			while (time < end) Step();
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 100; pass++)
			{
				bool any = false;
				foreach (var c in components.ToArray())
					if (!c.destroyed && c.onEnabled && !c.started) { c.started = true; any = true; Call(c, "Start"); }
				if (!any) break;
			}
		}

		static void Dispatch(string method)
		{
			int n = components.Count;
			for (int i = 0; i < n; i++)
			{
				var c = components[i];
				if (!c.destroyed && c.onEnabled && c.started) Call(c, method);
			}
		}

		// OnMouseDown goes to the object whose collider is under the pointer
		static void MouseDown()
		{
			var cam = Camera.main;
			if (cam == null || !Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit)) return;
			foreach (var c in hit.collider.gameObject.comps.ToArray())
				if (!c.destroyed && c.onEnabled) Call(c, "OnMouseDown");
		}

		internal static void Later(Action act) => later.Add((frame, act));

		static void RunLater()
		{
			var due = later.FindAll(x => x.frame < frame);
			later.RemoveAll(x => x.frame < frame);
			foreach (var x in due)
				try { x.act(); } catch (Exception e) { LogException(e); }
		}

		// lifecycle -------------------------------------------------------------------------------------
		static MethodInfo Method(Type type, string name, Type[] args)
		{
			lock (methods)
			{
				if (methods.TryGetValue((type, name), out var m)) return m;
				for (var t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
				return methods[(type, name)] = m;
			}
		}

		internal static void Call(Component c, string name, object[] args = null)
		{
			var m = Method(c.GetType(), name, args == null ? Type.EmptyTypes : new[] { args[0].GetType() });
			if (m == null) return;
			try
			{
				var r = m.Invoke(c, args);
				if (r is System.Collections.IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { LogException(e.InnerException); }
		}

		internal static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);

		// brings a component's Awake/OnEnable/OnDisable in line with its object's state
		internal static void Sync(Component c)
		{
			var go = c.go;
			if (c.destroyed || c is Transform || go == null || go.destroyed || go.asset) return;
			bool active = go.activeInHierarchy;
			if (active && !c.awoken)
			{
				c.awoken = true;
				Call(c, "Awake");
				if (c.destroyed) return;
				active = go.activeInHierarchy;
			}
			bool want = active && c.EnabledFlag;
			if (want != c.onEnabled) { c.onEnabled = want; Call(c, want ? "OnEnable" : "OnDisable"); }
			if (!go.activeInHierarchy && c is MonoBehaviour mb) Coroutine.StopAll(mb);
		}

		internal static void Touch(GameObject go, Component c)
		{
			if (go.asset) return;
			if (defers.Count > 0) defers.Peek().Add(c); else Sync(c);
		}

		internal static void TouchTree(GameObject go)
		{
			if (go.asset) return;
			var list = new List<Component>();
			Collect(go.tr, list);
			if (defers.Count > 0) defers.Peek().AddRange(list);
			else foreach (var c in list) Sync(c);
		}

		static void Collect(Transform t, List<Component> into)
		{
			into.AddRange(t.go.comps);
			foreach (var k in t.children.ToArray()) Collect(k, into);
		}

		internal static void BeginDefer() => defers.Push(new List<Component>());
		internal static void EndDefer()
		{
			var list = defers.Pop();
			if (defers.Count > 0) defers.Peek().AddRange(list);
			else foreach (var c in list) Sync(c);
		}

		// destroy ---------------------------------------------------------------------------------------
		internal static void Destroy(Object obj, bool immediate, bool allowAssets)
		{
			if (Object.Dead(obj)) return;
			var go = obj as GameObject ?? (obj as Component)?.go;
			if (go != null && go.asset && !(immediate && allowAssets))
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
				return;
			}
			if (immediate) DestroyNow(obj);
			else if (!obj.destroyPending) { obj.destroyPending = true; destroyQueue.Add(obj); }
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				var list = new List<Component>();
				Collect(go.tr, list);
				foreach (var c in list) Disable(c);
				foreach (var c in list) if (c.awoken && !c.destroyed) { c.awoken = false; Call(c, "OnDestroy"); }
				foreach (var c in list) { c.destroyed = true; c.go.destroyed = true; }
				if ((object)go.tr.parentT != null) go.tr.parentT.children.Remove(go.tr);
			}
			else if (obj is Component c)
			{
				Disable(c);
				if (c.awoken) Call(c, "OnDestroy");
				c.destroyed = true;
				c.go?.comps.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void Disable(Component c)
		{
			if (c.onEnabled) { c.onEnabled = false; Call(c, "OnDisable"); }
			if (c is MonoBehaviour mb) Coroutine.StopAll(mb);
		}

		static void FlushDestroys()
		{
			for (int pass = 0; pass < 100 && destroyQueue.Count > 0; pass++)
			{
				var list = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (var o in list) DestroyNow(o);
			}
		}

		// scenes and assets -----------------------------------------------------------------------------
		public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;
		internal static bool HasScene(string name) => sceneBuilders.ContainsKey(name);

		public static void LoadScene(string name)
		{
			if (!HasScene(name)) throw new ArgumentException("Scene '" + name + "' is not registered.");
			BuildScene(name, LoadSceneMode.Single);
		}

		internal static SceneData CreationScene() => building.Count > 0 ? building.Peek() : SceneManager.ActiveForNew();

		internal static void BuildScene(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
				foreach (var old in SceneManager.loaded.ToArray()) UnloadScene(old, true);
			var s = new SceneData { name = name, loaded = true };
			SceneManager.loaded.Add(s);
			if (SceneManager.active == null || mode == LoadSceneMode.Single) SceneManager.active = s;
			building.Push(s);
			BeginDefer();
			try { sceneBuilders[name](); }
			finally { building.Pop(); EndDefer(); }
		}

		internal static void UnloadScene(SceneData s, bool immediate)
		{
			foreach (var go in Roots(s)) Destroy(go, immediate, false);
			SceneManager.loaded.Remove(s);
			s.loaded = false;
			if (SceneManager.active == s) SceneManager.active = SceneManager.loaded.Count > 0 ? SceneManager.loaded[0] : null;
		}

		internal static List<GameObject> Roots(SceneData s)
		{
			var l = new List<GameObject>();
			foreach (var go in objects)
				if (!go.destroyed && (object)go.tr.parentT == null && go.sceneData == s) l.Add(go);
			return l;
		}

		public static IEnumerable<GameObject> RootObjects()
		{
			var l = new List<GameObject>();
			foreach (var s in SceneManager.loaded) l.AddRange(Roots(s));
			l.AddRange(Roots(SceneManager.ddol));
			return l;
		}

		public static GameObject CreatePrefab(string name, Action<GameObject> build)
		{
			building.Push(SceneManager.assets);
			try
			{
				var root = new GameObject(name);
				made?.Add(root);
				build?.Invoke(root);
				return root;
			}
			finally { building.Pop(); }
		}

		public static void RegisterBundle(string fileName, Func<GameObject> build) => bundles[fileName] = build;

		// one load of a bundle file: new assets from its builder, every prefab made kept for Unload(true)
		internal static AssetBundle LoadBundle(string file, Func<GameObject> build)
		{
			var b = new AssetBundle { _name = file, made = new List<GameObject>() };
			var outer = made;
			made = b.made;
			try { b.prefab = build(); }
			finally { made = outer; }
			return b;
		}

		// input and messages ----------------------------------------------------------------------------
		public static void SetPointer(Vector2 screenPos, bool down) => Input.Set(screenPos, down);
		public static void PressKey(KeyCode k) => Input.keysDown.Add(k);

		public static void SendApplicationPause(bool paused)
		{
			foreach (var c in components.ToArray())
				if (!c.destroyed && c.onEnabled) Call(c, "OnApplicationPause", new object[] { paused });
		}

		// back to a fresh engine (settings are kept)
		public static void Reset()
		{
			foreach (var go in objects) go.destroyed = true;   // old references compare null, as after Destroy (no callbacks)
			foreach (var c in components) c.destroyed = true;
			objects.Clear(); components.Clear(); coroutines.Clear(); destroyQueue.Clear(); later.Clear();
			building.Clear(); defers.Clear(); sceneBuilders.Clear(); bundles.Clear(); loadedBundles.Clear();
			OpenedUrls.Clear(); AnalyticsEvents.Clear(); AndroidCalls.Clear();
			SceneManager.loaded.Clear(); SceneManager.active = null;
			time = 0; deltaTime = 0; frame = 0;
			Application.targetFrameRate = -1;
			Input.Set(default, false); Input.EndFrame();
		}
	}
}
