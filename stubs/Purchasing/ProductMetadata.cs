// Stand-in for Unity IAP (UnityEngine.Purchasing): what the store tells of a product. The stand-in
// store has no catalogue, so every text is empty and the price 0.
namespace UnityEngine.Purchasing
{
	public class ProductMetadata
	{
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }
		public string localizedPriceString { get; private set; }

		public ProductMetadata()
		{
			localizedTitle = string.Empty;
			localizedDescription = string.Empty;
			isoCurrencyCode = string.Empty;
			localizedPriceString = string.Empty;
		}
	}
}
