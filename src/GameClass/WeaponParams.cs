/*
 * Holds one weapon's master values, plus the user's values when held, and derives everything else
 * from ServerCache.cacheGameData on each read. The series is every cached weapon sharing base_id;
 * base, evolution and highest-rarity entries are picked from it by rarity. Level-up checks chain
 * canLevelUp, the level table's next-level row and series materials, then IsSufficeCacheData
 * against cached money and items. Every asset path and name goes through one builder that may
 * append the red-star suffix.
 */
using System;
using System.Linq;

namespace GameClass
{
	/// <summary>
	/// 武器 ( ヒーロー ): the master values of every weapon, with the user's values on the ones held
	/// ( id is the user weapon id, 0 for a weapon not held ). Weapons of one series share base_id and
	/// differ in rarity; evolving moves to the next rarity of the series.
	/// </summary>
	[Serializable]
	public class WeaponParams
	{
		/// <summary>
		/// 職種 ( the role sprites of OKUtility are indexed by it )
		/// </summary>
		public enum eJobType
		{
			/// <summary>
			/// The order matters: job_type is used directly as the index into the role sprite
			/// arrays, so NONE is index 0.
			/// </summary>
			NONE = 0,
			ARIAL,
			ATTACKER,
			DEFENDER,
			CASTER,
			SHOOTER,
			SUPPORTER,
		}

		public enum eGenderType
		{
			NONE = 0,
			MALE,
			FEMALE,
		}

		private const string ICON_AB_PATH_FORMAT = "IconUnit/Weapon/NAtlas/{0}";
		private const string ILLUST_AB_PATH_FORMAT = "Illust/{0}";
		private const string PREFAB_AB_PATH_FORMAT = "Units/{0}";
		/// <summary>
		/// Appended to data_name for the red-star look, e.g. Sword becomes Sword_R.
		/// </summary>
		private const string RED_STAR_SUFFIX = "_R";

		/// <summary>
		/// User weapon id: a positive value means the weapon is held, and 0 means only the master
		/// entry exists.
		/// </summary>
		public int id;
		public int weapon_id;
		/// <summary>
		/// Series key: weapons that share it form one evolution line, and soul materials and weapon
		/// quests are looked up by it.
		/// </summary>
		public int base_id;
		public int unit_id;
		public string name = string.Empty;
		public string data_name = string.Empty;
		public int rarity;
		public int level;
		public int level_max;
		public int job_type;
		public int weapon_type;
		public eGenderType gender;
		public int category;
		public int arcana_type;
		public int atk_element_type;
		public float atk_element_rate;
		public int anima_cost;
		public int hp_max;
		public int atk_max;
		public int def_max;
		public int cost_hp;
		public int cost_attack;
		public int cost_defense;
		public int kizuna_skill_id;
		public int kizuna_skill_level;
		public string ability_name = string.Empty;
		public string ability_desc = string.Empty;
		public UnitBase.eFindTargetType search_target_type;
		public SpecialMotionInfo special_motion;
		public OptionData[] options;
		/// <summary>
		/// Adds one star to totalRarity and selects the _R asset variant when no explicit choice is
		/// passed.
		/// </summary>
		public bool red_star;
		public bool red_star_use_flag;
		public bool is_checked;
		public bool is_checked_town;

		/// <summary>
		/// 保持しているか
		/// </summary>
		private bool isOwned
		{
			get { return 0 < id; }
		}

		private static WeaponParams[] allWeapons
		{
			get { return ( ServerCache.cacheGameData != null && ServerCache.cacheGameData.userWeapons != null ) ? ServerCache.cacheGameData.userWeapons : new WeaponParams[ 0 ]; }
		}

		/// <summary>
		/// 同じシリーズの武器 ( 自分も含む )
		/// </summary>
		private WeaponParams[] series
		{
			get { return Array.FindAll( allWeapons, _weapon => _weapon.base_id == base_id ); }
		}

		/// <summary>
		/// 星の数 ( 赤い星の分を含む )
		/// </summary>
		public int totalRarity
		{
			// For example, rarity 5 with red_star gives 6, and the highest-rarity lookups sort by
			// this value.
			get { return rarity + ( red_star ? 1 : 0 ); }
		}

		/// <summary>
		/// この武器を持つユニット
		/// </summary>
		public UserUnit unitData
		{
			get
			{
				if( ServerCache.cacheGameData == null || ServerCache.cacheGameData.userUnits == null )
				{
					return null;
				}
				// Matches on unit_id, so the result is null when the unit list has no unit for
				// this weapon.
				return Array.Find( ServerCache.cacheGameData.userUnits, _unit => _unit.unit_id == unit_id );
			}
		}

		/// <summary>
		/// ユニット名と武器名
		/// </summary>
		public string fullName
		{
			get
			{
				UserUnit unit = unitData;
				// Falls back to the bare weapon name when the unit or its name is missing.
				return ( unit != null && !string.IsNullOrEmpty( unit.name ) ) ? unit.name + " " + name : name;
			}
		}

		/// <summary>
		/// 砲撃ヒーロー ( 空中職 ) か: the cannon slots take the aerial role, the ground slots the others.
		/// </summary>
		public bool isCannon
		{
			// Only the ARIAL job counts as cannon, so every other job, NONE included, is ground.
			get { return (eJobType)job_type == eJobType.ARIAL; }
		}

		public bool isGround
		{
			get { return !isCannon; }
		}

		/// <summary>
		/// シリーズの最初 ( 一番低いレア度 )
		/// </summary>
		public WeaponParams baseWeapon
		{
			// The series includes this weapon, so the fallback to this only matters when the cache
			// lacks it, for example an unloaded weapon list.
			get { return series.OrderBy( _weapon => _weapon.rarity ).FirstOrDefault() ?? this; }
		}

		/// <summary>
		/// 進化先 ( 次のレア度 )、無ければ null
		/// </summary>
		public WeaponParams evolutionWeapon
		{
			// Only strictly higher rarities count, so the top of a series returns null; with
			// rarities 3, 4 and 5, a rarity 3 weapon gets the rarity 4 one.
			get { return series.Where( _weapon => _weapon.rarity > rarity ).OrderBy( _weapon => _weapon.rarity ).FirstOrDefault(); }
		}

		public WeaponParams highRarityWeapon_inAllWeapon
		{
			// Sorts by totalRarity, so a red-star entry outranks a plain one of the same rarity;
			// OrderByDescending keeps cache order on ties.
			get { return series.OrderByDescending( _weapon => _weapon.totalRarity ).FirstOrDefault() ?? this; }
		}

		public WeaponParams highRarityWeapon_inHasWeapon
		{
			// Same as above but over held weapons only; when none is held, this weapon is returned
			// even if it is not owned.
			get { return series.Where( _weapon => _weapon.isOwned ).OrderByDescending( _weapon => _weapon.totalRarity ).FirstOrDefault() ?? this; }
		}

		public SkillAbilityInfo kizunaSkillData
		{
			get
			{
				if( ServerCache.cacheGameData == null || ServerCache.cacheGameData.skill_ability_datas == null )
				{
					return null;
				}
				return Array.Find( ServerCache.cacheGameData.skill_ability_datas, _skill => _skill.id == kizuna_skill_id );
			}
		}

		public string categoryName
		{
			get { return ParameterTextLoader.GetParameterText_AbilityType( category ); }
		}

		public string arcanaName
		{
			get { return ParameterTextLoader.GetParameterText_ArcanaType( arcana_type ); }
		}

		public string elementName
		{
			get { return ParameterTextLoader.GetParameterText_ElementType( atk_element_type ); }
		}

		public string elementSpriteName
		{
			get { return SpriteName( OKUtility.ELEMENT_SPRITE_NAME, atk_element_type ); }
		}

		public string weaponTypeGroupSpriteName
		{
			get { return SpriteName( OKUtility.WEAPON_TYPE_GROUP_SPRITE_NAME, job_type ); }
		}

		public string weaponTypeTelrorixSpriteName
		{
			get { return SpriteName( OKUtility.WEAPON_TYPE_GROUP_SPRITE_NAME_BATTLE, job_type ); }
		}

		private static string SpriteName( string[] _names, int _index )
		{
			// Out-of-range indices, negative ones included, give an empty name instead of
			// throwing.
			return ( 0 <= _index && _index < _names.Length ) ? _names[ _index ] : string.Empty;
		}

		/// <summary>
		/// まだ解放できるコスト解放の回数
		/// </summary>
		public int remainCostLiberationCount
		{
			get
			{
				WeaponCostLiberationTable table = ( ServerCache.cacheGameData != null ) ? ServerCache.cacheGameData.weaponCostLiberationTable : null;
				WeaponCostLiberationTable.Rarity rarity_table = ( table != null ) ? table.GetCostLibRarity( this ) : null;
				int max = ( rarity_table != null ) ? rarity_table.liberation_max : 0;
				// Clamped at zero: max 10 with 4 + 3 + 2 done leaves 1, and with no table for the
				// rarity max is 0, so 0 remains.
				return Math.Max( 0, max - ( cost_hp + cost_attack + cost_defense ) );
			}
		}

		/// <summary>
		/// レベルが上げられるか
		/// </summary>
		public bool canLevelUp
		{
			get { return level < level_max; }
		}

		/// <summary>
		/// 次のレベルの素材情報があるか
		/// </summary>
		public bool IsNextLevelMaterialExist
		{
			get
			{
				WeaponLevelTable table = ( ServerCache.cacheGameData != null ) ? ServerCache.cacheGameData.weaponLevelTable : null;
				// Needs both the next level's row and this series' soul material entry, so a
				// series without soul materials is treated as not levelable.
				return table != null && table.FindLevel( level + 1 ) != null && table.FindMaterials( base_id ) != null;
			}
		}

		/// <summary>
		/// 手持ちの素材でレベルアップできるか ( 補填の要るときは不可 )
		/// </summary>
		public WeaponLevelTable.eReinforceState canLevelUpExistMaterialState
		{
			get
			{
				// The order matters: IsNextLevelMaterialExist has already confirmed the cache, the
				// table and the next level row, so the unchecked chain below reaches a real row.
				if( !isOwned || !canLevelUp || !IsNextLevelMaterialExist )
				{
					return WeaponLevelTable.eReinforceState.NONE;
				}
				// Yields NONE, POSSIBLE or COMPENSATE from held money and items; UNKNOWN does not
				// come from here.
				return ServerCache.cacheGameData.weaponLevelTable.FindLevel( level + 1 ).IsSufficeCacheData( this );
			}
		}

		public bool canLevelUpExistMaterial
		{
			// COMPENSATE counts as false, since jewels would be needed to cover the missing
			// materials.
			get { return canLevelUpExistMaterialState == WeaponLevelTable.eReinforceState.POSSIBLE; }
		}

		/// <summary>
		/// バトル結果画面からレベルアップへ進めるか
		/// </summary>
		public bool canLevelUpBattleResult
		{
			// Skips the material check, so this can be true while materials are short.
			get { return isOwned && canLevelUp; }
		}

		/// <summary>
		/// 撃滅戦クエストがプレイできるか
		/// </summary>
		public bool canPlayQuest
		{
			get
			{
				WeaponQuestInfo info = ( ServerCache.cacheGameData != null ) ? ServerCache.cacheGameData.weaponQuestInfo : null;
				// True when any quest of this weapon's series is playable, and false when there is
				// no quest info.
				return info != null && info.FindQuests( this ).Any( _quest => _quest.isPlayable );
			}
		}

		/// <summary>
		/// 空中の敵を通常攻撃で狙えるか
		/// </summary>
		public bool CanAttackFly()
		{
			return search_target_type != UnitBase.eFindTargetType.GROUND_ONLY;
		}

		/// <summary>
		/// 空中の敵を必殺技で狙えるか
		/// </summary>
		public bool SpCanAttackFly()
		{
			// A weapon without special motion data cannot hit flying enemies with its special.
			return special_motion != null && special_motion.search_target_type != UnitBase.eFindTargetType.GROUND_ONLY;
		}

		/// <summary>
		/// The red star look is used when asked for, or ( no answer given ) when this weapon has the red star.
		/// </summary>
		private string AssetName( bool? _is_red_star )
		{
			// An explicit true or false overrides red_star, and null defers to it.
			bool is_red_star = _is_red_star ?? red_star;
			return is_red_star ? data_name + RED_STAR_SUFFIX : data_name;
		}

		public string iconABPath( bool? _is_red_star = null )
		{
			// E.g. data_name Sword with the red star gives IconUnit/Weapon/NAtlas/Sword_R.
			return string.Format( ICON_AB_PATH_FORMAT, AssetName( _is_red_star ) );
		}

		public string iconABName( bool? _is_red_star = null )
		{
			return AssetName( _is_red_star );
		}

		public string illustABPath( bool? _is_red_star = null )
		{
			return string.Format( ILLUST_AB_PATH_FORMAT, AssetName( _is_red_star ) );
		}

		public string illustABName( bool? _is_red_star = null )
		{
			return AssetName( _is_red_star );
		}

		public string prefabABPath( bool? _is_red_star = null )
		{
			return string.Format( PREFAB_AB_PATH_FORMAT, AssetName( _is_red_star ) );
		}

		public string prefabABName( bool? _is_red_star = null )
		{
			// Every path and name method goes through AssetName, so a path and its name agree for
			// the same argument.
			return AssetName( _is_red_star );
		}
	}
}
