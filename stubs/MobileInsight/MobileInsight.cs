// Stand-in for the MobileInsight analytics SDK (namespace Jiggle, as src/MobileInsightHelper.cs imports
// it): the component that holds the app's keys, and the event calls. There is no analytics service here,
// so the events go nowhere.
using System.Collections.Generic;
using UnityEngine;

namespace Jiggle
{
	public class MobileInsight : MonoBehaviour
	{
		public string Android_APP_ID;
		public string Android_APP_SECRET;

		public static void SendSessionStartEvent()
		{
		}

		public static void SendViewProductEvent(MobileInsightCurrency currency, List<MobileInsightItem> items, bool isUnique, string startDate, string endDate)
		{
		}

		public static void SendAddCartEvent(MobileInsightCurrency currency, List<MobileInsightItem> items, bool isUnique, string startDate, string endDate)
		{
		}

		public static void SendViewBasketEvent(MobileInsightCurrency currency, List<MobileInsightItem> items, bool isUnique, string startDate, string endDate)
		{
		}

		public static void SendCheckOutEvent(MobileInsightCurrency currency, List<MobileInsightItem> items, bool isUnique, string startDate, string endDate)
		{
		}

		public static void SendPaymentInfoEvent(MobileInsightCurrency currency, List<MobileInsightItem> items, bool isUnique, string startDate, string endDate)
		{
		}

		public static void SendAddFavoriteEvent(MobileInsightCurrency currency, List<MobileInsightItem> items, bool isUnique, string startDate, string endDate)
		{
		}

		public static void SendPurchaseEvent(MobileInsightCurrency currency, List<MobileInsightItem> items, string transactionId, bool isUnique, string startDate, string endDate)
		{
		}

		public static void SendSearchEvent(string query)
		{
		}

		public static void SendShareEvent(string contentId, string contentName, string method, MIEventContentType contentType)
		{
		}

		public static void SendReviewEvent(int rating, string contentName, string contentType, string contentId)
		{
		}

		public static void SendLoginEvent(string method, bool success, string status)
		{
		}

		public static void SendInviteEvent(string method)
		{
		}

		public static void SendStartLevelEvent(string levelName, int level)
		{
		}

		public static void SendEndLevelEvent(string levelName, int score, bool success)
		{
		}

		public static void SendTutorialEvent(string name, bool success)
		{
		}

		public static void SendCustom1Event(string name, string key, string value, string extra)
		{
		}

		public static void SendCustom2Event(string name, string key, string value, string extra)
		{
		}

		public static void SendCustom3Event(string name, string key, string value, string extra)
		{
		}
	}
}
