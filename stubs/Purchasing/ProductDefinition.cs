// Stand-in for Unity IAP (UnityEngine.Purchasing): a product's own ID.
namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public string id { get; private set; }

		public ProductDefinition(string id)
		{
			this.id = id;
		}
	}
}
