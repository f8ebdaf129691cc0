// Stand-in for the MobileInsight analytics SDK (namespace Jiggle): what a shared content is.
namespace Jiggle
{
	public enum MIEventContentType
	{
		MI_ApplicationPromotion,
	}
}
