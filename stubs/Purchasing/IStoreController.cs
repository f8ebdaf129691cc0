// Stand-in for Unity IAP (UnityEngine.Purchasing): the store's products and the purchase request.
namespace UnityEngine.Purchasing
{
	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}
}
