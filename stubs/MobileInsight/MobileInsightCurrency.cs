// Stand-in for the MobileInsight analytics SDK (namespace Jiggle): the currency an event's prices are in.
namespace Jiggle
{
	public class MobileInsightCurrency
	{
		MICurrencyType m_hard_currency;

		public void SetHardCurrency(MICurrencyType currency)
		{
			m_hard_currency = currency;
		}
	}
}
