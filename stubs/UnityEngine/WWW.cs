// Stand-in for the Unity engine (UnityEngine.dll): WWW (real HTTP through System.Net.Http, run in the background from the
// constructor; poll isDone) and AssetBundle.
//
// AssetBundle file format of this stand-in: a zip archive. Each entry "<name>.<ext>" (normally "<name>.txt", folders allowed)
// is a text asset; bundle.Load("<name>") returns it as a TextAsset (matched on the entry path or file name without extension).
// WWW.LoadFromCacheOrDownload(url, version, crc): the file is cached under Application.persistentDataPath/AssetBundleCache
// per (url, version); a non-zero crc must equal the CRC-32 (IEEE, as zip/zlib) of the whole file, else error is set.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW {
		static readonly HttpClient client = new HttpClient();

		volatile bool _isDone;
		string _error;
		byte[] _bytes;
		AssetBundle _assetBundle;
		bool wantsBundle;
		uint crc;
		string cacheFile;

		public string url { get; private set; }

		public WWW(string url) : this(url, (byte[])null) { }

		public WWW(string url, byte[] postData) {
			this.url = url;
			Task.Run(() => Run(postData));
		}

		WWW(string url, string cacheFile, uint crc) {
			this.url = url;
			this.cacheFile = cacheFile;
			this.crc = crc;
			wantsBundle = true;
			Task.Run(() => Run(null));
		}

		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0) {
			string key = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url + "#" + version)));
			return new WWW(url, Path.Combine(Application.persistentDataPath, "AssetBundleCache", key), crc);
		}

		public bool isDone { get { return _isDone; } }
		public string error { get { return _error; } }
		public byte[] bytes { get { return _bytes; } }
		public int bytesDownloaded { get { return _bytes == null ? 0 : _bytes.Length; } }
		public string text { get { return _bytes == null ? "" : Encoding.UTF8.GetString(_bytes); } }
		public AssetBundle assetBundle { get { return _assetBundle; } }

		public Texture2D texture {
			get {
				Texture2D t = new Texture2D(2, 2);
				if (_bytes != null)
					t.LoadImage(_bytes);
				return t;
			}
		}

		async Task Run(byte[] postData) {
			try {
				if (cacheFile != null && File.Exists(cacheFile)) {
					_bytes = File.ReadAllBytes(cacheFile);
				} else {
					HttpResponseMessage response;
					if (postData == null) {
						response = await client.GetAsync(url);
					} else {
						ByteArrayContent content = new ByteArrayContent(postData);
						content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
						response = await client.PostAsync(url, content);
					}
					_bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
						_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					else if (cacheFile != null) {
						Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
						File.WriteAllBytes(cacheFile, _bytes);
					}
				}
				if (wantsBundle && _error == null) {
					uint calculated = System.IO.Hashing.Crc32.HashToUInt32(_bytes);
					if (crc != 0 && calculated != crc)
						_error = "CRC Mismatch. Provided " + crc + ", calculated " + calculated + " from data. Will not load AssetBundle '" + url + "'";
					else
						_assetBundle = new AssetBundle(_bytes);
				}
			} catch (Exception e) {
				SocketException se = e.InnerException as SocketException;
				_error = se != null && se.SocketErrorCode == SocketError.HostNotFound ? "Could not resolve host: " + new Uri(url).Host : e.Message;
			}
			_isDone = true;
		}
	}

	public class AssetBundle : Object {
		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();

		internal AssetBundle(byte[] zip) {
			using (ZipArchive archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read)) {
				foreach (ZipArchiveEntry e in archive.Entries) {
					if (e.FullName.EndsWith("/"))
						continue;
					MemoryStream data = new MemoryStream();
					using (Stream s = e.Open())
						s.CopyTo(data);
					string path = e.FullName.Substring(0, e.FullName.Length - Path.GetExtension(e.FullName).Length);
					entries[path] = data.ToArray();
					entries[Path.GetFileName(path)] = data.ToArray();
				}
			}
		}

		public Object Load(string name) {
			byte[] data;
			if (destroyed || !entries.TryGetValue(name, out data))
				return null;
			TextAsset asset = new TextAsset();
			asset.name = name;
			asset.bytes = data;
			asset.text = new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd();
			return asset;
		}

		public void Unload(bool unloadAllLoadedObjects) {
			entries.Clear();
			destroyed = true;
		}
	}
}
