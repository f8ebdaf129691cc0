// Stand-in for the Tapjoy SDK (TapjoyUnity.Tapjoy): there is no Tapjoy service here, so it never
// connects (neither connect event is raised) and the user settings and tracked events go nowhere.
using System;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public static event Action OnConnectSuccess;
		public static event Action OnConnectFailure;

		public static void SetUserID(string userId)
		{
		}

		public static void SetUserLevel(int userLevel)
		{
		}

		public static void SetUserFriendCount(int friendCount)
		{
		}

		public static void SetUserCohortVariable(int variableIndex, string value)
		{
		}

		public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId)
		{
		}

		public static void TrackEvent(string category, string name, string parameter1, string parameter2, long value)
		{
		}

		public static void TrackEvent(string category, string name, string parameter1, string parameter2, string value1Name, long value1, string value2Name, long value2, string value3Name, long value3)
		{
		}
	}
}
