// Stand-in for Unity IAP (UnityEngine.Purchasing.Extension): the module a configuration is built on.
namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule
	{
	}
}
