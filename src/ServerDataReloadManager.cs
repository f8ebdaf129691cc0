/*
 * Decides whether server data should be fetched again, timed by the server clock held in
 * GlobalObject. Callers store their last fetch time for the version check and the capsule shop in
 * the two properties and then call IsNeedReload. Both times start at DateTime.MinValue, so the
 * first check for either place reports true.
 */
using UnityEngine;
using System;

/// <summary>
/// サーバーデータ再取得用のマネージャー
/// ログイン時に一度だけアップデートするとかだとユーザーが切りかえった時にデータがそのまま残ってしまったりするので定期的にチェックをかけたりする用に使う
/// </summary>

public class ServerDataReloadManager : GMonoBehaviour
{
	/// <summary>
	/// 場所分け用のenum
	/// </summary>
	public enum ePlace
	{
		UNKNOWN = 0,

		CHANGE_DAY,			//日付が切り替わったら…的な。(yyyy/mm/ddの年月日が全て違ったら)

		GAME_VERSION,		//ゲームのバージョン更新をチェック

		CAPSULE_SHOP,		//カプセルショップ関係
	}

	//デフォルトのリロード秒数(12時間)
	private const int DEFAULT_RELOAD_SEC = 12 * 60 * 60;


	//ゲームバージョンのチェック取得時間
	private DateTime m_check_verstion_time = DateTime.MinValue;

	//カプセルショップの最終時間リフレッシュ時間
	private DateTime m_capsule_shop_get_data = DateTime.MinValue;



	public DateTime check_verstion_time
	{
		get { return m_check_verstion_time; }
		set { m_check_verstion_time = value; }
	}

	public DateTime capsule_shop_get_data
	{
		get { return m_capsule_shop_get_data; }
		set { m_capsule_shop_get_data = value; }
	}



	/// <summary>
	/// リロードするべきかチェック
	/// </summary>
	public bool IsNeedReload( ePlace place, DateTime check_date = new DateTime())
	{
		DateTime now_time = GlobalObject.Instance.serverTime.serverDateTime;
		int reload_sec = 0;

		switch( place )
		{
			//毎日変わったら
			case ePlace.CHANGE_DAY:
			{
				//年月日比較してどれか違ってたらtrueで
				if( now_time.Year != check_date.Year ||
				    now_time.Month != check_date.Month ||
				    now_time.Day != check_date.Day
				  )
				{
					return true;
				}
			}
			return false;

			//ゲームバージョンのチェック取得
			case ePlace.GAME_VERSION:
			{
				// The check_date argument is ignored for this place and the stored time is used
				// instead, so the timer only restarts when the caller sets check_verstion_time
				// after fetching.
				check_date = this.check_verstion_time;

				reload_sec = StaticTextLoader.GetReloadTime("CheckVersion");
			}
			break;

			//カプセルショップ
			case ePlace.CAPSULE_SHOP:
			{
				check_date = this.capsule_shop_get_data;

				reload_sec= StaticTextLoader.GetReloadTime("CapsuleShop");
			}
			break;

			default:
				// UNKNOWN uses the passed check_date plus 43200 seconds. A check_date of 10:00
				// gives true only once the server time is strictly later than 22:00.
				reload_sec = DEFAULT_RELOAD_SEC;
				break;
		}

		//チェックする日に指定された秒数加算した物より今が上だったらtrue
		if( check_date.AddSeconds(reload_sec) < now_time )
		{
			return true;
		}

		return false;
	}

}
