/*
 * Base for HTTP requests run as coroutines through a supplied runner, so they work without a
 * MonoBehaviour. A caller builds a subclass through CreateRequest, adds headers, POST data,
 * credentials or a cache file, and then calls Start. Start runs LoadWwwObject and, if that left no
 * error, the subclass's ProcessRequest. The constructor hooks onSuccess and onError first, so the
 * state is updated before any caller callback added later runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Logger = SELVARIA.Logger;

namespace SELVARIA.Networking
{

	public abstract class AbstractRequest
	{
		/// <summary>
		/// Function to run the loading process; used where we don't have MonoBehaviours at our disposal
		/// </summary>
		protected Func<IEnumerator, Coroutine> coroutineRunner;

		public delegate void OnSuccess(AbstractRequest request);
		public delegate void OnError(string error);

		public readonly string url;

		protected RequestState _state;
		protected Dictionary<string, string> headers = new Dictionary<string, string>();
		protected WWW www;
		protected CacheData cacheData;

		protected Credentials credentials;
		protected byte[] postData;

		public OnSuccess onSuccess;
		public OnError onError;

		/// <summary>
		/// Sequence of operations to run on the loaded request's data
		/// </summary>
		/// <returns>The request.</returns>
		protected abstract IEnumerator ProcessRequest();

		protected AbstractRequest(Func<IEnumerator, Coroutine> aCoroutineRunner, Uri aUri)
		{
			coroutineRunner = aCoroutineRunner;
			// Only the absolute string form is kept; CacheData later rebuilds a Uri from it to
			// name the cache file.
			url = aUri.AbsoluteUri;
			_state = RequestState.Pending;
			onSuccess += request =>
			{
				_state = RequestState.Success;
			};
			onError += error =>
			{
				_state = RequestState.Error;
			};
		}

		public RequestState state
		{
			get { return _state; }
		}

		public static T CreateRequest<T>(Func<IEnumerator, Coroutine> aCoroutineRunner,
		                                 Uri aUri,
		                                 OnSuccess successCallback,
		                                 OnError errorCallback,
		                                 Credentials credentials = null) where T: AbstractRequest
		{
			try {
				// The subclass needs a constructor taking (runner, Uri); of the exceptions
				// Activator can throw, only ArgumentException is caught here and passed to
				// errorCallback, with null returned.
				T req = (T)Activator.CreateInstance(typeof(T), aCoroutineRunner, aUri);
				if (req == null) return null;
				if (credentials != null) req.AddCredentials(credentials);
				if (successCallback != null) req.onSuccess += successCallback;
				if (errorCallback != null) req.onError += errorCallback;
				return req;
			}
			catch (ArgumentException e)
			{
				if (errorCallback != null) errorCallback(e.ToString());
				return null;
			}
		}

		public void AddCredentials(Credentials creds)
		{
			credentials = creds;
		}

		public void AddCacheData(string cacheName)
		{
			cacheData = new CacheData(cacheName, new Uri(url));
		}

		public void AddHeader(string key, string value)
		{
			headers[key] = value;
		}

		public void AddPostData(string data)
		{
			postData = Encoding.UTF8.GetBytes(data);
		}

		public void AddBasicAuthHeader(Credentials creds)
		{
			// The credentials are joined as playerId:token before Base64 encoding, so playerId
			// "p1" and token "t" encode the text "p1:t".
			var textBytes = Encoding.UTF8.GetBytes(string.Format("{0}:{1}", creds.playerId, creds.token));
			var b64 = Convert.ToBase64String(textBytes);
			headers["Authorization"] = string.Format("Basic {0}", b64);
		}

		IEnumerator LoadWwwObject()
		{
			_state = RequestState.Processing;

			// If there's local cache data, load from there
			if (cacheData != null)
			{
				www = new WWW(cacheData.GetFullPathUrl());
				while (!www.isDone)
					yield return www;
				// A cached copy counts as found when it loads with no error and non-null bytes;
				// the request then skips the network and ProcessRequest reads the cached bytes.
				if (string.IsNullOrEmpty(www.error) && www.bytes != null)
					yield break;
			}
			// Continue if there's no cache, or the cache wasn't loaded

			if (credentials != null)
				AddBasicAuthHeader(credentials);

			Logger.Log("[AbstractRequest] Starting request to: {0}\nPOST data: {1}\nHeaders: {2}", url, postData, headers);
			www = new WWW(url, postData, headers);
			while (!www.isDone)
				yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				if (onError != null) onError(www.error);
				yield break;
			}
			// Only network responses are written to the cache, and a failed write is logged
			// without failing the request.
			if (cacheData != null && !cacheData.WriteToCache(www.bytes))
			{
				Logger.LogCoreError("Could not cache bytes to disk at {0}.", cacheData.fullPath);
			}
		}

		IEnumerator StartCoroutines()
		{
			yield return coroutineRunner(LoadWwwObject());
			if (string.IsNullOrEmpty(www.error))
				yield return coroutineRunner(ProcessRequest());
		}

		public void Start()
		{
			// Only a Pending request starts, so a second call after loading has begun does
			// nothing.
			if (_state != RequestState.Pending)
				return;
			coroutineRunner(StartCoroutines());
		}
	}

}
