// Stand-in for the MobileInsight analytics SDK (namespace Jiggle): one item of an event, with its
// quantity and unit price.
namespace Jiggle
{
	public class MobileInsightItem
	{
		string m_id;
		int m_quantity;
		double m_price;

		public MobileInsightItem(string id, int quantity, double price)
		{
			m_id = id;
			m_quantity = quantity;
			m_price = price;
		}
	}
}
