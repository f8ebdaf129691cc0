// Stands in for the Unity engine: UnityEngine.MaterialPropertyBlock, values set per renderer.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class MaterialPropertyBlock
	{
		/// <summary>
		/// Values are only stored by name; Unity renderers draw with them, while nothing is drawn
		/// here.
		/// </summary>
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public void Clear() { m_Values.Clear(); }
		public void SetFloat(string name, float value) { m_Values[name] = value; }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.PropertyName(nameID), value); }
		public void SetColor(string name, Color value) { m_Values[name] = value; }
		public void SetColor(int nameID, Color value) { SetColor(Shader.PropertyName(nameID), value); }
		public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
		public void SetVector(int nameID, Vector4 value) { SetVector(Shader.PropertyName(nameID), value); }

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			m_Values.Clear();
			foreach (KeyValuePair<string, object> p in other.m_Values) m_Values[p.Key] = p.Value;
		}
	}
}
