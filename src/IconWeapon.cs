/*
 * Builds and keeps up to date a weapon icon in the UI. Create loads the frame prefab from an asset
 * bundle, registers the icon in a static list and hooks its button events; SetData then stores the
 * weapon and owning unit, looks up the child objects and calls Refresh. Refresh sets the icon
 * image, element and weapon-type sprites and rarity stars, then DataUpdate fills the level, HP,
 * attack, defence and cost labels from a parameter simulation. SetView shows at most one info
 * block, the deck, cursor, class-up and new markers are toggled separately, and RefreshDraw
 * redraws every live registered icon.
 */
using System.Collections.Generic;
using GameClass;
using UnityEngine;

public class IconWeapon : IconBase
{
	/// <summary>
	/// Default GameObject name that Create passes on to IconBase.Create.
	/// </summary>
	public const string ICON_OBJECT_NAME = "WeaponIcon";

	/// <summary>
	/// Shared by all instances; Create adds to it and RefreshDraw prunes destroyed icons from it,
	/// so icons are never removed from it by hand.
	/// </summary>
	private static List<IconWeapon> m_icon_weapon_list = new List<IconWeapon>();
	/// <summary>
	/// Root for the info children (Rarity, Level, Atk and so on), kept apart from this.transform,
	/// which holds the frame children.
	/// </summary>
	[SerializeField]
	private GameObject m_icon_info;

	private UserUnit m_unit_data;
	private WeaponParams m_weapon_data;

	private IconObjects m_icon_objects;
	private UnitInfoObjectController.RarityStar m_rarity;

	/// <summary>
	/// When set, OnDestroy releases this weapon's icon bundle entry and asks for a garbage
	/// collection.
	/// </summary>
	private bool m_auto_dispose;
	/// <summary>
	/// Null means no override; kept across Refresh calls so a later Refresh still loads the image
	/// variant chosen through SetRedStar.
	/// </summary>
	private bool? m_is_red_star;

	/// <summary>
	/// Stored as the inverse of the enable flag; see SetClassUpIconEnable.
	/// </summary>
	private bool m_hide_classup_icon;

	private EventDelegate m_common_event;

	public UserUnit unitData
	{
		get{ return m_unit_data; }
	}

	public WeaponParams weaponData
	{
		get{ return m_weapon_data; }
	}

	public bool autoDispose
	{
		set{ m_auto_dispose = value; }
	}

	void OnDestroy()
	{
		if(m_auto_dispose)
		{
			// Passes null for the red-star argument, so the default variant's path and name are
			// released whatever m_is_red_star holds.
			ResourceABLoadList.UnloadObject(m_weapon_data.iconABPath(null), m_weapon_data.iconABName(null));
			GlobalObject.RequestGC();
		}
	}

	/// <summary>
	/// Rebuilds the child lookup on every call; with no unit given, the weapon's own unitData is
	/// used. A null weapon leaves all previous state in place.
	/// </summary>
	public void SetData(WeaponParams _weapon_data, UserUnit _unit_data = null)
	{
		if(_weapon_data != null)
		{
			m_icon_objects = new IconObjects(this.transform, m_icon_info.transform);
			m_unit_data = _unit_data != null ? _unit_data : _weapon_data.unitData;
			m_weapon_data = _weapon_data;
			if(m_weapon_data == null)
			{
				Debug.Log("Unit Data:" + _unit_data + "    Weapon Data:" + _weapon_data);
			}
			Refresh();
		}
	}

	public void SetData(FriendData _friend_data)
	{
		// Both the leader weapon id and the leader unit id must be above zero; otherwise the icon
		// keeps whatever it showed before.
		if (0 < _friend_data.leader_weapon.id && 0 < _friend_data.leader_unit.id)
		{
			SetData(_friend_data.leader_weapon, _friend_data.leader_unit);
		}
	}

    public void Refresh()
    {
        if (m_weapon_data != null)
        {
            // The image is set before the lookup check, so it updates even when the early return
            // below is taken.
            SetIcon(m_weapon_data.iconABPath(m_is_red_star), m_weapon_data.iconABName(m_is_red_star), string.Empty);
            if (m_icon_objects == null)
            {
                Debug.LogWarning("Refresh()@IconWeapon:m_icon_objectsがNULLってるのに呼ぶな！");
                return;
            }
            if (m_icon_objects.obj_element_type == null)
            {
                Debug.LogWarning("Refresh()@IconWeapon:m_icon_objectsがNULLってるのに呼ぶな！");
            }
            else
            {
                var element = m_icon_objects.obj_element_type.GetComponent<UISprite>();
                element.spriteName = m_weapon_data.elementSpriteName;
                m_icon_objects.obj_element_type.gameObject.SetActive(true);
            }

            if (m_icon_objects.obj_element_type_mask == null)
            {
                Debug.LogWarning("Refresh()@IconWeapon:m_icon_objectsがNULLってるのに呼ぶな！");
            }
            else
            {
                var element = m_icon_objects.obj_element_type_mask.GetComponent<UISprite>();
                element.spriteName = m_weapon_data.elementSpriteName;
                m_icon_objects.obj_element_type.gameObject.SetActive(true);
            }
            if (m_icon_objects.obj_weapon_type == null)
            {
                Debug.LogWarning("Refresh()@IconWeapon:m_icon_objectsがNULLってるのに呼ぶな！");
            }
            else
            {
                var element = m_icon_objects.obj_weapon_type.GetComponent<UISprite>();
                element.spriteName = m_weapon_data.weaponTypeGroupSpriteName;
                m_icon_objects.obj_weapon_type.gameObject.SetActive(true);
            }
            // The star helper is kept in m_rarity so SetRedStar can reuse it; the background
            // helper is only needed here.
            m_rarity = new UnitInfoObjectController.RarityStar(m_icon_objects.obj_info_rarity);
            UnitInfoObjectController.RarityBackground rarity_back = new UnitInfoObjectController.RarityBackground(m_icon_objects.obj_info_rarity_background);

            // The stars use the weapon's own red_star value, not the m_is_red_star override.
            m_rarity.SetActive_Rarity(m_weapon_data.totalRarity, m_weapon_data.red_star);
            rarity_back.SetActive_Rarity(m_weapon_data.totalRarity);
            DataUpdate();
        }
    }

	/// <summary>
	/// Changes only the image and the stars, leaving the sprites and labels alone; m_rarity must
	/// already exist from Refresh. Passing null returns to the default variant.
	/// </summary>
	public void SetRedStar(bool? _flag = null)
	{
		m_is_red_star = _flag;
		if(m_weapon_data != null)
		{
			SetIcon(m_weapon_data.iconABPath(_flag), m_weapon_data.iconABName(_flag), string.Empty);
			m_rarity.SetActive_Rarity(m_weapon_data.totalRarity, _flag);
		}
	}

	public void DataUpdate()
	{
        if (m_weapon_data != null)
        {
            m_icon_objects.label_level.text = m_weapon_data.level.ToString();

            // Totals are computed from the weapon and its unit together, so a different unit can
            // give different HP, attack and defence figures for the same weapon.
            UIParameterSimulator param = new UIParameterSimulator(m_weapon_data, m_unit_data, false);
            m_icon_objects.label_hp.text = OKUtility.ChangeParamToViewString(param.totalHp);
            m_icon_objects.label_atk.text = OKUtility.ChangeParamToViewString(param.totalBattlePower);
            m_icon_objects.label_def.text = OKUtility.ChangeParamToViewString(param.totalDef);
            m_icon_objects.label_cost.text = param.totalAnimaCost.ToString();
            // This label shows the unit's level, not the weapon's.
            m_icon_objects.label_base_level.text = m_unit_data.level.ToString();
        }
	}

	/// <summary>
	/// Works like a single choice: the block matching _weapon_param is shown and every other block
	/// that was found is hidden. For example, RARITY shows Rarity and hides Level, Hp, Atk, Def,
	/// Cost and BaseLevel; null hides them all.
	/// </summary>
	public void SetView(UnitItemReduction.eUnitParameter? _weapon_param = null)
	{

		if(m_icon_objects.obj_info_rarity != null)
		{
			if (_weapon_param != null && _weapon_param == UnitItemReduction.eUnitParameter.RARITY)
			{
				m_icon_objects.obj_info_rarity.gameObject.SetActive(true);
			}
			else
			{
				m_icon_objects.obj_info_rarity.gameObject.SetActive(false);
			}
		}

		if(m_icon_objects.obj_info_level != null)
		{
			if (_weapon_param != null && _weapon_param == UnitItemReduction.eUnitParameter.WEAPON_LEVEL)
			{
				m_icon_objects.obj_info_level.gameObject.SetActive(true);
			}
			else
			{
				m_icon_objects.obj_info_level.gameObject.SetActive(false);
			}
		}

		if(m_icon_objects.obj_info_hp != null)
		{
			if (_weapon_param != null && _weapon_param == UnitItemReduction.eUnitParameter.HP)
			{
				m_icon_objects.obj_info_hp.gameObject.SetActive(true);
			}
			else
			{
				m_icon_objects.obj_info_hp.gameObject.SetActive(false);
			}
		}

		if(m_icon_objects.obj_info_atk != null)
		{
			if (_weapon_param != null && _weapon_param == UnitItemReduction.eUnitParameter.ATK)
			{
				m_icon_objects.obj_info_atk.gameObject.SetActive(true);
			}
			else
			{
				m_icon_objects.obj_info_atk.gameObject.SetActive(false);
			}
		}

		if(m_icon_objects.obj_info_def != null)
		{
			if (_weapon_param != null && _weapon_param == UnitItemReduction.eUnitParameter.DEF)
			{
				m_icon_objects.obj_info_def.gameObject.SetActive(true);
			}
			else
			{
				m_icon_objects.obj_info_def.gameObject.SetActive(false);
			}
		}

		if(m_icon_objects.obj_info_cost != null)
		{
			if (_weapon_param != null && _weapon_param == UnitItemReduction.eUnitParameter.COST)
			{
				m_icon_objects.obj_info_cost.gameObject.SetActive(true);
			}
			else
			{
				m_icon_objects.obj_info_cost.gameObject.SetActive(false);
			}
		}

		if(m_icon_objects.obj_info_base_level != null)
		{
			if (_weapon_param != null && _weapon_param == UnitItemReduction.eUnitParameter.HERO_LEVEL)
			{
				m_icon_objects.obj_info_base_level.gameObject.SetActive(true);
			}
			else
			{
				m_icon_objects.obj_info_base_level.gameObject.SetActive(false);
			}
		}
	}

	public void SetDeckInfo()
	{
        if(m_weapon_data != null)
        {
            // Goes through SetActive_SetDeck, so the other two frame markers are hidden as well.
            SetActive_SetDeck(IsUsedInDeck());
        }
	}

	/// <summary>
	/// Collects every cached user weapon with a non-zero id that shares this weapon's unit_id, then
	/// reports true if any of them is in the selected deck. Example: weapons 5 and 9 both have
	/// unit_id 3 and the deck holds 9, so the icon for weapon 5 also returns true.
	/// </summary>
	private bool IsUsedInDeck()
	{
		WeaponParams[] weapons = System.Array.FindAll(ServerCache.cacheGameData.userWeapons, x => x.id != 0 && x.unit_id == m_weapon_data.unit_id);
		if (weapons == null)
		{
			return false;
		}
		for(int i = 0; i < weapons.Length; i++)
		{
			if (ServerCache.deckManager.selectDeckData.IsWeaponExists(weapons[i].id))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Hidden whenever the weapon counts as used in the deck; otherwise shown only while the weapon
	/// is unchecked and _flag is true. CommonEvent passes false to hide it.
	/// </summary>
	public void SetNewIcon(bool _flag = true)
	{
		if(m_icon_objects.obj_info_new_icon != null)
		{
			if (IsUsedInDeck())
			{
				m_icon_objects.obj_info_new_icon.SetActive(false);
			}
			else
			{
				m_icon_objects.obj_info_new_icon.SetActive(!m_weapon_data.is_checked && _flag);
			}
		}
	}

	/// <summary>
	/// The stored flag is the inverse of _enable, so unequal values mean nothing to do.
	/// </summary>
	public void SetClassUpIconEnable(bool _enable)
	{
		// Example: with the flag false (icon not hidden), calling with true returns here at once,
		// while calling with false sets the flag to true and hides the icon.
		if(m_hide_classup_icon != _enable)
		{
			return;
		}

		m_hide_classup_icon = !_enable;
		SetClassUpIcon();
	}

	public void SetClassUpIcon()
	{
		if(m_weapon_data != null)
		{
			// Shown only when material for a level-up exists and the icon has not been hidden
			// through SetClassUpIconEnable.
			SetActive_ClassUp(m_weapon_data.canLevelUpExistMaterial && !m_hide_classup_icon);
		}
	}

	/// <summary>
	/// The three frame markers exclude one another: each setter first hides all three through
	/// HideFrameIcon and then shows its own, so passing false leaves all three hidden.
	/// </summary>
	public void SetActive_SetDeck(bool _flag)
	{
		m_icon_objects.HideFrameIcon();
		// Unity's object test skips a marker that has no matching child.
		if (m_icon_objects.obj_set_deck)
		{
			m_icon_objects.obj_set_deck.gameObject.SetActive(_flag);
		}
	}

	public void SetActive_SetDeckSelect(bool _flag)
	{
		m_icon_objects.HideFrameIcon();
		if (m_icon_objects.obj_set_deck_select)
		{
			m_icon_objects.obj_set_deck_select.gameObject.SetActive(_flag);
		}
	}

	public void SetActive_SelectCursor(bool _flag)
	{
		m_icon_objects.HideFrameIcon();
		if (m_icon_objects.obj_select_cursor)
		{
			m_icon_objects.obj_select_cursor.gameObject.SetActive(_flag);
		}
	}

	public void SetActive_ClassUp(bool _flag)
	{
		if (m_icon_objects.obj_class_up)
		{
			m_icon_objects.obj_class_up.gameObject.SetActive(_flag);
		}
	}

	/// <summary>
	/// Resolves the child objects by name once per SetData. Any child that is missing stays null,
	/// and the callers test for that before using it.
	/// </summary>
	private class IconObjects
	{
		private const string PATH_ELEMENT_TYPE = "ElementType";
		/// <summary>
		/// The slash makes FindChild look for the ElementType object nested under Mask.
		/// </summary>
		private const string PATH_ELEMENT_TYPE_MASK = "Mask/ElementType";
		private const string PATH_WEAPON_TYPE = "Type";

		private const string PATH_SET_DECK = "SetDeck";
		private const string PATH_SET_DECK_SELECT = "SetDeck_Select";
		private const string PATH_SELECT_CURSOR = "SelectCursor";
		private const string PATH_CLASS_UP = "ClassUpIcon";
		private const string PATH_INFO_RARITY = "Rarity";
		private const string PATH_INFO_RARITY_BACKGROUND = "RarityBack";
		private const string PATH_INFO_LEVEL = "Level";
		private const string PATH_INFO_ATK = "Atk";
		private const string PATH_INFO_DEF = "Def";
		private const string PATH_INFO_HP = "Hp";
		private const string PATH_INFO_COST = "Cost";
		private const string PATH_INFO_BASE_LEVEL = "BaseLevel";
		private const string PATH_INFO_NEW_ICON = "IconNew";

		private const string LABEL_PATH_LEVEL = "Lbl1_Level";
		private const string LABEL_PATH_ATK = "Lbl1_Atk";
		private const string LABEL_PATH_DEF = "Lbl1_Def";
		private const string LABEL_PATH_HP = "Lbl1_Hp";
		private const string LABEL_PATH_COST = "Lbl1_Cost";

		public Transform obj_element_type;
		public Transform obj_element_type_mask;
		public Transform obj_weapon_type;

		public Transform obj_set_deck;
		public Transform obj_set_deck_select;
		public Transform obj_select_cursor;
		public Transform obj_class_up;
		public Transform obj_info_rarity;
		public Transform obj_info_rarity_background;
		public Transform obj_info_level;
		public Transform obj_info_atk;
		public Transform obj_info_def;
		public Transform obj_info_hp;
		public Transform obj_info_cost;
		public Transform obj_info_base_level;
		public GameObject obj_info_new_icon;
		public Animator animator_new_icon;

		public UILabel label_level;
		public UILabel label_atk;
		public UILabel label_def;
		public UILabel label_hp;
		public UILabel label_cost;
		public UILabel label_base_level;

		/// <summary>
		/// Frame children are looked up under _parent and info children under _info.
		/// </summary>
		public IconObjects(Transform _parent, Transform _info)
		{
			this.obj_element_type = _parent.FindChild(PATH_ELEMENT_TYPE);
			this.obj_element_type_mask = _parent.FindChild(PATH_ELEMENT_TYPE_MASK);
			this.obj_weapon_type = _parent.FindChild(PATH_WEAPON_TYPE);
			this.obj_set_deck = _parent.FindChild(PATH_SET_DECK);            
			this.obj_set_deck_select = _parent.FindChild(PATH_SET_DECK_SELECT);
			this.obj_select_cursor = _parent.FindChild(PATH_SELECT_CURSOR);
			this.obj_class_up = _parent.FindChild(PATH_CLASS_UP);
			InfoSetting(_info);
		}

		private void InfoSetting(Transform _info)
		{
			this.obj_info_rarity = _info.FindChild(PATH_INFO_RARITY);
			this.obj_info_rarity_background = _info.FindChild(PATH_INFO_RARITY_BACKGROUND);
			this.obj_info_level = _info.FindChild(PATH_INFO_LEVEL);
			this.obj_info_atk = _info.FindChild(PATH_INFO_ATK);
			this.obj_info_def = _info.FindChild(PATH_INFO_DEF);
			this.obj_info_hp = _info.FindChild(PATH_INFO_HP);
			this.obj_info_cost = _info.FindChild(PATH_INFO_COST);
			this.obj_info_base_level = _info.FindChild(PATH_INFO_BASE_LEVEL);

			// Kept as a GameObject for toggling, with the Animator taken from its children so
			// ReStartNewIconAnim can replay it.
			var icon_new = _info.FindChild(PATH_INFO_NEW_ICON);
			if(icon_new != null)
			{
				this.obj_info_new_icon = icon_new.transform.gameObject;
				this.animator_new_icon = icon_new.transform.GetComponentInChildren<Animator>();
			}

			// Each label is looked up under its own info block, and only when that block was
			// found.
			this.label_level = this.obj_info_level ? this.obj_info_level.FindChild(LABEL_PATH_LEVEL).GetComponent<UILabel>() : null;
			this.label_atk = this.obj_info_atk ? this.obj_info_atk.FindChild(LABEL_PATH_ATK).GetComponent<UILabel>() : null;
			this.label_def = this.obj_info_def ? this.obj_info_def.FindChild(LABEL_PATH_DEF).GetComponent<UILabel>() : null;
			this.label_hp = this.obj_info_hp ? this.obj_info_hp.FindChild(LABEL_PATH_HP).GetComponent<UILabel>() : null;
			this.label_cost = this.obj_info_cost ? this.obj_info_cost.FindChild(LABEL_PATH_COST).GetComponent<UILabel>() : null;
			// The base-level block uses the same "Lbl1_Level" label name as the level block.
			this.label_base_level = this.obj_info_base_level ? this.obj_info_base_level.FindChild(LABEL_PATH_LEVEL).GetComponent<UILabel>() : null;
		}

		public void HideFrameIcon()
		{
			if(this.obj_set_deck)
			{
				this.obj_set_deck.gameObject.SetActive(false);
			}
			if (this.obj_set_deck_select)
			{
				this.obj_set_deck_select.gameObject.SetActive(false);
			}
            if(this.obj_select_cursor)
            {
                this.obj_select_cursor.gameObject.SetActive(false);
            }
		}
	}

	private void SetCommonEvent()
	{
		// Tap and long press both lead to CommonEvent.
		SetButtonExpansionEvent(new EventDelegate(CommonEvent));
		SetButtonLongExpansionEvent(new EventDelegate(CommonEvent));
	}

	private void CommonEvent()
	{
		// Hides the marker locally first. The server request is sent only while the weapon is
		// unchecked and ServerCache.GetHasWeapon returns an entry for it, and is_checked is set at
		// once so later taps skip the request.
		SetNewIcon(false);
		if(!this.weaponData.is_checked && ServerCache.GetHasWeapon(this.weaponData.id)!=null) {
			ServerManager.WeaponNewChecked.Request(this.weaponData.weapon_id, ServerManager.WeaponNewChecked.eTarget.GENERAL);
			this.weaponData.is_checked = true;
		}
	}

	public void ReStartNewIconAnim()
	{
		// Restarts the state at layer 0 from normalized time 0, and only when the animator is
		// active in the hierarchy.
		if(m_icon_objects.animator_new_icon != null && m_icon_objects.animator_new_icon.gameObject.activeInHierarchy)
			m_icon_objects.animator_new_icon.Play("NewIcon", 0, 0.0f);
	}

	public static void LoadFrame()
	{
		// Preloads the same prefab that Create loads; UnloadFrame releases it.
		ResourceABLoadList.GetLoadObject<GameObject>(OKUtility.PATH_ASSET_WEAPON_ICON_PATH, OKUtility.PATH_ASSET_WEAPON_ICON_OBJECT);
	}

	public static void UnloadFrame()
	{
		ResourceABLoadList.UnloadObject(OKUtility.PATH_ASSET_WEAPON_ICON_PATH, OKUtility.PATH_ASSET_WEAPON_ICON_OBJECT);
	}

	public static IconWeapon Create(Transform _parent, string _name = ICON_OBJECT_NAME, Vector3? _position = null)
	{
		GameObject prefab = ResourceABLoadList.GetLoadObject<GameObject>(OKUtility.PATH_ASSET_WEAPON_ICON_PATH, OKUtility.PATH_ASSET_WEAPON_ICON_OBJECT);

		var icon = IconBase.Create<IconWeapon>(prefab, _parent, _name, _position);
		// Registration is what lets RefreshDraw reach this icon later.
		m_icon_weapon_list.Add(icon);
		icon.SetCommonEvent();
		return icon;
	}

	public static void RefreshDraw()
	{
		// Destroyed icons compare equal to null in Unity, so they are dropped here before Refresh
		// runs on the rest.
		m_icon_weapon_list.RemoveAll((IconWeapon icon) => {
			return icon == null;
		});
		foreach(var icon in m_icon_weapon_list)
		{
			icon.Refresh();
		}
	}
}
