// Stands in for the Unity engine: UnityEngine.Resources. Data files are read from the folder
// EngineHost.ResourcesPath (Resources/ beside the program); a path names a file without its extension.
// .txt/.json/.bytes/.csv/.xml give a TextAsset, a .json file fills a ScriptableObject, .png/.jpg a texture.
// Art that isn't shipped gets a blank placeholder named after the path (a prefab is an empty GameObject,
// holding the asked-for component when a component type is asked for: the prefab's own one when the
// placeholder loaded as a GameObject holds it); missing data gives null.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			string key = systemTypeInstance.FullName + ":" + path;
			Object cached;
			if (s_Cache.TryGetValue(key, out cached) && cached != null) return cached;
			Object asset = null;
			string file = FindFile(path);
			if (file != null) asset = FromBytes(File.ReadAllBytes(file), Path.GetExtension(file), Path.GetFileName(path), systemTypeInstance);
			Object prefab;
			if (asset == null && typeof(Component).IsAssignableFrom(systemTypeInstance) && s_Cache.TryGetValue(typeof(GameObject).FullName + ":" + path, out prefab) && prefab != null)
				asset = ((GameObject)prefab).GetComponent(systemTypeInstance);
			if (asset == null && (file == null || systemTypeInstance != typeof(TextAsset))) asset = Placeholder(Path.GetFileName(path), systemTypeInstance);
			if (asset != null) s_Cache[key] = asset;
			return asset;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in LoadAll(path, typeof(T))) list.Add((T)o);
			return list.ToArray();
		}
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> list = new List<Object>();
			string dir = Path.Combine(EngineHost.ResourcesPath, path ?? "");
			if (!Directory.Exists(dir)) return list.ToArray();
			foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
			{
				string rel = Path.GetRelativePath(EngineHost.ResourcesPath, file).Replace('\\', '/');
				rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
				Object o = Load(rel, systemTypeInstance);
				if (o != null && systemTypeInstance.IsInstanceOfType(o)) list.Add(o);
			}
			return list.ToArray();
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> p in new List<KeyValuePair<string, Object>>(s_Cache))
				if (ReferenceEquals(p.Value, assetToUnload)) s_Cache.Remove(p.Key);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.m_IsDone = true;
			return op;
		}

		internal static void ClearCache() { s_Cache.Clear(); }

		static string FindFile(string path)
		{
			string full = Path.Combine(EngineHost.ResourcesPath, path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(full);
			foreach (string file in Directory.GetFiles(dir))
				if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(file), name, StringComparison.OrdinalIgnoreCase))
					return file;
			return null;
		}

		// An asset from a file's bytes, or null when the file doesn't make an asset of the type.
		internal static Object FromBytes(byte[] bytes, string extension, string name, Type type)
		{
			extension = extension.ToLowerInvariant();
			if (Array.IndexOf(s_TextExtensions, extension) >= 0)
			{
				if (type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(bytes, name);
				if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && extension == ".json")
				{
					ScriptableObject so = ScriptableObject.CreateInstance(type);
					JsonUtility.FromJsonOverwrite(new TextAsset(bytes, name).text, so);
					so.name = name;
					return so;
				}
				return null;
			}
			if (extension == ".png" || extension == ".jpg" || extension == ".jpeg")
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				tex.name = name;
				if (type.IsAssignableFrom(typeof(Texture2D))) return tex;
				if (type == typeof(Sprite)) { Sprite s = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f)); s.name = name; return s; }
			}
			return null;
		}

		// A blank stand-in for art that isn't shipped; null for data (TextAsset, ScriptableObject).
		internal static Object Placeholder(string name, Type type)
		{
			Object o = null;
			if (type == typeof(Object) || type == typeof(GameObject)) o = new GameObject(name, true);
			else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				return Engine.AddComponent(new GameObject(name, true), type);
			else if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(2, 2);
			else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
			else if (type == typeof(Material)) o = new Material(Shader.Find("Unlit/Texture"));
			else if (type == typeof(Font) || type == typeof(AudioClip) || type == typeof(RuntimeAnimatorController) || type == typeof(AnimationClip) || type == typeof(Mesh))
				o = (Object)Activator.CreateInstance(type, true);
			if (o != null) o.name = name;
			return o;
		}
	}
}
