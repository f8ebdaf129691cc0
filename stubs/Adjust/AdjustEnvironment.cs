// Stand-in for the Adjust SDK (com.adjust.sdk): the environment a configuration reports to.
namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Production,
	}
}
