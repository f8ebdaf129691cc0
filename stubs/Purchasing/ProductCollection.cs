// Stand-in for Unity IAP (UnityEngine.Purchasing): the products a store was set up with.

namespace UnityEngine.Purchasing
{
	public class ProductCollection
	{
		public Product[] all { get; private set; }

		internal ProductCollection(Product[] products)
		{
			all = products;
		}

		/// <summary>The product with this ID, or null.</summary>
		public Product WithID(string id)
		{
			foreach (Product product in all)
			{
				if (product.definition.id == id)
				{
					return product;
				}
			}
			return null;
		}
	}
}
