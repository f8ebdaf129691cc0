// Stands in for the Unity engine: UnityEngine.Renderer. Nothing is drawn: it keeps what is set on it.
// Its bounds are a unit box around its object, scaled as the object.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;
		Material[] m_Materials = new Material[0];
		MaterialPropertyBlock m_PropertyBlock;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}

		// As in Unity, reading material gives this renderer its own copy of the shared one.
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0) m_Materials = new Material[] { new Material(Shader.Find("Sprites/Default")) };
				else if (m_Materials[0] != null && !m_Materials[0].m_Instance) { m_Materials[0] = new Material(m_Materials[0]); m_Materials[0].m_Instance = true; }
				return m_Materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		public void SetPropertyBlock(MaterialPropertyBlock properties) { m_PropertyBlock = properties; }
		public void GetPropertyBlock(MaterialPropertyBlock dest) { if (m_PropertyBlock != null) dest.CopyFrom(m_PropertyBlock); else dest.Clear(); }
	}
}
