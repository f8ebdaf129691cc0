using System;
using UnityEngine;

namespace GameClass
{
	/// <summary>
	/// クエストの共通部分 ( ワールドマップのクエストと撃滅戦クエスト )
	/// </summary>
	[Serializable]
	public class QuestBase
	{
		/// <summary>
		/// クリア状態: the value only rises ( ServerCache keeps the higher of old and new ).
		/// </summary>
		public enum eClearFlags
		{
			NONE = 0,
			CLEAR,
			COMPLETE,
		}

		/// <summary>
		/// クエスト一覧のアイコン
		/// </summary>
		public enum eIconState
		{
			NONE = 0,
			NEW,
			CLEAR_SILVER,
			CLEAR_GOLD,
		}

		/// <summary>
		/// 消費スタミナが増えているときの文字色
		/// </summary>
		public static readonly Color EXTRA_STAMINA_COLOR = new Color( 1f, 0.34f, 0.34f, 1f );
		/// <summary>
		/// 消費スタミナが減っているときの文字色
		/// </summary>
		public static readonly Color LESS_STAMINA_COLOR = new Color( 0.28f, 1f, 0.87f, 1f );

		/// <summary>
		/// ワールドマップのクエスト画面に並べる入手物の表示
		/// </summary>
		[Serializable]
		public class WorldmapUiInfo
		{
			public string[] item_text;
			public int[] item_icon_type;
		}

		public string name = string.Empty;
		public string sub_title = string.Empty;
		public int difficulty;
		public int need_stamina;
		public int extra_stamina_rate;
		public int need_user_level;
		public int add_unit_exp;
		public bool is_playable;
		public eClearFlags is_cleared;
		public bool is_cleared_mission1;
		public bool is_cleared_mission2;
		public bool is_cleared_mission3;
		public int mission1_id;
		public int mission2_id;
		public int mission3_id;
		public int mission1_param;
		public int mission2_param;
		public int mission3_param;
		public bool is_dorp_medal;
		public int quest_battle_id;
		public string scenario_data_name = string.Empty;
		public string character_data_name = string.Empty;
		public int[] join_weapon_id;
		public StageEnemyInfo[] stage_enemy;
		public WorldmapUiInfo worldmap_ui_info;

		/// <summary>
		/// 戦闘のあるクエストか
		/// </summary>
		public bool isBattle
		{
			get { return 0 < quest_battle_id; }
		}

		/// <summary>
		/// シナリオだけのクエストか
		/// </summary>
		public bool isScenario
		{
			get { return !isBattle && !string.IsNullOrEmpty( scenario_data_name ); }
		}

		/// <summary>
		/// 一度でもクリアしたか
		/// </summary>
		public bool isCleared
		{
			get { return is_cleared != eClearFlags.NONE; }
		}

		public virtual bool isPlayable
		{
			get { return is_playable; }
		}

		/// <summary>
		/// Not cleared yet: NEW; cleared: silver; cleared with every mission done ( or COMPLETE ): gold.
		/// </summary>
		public eIconState iconStatus
		{
			get
			{
				if( is_cleared == eClearFlags.NONE )
				{
					return eIconState.NEW;
				}
				bool all_missions = is_cleared_mission1 && is_cleared_mission2 && is_cleared_mission3;
				return ( is_cleared == eClearFlags.COMPLETE || all_missions ) ? eIconState.CLEAR_GOLD : eIconState.CLEAR_SILVER;
			}
		}

		/// <summary>
		/// シナリオクエストで出すキャラクター
		/// </summary>
		public bool isExistCharacterData
		{
			get { return !string.IsNullOrEmpty( character_data_name ); }
		}

		public string characterDataPath
		{
			get { return OKUtility.PATH_ASSET_CHARACTOR_ICON + "/" + character_data_name; }
		}

		public string characterDataName
		{
			get { return character_data_name; }
		}

		public string characterDataSpriteName
		{
			get { return character_data_name; }
		}

		/// <summary>
		/// 一覧の並びと検索に使う名前
		/// </summary>
		public virtual string displayId
		{
			get { return name; }
		}
	}
}
