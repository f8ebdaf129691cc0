// Stand-in for Unity IAP (UnityEngine.Purchasing): the Google Play settings of a configuration.
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public interface IGooglePlayConfiguration : IStoreConfiguration
	{
		void SetPublicKey(string key);
	}
}
