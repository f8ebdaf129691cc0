/*
 * Confirms a weapon class up before it is sent to the server. Load picks the weapon, preferring
 * the manager's selection, groups the panels for switching, builds the battle unit with its
 * rarity, element and weapon icons cleared, and then either fetches weapon quest data by coroutine
 * or calls Initialize directly. Initialize looks up the next level's requirements, draws
 * parameters and materials, and sets m_finished_init, which IsFinishLoad reports. OnPressDone
 * chooses between a tutorial request, an error window explaining why the class up cannot proceed,
 * a compensation popup followed by the request, or a direct request. m_is_request guards against
 * sending twice, a successful reply closes the popup, and closing releases the loaded resources.
 */
using System;
using System.Linq;
using GameClass;
using UnityEngine;

/// <summary>
/// 武器進化
/// </summary>
public class PopupHeroClassUpConfirmation : PopupController
{
	/// <summary>
	/// Colour applied to the required coin label when the user's money is below the required coin.
	/// </summary>
	[SerializeField]
	Color m_coin_shortage_color = Color.white;

	/// <summary> 確認文言 </summary>
	[SerializeField]
	Transform m_title_obj;

	/// <summary> 進化素材 </summary>
	[SerializeField]
	Transform m_require_materials_obj;

	/// <summary> ユニット </summary>
	[SerializeField]
	Transform m_unit_name_obj;

	/// <summary> ユニット表示の親 </summary>
	[SerializeField]
	Transform m_battle_unit_obj;

	/// <summary> 変化前のパラメータ </summary>
	[SerializeField]
	Transform m_before_param_obj;

	/// <summary> 変化後のパラメーター </summary>
	[SerializeField]
	Transform m_after_param_obj;

	/// <summary> 得意技 </summary>
	[SerializeField]
	Transform m_special_motion_obj;

	/// <summary> 装備スキル </summary>
	[SerializeField]
	Transform m_leader_skill_obj;

	/// <summary> Doneボタンのコライダー </summary>
	[SerializeField]
	BoxCollider m_done_button;

	/// <summary> クエストへ飛ぶボタン </summary>
	[SerializeField]
	BoxCollider m_weapon_quest_button;

	/// <summary> UI上のレベルが限界 </summary>
	[SerializeField]
	GameObject m_level_over;

	/// <summary> コインだけの装飾 </summary>
	[SerializeField]
	GameObject m_only_coin_object;

	/// <summary> オプションスキル Transform なし、あり、あり、あり、の順 </summary>
	[SerializeField]
	Transform[] m_ability_option_transforms;

	UIBattleUnit m_battle_unit;

	UIChangeController m_change_info;
	UIRequireMaterials m_ui_require_materials;
	readonly UIOptionIcons m_ui_option_icons = new UIOptionIcons();
	/// <summary>
	/// Level table entry for level + 1; when it is null, no materials are drawn and the coin label
	/// shows "-".
	/// </summary>
	WeaponLevelTable.Level m_require_material;
	/// <summary>
	/// Assigned only when m_require_material is found; otherwise it keeps its default value, and
	/// OnPressDone branches on it.
	/// </summary>
	WeaponLevelTable.eReinforceState m_reinforce_state;

	UILabel m_require_coin;

	WeaponParams m_select_weapon;

	bool m_isShowSmallitemInfo;
	/// <summary>
	/// While true, Initialize leaves the quest button collider alone and LockQuestButton keeps it
	/// disabled.
	/// </summary>
	bool m_isLockQuestButton;

	/// <summary> 強化リクエストを送れるかどうか </summary>
	bool m_is_request;
	/// <summary>
	/// Set at the end of Initialize, so loading waits for any quest data fetch to complete.
	/// </summary>
	bool m_finished_init;
	/// <summary>
	/// True when next-level materials do not exist and a quest for this weapon requires at least
	/// the current level; OnPressDone then shows the cannot-play-quest message.
	/// </summary>
	bool m_wait_next_update;

    /// <summary>
    ///  データセット
    /// </summary>
    /// <param name="_arg"></param>
    public override void SetData(object _arg)
    {
        base.SetData(_arg);
        m_select_weapon = (WeaponParams)_arg;
    }

	/// <summary>
	/// 武器強化本体をロードさせます。
	/// </summary>
	protected override void Load()
	{
		if(ClassPowerUpManager.instance != null)
		{
			m_select_weapon = ClassPowerUpManager.instance.selectWeaponData;
		}
		IconItem.LoadFrame();

		m_change_info = new UIChangeController();
		// Panels are grouped by display type so OnPressChangeParam can switch among them.
		m_change_info.Set( UIChangeController.eDisplayType.PARAMETER, m_battle_unit_obj );
		m_change_info.Set( UIChangeController.eDisplayType.PARAMETER, m_before_param_obj );
		m_change_info.Set( UIChangeController.eDisplayType.PARAMETER, m_after_param_obj );
		m_change_info.Set( UIChangeController.eDisplayType.SPECIAL_MOTION, m_special_motion_obj );
		m_change_info.Set( UIChangeController.eDisplayType.LEADER_SKILL, m_leader_skill_obj );

		m_battle_unit = new UIBattleUnit (m_battle_unit_obj, m_select_weapon);
		m_battle_unit.Load (true);

		// 星、属性、武器アイコンの表示を消す
		m_battle_unit.SetRarity (0);
		m_battle_unit.SetElementIcon (string.Empty);
		m_battle_unit.SetWeaponIcon (string.Empty);

		// Quest data is fetched only when no cached quest has a weapon_id equal to the weapon's
		// base_id; the callback is named by string, so it must match the Initialize method name.
		if (!ServerCache.cacheGameData.weaponQuestInfo.weaponQuests.Select(_weapon_quest => _weapon_quest.weapon_id).Contains(m_select_weapon.base_id))
		{
			StartCoroutine(ClassPowerUpServerControl.GetWeaponQuest(m_select_weapon, new EventDelegate(this, "Initialize")));
		}
		else
		{
			Initialize ();
		}

		// In the fetch case this runs before Initialize, and IsFinishLoad holds loading until
		// m_finished_init is set.
		base.Load();
	}

	/// <summary>
	/// 必要素材、コストリミット解放条件の現物チェック(クエストが完了済みならサーバと通信せず処理開始)
	/// </summary>
	void Initialize (bool _success_trans = true)
	{
		// A failed fetch starts the same request again with the same callback, with no retry
		// limit.
		if (!_success_trans)
		{
			StartCoroutine(ClassPowerUpServerControl.GetWeaponQuest(m_select_weapon, new EventDelegate(this, "Initialize")));
			return;
		}
		

		// 最高レベルで止まらない場合は必要素材情報を取る
		m_require_material = ServerCache.cacheGameData.weaponLevelTable.FindLevel(m_select_weapon.level + 1);
		if (m_require_material != null)
        {
            m_reinforce_state = m_select_weapon.canLevelUpExistMaterialState;
        }

		// クエストボタンロック中なら押せないようにColliderを切る
		if (!m_isLockQuestButton)
		{
			// The quest button is usable when at least one quest for this weapon is cleared or
			// requires a level below the current one.
			m_weapon_quest_button.enabled = ServerCache.cacheGameData.weaponQuestInfo.FindQuests (m_select_weapon).Where (_item => _item.isCleared || _item.require_level < m_select_weapon.level).Count() > 0; 
		}

		// LV MAXを表示するパーツを出す
		m_level_over.SetActive (!m_select_weapon.canLevelUp);

		// The child path must exist in the prefab; DrawRequireMaterials writes "-" to this label
		// when there is nothing to show.
		m_require_coin = m_require_materials_obj.FindChild ("Coin/Lbl1_Count").GetComponent<UILabel> ();
		DrawParam ();
		DrawRequireMaterials ();

		// クエスト配信情報が有効かどうか
		if (!m_select_weapon.IsNextLevelMaterialExist)
		{
			m_wait_next_update = ServerCache.cacheGameData.weaponQuestInfo.weaponQuests.FirstOrDefault(_quest => (_quest.weapon_id == m_select_weapon.base_id && _quest.require_level >= m_select_weapon.level)) != null;
		}

		// Requests are allowed only after all data is drawn, so Done cannot send before Initialize
		// finishes.
		m_is_request = true;
		m_finished_init = true;
	}

	/// <summary>
	/// 武器強化本体のロードをチェック
	/// </summary>
	protected override bool IsFinishLoad()
	{
		return m_finished_init;
	}
	
	/// <summary>
	/// Releases the frames loaded in Load and the battle unit; OnPopupCloseDone calls this.
	/// </summary>
	void Dispose ()
	{
		IconItem.UnloadFrame();
		m_battle_unit.Unload ();
	}

	/// <summary>
	/// パラメータ表示
	/// </summary>
	void DrawParam ()
	{
		UIUnitName help_name = new UIUnitName (m_unit_name_obj);
		help_name.SetName (m_select_weapon);

		// This simulator stays at the current level and feeds the before panel.
		UIParameterSimulator simulate = new UIParameterSimulator (m_select_weapon);

		UIParameterInfoWeapon param_before = new UIParameterInfoWeapon (m_before_param_obj, m_select_weapon);
		param_before.SetLabel (UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW, null);
		param_before.SetLabel (UIParameterInfoBase.eLabelType.HP_NOW, simulate.weaponHp_costLib);
		param_before.SetLabel (UIParameterInfoBase.eLabelType.ATK_NOW, simulate.weaponAtk_costLib);
		param_before.SetLabel (UIParameterInfoBase.eLabelType.ATK_ELEM_NAME, null);
		param_before.SetLabel (UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, null);
		param_before.SetLabel (UIParameterInfoBase.eLabelType.DEF_NOW, simulate.weaponDef_costLib);
		param_before.SetLabel (UIParameterInfoBase.eLabelType.COST_ETHER_NOW, simulate.totalAnimaCost);
		param_before.SetLabel (UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW, null);
		param_before.SetCostLib ();
		int level_up = m_select_weapon.level;

		UIParameterSimulator simulate_after = new UIParameterSimulator (m_select_weapon);
		// When the weapon cannot level up, the after panel shows the same level and stats as the
		// before panel.
		if (m_select_weapon.canLevelUp)
		{
			level_up = m_select_weapon.level + 1;
			simulate_after.SetWeaponLevel (m_select_weapon.level + 1);
		}
		UIParameterInfoWeapon param_after = new UIParameterInfoWeapon (m_after_param_obj, m_select_weapon);
		param_after.SetLabel (UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW, level_up);
		param_after.SetLabel (UIParameterInfoBase.eLabelType.HP_NOW, simulate_after.weaponHp_costLib);
		param_after.SetLabel (UIParameterInfoBase.eLabelType.ATK_NOW, simulate_after.weaponAtk_costLib);
		param_after.SetLabel (UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, null);
		param_after.SetLabel (UIParameterInfoBase.eLabelType.DEF_NOW, simulate_after.weaponDef_costLib);
		param_after.SetLabel (UIParameterInfoBase.eLabelType.COST_ETHER_NOW, simulate.totalAnimaCost);
		param_after.SetLabel (UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW, m_select_weapon.remainCostLiberationCount);
		param_after.SetActiveAirAttackIcon ();

		UISpecialMotion help_special_motion = new UISpecialMotion (m_special_motion_obj);
		help_special_motion.SetSkill (m_select_weapon);

		UIPassiveAbility ability = new UIPassiveAbility(m_leader_skill_obj, m_select_weapon);
		ability.DrawSkill();

		OptionInfo[] help_options = UIOptionIcons.GetOptionInfosFromServerCache (m_select_weapon.options);
		m_ui_option_icons.LoadIcon (help_options);
		m_ui_option_icons.DrawIcons (help_options, m_ability_option_transforms, m_select_weapon.options);

		var help_messages = m_leader_skill_obj.GetComponentsInChildren<SkillMessage>(true);
		// Each SkillMessage is paired with its index; with four messages and two options, the
		// first two show option text and the last two are hidden.
		foreach (var _message in help_messages.Select((_value, _index) => new {value = _value, index = _index}))
		{
			if(_message.index >= m_select_weapon.options.Length)
			{
				_message.value.gameObject.SetActive(false);
				continue;
			}
			
			_message.value.SetMessage(help_options [_message.index]);
			_message.value.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// 必要素材（アイテム、お金）の表示を行う
	/// </summary>
	void DrawRequireMaterials ()
	{
		// 所持コイン数を更新して表示
		m_title_obj.FindChild ("CoinCount/Lbl1_Count").GetComponent<UILabel> ().text = ServerCache.cacheUserData.money.ToString("#,0");

		// Materials are drawn only when a level up is possible and the table has an entry for the
		// next level.
		if (m_select_weapon.canLevelUp && m_require_material != null)
		{
			bool is_coin_lack = m_require_material.FindRequireCoin (m_select_weapon) > ServerCache.cacheUserData.money;
			// Without a shortage, the label keeps its current colour.
			Color label_color = is_coin_lack ? m_coin_shortage_color : m_require_coin.color;

			m_ui_require_materials = new UIRequireMaterials(m_require_materials_obj);
            var require_items = m_require_material.FindRequireItems(m_select_weapon, true);

            if (!m_select_weapon.canLevelUp)
            {
                m_ui_require_materials.SetRequireCoin("0", label_color);
            }
            else
            {
				m_ui_require_materials.SetRequireCoin(m_require_material.FindRequireCoin(m_select_weapon).ToString("#,0"), label_color);
                m_ui_require_materials.SetRequireItems(require_items);
            }

			if(m_only_coin_object != null)
			{
				// The coin-only decoration is shown when no items are required.
				m_only_coin_object.SetActive(require_items == null || require_items.Length <= 0);
			}

			foreach(var icon in m_ui_require_materials.iconList)
			{
				// Each icon gets a click handler bound by method name, with the user's own entry
				// for that item id as its argument.
				var help_function = new EventDelegate(this, "OpenPopupItemInfo");

                GameClass.ItemInfo.ItemData[] help_data = ServerCache.cacheGameData.itemInfo.userItems;
                if (help_data.Length != 0)
                {
                    help_function.parameters[0].value = help_data.First(x => x.item_id == icon.itemData.item_id);
                    icon.transform.GetComponent<UIButton>().onClick.Add(help_function);
                }
			}

		}
		else
		{
			m_require_coin.text = "-";
		}
	}

	void OpenPopupItemInfo (GameClass.ItemInfo.ItemData _item)
	{
		if (CanNotPress()) return;

		SoundUtil.PlaySE_PositiveButton();
		// The item info view is simple or detailed according to SetShowSmallItemInfo.
		PopupListManager.instance.Open<PopupItemInfo>(_item, null).SetView(m_isShowSmallitemInfo ? PopupItemInfo.eViewType.SIMPLE : PopupItemInfo.eViewType.DETAIL);
	}

	/// <summary>
	/// パラメータを切り替えるボタンが押された
	/// </summary>
	public void OnPressChangeParam ()
	{
		if (CanNotPress())
			return;

		SoundUtil.PlaySE_PositiveButton ();
		m_change_info.ChangeInfo ();
	}

	/// <summary>
	/// 強化を決定するボタンが押された
	/// </summary>
	public void OnPressDone ()
	{
		if (CanNotPress())
			return;

		SoundUtil.PlaySE_PositiveButton ();

		// チュートリアル途中なら素材不足などをチェックしない強化リクエスト
		if (UITutorialManager.IsPlaying ())
		{
			ServerRequestTutorialReinforce();
			return;
		}
		
		// The error text is taken from the first matching reason: awaiting a quest, level limit
		// (max class when this is the weapon's highest-rarity form, otherwise max level), missing
		// items that cannot be compensated, an uncleared quest, then coin shortage. If none
		// matches, the comment keeps the title text.
		if (m_reinforce_state == WeaponLevelTable.eReinforceState.NONE)
		{
			var help_param = new PopupCommonWindow.CommonWindowParam (PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty);
			var help_is_coinlack = m_require_material != null ? m_require_material.FindRequireCoin (m_select_weapon) > ServerCache.cacheUserData.money : false;

			help_param.title = StaticTextLoader.GetCommonTextByKey ("ClassUpError_Title");
			help_param.comment = StaticTextLoader.GetCommonTextByKey ("ClassUpError_Title");

			if (m_wait_next_update)
			{
				help_param.comment = StaticTextLoader.GetCommonTextByKey ("EvolutionError_CannotPlayQuest");
			}
			else if (!m_select_weapon.canLevelUp)
			{
				if (m_select_weapon == m_select_weapon.highRarityWeapon_inAllWeapon)
                {
                    help_param.comment = StaticTextLoader.GetCommonTextByKey("ClassUpError_MaxClassUp");
                }
                else
                {
                    help_param.comment = StaticTextLoader.GetCommonTextByKey("ClassUpError_MaxLevel");
                }
			}
            else if (CannotCompensateItems(m_select_weapon))
			{
				help_param.comment = StaticTextLoader.GetCommonTextByKey ("ClassUpError_NotEnoughItems");
			}
			else if (!WeaponQuestCleared(m_select_weapon))
			{
				help_param.comment = StaticTextLoader.GetCommonTextByKey ("ClassUpError_NotClearedQuest");
			}
			else if (help_is_coinlack)
			{
				help_param.comment = StaticTextLoader.GetCommonTextByKey ("ClassUpError_CoinShortage");
			}

			PopupListManager.instance.Open<PopupCommonWindow>(help_param, null);

			return;
		}
		else	// 補填演出を行った上でリクエスト
		if (m_reinforce_state == WeaponLevelTable.eReinforceState.COMPENSATE)
		{
			PopupOverItem_Orb help_popup = PopupListManager.instance.Open<PopupOverItem_Orb> (null, new EventDelegate (() => {
				ServerRequestReinforce ();
			}));

			help_popup.Init (m_select_weapon, m_require_material);
			
			return;
		}
		
		// Every other reinforce state sends the request directly.
		ServerRequestReinforce();
	}

    /// <summary>
    /// 補完用アイテム以外のアイテムが１つでも選ばれているか
    /// </summary>
    /// <param name="_weapon"></param>
    /// <returns></returns>
    bool CannotCompensateItems(WeaponParams _weapon)
    {
        if (m_require_material == null) return false;

        // Collects the required items whose count exceeds the owned count; one such item that
        // cannot be compensated is enough to return true. For example, needing 3 of an item while
        // owning 1 returns true when that item is not compensable.
        var help_required_items = m_require_material.FindRequireItems(_weapon, true);
        var help_disable_require_items = help_required_items.Where(item => item.count > ServerCache.cacheGameData.itemInfo.CountItem(item.id)).Select(num => num.id).ToArray();
        if (help_disable_require_items == null) return false;

        foreach (var disable_item_id in help_disable_require_items)
        {
            if (!m_require_material.IsCompensateItem(disable_item_id)) return true;
        }

        return false;
    }

    /// <summary>
    /// クエストをクリアしていない場合
    /// </summary>
    /// <param name="_weapon"></param>
    /// <returns></returns>
    bool WeaponQuestCleared(WeaponParams _weapon)
    {
        // A weapon with no quest counts as cleared; otherwise the quest must be flagged CLEAR or
        // COMPLETE.
        if (ServerCache.cacheGameData.weaponQuestInfo.FindQuest(_weapon) == null) return true;

        if (ServerCache.cacheGameData.weaponQuestInfo.FindQuest(_weapon).is_cleared == GameClass.QuestBase.eClearFlags.CLEAR || ServerCache.cacheGameData.weaponQuestInfo.FindQuest(_weapon).is_cleared == GameClass.QuestBase.eClearFlags.COMPLETE)
        {
            return true;
        }
        return false;
    }

	/// <summary>
	/// 武器強化リクエストサーバー処理
	/// </summary>
	public void ServerRequestReinforce()
	{
		// アイテムの使用審査と通信の間で使用アイテムを減らした場合のリトライを防止する
		if (!m_is_request)return;
		m_is_request = false;

		// The reply arrives in RequestFinishEvent, named by string.
		StartCoroutine(ClassPowerUpServerControl.Reinforce(m_select_weapon, new EventDelegate(this, "RequestFinishEvent")));
	}
	/// <summary>
	/// チュートリアル用の武器強化リクエストサーバー処理
	/// </summary>
	public void ServerRequestTutorialReinforce ()
	{
		if (!m_is_request)return;
		m_is_request = false;

		// The reply arrives in RequestTutorialFinishEvent, named by string.
		StartCoroutine(ClassPowerUpServerControl.TutorialReinforce(m_select_weapon, new EventDelegate(this, "RequestTutorialFinishEvent")));
	}

	/// <summary>
	/// キャンセルが押された
	/// </summary>
	public void OnPressCancel()
	{
		if (CanNotPress())
			return;

		SoundUtil.PlaySE_NegativeButton ();
		Close (false, null);
	}

	/// <summary>
	/// 戻るボタンを制御します。
	/// </summary>
	/// <returns></returns>
	public override bool OnPushBackButton()
	{
		if( IsOpened() == false )
		{
			return false;
		}
		if (CanNotPress())
			return false;

		OnPressCancel();
		return true;
	}
	
	public void OnPressOpenQuestList()
	{
		if (CanNotPress())
			return;
		
		SoundUtil.PlaySE_PositiveButton ();
		Close(false, new EventDelegate(() =>
        {
            // After closing, opens quest selection with the same filtered quests that decide
            // whether the quest button is enabled.
            var help_params = new PopupSelectQuestEvolution.Params(m_select_weapon, ServerCache.cacheGameData.weaponQuestInfo.FindQuests(m_select_weapon).Where(_item => _item.isCleared || _item.require_level < m_select_weapon.level).ToArray(), false);
            PopupListManager.instance.Open<PopupSelectQuestEvolution>(help_params, null);
        }));
	}

	/// <summary>
	/// ステータスを開くボタンが押されたときの処理
	/// </summary>
	public void OnPressStatus()
	{
		if (CanNotPress())
			return;

		SoundUtil.PlaySE_PositiveButton ();
		PopupListManager.instance.Open<PopupHeroInfo>(m_select_weapon.id, null);
	}

	// ポップアップを開けるかどうか
	bool CanNotPress ()
	{
		// Every button handler returns early when PopupListManager does not allow popups for this
		// type.
		return !PopupListManager.instance.canAllowPopup (GetType());
	}
	/// <summary>
	/// サーバーリクエストのコールバック。
	/// </summary>
	/// <param name="is_success">通信成功ならtrue</param>
	public void RequestFinishEvent(bool is_success)
	{
		if (!is_success)
		{
			ServerRequestReinforce();
			m_is_request = true;
			return;
		}

		Close (false, null);
	}

	/// <summary>
	/// チュートリアル版
	/// </summary>
	public void RequestTutorialFinishEvent(bool is_success)
	{
		if (!is_success)
		{
			// The flag is restored before resending, so the guard in
			// ServerRequestTutorialReinforce lets the retry through.
			m_is_request = true;
			ServerRequestTutorialReinforce();
			return;
		}
		
		Close (false, null);
	}

	public void LockQuestButton (bool _isLock)
	{
		m_isLockQuestButton = _isLock;
		// Unlocking recomputes the collider state with the same rule Initialize uses.
		if(!m_isLockQuestButton)
		{
			m_weapon_quest_button.enabled = ServerCache.cacheGameData.weaponQuestInfo.FindQuests (m_select_weapon).Where (_item => _item.isCleared || _item.require_level < m_select_weapon.level).Count() > 0; 
		}
		else
		{
			m_weapon_quest_button.enabled = false;
		}
	}

	public bool IsLockQuestButton ()
	{
		return m_isLockQuestButton;
	}

	public void SetShowSmallItemInfo (bool _isSmall)
	{
		m_isShowSmallitemInfo = _isSmall;
	}

	public bool IsSetShowSmallItemInfo ()
	{
		return m_isShowSmallitemInfo;
	}

	/// <summary>
	/// ポップアップが閉じたとき
	/// </summary>
	public override void OnPopupCloseDone()
	{
		// Returning early when already closed keeps the base close handling and Dispose from
		// running twice.
		if( state == eState.CLOSE_DONE )
		{
			return;
		}
		
		base.OnPopupCloseDone();
		Dispose();
	}
}
