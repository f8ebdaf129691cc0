// Stand-in for Unity IAP (UnityEngine.Purchasing): why a purchase was not made.
namespace UnityEngine.Purchasing
{
	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		PaymentDeclined,
		UserCancelled,
	}
}
