using System;

/// <summary>
/// The tutorials the user has finished, as the server sends them ("tutorial_flag"): bit n of
/// flag is set once the tutorial whose eFlags value is n has been finished.
/// </summary>
[Serializable]
public class Tutorial
{
	/// <summary>
	/// Tutorial ids, also the bit numbers of flag and the tutorial_id sent to the server.
	/// </summary>
	public enum eFlags
	{
		NONE = 0,
		OPENING,				// オープニング
		BATTLE_DESC1,			// バトル説明
		GACHA,					// ガチャ
		EDIT_DECK,				// デッキ編成
		TUTORIAL_CLEAR,			// チュートリアルオールクリア
		CAPSULE,				// カプセルについて
		CLASS_POWERUP,			// クラスの強化
		OPEN_CANNON_QUEST,		// ディバイチャレンジ発生
		LEGEND_POWERUP,			// レジェンズの強化
		BATTLE_CHANGE_AIR,		// エア変換
		CANNON_CIRCLE,			// 大砲船の魔法陣説明
		GUARD_RANK,				// ガードランク説明
		AIR_SOUCE,				// エアソース、バトルミッションの説明
		OPEN_TOWN,				// 城下町発生
		OPEN_WEEK_QUEST,		// 曜日ダンジョン
		OPEN_COIN_QUEST,		// コインダンジョン
		OPEN_EVENT_QUEST,		// イベントクエスト
		OPEN_LOCK_QUEST,		// ロックダンジョン
		OPEN_QUEST_COUNTER,		// クエストカウンター
		OPEN_HARD_MODE,			// ハードモード説明
		TOWN_DESC1,				// 箱庭説明1
		TOWN_DESC2,				// 箱庭説明2
		TOWN_DESC3,				// 箱庭説明3
		TOWN_DESC4,				// 箱庭説明4
		TOWN_DESC5,				// 箱庭説明5
		TOWN_MATERIALSHOP,		// マテリアルショップの説明
		TOWN_RESTAURANT,		// レストランの説明
		TOWN_GOODS,				// 特産品の説明
		TOWN_WORKSHOP,			// からくり工房の説明
		TOWN_FORTUNE,			// 占い師の説明
		TOWN_CAMERA,			// カメラの説明
		QUEST_COUNTER_DESC,		// クエストカウンター詳細
	}

	public long flag;

	/// <summary>
	/// True once the tutorial has been finished. NONE counts as never finished.
	/// </summary>
	public bool IsOnFlag( eFlags _flag )
	{
		if( _flag == eFlags.NONE )
		{
			return false;
		}
		return ( flag & ( 1L << (int)_flag ) ) != 0;
	}
}
