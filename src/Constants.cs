using UnityEngine;

public sealed class Constants
{
	[SerializeField]
	private static string host = "https://api-release.example/";

	public enum eUserAgent
	{
		UNDEFINED,
		EDITOR,
		IOS,
		ANDROID,
		AU,
		AMAZON,
	}

	// コスト表示エリアのアイテムID
	public static readonly string ICON_COIN_NAME = "Icon_Coin";
	public static readonly string ICON_JEWEL_NAME = "Icon_Orb";
	public static readonly string ICON_CAPSULE_NAME = "Icon_Ring";

	public static readonly int APP_VERSION = 120;

	public static readonly bool FEATURES_CREATE_ANIMATION_EASY = false;
	public static readonly bool FEATURES_STOP_BY_AIM_CANNON = true;

	public static readonly bool DEBUG_ENEMY_DONTMOVE = false;
	public static readonly bool DEBUG_MANA_FULL = false;
	public static readonly bool DEBUG_BOSS_WARNING_OFF = false;

	[HideInInspector]
	public static string SERVER_NAME = host;

	public enum eMovingState : int
	{
		IS_EXPORT_NONE = 0,
		IS_EXPORT_MOVING,
	}

	// ** UserAgentを取得
	public static eUserAgent GetUserAgent() {
		eUserAgent eType = eUserAgent.UNDEFINED;
#if UNITY_ANDROID
		eType = eUserAgent.ANDROID;
#elif UNITY_IOS
		eType = eUserAgent.IOS;
#endif
		return eType;
	}

}
