// The start: does the engine's part of running the game (see README). Builds the scenes and bundles
// (Scenes.cs, Content.cs), runs frames, turns each command line into the player's input and prints
// what a player would see and hear.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SELVARIA;
using SELVARIA.UI;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
	static readonly List<string> heard = new List<string>();   // sounds started since the last screen

	static int Main(string[] args)
	{
		string data = "data", assets = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--data") data = args[i + 1];
			if (args[i] == "--assets") assets = args[i + 1];
			if (args[i] == "--camera-permission" && args[i + 1] == "denied") Engine.DeniedPermissions.Add("android.permission.CAMERA");   // the device's setting (default: granted)
			if (args[i] == "--focus")   // the camera's focus modes, e.g. TRIGGERAUTO,NORMAL (default: all)
				Vuforia.VuforiaDevice.SupportedFocusModes = new HashSet<Vuforia.CameraDevice.FocusMode>(args[i + 1].Split(',').Select(m => Enum.Parse<Vuforia.CameraDevice.FocusMode>("FOCUS_MODE_" + m)));
		}
		Engine.PersistentDataPath = Path.GetFullPath(data);
		Directory.CreateDirectory(Engine.PersistentDataPath);
		Engine.StreamingAssetsPath = Path.GetFullPath(assets);
		Scenes.Register();
		Engine.LoadScene(Scenes.Boot);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) continue;
			Console.WriteLine("> " + string.Join(" ", w));
			try
			{
				switch (w[0])
				{
					case "quit": return 0;
					case "wait": Run(float.Parse(w[1], CultureInfo.InvariantCulture)); break;
					case "screen": Screen(); break;
					case "tap": Drag(Point(w[1]), Point(w[1]), 0); break;
					case "drag": Drag(Point(w[1]), Point(w[2]), 10); break;
					case "pinch": Pinch(Point(w[1]), float.Parse(w[2], CultureInfo.InvariantCulture)); break;
					case "look": Look(w[1]); break;
					case "back": Engine.PressKey(KeyCode.Escape); Frame(); break;
					case "see": Console.WriteLine(Vuforia.VuforiaDevice.See(w[1]) ? "seen " + w[1] : "not tracked: " + w[1]); Frame(); break;
					case "lose": Vuforia.VuforiaDevice.Lose(w[1]); Frame(); break;
					default: Console.WriteLine("unknown command: " + w[0]); break;
				}
			}
			catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
			{
				Console.WriteLine("error: " + e.Message);
			}
		}
		return 0;
	}

	// One frame, noting every sound that is playing (short ones would be gone before the next screen).
	static void Frame()
	{
		Engine.Step();
		foreach (var src in UnityEngine.Object.FindObjectsOfType<AudioSource>())
			if (src.GetComponent<MusicManager>() == null)
				foreach (var clip in src.PlayingClips())
					if (!heard.Contains(clip.name + Vol(src))) heard.Add(clip.name + Vol(src));
	}

	// How loud a source plays (music lines and sound lines end with it).
	static string Vol(AudioSource s) => " volume " + s.volume.ToString("0.##", CultureInfo.InvariantCulture);

	static void Run(float seconds)
	{
		float end = Time.time + seconds - 1e-4f;
		while (Time.time < end) Frame();
	}

	// Pointer down on `from`, moved over `steps` frames, released on `to` (a tap when steps is 0). A
	// drag first moves just past TouchScript's threshold, still over `from`, as a finger would.
	static void Drag(Vector2 from, Vector2 to, int steps)
	{
		Engine.SetPointer(from, true);
		Frame();
		if (steps > 0)
		{
			Engine.SetPointer(from + (to - from).normalized * 12, true);
			Frame();
		}
		for (int i = 1; i <= steps; i++)
		{
			Engine.SetPointer(Vector2.Lerp(from, to, (float)i / steps), true);
			Frame();
		}
		Engine.SetPointer(to, false);
		Frame();
	}

	// Two fingers on `at`, 300 px apart: one stays, the other moves until they are `factor` times as far apart.
	static void Pinch(Vector2 at, float factor)
	{
		var held = at - new Vector2(150, 0);
		TouchScript.TouchManager.HeldPointer = held;
		Drag(at + new Vector2(150, 0), held + new Vector2(300 * factor, 0), 10);
		TouchScript.TouchManager.HeldPointer = null;
	}

	// What a player notices of one object the screen does not list: where it is, its size, fade and outline.
	static void Look(string path)
	{
		string[] parts = path.Split('/');
		foreach (var t in All(true))
		{
			var p = t;
			int i = parts.Length - 1;
			for (; i >= 0 && p != null && Name(p) == parts[i]; i--) p = p.parent;
			if (i >= 0) continue;
			string s = "look " + PathOf(t) + ": at " + t.position + " scale " + t.localScale;
			var r = t.GetComponent<SpriteRenderer>();
			var b = new MaterialPropertyBlock();
			if (r != null) r.GetPropertyBlock(b);
			if (r != null) s += " alpha " + r.color.a.ToString("0.##", CultureInfo.InvariantCulture) + (b.GetFloat("_Outline") > 0 ? " outline " + b.GetColor("_OutlineColor") : "");
			if (t.GetComponent<Graphic>() is Graphic g)   // UI: its alpha, a pie's fill, a bar's anchors
				s += " alpha " + g.color.a.ToString("0.##", CultureInfo.InvariantCulture) + (g is Image im && im.type == Image.Type.Filled ? " fill " + im.fillAmount.ToString("0.##", CultureInfo.InvariantCulture) : "")
					+ " anchors " + ((RectTransform)t).anchorMin + "-" + ((RectTransform)t).anchorMax;
			var cam = t.GetComponent<Camera>();
			if (cam != null) s += cam.orthographic ? " orthographic" : " perspective";
			Console.WriteLine(s);
			return;
		}
		Console.WriteLine("look " + path + ": not shown");
	}

	// Live objects, depth first in load order.
	static IEnumerable<Transform> All(bool activeOnly)
	{
		var stack = new Stack<Transform>(Engine.RootObjects().Select(g => g.transform).Reverse());
		while (stack.Count > 0)
		{
			var t = stack.Pop();
			if (activeOnly && !t.gameObject.activeInHierarchy) continue;
			yield return t;
			for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
		}
	}

	static string PathOf(Transform t) => t.parent != null ? Name(t.parent) + "/" + Name(t) : Name(t);

	static string Name(Transform t) => t.name.EndsWith("(Clone)") ? t.name.Substring(0, t.name.Length - 7) : t.name;

	// The point of the active object named by `path` ("Name" or "Parent/Name") on the screen; one off the screen cannot be touched.
	static Vector2 Point(string path)
	{
		string[] parts = path.Split('/');
		bool found = false;
		foreach (var t in All(true))
		{
			var p = t;
			int i = parts.Length - 1;
			for (; i >= 0 && p != null && Name(p) == parts[i]; i--) p = p.parent;
			if (i >= 0) continue;
			Vector2? at = ScreenPoint(t);
			if (at == null) continue;
			if (OnScreen(at.Value)) return at.Value;
			found = true;
		}
		throw new ArgumentException(found ? path + " is not on the screen" : "no active object " + path);
	}

	static bool OnScreen(Vector2 p) => p.x >= 0 && p.y >= 0 && p.x < UnityEngine.Screen.width && p.y < UnityEngine.Screen.height;

	static Vector2? ScreenPoint(Transform t)
	{
		if (t is RectTransform rt && t.GetComponentInParent<Canvas>() != null) return rt.GetScreenRect().center;
		var rig = AdvancedRoomCameraController.Instance;
		Camera cam = rig != null ? rig.GetCamera() : Camera.main;
		if (cam == null) return null;
		var col = t.GetComponent<Collider>();
		Vector3 s = cam.WorldToScreenPoint(col != null ? t.TransformPoint(col.center) : t.position);
		return s.z > 0 ? new Vector2(s.x, s.y) : (Vector2?)null;
	}

	// What a player sees and hears, one fact a line.
	static void Screen()
	{
		Console.WriteLine("=== screen");
		Console.WriteLine("state " + GameManager.state);
		Console.WriteLine("case " + PlayerManager.currentCase);
		var rooms = RoomManager.Instance;
		Console.WriteLine("room " + (rooms != null && !string.IsNullOrEmpty(rooms.currentRoom) ? rooms.currentRoom : "-"));
		if (Fader.Instance != null && Fader.Instance.state != Fader.FadeState.Clear) Console.WriteLine("fade " + Fader.Instance.state);
		var device = Vuforia.CameraDevice.Instance;
		if (device.IsActive()) Console.WriteLine("camera on, focus " + device.CurrentFocusMode + ", autofocus runs " + device.Autofocuses);
		if (StageManager.Instance != null)
			foreach (var r in StageManager.Instance.stage.GetComponentsInChildren<SpriteRenderer>())
				if (r.enabled) Console.WriteLine("thing " + r.name);
		if (StageManager.Instance != null)   // Spine characters: the animation on each track (body, mouth)
			foreach (var sk in StageManager.Instance.stage.GetComponentsInChildren<Spine.Unity.SkeletonAnimation>())
				Console.WriteLine("anim " + sk.name + ": " + string.Join(" + ", Enumerable.Range(0, 3).Select(i => sk.state?.GetCurrent(i)?.animation?.name).Where(n => n != null && n != "<empty>")));
		foreach (var t in All(true))
		{
			if (t.GetComponent<AlertItem>() != null) Console.WriteLine("alert " + Name(t));
			var img = t.GetComponent<Image>();
			if (img != null && img.enabled && img.sprite != null && img.color.a > 0 && Shown(t)) Console.WriteLine("image " + PathOf(t) + ": " + img.sprite.name);
			var text = t.GetComponent<Text>();
			if (text == null || !text.enabled || text.color.a <= 0 || !Shown(t)) continue;
			string s = string.Join(" / ", text.plainText.Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0));
			if (s.Length > 0) Console.WriteLine("text " + PathOf(t) + ": " + s);
		}
		foreach (var label in GUI.Labels) Console.WriteLine("gui " + label.text);
		foreach (var web in UnityEngine.Object.FindObjectsOfType<WebViewObject>())
			if (web.Visible) Console.WriteLine("web " + web.Url);
		if (MusicManager.Instance != null)
			foreach (var src in MusicManager.Instance.GetComponents<AudioSource>())
				foreach (var clip in src.PlayingClips()) Console.WriteLine("music " + clip.name + Vol(src));
		foreach (var s in heard) Console.WriteLine("sound " + s);
		heard.Clear();
		foreach (var n in UTNotifications.Manager.Notifications) Console.WriteLine("notification " + n);
		foreach (var e in Engine.AnalyticsEvents) Console.WriteLine("analytics " + e);
		foreach (var u in Engine.OpenedUrls) Console.WriteLine("url " + u);
		foreach (var c in Engine.AndroidCalls.Distinct()) Console.WriteLine("android " + c);
		Console.WriteLine("=== end");
	}

	// On an enabled canvas, not faded out by a canvas group, its centre on the screen.
	static bool Shown(Transform t)
	{
		var canvas = t.GetComponentInParent<Canvas>();
		if (canvas == null || !canvas.enabled || !OnScreen(((RectTransform)t).GetScreenRect().center)) return false;
		for (; t != null; t = t.parent)
			foreach (var g in t.GetComponents<CanvasGroup>())
				if (g.enabled && g.alpha <= 0) return false;
		return true;
	}
}
