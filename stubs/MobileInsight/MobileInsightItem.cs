// Stand-in for the MobileInsight analytics SDK (namespace Jiggle): one item of an event.
namespace Jiggle
{
	public class MobileInsightItem
	{
		public MobileInsightItem(string id, int quantity, double price) {}
	}
}
