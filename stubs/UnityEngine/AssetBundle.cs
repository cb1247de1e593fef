// Stand-in for the Unity engine (AssetBundle): plain replacement so the game's code can run; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
	// a bundle file gives the prefab the host's builder makes for the file's name (Engine.RegisterBundle), fresh on each load
	public class AssetBundle : Object
	{
		internal GameObject prefab;
		internal List<GameObject> made;   // every prefab this load made

		public AssetBundleRequest LoadAllAssetsAsync()
		{
			var r = new AssetBundleRequest();
			var p = prefab;
			Engine.Later(() => { r.assets = new Object[] { p }; r.isDone = true; });
			return r;
		}

		// the file can be loaded again (new assets); true also destroys the assets loaded from this one
		public void Unload(bool unloadAllLoadedObjects)
		{
			Engine.loadedBundles.Remove(_name);
			if (unloadAllLoadedObjects) foreach (var go in made) DestroyImmediate(go, true);
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object[] assets;
		public Object[] allAssets => assets;
	}
}
