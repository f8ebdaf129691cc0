/*
 * Sorting and filtering helpers for weapon, unit and item icon lists, plus display-label lookup
 * for each sort key. Each sort method picks its key chain in a switch on a parameter enum. The
 * Narrow overloads read an eWeaponElement bit mask and switch each icon's GameObject on or off
 * instead of removing entries, so the list keeps the same items and only their visibility changes.
 * SortWeaponData sometimes reorders the caller's list and sometimes returns a new one, so callers
 * should use the return value. All members are static; the only shared state is three read-only
 * label tables.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UnitItemReduction
{
	/// <summary>
	/// Bits 0-4 select classes and bits 5 and up select attack elements. Narrow tests class and
	/// element bits separately, so a mask needs at least one bit of each group for any icon to stay
	/// visible; ALL sets both groups.
	/// </summary>
	[System.Flags]
	public enum eWeaponElement : int
	{
		NONE = 0x00000,
		WEAPON_ARIAL = 0x00001,
		WEAPON_ATTACKER = 0x00002,
		WEAPON_DEFENDER = 0x00004,
		WEAPON_CASTER = 0x00008,
		WEAPON_SHOOTER = 0x00010,
		ALL_WEAPON = 0x0001f, //!< WEAPON_ARIAL | WEAPON_ATTACKER | WEAPON_DEFENDER | WEAPON_CASTER | WEAPON_SHOOTER

		ELEM_NON = 0x00020,
		ELEM_FIRE = 0x00040,
		ELEM_WATER = 0x00080,
		ELEM_WOOD = 0x00100,
		ELEM_LIGHT = 0x00400,
		ELEM_DARK = 0x00800,
		
		ALL_ELEM = 0x00fe0,

		ALL = 0xffff,
	}

	[System.Flags]
	public enum eItemElement : int
	{
		ITEM_TYPE_EVOLUTION			= 0x00001,
		ITEM_TYPE_REINFORCE			= 0x00002,
		ITEM_TYPE_PRODUCTION		= 0x00004,
		ITEM_TYPE_PROCESSED_GOODS	= 0x00008,
		ITEM_TYPE_IMPORTED_GOODS	= 0x00010,
		ALL_ITEM_TYPE = 0x001f, //!< ITEM_TYPE_EVOLUTION  |ITEM_TYPE_REINFORCE |ITEM_TYPE_PRODUCTION |ITEM_TYPE_PROCESSED_GOODS |ITEM_TYPE_IMPORTED_GOODS
		ALL = 0xffff,
	}

	/// <summary>
	/// Shared key for the unit and weapon sorts and both unit label tables; each sort handles its
	/// own subset and sends the rest to its default branch.
	/// </summary>
	public enum eUnitParameter : int
	{
		ID,
		GET,
		RARITY,
		HERO_NAME,
		HERO_LEVEL,
		WEAPON_LEVEL,
		KIZUNA_LEVEL,
		WEAPON_TYPE,
		ELEMENT_TYPE,
		COST,
		HP,
		ATK,
		ATK_ELEMENT,
		DEF,
	}

	public enum eItemParameter : int
	{
		RARITY,
		COUNT,
		ITEM_TYPE,
		ITEM_WEAPON_TYPE,
		SALE_PRICE,
	};

	/// <summary>
	/// Holds every eUnitParameter value, so lookups only fail for an int cast outside the enum.
	/// </summary>
	private static readonly Dictionary<eUnitParameter, string> m_weapon_parameter_names =
		new Dictionary<eUnitParameter, string>
	{
			{eUnitParameter.ID, "ID" },
			{eUnitParameter.GET, "入手順" },
			{eUnitParameter.RARITY, "レア度" },
			{eUnitParameter.HERO_NAME, "英雄名" },
			{eUnitParameter.HERO_LEVEL, "練度" },
			{eUnitParameter.WEAPON_LEVEL, "レベル" },
			{eUnitParameter.KIZUNA_LEVEL, "絆スキルLv" },
			{eUnitParameter.WEAPON_TYPE, "クラス" },
			{eUnitParameter.ELEMENT_TYPE, "属性" },
			{eUnitParameter.COST, "コスト" },
			{eUnitParameter.HP, "HP" },
			{eUnitParameter.ATK, "攻撃力" },
			{eUnitParameter.ATK_ELEMENT, "属性攻撃力" },
			{eUnitParameter.DEF, "防御力" },
	};

	/// <summary>
	/// Same keys as m_weapon_parameter_names, except HERO_LEVEL and WEAPON_LEVEL map to one shared
	/// label.
	/// </summary>
	private static readonly Dictionary<eUnitParameter, string> m_weapon_parameter_show_names =
		new Dictionary<eUnitParameter, string>
	{
			{eUnitParameter.ID, "ID" },
			{eUnitParameter.GET, "入手順" },
			{eUnitParameter.RARITY, "レア度" },
			{eUnitParameter.HERO_NAME, "英雄名" },
			{eUnitParameter.HERO_LEVEL, "レベル/練度" },
			{eUnitParameter.WEAPON_LEVEL, "レベル/練度" },
			{eUnitParameter.KIZUNA_LEVEL, "絆スキルLv" },
			{eUnitParameter.WEAPON_TYPE, "クラス" },
			{eUnitParameter.ELEMENT_TYPE, "属性" },
			{eUnitParameter.COST, "コスト" },
			{eUnitParameter.HP, "HP" },
			{eUnitParameter.ATK, "攻撃力" },
			{eUnitParameter.ATK_ELEMENT, "属性攻撃力" },
			{eUnitParameter.DEF, "防御力" },
	};

	private static readonly Dictionary<eItemParameter, string> m_item_parameter_names =
	new Dictionary<eItemParameter, string>
	{
		{eItemParameter.RARITY,"レアリティ" },
		{eItemParameter.COUNT,"個数" },
		{eItemParameter.ITEM_TYPE,"種類" },
		{eItemParameter.ITEM_WEAPON_TYPE,"武器経験値種別" },
		{eItemParameter.SALE_PRICE,"売値" },
	};

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException for a missing key rather than returning
	/// null.
	/// </summary>
	public static string GetParameterName(eUnitParameter _unit_param)
	{
		return m_weapon_parameter_names[_unit_param];
	}

	public static string GetParameterShowName(eUnitParameter _unit_param)
	{
		return m_weapon_parameter_show_names[_unit_param];
	}

	public static string GetParameterName(eItemParameter _item_param)
	{
		return m_item_parameter_names[_item_param];
	}


	/// <summary>
	/// The List.Sort branches reorder the passed list in place and return it, while RARITY and
	/// WEAPON_TYPE build a new list through LINQ and leave the input untouched. List.Sort is
	/// unstable, so equal keys may come out in any order, whereas the LINQ branches keep input
	/// order for ties. Every branch except WEAPON_TYPE puts the largest value first.
	/// </summary>
	public static List<IconWeapon> SortWeaponData(List<IconWeapon> _icon_weapon_list, eUnitParameter _param)
	{
		switch (_param) {
		case eUnitParameter.GET:
			_icon_weapon_list.Sort((a,b) => b.weaponData.id.CompareTo(a.weaponData.id));
			break;
		case eUnitParameter.RARITY:
			// Ties on totalRarity are broken by red_star, also highest first.
			_icon_weapon_list = _icon_weapon_list.OrderByDescending(a => a.weaponData.totalRarity).ThenByDescending(a => a.weaponData.red_star).ToList();
			break;
		case eUnitParameter.WEAPON_LEVEL:
			_icon_weapon_list.Sort((a,b) => b.weaponData.level.CompareTo(a.weaponData.level));
			break;
		case eUnitParameter.WEAPON_TYPE:
			// Ascending by job_type, then weapon_type, then highest totalRarity within each pair.
			_icon_weapon_list = _icon_weapon_list.OrderBy(a => a.weaponData.job_type).ThenBy(a => a.weaponData.weapon_type).ThenByDescending(a => a.weaponData.totalRarity).ToList();
			break;
		case eUnitParameter.ELEMENT_TYPE:
			_icon_weapon_list.Sort((a,b) => b.weaponData.atk_element_type.CompareTo(a.weaponData.atk_element_type));
			break;
		case eUnitParameter.COST:
			_icon_weapon_list.Sort((a,b) => b.weaponData.anima_cost.CompareTo(a.weaponData.anima_cost));
			break;
		case eUnitParameter.HP:
			// Builds two UIParameterSimulator objects on every comparison, so the sort compares
			// derived totals rather than stored fields.
			_icon_weapon_list.Sort((a, b) => {
				UIParameterSimulator aStats = new UIParameterSimulator(a.weaponData, null, false);
				UIParameterSimulator bStats = new UIParameterSimulator(b.weaponData, null, false);

				return bStats.totalHp.CompareTo(aStats.totalHp);
			});
			break;
		case eUnitParameter.ATK:
		// Both keys order by totalBattlePower.
		case eUnitParameter.ATK_ELEMENT:
			_icon_weapon_list.Sort((a, b) => {
				UIParameterSimulator aStats = new UIParameterSimulator(a.weaponData, null, false);
				UIParameterSimulator bStats = new UIParameterSimulator(b.weaponData, null, false);

				return bStats.totalBattlePower.CompareTo(aStats.totalBattlePower);
			});
			break;
		case eUnitParameter.DEF:
			_icon_weapon_list.Sort((a, b) => {
				UIParameterSimulator aStats = new UIParameterSimulator(a.weaponData, null, false);
				UIParameterSimulator bStats = new UIParameterSimulator(b.weaponData, null, false);

				return bStats.totalDef.CompareTo(aStats.totalDef);
			});
			break;
		case eUnitParameter.HERO_LEVEL:
			_icon_weapon_list.Sort((a, b) => b.unitData.level.CompareTo(a.unitData.level));
			break;
		// Any value not listed above, HERO_NAME and KIZUNA_LEVEL included, sorts by weapon_id
		// descending.
		default:
		case eUnitParameter.ID:
			_icon_weapon_list.Sort((a,b) => b.weaponData.weapon_id.CompareTo(a.weaponData.weapon_id));
			break;
		}
		return _icon_weapon_list;
	}

	/// <summary>
	/// Always returns a new, stably sorted list and leaves the input order alone. HERO_LEVEL breaks
	/// ties by ascending id, KIZUNA_LEVEL orders by unit_id descending, and unlisted keys use
	/// ascending unit_id.
	/// </summary>
	public static List<IconUnit> SortUnitData(List<IconUnit> _icon_unit_list, eUnitParameter _param)
	{
		switch (_param) {
		case eUnitParameter.GET:
			return _icon_unit_list.OrderBy(data => data.unitData.id).ToList();
		case eUnitParameter.HERO_LEVEL:
			return _icon_unit_list.OrderByDescending(data => data.unitData.level).ThenBy(data => data.unitData.id).ToList();
		case eUnitParameter.HERO_NAME:
			return _icon_unit_list.OrderBy(data => data.unitData.name).ToList();
		case eUnitParameter.KIZUNA_LEVEL:
			return _icon_unit_list.OrderByDescending(data => data.unitData.unit_id).ToList();

		default:
			return _icon_unit_list.OrderBy(data => data.unitData.unit_id).ToList();
		}
	}

	/// <summary>
	/// Returns a new list. COUNT, RARITY and SALE_PRICE put the highest first and break ties by
	/// item_type and then item_id, so equal values keep a fixed order; ITEM_WEAPON_TYPE uses
	/// weapon_type alone.
	/// </summary>
	public static List<IconItem> SortItem(List<IconItem> _icon_item_list, eItemParameter _param)
	{
		switch (_param) {
		case eItemParameter.COUNT:
			return _icon_item_list.OrderByDescending(data => data.itemData.count).ThenBy(data => data.itemData.item_type).ThenBy(data => data.itemData.item_id).ToList();
		case eItemParameter.ITEM_TYPE:
			return _icon_item_list.OrderBy(data => data.itemData.item_type).ThenBy(data => data.itemData.item_id).ToList();
		case eItemParameter.ITEM_WEAPON_TYPE:
			return _icon_item_list.OrderBy(data => data.itemData.weapon_type).ToList();
		case eItemParameter.RARITY:
			return _icon_item_list.OrderByDescending(data => data.itemData.rarity).ThenBy(data => data.itemData.item_type).ThenBy(data => data.itemData.item_id).ToList();
		case eItemParameter.SALE_PRICE:
			return _icon_item_list.OrderByDescending(data => data.itemData.sale_price).ThenBy(data => data.itemData.item_type).ThenBy(data => data.itemData.item_id).ToList();
		default:
			return _icon_item_list.OrderBy(data => data.itemData.item_id).ToList();
		}
	}

	public static List<IconWeapon> Narrow(List<IconWeapon> _icon_list, eWeaponElement _weapon_elem)
	{
		// Each set class bit becomes its code 1-5 and each set element bit its code 1-6, with -1
		// for unset bits. Example: WEAPON_ATTACKER | ELEM_FIRE gives [-1,2,-1,-1,-1] and
		// [-1,2,-1,-1,-1,-1], so only job_type 2 with atk_element_type 2 stays active.
		List<int> aWeaponJob = new List<int> {
			((int)_weapon_elem&(int)eWeaponElement.WEAPON_ARIAL	)	> 0 ? 1	: -1,
			((int)_weapon_elem&(int)eWeaponElement.WEAPON_ATTACKER)	> 0 ? 2	: -1,
			((int)_weapon_elem&(int)eWeaponElement.WEAPON_DEFENDER) > 0 ? 3	: -1,
			((int)_weapon_elem&(int)eWeaponElement.WEAPON_CASTER)	> 0 ? 4	: -1,
			((int)_weapon_elem&(int)eWeaponElement.WEAPON_SHOOTER)	> 0 ? 5	: -1,
		};
		List<int> aWeaponElem = new List<int>{
			((int)_weapon_elem&(int)eWeaponElement.ELEM_NON	)	> 0 ? 1	: -1,
			((int)_weapon_elem&(int)eWeaponElement.ELEM_FIRE)	> 0 ? 2	: -1,
			((int)_weapon_elem&(int)eWeaponElement.ELEM_WATER)	> 0 ? 3	: -1,
			((int)_weapon_elem&(int)eWeaponElement.ELEM_WOOD)	> 0 ? 4	: -1,
			((int)_weapon_elem&(int)eWeaponElement.ELEM_LIGHT)	> 0 ? 5	: -1,
			((int)_weapon_elem&(int)eWeaponElement.ELEM_DARK) 	> 0 ? 6	: -1,
		};

		// Every icon is visited and stays in the list; non-matching ones are only deactivated, and
		// the NEW animation restarts on hidden ones too.
		foreach(var icon in _icon_list) {
			bool is_active = (aWeaponJob.Contains(icon.weaponData.job_type) && aWeaponElem.Contains(icon.weaponData.atk_element_type));
			icon.gameObject.SetActive(is_active);
			
			// NEWアイコンのアニメーションを再スタート
			icon.ReStartNewIconAnim();
		}
		
		return _icon_list;
	}

	/// <summary>
	/// Uses the same masks as the weapon overload, but a unit is shown when any entry in hasWeapons
	/// matches both lists, and a unit with no weapons is hidden. No NEW animation restart happens
	/// here.
	/// </summary>
	public static List<IconUnit> Narrow(List<IconUnit> _icon_list, eWeaponElement _weapon_elem)
	{
		List<int> aWeaponJob = new List<int> {
			((int)_weapon_elem&(int)eWeaponElement.WEAPON_ARIAL	)	> 0 ? 1	: -1,
			((int)_weapon_elem&(int)eWeaponElement.WEAPON_ATTACKER)	> 0 ? 2	: -1,
			((int)_weapon_elem&(int)eWeaponElement.WEAPON_DEFENDER) > 0 ? 3	: -1,
			((int)_weapon_elem&(int)eWeaponElement.WEAPON_CASTER)	> 0 ? 4	: -1,
			((int)_weapon_elem&(int)eWeaponElement.WEAPON_SHOOTER)	> 0 ? 5	: -1,
		};
		List<int> aWeaponElem = new List<int>{
			((int)_weapon_elem&(int)eWeaponElement.ELEM_NON	)	> 0 ? 1	: -1,
			((int)_weapon_elem&(int)eWeaponElement.ELEM_FIRE)	> 0 ? 2	: -1,
			((int)_weapon_elem&(int)eWeaponElement.ELEM_WATER)	> 0 ? 3	: -1,
			((int)_weapon_elem&(int)eWeaponElement.ELEM_WOOD)	> 0 ? 4	: -1,
			((int)_weapon_elem&(int)eWeaponElement.ELEM_LIGHT)	> 0 ? 5	: -1,
			((int)_weapon_elem&(int)eWeaponElement.ELEM_DARK) 	> 0 ? 6	: -1,
		};

		foreach (var icon in _icon_list) {
			bool is_active = false;
			foreach (var weaponParam in icon.unitData.hasWeapons)
			{
				if ((aWeaponJob.Contains(weaponParam.job_type) && aWeaponElem.Contains(weaponParam.atk_element_type)))
				{
					// One match is enough, so the scan stops.
					is_active = true;
					break;
				}
			}
			icon.gameObject.SetActive(is_active);
		}

		return _icon_list;
	}
}
