/*
 * Downloads a zip archive, cached under "Archives", and extracts each file entry into
 * outputDirectory, or into the cache folder when that is unset. Entries whose resolved path falls
 * outside the target folder are logged and skipped. Success, or the first exception, is reported
 * once after the archive has been processed.
 */
using System;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Logger = SELVARIA.Logger;

namespace SELVARIA.Networking
{

	public class ZipRequest : AbstractRequest
	{
		public string outputDirectory;

		public ZipRequest(Func<IEnumerator, Coroutine> aCoroutineRunner, Uri aUri) : base(aCoroutineRunner, aUri)
		{
			AddCacheData("Archives");
		}

		public void ExtractZipFile(byte[] data, string outFolder)
		{
			ZipFile zf = null;
			try
			{
				using (MemoryStream s = new MemoryStream(data))
				{
					zf = new ZipFile(s);
					foreach (ZipEntry zipEntry in zf)
					{
						if (!zipEntry.IsFile) continue;
						String entryFileName = zipEntry.Name;
						byte[] buffer = new byte[4096];
						Stream zipStream = zf.GetInputStream(zipEntry);
						String fullZipToPath = Path.Combine(outFolder, entryFileName);
						// Resolving to a full path catches ".." segments and rooted names; for
						// folder "out", the entry "../x.txt" resolves outside "out/" and is
						// skipped.
						if (!IsInsideFolder(outFolder, fullZipToPath))
						{
							Logger.LogCoreError("Skipping zip entry outside of {0}: {1}", outFolder, entryFileName);
							continue;
						}
						Directory.CreateDirectory(Path.GetDirectoryName(fullZipToPath));
						using (FileStream streamWriter = File.Create(fullZipToPath))
						{
							StreamUtils.Copy(zipStream, streamWriter, buffer);
						}
					}
				}
				if (onSuccess != null) onSuccess(this);
			}
			catch (Exception e)
			{
				if (onError != null) onError(e.ToString());
			}
			finally
			{
				if (zf != null)
				{
					// This makes Close also close the underlying memory stream.
					zf.IsStreamOwner = true;
					zf.Close();
				}
			}
		}

		private static bool IsInsideFolder(string folder, string path)
		{
			string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			string separator = Path.DirectorySeparatorChar.ToString();
			// The trailing separator stops a sibling folder such as "outer" from matching the root
			// "out".
			if (!root.EndsWith(separator, StringComparison.Ordinal))
				root += separator;
			return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
		}

		override protected IEnumerator ProcessRequest()
		{
			var outFolder = outputDirectory;
			if (string.IsNullOrEmpty(outFolder))
			{
				outFolder = cacheData.absoluteDir;
			}
			// Created before extraction; an entry in a sub-folder gets its folder as it is written.
			Directory.CreateDirectory(outFolder);

			ExtractZipFile(www.bytes, outFolder);

			yield return null;
		}
	}

}
