/*
 * Serializable container for the game data the server sends and ServerCache keeps. It holds server
 * settings, per-screen sort and filter choices, the user's units, weapons, decks, items, presents
 * and friends, master tables, event times, sales, the login bonus and growth coefficients. Nested
 * classes hold the smaller pieces, and ItemMaxData and SoulSkillList add lookups over their
 * arrays. Many reference fields start as empty objects or empty arrays, but others, such as
 * tutorial, sale_info and the level tables, start null.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// ゲームデータ: everything user/get_game_datas sends, kept in ServerCache.
	/// </summary>
	[Serializable]
	public class GameDatas
	{
		/// <summary>
		/// サーバーの設定値
		/// </summary>
		[Serializable]
		public class ServerParams
		{
			/// <summary>
			/// スタミナが1回復する秒数
			/// </summary>
			public int genki_interval;
			/// <summary>
			/// スタミナ全回復のジュエル
			/// </summary>
			public int genki_cost;
		}

		/// <summary>
		/// 画面ごとに覚える並び替えと絞り込み
		/// </summary>
		[Serializable]
		public class UserConfig
		{
			public UnitItemReduction.eUnitParameter sort_weapon;
			public UnitItemReduction.eUnitParameter sort_hero;
			public UnitItemReduction.eUnitParameter sort_beast;
			public UnitItemReduction.eUnitParameter info_deck;
			public UnitItemReduction.eItemParameter sort_item;
			/// <summary>
			/// Filters start at ALL, so nothing is hidden until a choice is made. The sort fields
			/// start at the enum's zero value.
			/// </summary>
			public UnitItemReduction.eWeaponElement narrow_hero = UnitItemReduction.eWeaponElement.ALL;
			public UnitItemReduction.eWeaponElement narrow_ground_weapon = UnitItemReduction.eWeaponElement.ALL;
			public UnitItemReduction.eWeaponElement narrow_cannon_weapon = UnitItemReduction.eWeaponElement.ALL;
		}

		/// <summary>
		/// セール ( 時間は秒数の文字列 )
		/// </summary>
		[Serializable]
		public class SaleInfo
		{
			public int sale_id;
			public int now_on_sale;
			public string sale_start_time = string.Empty;
			public string sale_time = string.Empty;
			public string sale_interval_time = string.Empty;
			public string sale_restart_time = string.Empty;
		}

		/// <summary>
		/// 受け取り済みか確かめる報酬
		/// </summary>
		[Serializable]
		public class ReceiveConfirm
		{
			public PresentData[] present_data;
			public int overflow_sale_value;
			public string receive_date = string.Empty;
		}

		/// <summary>
		/// フォローされて届いたプレゼント
		/// </summary>
		[Serializable]
		public class FollowPresents
		{
			public string follow_user_name = string.Empty;
			public int follow_user_rank;
			public UserUnit follow_user_unit;
			public int recieve_count;
			public ServerCache.VariableItem[] reward_items;
		}

		/// <summary>
		/// アイテムの種類ごとの所持上限
		/// </summary>
		[Serializable]
		public class ItemMaxData
		{
			[Serializable]
			public class ItemMax
			{
				public ItemInfo.eItemType item_type;
				public int max;
			}

			public ItemMax[] item_maxs;

			/// <summary>
			/// 所持上限 ( 上限の無い種類は int.MaxValue )
			/// </summary>
			public int getItemTypeMax( ItemInfo.eItemType _item_type )
			{
				// Array.Find returns the first entry of the type, so a later duplicate is ignored.
				// A missing type or a null array gives int.MaxValue, which makes
				// ItemInfo.RecieveItemOverFlowValue return 0 whenever count plus amount fits in an
				// int. Example with a max of 99: holding 90 and receiving 20 gives 90 + 20 - 99 =
				// 11 over.
				ItemMax item_max = ( item_maxs != null ) ? Array.Find( item_maxs, _max => _max.item_type == _item_type ) : null;
				return ( item_max != null ) ? item_max.max : int.MaxValue;
			}
		}

		/// <summary>
		/// ソウルスキル一覧
		/// </summary>
		[Serializable]
		public class SoulSkillList
		{
			public SoulSkillInfo[] soul_skills;

			public SoulSkillInfo GetSoulSkillById( int _id )
			{
				// Gives the first skill with that id, or null when none matches or the array is
				// unset.
				return ( soul_skills != null ) ? Array.Find( soul_skills, _skill => _skill.id == _id ) : null;
			}
		}

		public ServerParams serverParam = new ServerParams();
		public UserConfig userConfig = new UserConfig();
		public Tutorial tutorial;
		public UserUnit[] userUnits = new UserUnit[ 0 ];
		public WeaponParams[] userWeapons = new WeaponParams[ 0 ];
		public DeckData[] decks = new DeckData[ 0 ];
		public UserCannonList userCannonList;
		public UserFriends userFriends = new UserFriends();
		public PresentInfo userPresents = new PresentInfo();
		public ItemInfo itemInfo = new ItemInfo();
		public ItemMaxData itemMaxData = new ItemMaxData();
		public OptionInfo[] option_datas;
		public UnitOptionData[] unitOptions;
		public SkillAbilityInfo[] skill_ability_datas;
		public SoulSkillList soulSkillList = new SoulSkillList();
		// Held for the running game only: the world map reads null stages as "none loaded yet".
		[NonSerialized]
		public WorldMapQuestInfo worldMapQuestInfo = new WorldMapQuestInfo();
		public WeaponQuestInfo weaponQuestInfo = new WeaponQuestInfo();
		public userLockStageStates[] userLockStageStates;
		public MedalItemTable[] medalItemTable;
		public EventTimes[] event_times;
		public ABDownloadManager.ABVersion[] ABVersions;
		public ShopJewel[] shopJewels;
		public PaymentHistory[] paymentHistories;
		public SaleInfo sale_info;
		public LoginBonus loginBonus = new LoginBonus();
		public ReceiveConfirm receive_confirm;
		public FollowPresents follow_presents;
		public WeaponLevelTable weaponLevelTable;
		public WeaponCostLiberationTable weaponCostLiberationTable;
		/// <summary>
		/// Unit and weapon growth use separate tables. Both are read by level through
		/// FindParamRate, which gives null for a level the table lacks.
		/// </summary>
		public CharacterParamRateTable unitParamRateTabel;
		public CharacterParamRateTable weaponParamRateTabel;
		/// <summary>
		/// Base HP, attack and defence coefficients and the red star rates arrive as plain ints,
		/// and no scaling is applied here.
		/// </summary>
		public int unitBaseCoefHp;
		public int unitBaseCoefAtk;
		public int unitBaseCoefDef;
		public int redStarHpRate;
		public int redStarAtkRate;
		public int redStarDefRate;
		public int unitKizunaLevelMax;
		public int speedModeAvailable;
		public int AchievementClearCount;
		public int guardrankClearCount;
	}
}
