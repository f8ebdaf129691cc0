// Stands in for the Unity engine: UnityEngine.AssetBundleCreateRequest.
namespace UnityEngine
{
	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_AssetBundle;

		public AssetBundle assetBundle { get { return m_AssetBundle; } }
	}
}
