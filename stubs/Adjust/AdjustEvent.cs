// Stand-in for the Adjust SDK (com.adjust.sdk): one event; it is sent nowhere.
namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		public AdjustEvent(string eventToken) {}
		public void addCallbackParameter(string key, string value) {}
		public void setRevenue(double amount, string currency) {}
		public void setTransactionId(string transactionId) {}
	}
}
