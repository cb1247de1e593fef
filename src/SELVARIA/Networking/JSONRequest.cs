/*
 * Parses the response text into a JSONNode tree stored in data and then reports success, or
 * reports a parse failure with the raw text through onError.
 */
using System;
using System.Collections;
using UnityEngine;
using SimpleJSON;
using Logger = SELVARIA.Logger;

namespace SELVARIA.Networking
{

	public class JSONRequest : AbstractRequest
	{
		public JSONNode data;

		public JSONRequest(Func<IEnumerator, Coroutine> aCoroutineRunner, Uri aUri) : base(aCoroutineRunner, aUri)
		{
			AddHeader("Accept", "application/json");
		}

		override protected IEnumerator ProcessRequest()
		{
			try
			{
				data = JSON.Parse(www.text);
				if (onSuccess != null) onSuccess(this);
			}
			catch (Exception)
			{
				if (onError != null) onError(string.Format("Couldn't parse response: {0}", www.text));
			}
			yield return null;
		}
	}

}
