// Stand-in for the Adjust SDK (com.adjust.sdk): keeps the configuration it is started with; events
// are sent nowhere.
namespace com.adjust.sdk
{
	public static class Adjust
	{
		static AdjustConfig s_config;

		public static void start(AdjustConfig adjustConfig)
		{
			s_config = adjustConfig;
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
		}
	}
}
