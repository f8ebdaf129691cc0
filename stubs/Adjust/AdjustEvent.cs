// Stand-in for the Adjust SDK (com.adjust.sdk): one event with its callback parameters and revenue.
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		string m_event_token;
		Dictionary<string, string> m_callback_parameters = new Dictionary<string, string>();
		double m_revenue;
		string m_currency;
		string m_transaction_id;

		public AdjustEvent(string eventToken)
		{
			m_event_token = eventToken;
		}

		public void addCallbackParameter(string key, string value)
		{
			m_callback_parameters[key] = value;
		}

		public void setRevenue(double amount, string currency)
		{
			m_revenue = amount;
			m_currency = currency;
		}

		public void setTransactionId(string transactionId)
		{
			m_transaction_id = transactionId;
		}
	}
}
