// Part of the Unity IAP stand-in (UnityEngine.Purchasing), not of the real library: how the stand-in
// store answers a purchase. It answers unpaid (the payment is declined and nothing is granted) unless
// a test's own call says otherwise.
namespace UnityEngine.Purchasing
{
	public static class StandInBilling
	{
		static string s_receipt;

		internal static bool paid
		{
			get { return s_receipt != null; }
		}

		internal static string receipt
		{
			get { return s_receipt; }
		}

		/// <summary>For tests: purchases from now on are paid, and the product carries this receipt.</summary>
		public static void AnswerPaid(string receipt)
		{
			s_receipt = receipt ?? string.Empty;
		}

		/// <summary>For tests: purchases from now on are declined again.</summary>
		public static void AnswerUnpaid()
		{
			s_receipt = null;
		}
	}
}
