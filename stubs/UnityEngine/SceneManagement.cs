// Stand-in for the Unity engine (UnityEngine.SceneManagement): plain replacement so the game's code can run; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
	internal sealed class SceneData
	{
		public string name;
		public bool loaded;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal readonly SceneData data;
		internal Scene(SceneData d) { data = d; }

		public string name => data?.name;
	}

	public static class SceneManager
	{
		internal static readonly List<SceneData> loaded = new List<SceneData>();
		internal static readonly SceneData ddol = new SceneData { name = "DontDestroyOnLoad", loaded = true };
		internal static readonly SceneData assets = new SceneData { name = null };   // where prefab assets live
		internal static SceneData active;

		// a GameObject made outside any scene build goes to the active scene (an empty one if none is loaded)
		internal static SceneData ActiveForNew()
		{
			if (active == null) { active = new SceneData { name = "Untitled", loaded = true }; loaded.Add(active); }
			return active;
		}

		public static int sceneCount => loaded.Count;
		public static Scene GetSceneAt(int index) => new Scene(loaded[index]);

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!Check(sceneName)) return null;
			var op = new AsyncOperation();
			Engine.Later(() =>
			{
				try { Engine.BuildScene(sceneName, mode); }
				finally { op.isDone = true; }
			});
			return op;
		}

		static bool Check(string sceneName)
		{
			if (Engine.HasScene(sceneName)) return true;
			Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
			return false;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			// Only the scene name is matched here; Unity's string overload also accepts the
			// scene's path.
			var s = loaded.Find(x => x.name == sceneName);
			if (s == null) { Debug.LogError("Scene to unload is invalid"); return null; }
			if (loaded.Count == 1) { Debug.LogError("Unloading the last loaded scene " + sceneName + " is not supported"); return null; }
			var op = new AsyncOperation();
			Engine.Later(() =>
			{
				if (s.loaded) Engine.UnloadScene(s, false);
				op.isDone = true;
			});
			return op;
		}
	}
}
