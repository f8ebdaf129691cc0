/*
 * Wraps Tapjoy calls behind a connection check. Init subscribes to the Tapjoy connect events once
 * and stores the user ID and the new-user flag; it does not start a connection itself.
 * HandleConnectSuccess marks the helper as connected, and every forwarding method returns without
 * calling Tapjoy until that has happened.
 */
using UnityEngine;

public class TapJoyHelper {
	/// <summary>
	/// Set only by HandleConnectSuccess, and nothing here resets it.
	/// </summary>
	private static bool IsConnected = false;
	/// <summary>
	/// Guards SetUserId so the ID is sent at most once.
	/// </summary>
	private static bool mIsSendUserId;
	private static string mUserId;
	private static bool mIsUserCreate;
	private static bool initialized;

	public static bool IsInitialized()
	{
		return initialized;
	}

	public static void Init(string user_id, bool is_user_create)
	{
		// A second Init is ignored, so the handlers are never subscribed twice and the first user
		// ID is kept.
		if(initialized){
			return;
		}

		TapjoyUnity.Tapjoy.OnConnectSuccess += HandleConnectSuccess;
		TapjoyUnity.Tapjoy.OnConnectFailure += HandleConnectFailure;

		mUserId = user_id;
		mIsUserCreate = is_user_create;

		initialized =true;
	}

	private static void HandleConnectSuccess() {
		if(!string.IsNullOrEmpty(mUserId)){
			SetUserId(mUserId);
			if(mIsUserCreate)
				SetUserLevel(1);
		}
		IsConnected = true;
	}

	private static void HandleConnectFailure() {
	}


	public static void SetUserId(string userId) {
		if(!IsConnected)
		{
			return;
		}

		if(mIsSendUserId)
		{
			return;
		}

		TapjoyUnity.Tapjoy.SetUserID(userId);
		mIsSendUserId=true;
	}

	public static void SetUserLevel(int userLevel) { 
		if(!IsConnected)
		{
			return;
		}

		TapjoyUnity.Tapjoy.SetUserLevel(userLevel);
	}

	public static void SetUserFriendCount(int friendCount) { 
		if(!IsConnected)
		{
			return;
		}

		TapjoyUnity.Tapjoy.SetUserFriendCount(friendCount);
	}

	public static void setUserCohortVariable(int variableIndex, string value) { 
		if(!IsConnected)
		{
			return;
		}

		TapjoyUnity.Tapjoy.SetUserCohortVariable(variableIndex, value);

	}

	/// <summary>
	/// campaignId defaults to null and is passed through unchanged.
	/// </summary>
	public static void TrackPurchase(string productIdentifier, string currencyCode, double price, string campaignId = null) {
		if(!IsConnected)
		{
			return;
		}

		TapjoyUnity.Tapjoy.TrackPurchase(productIdentifier, currencyCode, price, campaignId);
	}

	public static void TrackEvent(string category, string name, string parameter1, string parameter2 = "") {
		if(!IsConnected)
		{
			return;
		}

		// This short overload passes 0 as the numeric value.
		TapjoyUnity.Tapjoy.TrackEvent(category, name, parameter1, parameter2, 0);
	}

	public static void TrackEvent(string category, string name, string parameter1, string parameter2, string value1Name, long value1) {
		if(!IsConnected)
		{
			return;
		}

		// Unused value slots are filled with null names and zero values.
		TapjoyUnity.Tapjoy.TrackEvent(category, name, parameter1, parameter2, value1Name, value1, null, 0, null, 0);
	}

	public static void TrackEvent(string category, string name, string parameter1, string parameter2, string value1Name, long value1, string value2Name, long value2) {
		if(!IsConnected)
		{
			return;
		}

		TapjoyUnity.Tapjoy.TrackEvent(category, name, parameter1, parameter2, value1Name, value1, value2Name, value2, null, 0);
	}

	public static void TrackEvent(string category, string name, string parameter1, string parameter2, string value1Name, long value1, string value2Name, long value2, string value3Name, long value3) {
		if(!IsConnected)
		{
			return;
		}

		TapjoyUnity.Tapjoy.TrackEvent(category, name, parameter1, parameter2, value1Name, value1, value2Name, value2, value3Name, value3);
	}

}
