/*
 * Forwards game analytics to the MobileInsight SDK. Init reads the app ID and secret from a
 * MobileInsight component, initializes the Java library through the current Unity activity, sends
 * a session-start event and sets the initialize flag. Until that flag is set, _CallMIEvent and
 * SendPurchaseEvent return without sending anything. Public EVENT_TYPE values are translated
 * through eventString into an SDK event kind and a display name, and _CallMIEvent dispatches each
 * kind to the matching SDK call.
 */
using UnityEngine;
using Jiggle;
using System;
using System.Collections.Generic;

public class MobileInsightHelper
{
	private enum MI_EVENT_TYPE
	{
		MI_VIEW_PRODUCT,
		MI_ADD_CART,
		MI_VIEW_BASKET,
		MI_CHECK_OUT,
		MI_PAYMENT_INFO,
		MI_ADD_FAVORITE,
		MI_SEARCH,
		MI_SHARE,
		MI_REVIEW,
		MI_SIGN_UP,
		MI_LOGIN,
		MI_INVITE,
		MI_START_LEVEL,
		MI_END_LEVEL,
		MI_TUTORIAL,
		MI_CUSTOM_1,
		MI_CUSTOM_2,
		MI_CUSTOM_3,
	} ;

	public enum EVENT_TYPE
	{
		EV_SNS_SHARE,
		EV_TUTORIAL_FINISH,
	} ;

	private static bool	initialize = false;

	/// <summary>
	/// Indexed by EVENT_TYPE value, so its order must match that enum: entry 0 is the share event
	/// and entry 1 is the tutorial event.
	/// </summary>
	private static KeyValuePair<string, MI_EVENT_TYPE>[] eventString = new KeyValuePair<string, MI_EVENT_TYPE>[] {
		new KeyValuePair<string, MI_EVENT_TYPE>("SNSシェア", MI_EVENT_TYPE.MI_SHARE),
		new KeyValuePair<string, MI_EVENT_TYPE>("チュートリアル完了", MI_EVENT_TYPE.MI_TUTORIAL),
	};

	public static void Init(GameObject obj)
	{
		if (obj == null) return;
		MobileInsight mi = obj.GetComponent<MobileInsight>();

		// Calls the Java init with the Application taken from UnityPlayer's current activity; the
		// using blocks dispose each Java object reference after use.
		using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (var activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity")) {
				using (var application = activity.Call<AndroidJavaObject>("getApplication")) {
					object[] parms = new object[]{application, mi.Android_APP_ID, mi.Android_APP_SECRET};
					using (var objClass = new AndroidJavaClass("jp.co.yahoo.android.mobileinsight.MobileInsight")) {
						objClass.CallStatic("init", parms);
					}
				}
			}
		}
		MobileInsight.SendSessionStartEvent();
		initialize = true;
	}

	private  static void _CallMIEvent(MI_EVENT_TYPE type, string name, string key, string value)
	{
		if (!initialize) return;
		// Builds a text label from the kind, name, key and value. For example, MI_SHARE, "SNSシェア",
		// "param" and "" give {MI_SHARE:"SNSシェア", param:""}.
		string event_id = "{" + type + ":\"" + name + "\", " + key + ":\"" + value + "\"}";
		// Commerce-style kinds wrap the label in a one-entry item list built with the values 1 and
		// 100, with yen as the currency.
		if (type == MI_EVENT_TYPE.MI_VIEW_PRODUCT ||
			type == MI_EVENT_TYPE.MI_ADD_CART ||
			type == MI_EVENT_TYPE.MI_VIEW_BASKET ||
			type == MI_EVENT_TYPE.MI_CHECK_OUT ||
			type == MI_EVENT_TYPE.MI_PAYMENT_INFO ||
			type == MI_EVENT_TYPE.MI_ADD_FAVORITE ||
			type == MI_EVENT_TYPE.MI_SIGN_UP) {
			MobileInsightCurrency currency = new MobileInsightCurrency();
			currency.SetHardCurrency(MICurrencyType.MI_JPY);
			List<MobileInsightItem> itemList = new List<MobileInsightItem>();
			itemList.Add(new MobileInsightItem(event_id, 1, 100));
			String date = DateTime.Now.ToString("yyyy/MM/dd");
			// The server's date is used instead of the device clock whenever GlobalObject exists,
			// and the same date is passed for both date arguments.
			if(GlobalObject.Instance != null){date = GlobalObject.Instance.serverTime.serverDateTime.ToString("yyyy/MM/dd");}
			if (type == MI_EVENT_TYPE.MI_VIEW_PRODUCT) {
				MobileInsight.SendViewProductEvent(currency, itemList, true, date, date);
			} else if (type == MI_EVENT_TYPE.MI_ADD_CART) {
				MobileInsight.SendAddCartEvent(currency, itemList, true, date, date);
			} else if (type == MI_EVENT_TYPE.MI_VIEW_BASKET) {
				MobileInsight.SendViewBasketEvent(currency, itemList, true, date, date);
			} else if (type == MI_EVENT_TYPE.MI_CHECK_OUT) {
				MobileInsight.SendCheckOutEvent(currency, itemList, true, date, date);
			} else if (type == MI_EVENT_TYPE.MI_PAYMENT_INFO) {
				MobileInsight.SendPaymentInfoEvent(currency, itemList, true, date, date);
			} else if (type == MI_EVENT_TYPE.MI_ADD_FAVORITE) {
				MobileInsight.SendAddFavoriteEvent(currency, itemList, true, date, date);
			} else if (type == MI_EVENT_TYPE.MI_SIGN_UP) {
				MobileInsight.SendAddFavoriteEvent(currency, itemList, true, date, date);
			}
		} else if (type == MI_EVENT_TYPE.MI_SEARCH) {
			MobileInsight.SendSearchEvent(event_id);
		} else if (type == MI_EVENT_TYPE.MI_SHARE) {
			MobileInsight.SendShareEvent(event_id, Application.productName, Application.platform.ToString(), MIEventContentType.MI_ApplicationPromotion);
		} else if (type == MI_EVENT_TYPE.MI_REVIEW) {
			MobileInsight.SendReviewEvent(0, Application.productName, Application.platform.ToString(), event_id);
		} else if (type == MI_EVENT_TYPE.MI_LOGIN) {
			MobileInsight.SendLoginEvent(event_id, true, "status");
		} else if (type == MI_EVENT_TYPE.MI_INVITE) {
			MobileInsight.SendInviteEvent(event_id);
		} else if (type == MI_EVENT_TYPE.MI_START_LEVEL) {
			MobileInsight.SendStartLevelEvent(event_id, 0);
		} else if (type == MI_EVENT_TYPE.MI_END_LEVEL) {
			MobileInsight.SendEndLevelEvent(event_id, 0, true);
		} else if (type == MI_EVENT_TYPE.MI_TUTORIAL) {
			MobileInsight.SendTutorialEvent(event_id, true);
		} else if (type == MI_EVENT_TYPE.MI_CUSTOM_1) {
			// Custom kinds pass name, key and value separately instead of the combined label.
			MobileInsight.SendCustom1Event(name, key, value, String.Empty);
		} else if (type == MI_EVENT_TYPE.MI_CUSTOM_2) {
			MobileInsight.SendCustom2Event(name, key, value, String.Empty);
		} else if (type == MI_EVENT_TYPE.MI_CUSTOM_3) {
			MobileInsight.SendCustom3Event(name, key, value, String.Empty);
		}
	}
	
	public static void SendEvent(EVENT_TYPE type)
	{
		// Sends the mapped event with the key "param" and an empty value.
		_CallMIEvent(eventString[(int)type].Value, eventString[(int)type].Key, "param", string.Empty);
	}
	
	public static void SendEventWithParam(EVENT_TYPE type, string key, string value)
	{
		_CallMIEvent(eventString[(int)type].Value, eventString[(int)type].Key, key, value);
	}

	public static void SendPurchaseEvent(string productId, string transactionId, float jpy, Dictionary<string, string> dict)
	{
		if (!initialize) return;
		MobileInsightCurrency currency = new MobileInsightCurrency();
		currency.SetHardCurrency(MICurrencyType.MI_JPY);
		List<MobileInsightItem> itemList = new List<MobileInsightItem>();
		// Unlike the commerce events, the purchase item is the product ID with the actual yen
		// amount, and the transaction ID is passed through to the SDK.
		itemList.Add(new MobileInsightItem(productId, 1, jpy));
		String date = DateTime.Now.ToString("yyyy/MM/dd");
		if(GlobalObject.Instance != null){date = GlobalObject.Instance.serverTime.serverDateTime.ToString("yyyy/MM/dd");}
		MobileInsight.SendPurchaseEvent(currency, itemList, transactionId, true, date, date);
	}
}
