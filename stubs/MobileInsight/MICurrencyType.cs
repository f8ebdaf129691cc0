// Stand-in for the MobileInsight analytics SDK (namespace Jiggle): the currencies.
namespace Jiggle
{
	public enum MICurrencyType
	{
		MI_JPY,
	}
}
