// Stand-in for the MobileInsight analytics SDK (namespace Jiggle): the currency an event's prices are in.
namespace Jiggle
{
	public class MobileInsightCurrency
	{
		public void SetHardCurrency(MICurrencyType currency) {}
	}
}
