// Stand-in for Unity IAP (UnityEngine.Purchasing): what the game did with a purchase it was given.
namespace UnityEngine.Purchasing
{
	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}
}
