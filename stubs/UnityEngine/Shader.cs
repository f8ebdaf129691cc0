// Stands in for the Unity engine: UnityEngine.Shader, known by name only; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

		internal Shader() { }

		/// <summary>
		/// Any name gives a shader here; Unity returns null for an unknown one.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!s_Shaders.TryGetValue(name, out s) || s == null)
			{
				s = new Shader();
				s.name = name;
				s_Shaders[name] = s;
			}
			return s;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_PropertyIds.TryGetValue(name, out id))
			{
				id = s_PropertyIds.Count + 1;
				s_PropertyIds[name] = id;
			}
			return id;
		}

		internal static string PropertyName(int id)
		{
			foreach (KeyValuePair<string, int> p in s_PropertyIds)
				if (p.Value == id) return p.Key;
			return "#" + id;
		}
	}
}
