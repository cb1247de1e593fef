// Stand-in for the Unity engine (AssetBundle): plain replacement so the game's code can run; not Unity's code.
namespace UnityEngine
{
	// a bundle file gives the prefab the host registered under the file's name (Engine.RegisterBundle)
	public class AssetBundle : Object
	{
		internal GameObject prefab;

		public AssetBundleRequest LoadAllAssetsAsync()
		{
			var r = new AssetBundleRequest();
			var p = prefab;
			Engine.Later(() => { r.assets = new Object[] { p }; r.isDone = true; });
			return r;
		}

		// the registered prefab stays, so the file can be loaded again
		public void Unload(bool unloadAllLoadedObjects) => Engine.loadedBundles.Remove(_name);
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object[] assets;
		public Object[] allAssets => assets;
	}
}
