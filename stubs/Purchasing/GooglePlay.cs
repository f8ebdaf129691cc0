// Stand-in for Unity IAP (UnityEngine.Purchasing): the name of the Google Play store in product IDs.
namespace UnityEngine.Purchasing
{
	public class GooglePlay
	{
		public const string Name = "GooglePlay";
	}
}
