// Stand-in for Unity IAP (UnityEngine.Purchasing.Extension): the kind of a store-specific setting.
namespace UnityEngine.Purchasing.Extension
{
	public interface IStoreConfiguration
	{
	}
}
