// Stand-in for the Unity engine (WWW): plain replacement so the game's code can run; not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	// A local path or file:// URL is read at once (so a busy-wait on isDone ends, as in Unity);
	// http(s) is a real request running in the background (POST when there is a body).
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly string url;
		byte[] data;
		string err;
		volatile bool done;
		AssetBundle bundle;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				Interlocked.Increment(ref Engine.wwwInFlight);
				Task.Run(() => Fetch(postData, headers));
				return;
			}
			var path = LocalPath;
			if (path == null) err = "Unsupported URL " + url;
			else if (!File.Exists(path)) err = "Couldn't open file " + path;
			else data = File.ReadAllBytes(path);
			done = true;
		}

		string LocalPath
		{
			get
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return new Uri(url).LocalPath;
				return url.Contains("://") ? null : url;
			}
		}

		async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (var h in headers)
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
						{
							req.Content.Headers.Remove(h.Key);
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
				using (var res = await client.SendAsync(req))
				{
					data = await res.Content.ReadAsByteArrayAsync();
					if (!res.IsSuccessStatusCode) err = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e) { err = e.GetBaseException().Message; }
			finally
			{
				done = true;
				Interlocked.Decrement(ref Engine.wwwInFlight);
			}
		}

		public override bool keepWaiting => !done;
		public bool isDone => done;
		public string error => done ? err : null;
		public byte[] bytes => done ? data : null;

		public string text
		{
			get
			{
				if (!done || data == null) return "";
				var s = Encoding.UTF8.GetString(data);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (bundle != null || !done) return bundle;
				var file = Path.GetFileName(LocalPath ?? new Uri(url).AbsolutePath);
				if (err != null) Debug.LogError("The AssetBundle '" + url + "' can't be loaded: " + err);
				else if (!Engine.bundles.TryGetValue(file, out var build))
					Debug.LogError("The AssetBundle '" + url + "' can't be loaded because it was not built with the right version or build target.");
				else if (!Engine.loadedBundles.Add(file))
					Debug.LogError("The AssetBundle '" + url + "' can't be loaded because another AssetBundle with the same files is already loaded.");
				else bundle = Engine.LoadBundle(file, build);
				return bundle;
			}
		}

		/// <summary>
		/// The body is empty here. Unity's Dispose aborts a running download and frees it, while
		/// here a background request runs on and still stores its result.
		/// </summary>
		public void Dispose() { }
	}
}
