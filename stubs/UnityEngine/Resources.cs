// Stand-in for the Unity engine (UnityEngine.dll): Resources, TextAsset, PlayerPrefs.
//
// Resources.Load("X/Y") finds the file <rootPath>/X/Y.<any extension>. The extension decides the asset:
//   .png .jpg .jpeg .tga .bmp          Texture2D (decoded when it is a real image, else a 1x1 placeholder)
//   .wav .ogg .mp3                     AudioClip (a .wav as long as its data)   .mat Material   .anim AnimationClip
//   .prefab                            GameObject template; each non-blank line names a component type to add
//                                      (e.g. "ParticleSystem", "ParticleSystemUV"), then optionally FIELD=WxH: a RenderTexture
//                                      of that size in that field (e.g. "Camera targetTexture=256x192"); Instantiate it to use it
//   anything else (.txt .xml .json ...) TextAsset with .text and .bytes
// Resources.rootPath: static, settable; by default the first folder containing 001_Assets/Resources found by walking up
// from the current directory, then from AppContext.BaseDirectory (…/001_Assets/Resources itself is the root).
//
// PlayerPrefs.filePath: static, settable; setting it loads that file (if it exists), and every change is written to it
// (JSON: {"ints":{…},"floats":{…},"strings":{…}}). While it is null the prefs live in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class TextAsset : Object {
		public byte[] bytes { get; internal set; }
		public string text { get; internal set; }
	}

	public static class Resources {
		static string _rootPath;
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static string rootPath {
			get {
				if (_rootPath == null)
					_rootPath = FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory);
				return _rootPath;
			}
			set {
				_rootPath = value;
				cache.Clear();
			}
		}

		static string FindRoot(string dir) {
			for (; dir != null; dir = Path.GetDirectoryName(dir)) {
				string candidate = Path.Combine(dir, "001_Assets", "Resources");
				if (Directory.Exists(candidate))
					return candidate;
			}
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type type) {
			string dir = rootPath == null ? null : Path.Combine(rootPath, Path.GetDirectoryName(path) ?? "");
			if (dir == null || !Directory.Exists(dir))
				return null;
			string name = Path.GetFileName(path);
			string[] files = Directory.GetFiles(dir, name + ".*");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files) {
				if (Path.GetFileNameWithoutExtension(file) != name || file.EndsWith(".meta"))
					continue;
				Object asset;
				if (!cache.TryGetValue(file, out asset)) {
					asset = LoadFile(file, name);
					cache[file] = asset;
				}
				if (type.IsInstanceOfType(asset))
					return asset;
			}
			return null;
		}

		public static void UnloadUnusedAssets() { cache.Clear(); }

		static Object LoadFile(string file, string name) {
			byte[] bytes = File.ReadAllBytes(file);
			Object asset;
			switch (Path.GetExtension(file).ToLowerInvariant()) {
				case ".png": case ".jpg": case ".jpeg": case ".tga": case ".bmp":
					Texture2D tex = new Texture2D(1, 1);
					tex.LoadImage(bytes);
					asset = tex;
					break;
				case ".wav":
					// the data chunk's size over the fmt chunk's bytes per second
					int chunk = 12;
					while (Encoding.ASCII.GetString(bytes, chunk, 4) != "data")
						chunk += 8 + BitConverter.ToInt32(bytes, chunk + 4);
					asset = new AudioClip { length = BitConverter.ToInt32(bytes, chunk + 4) / (float)BitConverter.ToInt32(bytes, 28) };
					break;
				case ".ogg": case ".mp3":
					asset = new AudioClip();
					break;
				case ".mat":
					asset = new Material((Shader)null);
					break;
				case ".anim":
					asset = new AnimationClip();
					break;
				case ".prefab":
					GameObject go = new GameObject(name, false);
					foreach (string line in File.ReadAllLines(file)) {
						string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
						if (words.Length == 0)
							continue;
						Component component = go.AddComponent(FindType(words[0]));
						for (int i = 1; i < words.Length; i++) {
							string[] size = words[i].Substring(words[i].IndexOf('=') + 1).Split('x');
							component.GetType().GetField(words[i].Substring(0, words[i].IndexOf('='))).SetValue(component, new RenderTexture(int.Parse(size[0]), int.Parse(size[1]), 24));
						}
					}
					asset = go;
					break;
				default:
					TextAsset text = new TextAsset();
					text.bytes = bytes;
					text.text = File.ReadAllText(file);
					asset = text;
					break;
			}
			asset.name = name;
			return asset;
		}

		static Type FindType(string name) {
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
				if (t != null && typeof(Component).IsAssignableFrom(t))
					return t;
			}
			throw new TypeLoadException("Prefab component type not found: " + name);
		}
	}

	public static class PlayerPrefs {
		class Store {
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store store = new Store();
		static string _filePath;

		public static string filePath {
			get { return _filePath; }
			set {
				_filePath = value;
				store = value != null && File.Exists(value) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(value)) : new Store();
			}
		}

		public static int GetInt(string key, int defaultValue = 0) {
			int v;
			return store.ints.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f) {
			float v;
			return store.floats.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "") {
			string v;
			return store.strings.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value) { Remove(key); store.ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Remove(key); store.floats[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); store.strings[key] = value ?? ""; Save(); }

		public static bool HasKey(string key) { return store.ints.ContainsKey(key) || store.floats.ContainsKey(key) || store.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { Remove(key); Save(); }
		public static void DeleteAll() { store = new Store(); Save(); }

		public static void Save() {
			if (_filePath == null)
				return;
			string dir = Path.GetDirectoryName(Path.GetFullPath(_filePath));
			Directory.CreateDirectory(dir);
			File.WriteAllText(_filePath, JsonSerializer.Serialize(store), Encoding.UTF8);
		}

		static void Remove(string key) {
			store.ints.Remove(key);
			store.floats.Remove(key);
			store.strings.Remove(key);
		}
	}
}
