// Stand-in for Unity IAP (UnityEngine.Purchasing): starts the store. The store (StandInStore) comes
// up in the next frame with the configured products and tells the listener.
namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StandInStore store = new StandInStore(listener, builder.products);
			StandInStore.Later(() => listener.OnInitialized(store, store));
		}
	}
}
