// Stands in for the Unity engine: UnityEngine.Material. It keeps its shader and the values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps values by name in a dictionary with no check against the shader; a value read as
	/// another type gives the fallback.
	/// </summary>
	public class Material : Object
	{
		Dictionary<string, object> m_Values = new Dictionary<string, object>();
		internal bool m_Instance;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			m_Values = new Dictionary<string, object>(source.m_Values);
			name = source.name;
		}

		public Shader shader { get; set; }
		public Color color { get { return Get("_Color", Color.white); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		T Get<T>(string name, T fallback) { object v; return m_Values.TryGetValue(name, out v) && v is T ? (T)v : fallback; }

		public void SetFloat(string name, float value) { m_Values[name] = value; }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.PropertyName(nameID), value); }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetColor(string name, Color value) { m_Values[name] = value; }
		public void SetColor(int nameID, Color value) { SetColor(Shader.PropertyName(nameID), value); }
		public void SetTexture(string name, Texture value) { m_Values[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
	}
}
