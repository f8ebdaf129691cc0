// Stand-in for the Adjust SDK (com.adjust.sdk): the settings Adjust.start is given.
namespace com.adjust.sdk
{
	public class AdjustConfig
	{
		public AdjustConfig(string appToken, AdjustEnvironment environment) {}
	}
}
