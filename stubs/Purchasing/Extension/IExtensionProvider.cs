// Stand-in for Unity IAP (UnityEngine.Purchasing.Extension): hands out the store-specific extensions.
namespace UnityEngine.Purchasing.Extension
{
	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}
}
