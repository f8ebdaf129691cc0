using UnityEngine;

/// <summary>
/// Static lookup of numeric audio IDs. The values are data keys, so renumbering any member changes
/// which track, effect or voice line plays.
/// </summary>
public class SoundInfo
{
	/// <summary>
	/// Values run 1 to 26 with no gaps. 0 is the sentinel for no track, so a new track belongs at
	/// 27 or above.
	/// </summary>
	public enum eBGMId
	{
		/// <summary>
		/// Keep 0 as the invalid value so a defaulted field, which is zero in C#, reads as no track
		/// rather than the title theme.
		/// </summary>
		BGM_ID_INVALID = 0,
		BGM_ID_TITLE = 1,
		BGM_ID_PROLOGUE = 2,
		BGM_ID_THEME_MAIN = 3,
		BGM_ID_THEME_TEAR = 4,
		BGM_ID_THEME_ALISIA = 5,
		BGM_ID_BATTLE_NORMAL = 6,
		BGM_ID_BATTLE_BOSS = 7,
		BGM_ID_BATTLE_LAST_BOSS = 8,
		BGM_ID_TOWN = 9,
		BGM_ID_THTME_RESTLESSNESS = 10,
		BGM_ID_THEME_EMERGENCY = 11,
		BGM_ID_THEME_SORROW = 12,
		BGM_ID_WORLD_MAP = 13,
		BGM_ID_GACHA = 14,
		BGM_ID_BATTLE_RESULT = 15,
		BGM_ID_BATTLE_O_BOSS = 16,
		BGM_ID_BATTLE_EXTREME_WEAK = 17,
		BGM_ID_BATTLE_MIDDLE_BOSS = 18,
		BGM_ID_SCENARIO_CALM = 19,
		BGM_ID_SCENARIO_DEVI = 20,
		BGM_ID_SCENARIO_GAG = 21,
		BGM_ID_SCENARIO_SERIOUS = 22,
		BGM_ID_SCENARIO_STRANGE = 23,
		BGM_ID_SCENARIO_STUPID = 24,
		BGM_ID_SCENARIO_WARMING = 25,
		BGM_ID_ABDOWNLOAD = 26,
	}
	
	/// <summary>
	/// Effect IDs are not in numeric order. Members are grouped by screen, and each group mixes a
	/// low block (1 to 98) with a high block (900 and up). Check an ID against every group before
	/// using it, because the compiler rejects duplicate names but accepts duplicate values.
	/// </summary>
	public enum eSeId
	{
		//	共通
		NONE = 0,
		/// <summary>
		/// Same values as eUISeId, so casting between the two enums keeps the meaning for decide
		/// and cancel.
		/// </summary>
		UI_DECIDE = 1,								//	決定
		UI_CANCEL = 2,								//	キャンセル
		UI_RELEASE_LOCK = 54,						//	ロック解除
		UI_POPUP_OPEN = 903,						//	ポップアップ開く
		UI_POPUP_CLOSE = 904,						//	ポップアップ閉じる
		UI_MENU_SLIDE = 905,						//	メニュー（各画面の上下・左右も含めて）
		UI_VIVIAN_PRESENT = 907,					//	ビヴィのプレゼント
		UI_GET_ACHIEVEMENT = 908,					//	ｱﾁｰﾌﾞﾒｯﾄｹﾞｯﾄ
		UI_BUY_BOOKMARK = 910,						//	栞を買う
		UI_UPGRADE_BONDS_SKILL = 913,				//	絆Ｓｋｉｌｌのレベルをあげる
		UI_UPGRADE_COST = 914,						//	コスト/評価足りないので使えない
		UI_VIVIAN_HYOI = 923,						//	ビヴィ：アンラッキー
		UI_VIVIAN_CHECK = 924,						//	ビヴィ：ラッキー
		UI_TAP_TITLE = 939,							//	どこかタップするとタイトルBGM鳴る
		UI_COMPLETE_RELEASE_LOCK = 972,				//	ロック解除ﾑｰﾋﾞｰ終了時
		UI_SHIORI_ARRIVE = 980,						//	しおり到着
		UI_SHIORI_FLY = 981,						//	しおり移動
		
		//	シナリオ
		SCENARIO_PAGE = 33,							//	ページ
		/// <summary>
		/// Shares 48 with eScenarioSeId.JG_SCENARIO_START.
		/// </summary>
		SCENARIO_JG_SCENARIO_START = 48,			//	シナリオアプリ起動
		SCENARIO_SWORD = 34,						//	剣
		SCENARIO_EXPLOSION = 35,					//	爆発
		SCENARIO_MAGIC_CHARGE = 36,					//	光る紋章・魔方陣
		SCENARIO_MAGIC_FIRE = 37,					//	魔法弾
		SCENARIO_ALLOW = 38,						//	敵の攻撃音
		SCENARIO_BLOW = 39,							//	インパクト・締める音
		SCENARIO_VOICE_MONSTER01 = 40,				//	モンスター投下１
		SCENARIO_VOICE_MONSTER02 = 41,				//	モンスター投下２
		SCENARIO_VOICE_BOSS = 42,					//	ボスの着地
		SCENARIO_STAB = 43,							//	刺す
		SCENARIO_CUT = 44,							//	ざっくり
		SCENARIO_WALK = 45,							//	姫の足音
		SCENARIO_RUN = 46,							//	騎兵の走る音
		SCENARIO_CHEER = 47,						//	観客の歓声
		SCENARIO_SOUL_APPEAR = 955,					//	ソウルの出現
		SCENARIO_SHOULDER_CLASH = 960,				//	方をぶつける
		SCENARIO_FALL_OVER = 961,					//	転ぶ
		/// <summary>
		/// This is 946. eScenarioSeId.SE_SCENARIO_NEXT_PAGE is 33, which here is SCENARIO_PAGE, so
		/// casting that member into this enum gives SCENARIO_PAGE.
		/// </summary>
		SCENARIO_NEXT_PAGE = 946,					//	ページ送り
		SCENARIO_VOICE_MOB = 928,					//	ザコの声
		SCENARIO_TWINKLE_PEN = 977,					//	ペンが光る
		SCENARIO_WRITE = 978,						//	ペンで書く
		
		//	城下町
		TOWN_OPEN_AREA = 3,                                      //	エリアを開けた時の音
		/// <summary>
		/// The town block reuses the values of eTownSeId (3 to 32) but leaves out 13. Casting
		/// eTownSeId.SE_CASTLETOWN_TAP_SERIF into this enum gives a value with no named member.
		/// </summary>
		TOWN_CONSTRUCTION = 4,                                   //	建設を開始した時の音
		TOWN_LEVELUP = 5,                                        //	クエストがレベルアップした時の音
		TOWN_CLEAR_QUEST = 6,                                    //	クエストをクリアした時の音
		TOWN_SHUTTER = 7,                                        //	カメラのシャッター
		TOWN_SELECT = 8,                                         //	設置時の決定音
		TOWN_ERROR = 9,                                          //	設置不可能な時の音
		TOWN_FACILITY_OPEN = 10,                                 //	施設を開いた時の音
		TOWN_FACILITY_CLOSE = 11,                                //	施設を閉じた時の音
		TOWN_TAP_CHARA = 12,                                     //	キャラをタップした時の音
		TOWN_GET_MEDAL = 14,                                     //	メダルを獲得した時の音
		TOWN_GET_MEDAL_ALL = 15,                                 //	全てのメダルを獲得した時の音（演出中）
		TOWN_PLACEMENT_OBJECT = 16,                              //	モノの配置・移動を開始した時の音
		TOWN_TAP_FLOWER = 17,                                    //	花をタップした時の音
		TOWN_TAP_STONE = 18,                                     //	石をタップした時の音
		TOWN_INCREASE_GAUGE = 19,                                //	公示牌の工事ゲージが増加した時の音
		TOWN_FINISH_SHOPPING = 20,                               //	お買い物が完了した時の音
		TOWN_TIME_CUT = 21,                                      //	お買い物/アクションを時短した時の音
		TOWN_TAP_EXCHANGE = 22,                                  //	交換所で交換物をタップした時の音
		TOWN_FINISH_EXCHANGE = 23,                               //	交換物が配置された時の音
		TOWN_FIREWORKS = 24,                                     //	花火が打ち上がった時の音
		TOWN_DUMP_EXCHANGE = 25,                                 //	満了状態の交換物を撤去した時の音
		TOWN_START_RESTAURANT = 26,                              //	レストラン出発時の音
		TOWN_START_SPECIALTY = 27,                               //	特産品屋出発時の音
		TOWN_START_GIMMICK = 28,                                 //	ギミック出現時の音
		TOWN_RECOVERY_PRODUCT = 29,                              //	商品が回復した時の音
		TOWN_ACTION_RESTAURANT = 30,                             //	レストランでアクション中の音
		TOWN_ACTION_SPECIALTY = 31,                              //	特産品屋でアクション中の音
		TOWN_ACTION_GIMMICK = 32,                                //	ギミックでアクション中の音
		TOWN_SELL_ITEM = 925,                                    //	売れた時
		TOWN_BUILD_COMPLETE = 929,                               //	建設完了時
		TOWN_PACKAGE_REACHED = 931,                              //	次の荷物に到着した時
		TOWN_EXCHANGE_COMPLETE = 934,                            //	交換物の溜まった倉庫の中身を再配置するとき
		TOWN_THROW_AWAY = 935,                                   //	棄てる
		TOWN_GET_MEDAL_POPUP = 941,                              //	メダルを受け取るとき
		TOWN_LEVEL_UP = 942,                                    //	お店が連続でレベルアップ時
		TOWN_GAUGE_UP = 943,                                     //	公示牌ゲージアップ中
		TOWN_TAP_TEMPLE = 957,                                   //	ティムタップ
		TOWN_CHANGE_MATERIAL = 958,                              //	回転床替えた時

		//	マップ
		MAP_GIFT_DECIDE = 52,						//	贈り物決定
		MAP_GIFT_OPEN = 53,							//	贈り物開封
		MAP_RELEASE_SYMBOL = 55,					//	クエスト看板を解放
		MAP_RELEASE_ROUTE = 915,					//	道解放
		MAP_RELEASE_BIG_SYMBOL_01 = 916,			//	大クエスト看板解放パターン１
		MAP_RELEASE_BIG_SYMBOL_02 = 917,			//	大クエスト看板解放パターン２
		MAP_MOVE_SHIP = 918,						//	船移動
		MAP_ZOOM_IN = 921,							//	ズームイン
		MAP_ZOOM_OUT = 922,							//	ズームアウト
		MAP_CHANGE_DIFFICULTY = 930,				//	ハードモードで再挑戦を選んだ時
		
		//	強化
		POWER_UP_WEAPON_LEVEL = 49,					//	剣/杖を強化した時
		POWER_UP_CANNON_REMODELING = 50,			//	大砲改造(改造)終了
		POWER_UP_CANNON_LEVEL = 51,					//	大砲/船強化したとき
		POWER_UP_CHARA = 927,						//	強化画面で色々強化する
		POWER_CHANGE_PARTS = 959,					//	生命を入れ替えした時
		POWER_UP_PAGE = 962,						//	強化ページめくり
		
		//	バトル
		BATTLE_START = 67,							//	バトル開始
		BATTLE_WIN = 68,							//	バトル勝利
		BATTLE_LOSE = 69,							//	バトル敗北
		BATTLE_SCENARIO = 70,						//	バトル前シナリオ/バトル後シナリオ
		BATTLE_DROP_COIN = 71,						//	ドロップコイン
		BATTLE_DROP_ELEMENT = 72,					//	ドロップ素材
		BATTLE_DROP_SILVER_CHEST = 73,				//	ドロップ銀箱
		BATTLE_DROP_GOLD_CHEST = 74,				//	ドロップ金箱
		BATTLE_ARTS_ICON_ADD = 75,					//	必殺アイコン加算
		BATTLE_ENERGY_DROP = 76,					//	ドロップ！＠大砲画面
		BATTLE_CANNON_LOAD = 77,					//	大砲装填時（「大砲を装填できる」の音）
		BATTLE_CANNON_AIM = 78,						//	狙いを付ける
		BATTLE_CANNON_LAUNCH = 79,					//	撃つ
		BATTLE_CANNON_DROP = 80,					//	落ちる
		BATTLE_CANNON_DAMAGE = 81,					//	幹ダメージ
		BATTLE_CANNON_DEATH = 82,					//	幹死亡
		BATTLE_BRANCH_DAMAGE = 83,					//	枝ダメージ
		BATTLE_BRANCH_DEATH = 84,					//	枝死亡
		BATTLE_BOUND = 85,							//	吹き飛ぶ
		BATTLE_LAND = 86,							//	着弾
		BATTLE_ARTS_INVOCATION = 87,				//	スキル発動
		BATTLE_PLAYER_DEATH = 88,					//	味方死亡
		BATTLE_ENEMY_DEATH = 89,					//	敵死亡
		BATTLE_UNIT_EXP_UP = 90,					//	ユニットの経験値が増えた
		BATTLE_MISSION_COMPLETE = 91,				//	ミッションが達成された音
		BATTLE_EXP_BONUS_UP = 92,					//	ボーナスこっちだよ
		BATTLE_GET_COIN = 93,						//	コインゲット
		BATTLE_SHOW_DROPITEMS = 94,					//	ドロップアイテム（状態異常になったとき用）表示
		BATTLE_RELEASE_CHEST = 95,					//	箱開封
		BATTLE_UNIT_LEVEL_UP = 96,					//	ユニット、レベルアップしたとき
		BATTLE_USER_LEVEL_UP = 97,					//	ﾌﾟﾚｲﾔｰのﾚﾍﾞﾙがあがった（ボーナス画面）
		BATTLE_FIRST_REWARD = 98,					//	シナリオ初プレイ報酬が出てきた時
		BATTLE_CANNON_START_UP = 936,				//	発射できるとき
		BATTLE_MISSION_REWARD = 937,				//	ミッション報酬
		BATTLE_CANNON_WALK = 947,					//	砲台の動く音
		BATTLE_BOSS_WARNING = 948,					//	警告
		BATTLE_BUFF = 949,							//	バフ
		BATTLE_DEBUFF = 950,						//	デバフ
		BATTLE_PLAYER_DOWN = 951,					//	味方沈む
		BATTLE_PLAYER_FLY = 952,					//	味方浮く
		BATTLE_BOSS_DEATH = 953,					//	ボスのやられ
		BATTLE_HIT_LONG_RANGE = 954,				//	回転寿司のハシ
		BATTLE_ENERGY_RAY = 973,					//	エネルギー波
		BATTLE_AIR_TANK = 974,						//	枝を発射
		BATTLE_DEATH_MIDDLE_BRANCH = 975,			//	中ボスの枝死亡
		BATTLE_FINISH = 976,						//	バトル終了時
		BATTLE_STICK = 979,							//	バキッ!! リザルト画面のリザルト発表時
		
		//	ガチャ
		GACHA_START = 56,							//	ガチャ開始
		GACHA_INSERT = 57,							//	コインを入れた
		GACHA_RISING = 58,							//	ライジング
		GACHA_RIPPLE = 59,							//	波紋
		GACHA_RIPPLES = 60,							//	波紋（ｴﾌｪｸﾄ重複なし）
		GACHA_TWINCLE = 61,							//	キラキラ
		GACHA_RED_STAR = 62,						//	赤星
		GACHA_GET_NORMAL = 63,						//	ノーマル獲得
		GACHA_GET_SR = 64,							//	SR獲得
		GACHA_GET_SSR = 65,							//	SSR獲得
		GACHA_GET_CAPSULE = 66,						//	鍵開封しカプセル発生
		/// <summary>
		/// Unlike the rest of the draw group, 900 to 902 have no description.
		/// </summary>
		GACHA_DECIDE_RARITY = 900,
		GACHA_CHANGE_RED = 901,
		GACHA_APPEAR_CAPSULE = 902,
		GACHA_PRESS_GACHA_BUTTON = 940,				//	ガチャボタン開始時スパンッ
		GACHA_COST_DOWN = 956,						//	キャストに変える時

		//	驚き盛沢山アプリダウンロード関係
		ABDOWNLOAD_RHYTHM = 969,					//	リズム
		ABDOWNLOAD_SURPRISE = 970,					//	ビックリ
		ABDOWNLOAD_FINISH = 971,					//	終わり
		
		//	ホーム画面
		TITLE_BACKGROUND = 963,						//	世界が揺れる
		TITLE_FLUTTER_TULIP = 964,					//	チューリップの花びらが舞う
		TITLE_LIGHT = 965,							//	光が入る
		TITLE_MOVE_SHIORI = 966,					//	しおりを動かす
		TITLE_PROPELLER = 967,						//	風車
		TITLE_SHINE_TITLE = 968,					//	タイトルロゴが輝く

		//	クラスアップ (ClassEvolutionEffect)
		CLASSTUNIT_0001 = 982,
		CLASSTUNIT_0013 = 983,
		CLASSTUNIT_0014 = 984,
		CLASSTUNIT_0015 = 985,
		CLASSTUNIT_0016 = 986,
		CLASSTUNIT_0018 = 987,
		CLASSTUNIT_0031 = 988,
	}
	
	/// <summary>
	/// Only the first member has an explicit value, so the rest count up from it: UI is 1 and
	/// ABDOWNLOAD is 9, as the comments state. Inserting a member in the middle shifts every later
	/// value.
	/// </summary>
	public enum eSeCategoryId
	{
		/// <summary>
		/// 0 covers both defaulted fields and uncategorized effects.
		/// </summary>
		SE_CATEGORY_INVALID = 0,
		SE_CATEGORY_UI,							//	１：ＵＩ
		SE_CATEGORY_MAP,						//	２：マップ
		SE_CATEGORY_TOWN,						//	３：城下町
		SE_CATEGORY_BATTLE,						//	４：バトル
		SE_CATEGORY_SCENARIO,					//	５：シナリオ
		SE_CATEGORY_POWER_UP,					//	６：強化
		SE_CATEGORY_GACHA,						//	７：ガチャ
		SE_CATEGORY_TITLE,						//	８：ホーム画面
		SE_CATEGORY_ABDOWNLOAD,					//	９：驚き盛沢山アプリＤＬ
	}

	/// <summary>
	/// Subset of eSeId. Each value here must stay equal to its eSeId counterpart for casts between
	/// them to keep the same sound.
	/// </summary>
	public enum eUISeId
	{
		SE_UI_DECIDE = 1,						//	決定
		SE_UI_CANCEL = 2,						//	キャンセル
	}

	/// <summary>
	/// Both values also appear in eSeId. 33 is named SCENARIO_PAGE there and 48 is
	/// SCENARIO_JG_SCENARIO_START.
	/// </summary>
	public enum eScenarioSeId
	{
		/// <summary>
		/// 33 here and 946 for eSeId.SCENARIO_NEXT_PAGE, despite the similar names.
		/// </summary>
		SE_SCENARIO_NEXT_PAGE = 33,				//	ページ送り
		JG_SCENARIO_START = 48,					//	シナリオアプリ起動
	}
	
	/// <summary>
	/// Groups are numbered 0 to 9 in this order. 0 is ARTS rather than an invalid value, so a
	/// defaulted field selects ARTS.
	/// </summary>
	public enum eBattleVoiceGroup
	{
		ARTS			= 0,					//	アーツ
		START			= 1,					//	スタート
		ATTACK			= 2,					//	攻撃
		DAMAGE			= 3,					//	ダメージ
		DOWN_DAMAGE		= 4,					//	ダウンダメージ
		DEAD			= 5,					//	死亡
		BUFF			= 6,					//	バフ
		DEBUFF			= 7,					//	デバフ
		WIN				= 8,					//	勝利
		LOSE			= 9,					//	敗北
	};

	/// <summary>
	/// Voice IDs share one numbering with eGachaVoiceId (14, 19) and eOtherVoiceId (20, 21).
	/// Together they fill 2 to 21 with no collisions, so a new voice ID must avoid every value in
	/// all three enums.
	/// </summary>
	public enum eBattleVoiceId
	{
		/// <summary>
		/// Starts at 2, and nothing in these voice enums uses 0 or 1. Zero is therefore not a valid
		/// member here.
		/// </summary>
		ARTS_01			= 2,				//	アーツ１				
		ARTS_02			= 3,				//	アーツ２				
		ARTS_03			= 4,				//	アーツ３				
		START_01		= 5,				//	スタート１				
		START_02		= 6,				//	スタート２				
		ATTACK_01		= 7,				//	攻撃１					
		ATTACK_02		= 8,				//	攻撃２					
		ATTACK_03		= 9,				//	攻撃３				
		DAMAGE_01		= 10,				//	ダメージ１				
		DAMAGE_02		= 11,				//	ダメージ２				
		DAMAGE_03		= 12,				//	ダメージ３				
		/// <summary>
		/// Only one death line exists, while most groups have two or three numbered variants.
		/// </summary>
		DEAD			= 13,				//	死亡					
		/// <summary>
		/// 14 is skipped here because eGachaVoiceId.FIRST uses it.
		/// </summary>
		BUFF			= 15,				//	バフ
		DEBUFF			= 16,				//	デバフ
		/// <summary>
		/// Maps to no single eBattleVoiceGroup member. It is the last-hit variant that goes with a
		/// win.
		/// </summary>
		LAST_ATTACK_WIN	= 17,				//	ラスト攻撃勝利時				
		/// <summary>
		/// 19 comes next in eGachaVoiceId.OVERLAP, so the battle series stops at 18.
		/// </summary>
		LAST_DEAD_LOSE	= 18,				//	ラスト死亡時必敗時			
	}
	
	/// <summary>
	/// 500 sits far above the voice IDs (2 to 21), so the NPC ID cannot be mistaken for a voice
	/// line.
	/// </summary>
	public enum eNpcId
	{
		HAMMY			= 500,				//	ハムレット
	}

	/// <summary>
	/// Values sit in the gaps of eBattleVoiceId. Keep them clear of 2 to 18 and of eOtherVoiceId.
	/// </summary>
	public enum eGachaVoiceId
	{
		/// <summary>
		/// Played on first acquisition. OVERLAP is the line for drawing a duplicate.
		/// </summary>
		FIRST			= 14,				//	初加入ボイス				
		OVERLAP			= 19,				//	重複ボイス				
	}
	
	/// <summary>
	/// 20 and 21 continue directly after the gacha voice IDs. A new voice should take 22 or above.
	/// </summary>
	public enum eOtherVoiceId
	{
		SKILLUP			= 20,				//	スキル強化
		ENHANCE			= 21,				//	仲間強化
	}

	/// <summary>
	/// Older town effect IDs with a JG_ or SE_ prefix. Values 3 to 32 match the TOWN_ members of
	/// eSeId one for one, except 13.
	/// </summary>
	public enum eTownSeId
	{
		JG_CASTLETOWN_OPEN_AREA = 3,                                        //	エリアを開けた時の音
		SE_CASTLETOWN_CONSTRUCTION = 4,                                     //	建設を開始した時の音
		JG_CASTLETOWN_LEVELUP = 5,                                          //	クエストがレベルアップした時の音
		JG_CASTLETOWN_CLEAR_QUEST = 6,                                      //	クエストをクリアした時の音
		SE_CASTLETOWN_SHUTTER = 7,                                          //	カメラのシャッター
		SE_CASTLETOWN_SELECT = 8,                                           //	設置時の決定音
		SE_CASTLETOWN_ERROR = 9,                                            //	設置不可能な時の音
		SE_CASTLETOWN_FACILITY_OPEN = 10,                                   //	施設を開いた時の音
		SE_CASTLETOWN_FACILITY_CLOSE = 11,                                  //	施設を閉じた時の音
		SE_CASTLETOWN_TAP_CHARA = 12,                                       //	キャラをタップした時の音
		/// <summary>
		/// 13 exists only here and has no eSeId counterpart.
		/// </summary>
		SE_CASTLETOWN_TAP_SERIF = 13,                                       //	キャラのセリフをタップした時の音
		SE_CASTLETOWN_GET_MEDAL = 14,                                       //	メダルを獲得した時の音
		SE_CASTLETOWN_GET_MEDAL_ALL = 15,                                   //	全てのメダルを獲得した時の音（演出中）
		SE_CASTLETOWN_PLACEMENT_OBJECT = 16,                                //	モノの配置・移動を開始した時の音
		SE_CASTLETOWN_TAP_FLOWER = 17,                                      //	花をタップした時の音
		SE_CASTLETOWN_TAP_STONE = 18,                                       //	石をタップした時の音
		SE_CASTLETOWN_INCREASE_GAUGE = 19,                                  //	公示牌の工事ゲージが増加した時の音
		SE_CASTLETOWN_FINISH_SHOPPING = 20,                                 //	お買い物が完了した時の音
		SE_CASTLETOWN_TIME_CUT = 21,                                        //	お買い物/アクションを時短した時の音
		SE_CASTLETOWN_TAP_EXCHANGE = 22,                                    //	交換所で交換物をタップした時の音
		SE_CASTLETOWN_FINISH_EXCHANGE = 23,                                 //	交換物が配置された時の音
		SE_CASTLETOWN_FIREWORKS = 24,                                       //	花火が打ち上がった時の音
		SE_CASTLETOWN_DUMP_EXCHANGE = 25,                                   //	満了状態の交換物を撤去した時の音
		SE_CASTLETOWN_START_RESTAURANT = 26,                                //	レストラン出発時の音
		SE_CASTLETOWN_START_SPECIALTY = 27,                                 //	特産品屋出発時の音
		SE_CASTLETOWN_START_GIMMICK = 28,                                   //	ギミック出現時の音
		SE_CASTLETOWN_RECOVERY_PRODUCT = 29,                                //	商品が回復した時の音
		SE_CASTLETOWN_ACTION_RESTAURANT = 30,                               //	レストランでアクション中の音
		SE_CASTLETOWN_ACTION_SPECIALTY = 31,                                //	特産品屋でアクション中の音
		SE_CASTLETOWN_ACTION_GIMMICK = 32,                                  //	ギミックでアクション中の音
	}
}
