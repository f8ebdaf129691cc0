// Stand-in for Unity IAP (UnityEngine.Purchasing): the kind of a store-specific extension.
namespace UnityEngine.Purchasing
{
	public interface IStoreExtension
	{
	}
}
