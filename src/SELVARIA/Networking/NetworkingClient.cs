using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SELVARIA.Networking
{

	/// <summary>
	/// A wrapper class for Unity's native networking capabilities.
	/// 
	/// NetworkingClient somewhat mimics Unity's WWW class. Start() should be called once all setup
	/// operations have taken place; once the request completes, either the OnSuccess or OnError
	/// callback will fire.
	/// </summary>
	public class NetworkingClient
	{
		readonly Func<IEnumerator, Coroutine> coroutineRunner;

		public NetworkingClient(Func<IEnumerator, Coroutine> aCoroutineRunner)
		{
			coroutineRunner = aCoroutineRunner;
		}

		public T GetRequest<T>(string url, AbstractRequest.OnSuccess successCallback, AbstractRequest.OnError errorCallback, Credentials credentials = null) where T : AbstractRequest
		{
			// The request is returned unstarted, and callers must call Start. It is null when
			// construction failed or the URL is bad, after errorCallback has already run.
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				if (errorCallback != null) errorCallback("Invalid URL: " + url);
				return null;
			}
			T request = AbstractRequest.CreateRequest<T>(coroutineRunner, uri, successCallback, errorCallback, credentials);
			return request;
		}

		public T PostRequest<T>(string url, string data, AbstractRequest.OnSuccess successCallback, AbstractRequest.OnError errorCallback, Credentials credentials = null) where T : AbstractRequest
		{
			T request = GetRequest<T>(url, successCallback, errorCallback, credentials);
			// The body is UTF-8 encoded. A non-null body makes WWW send a POST instead of a GET.
			if (request != null) request.AddPostData(data);
			return request;
		}
	}

}
