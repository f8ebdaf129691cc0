// Stand-in for the Adjust SDK (com.adjust.sdk): nothing is started and events are sent nowhere.
namespace com.adjust.sdk
{
	public static class Adjust
	{
		public static void start(AdjustConfig adjustConfig) {}
		public static void trackEvent(AdjustEvent adjustEvent) {}
	}
}
