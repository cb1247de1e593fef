using System;
using System.Collections;
using UnityEngine;

namespace SELVARIA.Networking
{

	public class AssetRequest : AbstractRequest
	{
		public delegate void OnPrefabLoaded(GameObject prefab);

		public UnityEngine.Object[] assets;
		public OnPrefabLoaded onPrefabLoaded;

		public AssetRequest(Func<IEnumerator, Coroutine> aCoroutineRunner, Uri aUri) : base(aCoroutineRunner, aUri)
		{
			// Bundles are cached under persistentDataPath/Bundles, named by the last URL segment.
			AddCacheData("Bundles");
		}

		override protected IEnumerator ProcessRequest()
		{
			AssetBundle bundle;
			try
			{
				bundle = www.assetBundle;
			}
			catch (Exception e)
			{
				if (onError != null) onError(e.ToString());
				yield break;
			}

			// Bytes that are not an asset bundle give a null bundle rather than an exception.
			if (bundle == null)
			{
				if (onError != null) onError("No asset bundle in response");
				yield break;
			}

			AssetBundleRequest request = bundle.LoadAllAssetsAsync();
			while (!request.isDone)
				yield return request;

			if (request.allAssets != null)
			{
				assets = request.allAssets;
			}
			else
			{
				if (onError != null) onError("No assets in bundle request");
				bundle.Unload(false);
				www.Dispose();
				yield break;
			}

			// onPrefabLoaded fires only when the bundle holds exactly one GameObject, and it fires
			// before onSuccess.
			if (assets.Length == 1 && assets[0] is GameObject && onPrefabLoaded != null)
			{
				onPrefabLoaded((GameObject)assets[0]);
			}

			if (onSuccess != null) onSuccess(this);
			// Unload(false) releases the bundle but keeps the loaded objects referenced in assets.
			if (bundle != null) bundle.Unload(false);
			www.Dispose();
		}
	}

}
