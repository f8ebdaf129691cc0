// Stand-in for Unity IAP (UnityEngine.Purchasing): the module that picks the device's store.
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule : IPurchasingModule
	{
		static StandardPurchasingModule s_instance;

		public FakeStoreUIMode useFakeStoreUIMode { get; set; }

		public static StandardPurchasingModule Instance()
		{
			if (s_instance == null)
			{
				s_instance = new StandardPurchasingModule();
			}
			return s_instance;
		}
	}
}
