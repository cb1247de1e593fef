/*
 * Maps a URL to a file under the app's persistent data folder, named after the URL's last path
 * segment, and writes downloaded bytes there. Two URLs cached in the same folder with the same
 * last segment share one file.
 */
using System;
using System.IO;
using UnityEngine;
using Logger = SELVARIA.Logger;

namespace SELVARIA.Networking
{

	/// <summary>
	/// An immutable class describing where on the physical and Unity Asset path to cache data
	/// </summary>
	[Serializable]
	public class CacheData
	{
		public readonly string directory;
		public readonly string absoluteDir;
		public readonly string fullPath;
		public readonly string inAppPath;

		public CacheData(string directoryName, Uri aUri)
		{
			directory = directoryName;
			absoluteDir = GetAbsoluteDirectory(directory);
			// For directory "Bundles" and a URL whose path ends in /a/pack.bin, the file is
			// persistentDataPath/Bundles/pack.bin.
			fullPath = Path.Combine(absoluteDir, GetFilenameFromUri(aUri));
		}

		public CacheData(string aDirectory, Uri aUri, string anInAppPath)
		{
			directory = aDirectory;
			absoluteDir = GetAbsoluteDirectory(directory);
			fullPath = Path.Combine(absoluteDir, GetFilenameFromUri(aUri));
			inAppPath = anInAppPath;
		}

		static string GetAbsoluteDirectory(string dirName)
		{
			if (string.IsNullOrEmpty (dirName)) {
				return Application.persistentDataPath;
			}
			return Path.Combine (Application.persistentDataPath, dirName);
		}

		static string GetFilenameFromUri(Uri uri)
		{
			var segments = uri.Segments;
			return segments[segments.Length - 1];
		}

		public string GetFullPathUrl()
		{
			return fullPath;
		}

		public bool WriteToCache(byte[] bytes)
		{
			try
			{
				// The folder is created before writing, and any failure here is reported as false
				// rather than thrown.
				Directory.CreateDirectory(absoluteDir);
				File.WriteAllBytes(fullPath, bytes);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

}
