// Stands in for the Unity engine: UnityEngine.AssetBundle. A bundle here is a zip archive whose entries are
// the assets' files (named as the assets, with an extension); an entry gives the asset as Resources does
// (TextAsset, ScriptableObject from JSON, texture), and art the bundle doesn't hold gets a blank placeholder.
// Bytes that aren't a zip make a bundle holding no files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly Dictionary<string, KeyValuePair<string, byte[]>> m_Files = new Dictionary<string, KeyValuePair<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();

		AssetBundle(byte[] binary)
		{
			try
			{
				using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.FullName.EndsWith("/")) continue;
						MemoryStream data = new MemoryStream();
						using (Stream s = e.Open()) s.CopyTo(data);
						KeyValuePair<string, byte[]> file = new KeyValuePair<string, byte[]>(Path.GetExtension(e.FullName), data.ToArray());
						string path = e.FullName.Replace('\\', '/');
						m_Files[path] = file;
						m_Files[path.Substring(0, path.Length - file.Key.Length)] = file;
						m_Files[Path.GetFileName(path)] = file;
						m_Files[Path.GetFileNameWithoutExtension(path)] = file;
					}
			}
			catch (InvalidDataException) { }
		}

		public static AssetBundle LoadFromMemory(byte[] binary) { return binary == null ? null : new AssetBundle(binary); }
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			r.m_AssetBundle = LoadFromMemory(binary);
			r.m_IsDone = true;
			return r;
		}

		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
		public Object LoadAsset(string name, Type type)
		{
			string key = type.FullName + ":" + name;
			Object o;
			if (m_Loaded.TryGetValue(key, out o) && o != null) return o;
			KeyValuePair<string, byte[]> file;
			string assetName = Path.GetFileNameWithoutExtension(name);
			if (m_Files.TryGetValue(name, out file)) o = Resources.FromBytes(file.Value, file.Key, assetName, type);
			if (o == null) o = Resources.Placeholder(assetName, type);
			if (o != null) m_Loaded[key] = o;
			return o;
		}
		public Object[] LoadAssetWithSubAssets(string name, Type type)
		{
			Object o = LoadAsset(name, type);
			return o == null ? new Object[0] : new Object[] { o };
		}
		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest r = new AssetBundleRequest();
			r.m_Asset = LoadAsset(name, type);
			r.m_IsDone = true;
			return r;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object o in m_Loaded.Values) Engine.DestroyImmediate(o);
			m_Loaded.Clear();
			m_Destroyed = true;
		}
	}
}
