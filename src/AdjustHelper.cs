/*
 * Sends analytics events to the Adjust SDK for a fixed list of game events. Init starts the SDK in
 * the production environment with the app token, and it must run before any Send method. Each Send
 * method looks up the event token for its EVENT_TYPE in a table row, attaches any callback
 * parameters, and tracks the event. The purchase variant also sets revenue in yen and a
 * transaction ID.
 */
using UnityEngine;
using System.Collections.Generic;
using com.adjust.sdk;

public class AdjustHelper
{
	// Token（リリース用）
	private const string APP_TOKEN = "YOUR_ADJUST_APP_TOKEN";

	public enum EVENT_TYPE {
		EV_SNS_SHARE,			// SNSシェア
		EV_GACHA_ADMV_FINISH,	// ガチャ動画視聴完了
		EV_GUDE1_LINK,			// ガイド1へリンク
		EV_TUTORIAL_FINISH,		// チュートリアル完了
		EV_TV_ADMV_FINISH,		// テレビビデオ視聴完了
		EV_FOOT_BANNER,			// フットバナータップ
		EV_ROULETTE_ADMV_FINISH,// ルーレット動画視聴完了
		EV_END_BANNER,			// エンドバナータップ
		EV_PURCHASE_ITEM,		// 商品アイテム購入時
		EV_BGN_BANNER,			// バナータップ完了
		/// <summary>
		/// Count marker: the token table has one row per value before it, so passing EV_MAX throws
		/// IndexOutOfRangeException.
		/// </summary>
		EV_MAX,
	};

	// 本番用
	private static string [,] eventToken = new string[,]{
		{"EVENT_TOKEN_00A", "EVENT_TOKEN_00B"},
		{"EVENT_TOKEN_01A", "EVENT_TOKEN_01B"},
		{"EVENT_TOKEN_02A", "EVENT_TOKEN_02B"},
		{"EVENT_TOKEN_03A", "EVENT_TOKEN_03B"},
		{"EVENT_TOKEN_04A", "EVENT_TOKEN_04B"},
		{"EVENT_TOKEN_05A", "EVENT_TOKEN_05B"},
		{"EVENT_TOKEN_06A", "EVENT_TOKEN_06B"},
		{"EVENT_TOKEN_07A", "EVENT_TOKEN_07B"},
		{"EVENT_TOKEN_08A", "EVENT_TOKEN_08B"},
		{"EVENT_TOKEN_09A", "EVENT_TOKEN_09B"},
	};

	public static void Init()
	{
		AdjustConfig adjustConfig = new AdjustConfig(APP_TOKEN,AdjustEnvironment.Production);
		Adjust.start(adjustConfig);
	}

	public static void SendEvent(EVENT_TYPE type)
	{
		AdjustEvent ae = new AdjustEvent(eventToken[(int)type,0]);
		Adjust.trackEvent(ae);
	}
	
	public static void SendEventWithParam(EVENT_TYPE type, string key, string value)
	{
		AdjustEvent ae = new AdjustEvent(eventToken[(int)type,0]);
		ae.addCallbackParameter(key, value);
		Adjust.trackEvent(ae);
	}
	
	public static void SendEventWithDict(EVENT_TYPE type, Dictionary<string, string> dict)
	{
		AdjustEvent ae = new AdjustEvent(eventToken[(int)type,0]);
		foreach (KeyValuePair<string, string> item in dict)
		{
			ae.addCallbackParameter(item.Key, item.Value);
		}
		Adjust.trackEvent(ae);
	}

	public static void SendPurchaseEvent(EVENT_TYPE type, string productId, string transactionId, float jpy, Dictionary<string, string> dict)
	{
		AdjustEvent ae = new AdjustEvent(eventToken[(int)type,0]);
		ae.addCallbackParameter("productId", productId);
		// The jpy amount is reported as revenue with the currency code fixed to JPY; for example,
		// 120f becomes revenue 120 JPY.
		ae.setRevenue(jpy, "JPY");
		ae.setTransactionId(transactionId);

		foreach (KeyValuePair<string, string> item in dict)
		{
			ae.addCallbackParameter(item.Key, item.Value);
		}
		// 本番
		Adjust.trackEvent(ae);
	}
}
