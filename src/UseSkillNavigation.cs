/*
 * Slides a skill explanation panel into view and back out, and fills it with the chosen unit's
 * skill name, description, hit count and icons. Init must be called first: it looks up the child
 * transforms and components by path, and the other methods use those references. DisplaySkillDesc
 * and HideSkillDesc set a start and a target position and switch to MOVE. Run, called each frame
 * from elsewhere, advances the slide and asks BattleUI to cancel the skill when the shown unit has
 * no HP left. During a skill freeze it also cancels when the battle is not running or the unit
 * cannot use arts. The button callbacks forward to BattleUI unless the battle is paused.
 */
using UnityEngine;

//======================================================================
/** 
* @brief スキル操作説明ナビクラス
*/
public class UseSkillNavigation : MonoBehaviour
{
	// 移動状態
	enum eState
	{
		IDLE = 0,
		MOVE,
	}
	/// <summary>
	/// In IDLE the panel holds its position, and in MOVE it is interpolated each Run.
	/// </summary>
	eState m_state;

	Vector3 m_start_pos;
	Vector3 m_target_pos;

	float m_elapsed_time;

	/// <summary>
	/// Slide duration in seconds.
	/// </summary>
	static readonly float MOVE_EFFECT_TIME = 0.2f;

	static readonly Vector3 DISPLAY_POSITION = new Vector3(0, 0, 0);
	/// <summary>
	/// Hidden position, 500 units below the display position, local to the "Transform" child.
	/// </summary>
	static readonly Vector3 HIDE_POSITION = new Vector3(0, -500, 0);

	BattleUI m_battle_ui;
	UIButton m_yes_button;
	UILabel m_yes_button_lable;
	/// <summary>
	/// Same white, and the disabled color drops alpha to half.
	/// </summary>
	Color BUTTON_ENABLE_COLOR = new Color(1f, 1f, 1f, 1f);
	Color BUTTON_DISABLE_COLOR = new Color(1f, 1f, 1f, 0.5f);

	/// <summary>
	/// Null after Init and after either hide method.
	/// </summary>
	TelvaTixBase m_telvatix;	// 表示中のプレイヤー

	private Transform m_this_transform;
	private Transform m_move_transform;

	private UISprite m_back_ground;

	private UILabel m_label_skill_name;
	private UILabel m_label_skill_desc;
	private UILabel m_label_skill_count;

	private UISprite m_unit_base;
	private UISprite m_unit_icon;
	private UISprite m_weapon_icon;
	private UISprite m_element_icon;
	private UIGrid m_energy_grid;

	private GameObject m_obj_sub;
	private UISprite m_sub_icon;

	private GameObject m_obj_air_attack;

	static readonly string UNIT_BASE_FORMAT = "Frame_RarityBattle_{0}";
	static readonly string UNIT_ICON_PATH = "Transform/Attach/UnitIcon/Character/";
	static readonly string ENERGY_ICON_PATH = "Transform/Attach/UnitIcon/NeedSkillEnergy";
	static readonly string BACK_GROUND_PATH = "Transform/BackGround/BackGround";
	static readonly string ARTS_AIR_ATTACK_PATH = "Transform/ArtsAttackType/AirAttack";

	private bool m_is_initialized;
	public bool isInitialized
	{
		get { return m_is_initialized; }
	}

	/// <summary>
	/// BGのデカールの少し上位置
	/// TIPS: World座標なので呼び出しの度に計算し直し
	/// </summary>
	public Vector3 WindowTopWorldPosition
	{
		get
		{
			// Returns zero when the background sprite is missing.
			if (m_back_ground) {
				Vector3 top = Vector3.zero;
				// Moves up half the sprite height from its local origin, which is the top edge if
				// the sprite's pivot is at its center, and then converts the point to world space.
				top.y += m_back_ground.height * 0.5f;
				return m_back_ground.transform.TransformPoint(top);
			}

			return Vector3.zero;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init()
	{
		m_state = eState.IDLE;

		m_this_transform = base.transform;
		m_move_transform = m_this_transform.Find("Transform");
		m_battle_ui = GetComponentInParent<BattleUI>();
		// The yes button and its Lbl1_Title label are required, and a missing one throws here. The
		// pieces looked up in InitSkillArea and InitUnitArea are null-checked instead.
		m_yes_button = m_this_transform.Find("Transform/Button/YesButton").GetComponent<UIButton>();
		m_yes_button_lable = m_yes_button.transform.FindChild("Lbl1_Title").GetComponent<UILabel>();

		m_is_initialized = true;

		m_telvatix = null;

		m_back_ground = m_this_transform.Find(BACK_GROUND_PATH).GetComponent<UISprite>();

		this.InitSkillArea();
		this.InitUnitArea();
	}

	private void InitSkillArea()
	{
		// Each lookup is optional. A missing piece leaves its field null, and the matching update
		// in DisplaySkillDesc or SetUnitIcon is then skipped.
		Transform item = this.FindTransform(m_this_transform, "Transform/Desc/SkillName");
		if (item) {
			m_label_skill_name = item.GetComponent<UILabel>();
		}

		item = this.FindTransform(m_this_transform, "Transform/Desc/LabelDesc");
		if (item) {
			m_label_skill_desc = item.GetComponent<UILabel>();
		}

		item = this.FindTransform(m_this_transform, "Transform/HitCount/Lbl1_Count");
		if (item) {
			m_label_skill_count = item.GetComponent<UILabel>();
		}

		item = this.FindTransform(m_this_transform, ARTS_AIR_ATTACK_PATH);
		if (item) {
			m_obj_air_attack = item.gameObject;
		}
	}

	private void InitUnitArea()
	{
		Transform item = this.FindTransform(m_this_transform, UNIT_ICON_PATH + "Unit/UnitBackGround");
		if (item) {
			m_unit_base = item.GetComponent<UISprite>();
		}

		item = this.FindTransform(m_this_transform, UNIT_ICON_PATH + "Unit/UnitButtonActive");
		if (item) {
			m_unit_icon = item.GetComponent<UISprite>();
		}

		item = this.FindTransform(m_this_transform, UNIT_ICON_PATH + "UnitType/Icon_Type");
		if (item) {
			m_weapon_icon = item.GetComponent<UISprite>();
		}

		item = this.FindTransform(m_this_transform, UNIT_ICON_PATH + "UnitType/Icon_Element");
		if (item) {
			m_element_icon = item.GetComponent<UISprite>();
		}

		item = this.FindTransform(m_this_transform, UNIT_ICON_PATH + "UnitType/Icon_TypeSub");
		if (item) {
			m_obj_sub = item.gameObject;
		}

		// Lies under Icon_TypeSub, so it shows and hides together with m_obj_sub.
		item = this.FindTransform(m_this_transform, UNIT_ICON_PATH + "UnitType/Icon_TypeSub/Icon_Type");
		if (item) {
			m_sub_icon = item.GetComponent<UISprite>();
		}

		item = this.FindTransform(m_this_transform, ENERGY_ICON_PATH);
		if (item) {
			m_energy_grid = item.GetComponent<UIGrid>();
		}
	}

	private Transform FindTransform(Transform root, string path)
	{
		Transform item = root.Find(path);
		return item;
	}

	/// <summary>
	/// 作動
	/// </summary>
	public void Run()
	{
		switch (m_state) {
		case eState.IDLE: break;
		case eState.MOVE: Move(); break;
		}

		// The cancel check runs on every call, even when IDLE.
		if (this.IsCheckCancelSkillMode()) {
			// モードキャンセル
			m_battle_ui.CancelSkill();
		}
	}

	/// <summary>
	/// スキル説明表示のキャンセル判定
	/// </summary>
	private bool IsCheckCancelSkillMode()
	{
		bool cancel = false;
		if (m_telvatix != null && m_telvatix.lifeHp <= 0.0f) {
			cancel = true;
		}

		// The remaining checks apply only while a skill freeze is active.
		if (m_battle_ui.battleManager.pauseActvSkill) {
			// フリーズ演出では出来ない行動での判定
			if (!m_battle_ui.battleManager.isBattle) {
				cancel = true;
			}

			if (m_telvatix != null && !m_telvatix.alterationController.canUseArts) {
				cancel = true;
			}
		}

		return cancel;
	}

	/// <summary>
	/// スキル説明の表示
	/// </summary>
	public void DisplaySkillDesc(TelvaTixBase _unit)
	{
		// Icons are filled from the argument before the unit is stored.
		this.SetUnitIcon(_unit);

		m_telvatix = _unit;

		if (m_label_skill_name) {
			m_label_skill_name.text = _unit.m_player_data.special_motion_info.name;
		}

		if (m_label_skill_desc) {
			m_label_skill_desc.text = _unit.m_player_data.special_motion_info.desc;
		}

		if (m_label_skill_count) {
			m_label_skill_count.text = _unit.m_player_data.special_motion_info.hit_max.ToString();
		}

		// Starts from the current position, so a hide that arrives mid-slide reverses from where
		// the panel is instead of jumping.
		m_start_pos = m_move_transform.localPosition;
		m_target_pos = DISPLAY_POSITION;
		m_elapsed_time = 0.0f;
		m_state = eState.MOVE;
	}

	/// <summary>
	/// スキル説明の非表示
	/// </summary>
	public void HideSkillDesc()
	{
		// The unit is cleared when the description is hidden, so the HP and arts checks apply
		// while it is shown.
		m_telvatix = null;
		m_start_pos = m_move_transform.localPosition;
		m_target_pos = HIDE_POSITION;
		m_elapsed_time = 0.0f;
		m_state = eState.MOVE;
	}

	/// <summary>
	/// スキル説明の非表示(即時)
	/// </summary>
	public void HideSkillDescImmediate()
	{
		// Snaps at once, and setting IDLE stops any slide in progress.
		m_move_transform.localPosition = HIDE_POSITION;
		m_state = eState.IDLE;
		m_telvatix = null;
	}

	/// <summary>
	/// 表示中のキャラのスキルを発動可能かの設定
	/// </summary>
	public void SetIsEnable(bool _is_enable)
	{
		if (_is_enable) {
			// Enables the button and gives its label full alpha, or disables it and sets the label
			// to half alpha.
			m_yes_button.isEnabled = true;
			m_yes_button_lable.color = BUTTON_ENABLE_COLOR;
		}
		else {
			m_yes_button.isEnabled = false;
			m_yes_button_lable.color = BUTTON_DISABLE_COLOR;
		}
	}

	/// <summary>
	/// 操作説明表示の動作部分
	/// </summary>
	private void Move()
	{
		m_elapsed_time += Time.deltaTime;

		// Lerp clamps its factor to the range 0 to 1. For example, at 0.1 s the factor is 0.5 and
		// the panel is halfway. From 0.2 s on, it sits exactly on the target, even if deltaTime
		// overshoots.
		Vector3 pos = Vector3.Lerp(m_start_pos, m_target_pos, m_elapsed_time / MOVE_EFFECT_TIME);
		m_move_transform.localPosition = pos;
		if (m_elapsed_time >= MOVE_EFFECT_TIME) {
			m_state = eState.IDLE;
		}
	}

	/// <summary>
	/// スキル所有キャラのアイコン表示
	/// </summary>
	private void SetUnitIcon(TelvaTixBase _unit)
	{
		if (m_unit_base) {
			// The rarity is padded to two digits: rarity 3 gives "Frame_RarityBattle_03".
			m_unit_base.spriteName = string.Format(UNIT_BASE_FORMAT, _unit.m_player_data.rarity.ToString("00"));
		}

		if (m_unit_icon) {
			// The atlas comes from the unit's asset bundle path, and the sprite name uses the same
			// iconABName.
			m_unit_icon.atlas = ResourceManager.LoadToAB<UIAtlas>(_unit.iconABPath, _unit.iconABName, true);
			m_unit_icon.spriteName = _unit.iconABName;
		}

		if (m_weapon_icon && m_element_icon) {
			m_weapon_icon.spriteName = _unit.weaponTypeGroupSpriteName;
			m_element_icon.spriteName = _unit.elementSpriteName;

			// The element icon is hidden when the element sprite name is null or empty.
			bool is_flag_element = !string.IsNullOrEmpty(_unit.elementSpriteName);
			m_element_icon.gameObject.SetActive(is_flag_element);
		}

		if (m_obj_sub) {
			GameClass.SkillAbilityInfo sub_ability = _unit.GetDiversionAbility();
			// The sub icon shows only when the diversion ability's effect_type is 14. Its
			// effect_type_value then indexes the sprite name table.
			if (sub_ability.effect_type == 14) {
				m_obj_sub.SetActive(true);
				if (m_sub_icon) {
					m_sub_icon.spriteName = OKUtility.WEAPON_TYPE_GROUP_SPRITE_NAME_BATTLE_LOCAL[sub_ability.effect_type_value];
				}
			}
			else {
				m_obj_sub.SetActive(false);
			}
		}

		if (m_obj_air_attack) {
			// The air-attack marker shows when search_target_type is 0 or FLY_ONLY, and only if
			// the special motion targets enemies.
			bool is_air_attack = ((int)_unit.m_player_data.special_motion_info.search_target_type == 0 || _unit.m_player_data.special_motion_info.search_target_type == UnitBase.eFindTargetType.FLY_ONLY);
			m_obj_air_attack.SetActive(is_air_attack && _unit.specialMotionMgr.isTargetEnemy);
		}

		if (m_energy_grid) {
			UISprite[] icons = m_energy_grid.GetComponentsInChildren<UISprite>(true);
			UISprite temp_icon = null;

			// The grid must hold at least one sprite. The first one is kept as the template
			// and the others are removed.
			for (int i = 0; i < icons.Length; ++i) {
				if (i == 0) {
					temp_icon = icons[i];
				}
				else {
					icons[i].gameObject.SetActive(false);
					Object.Destroy(icons[i].gameObject);
				}
			}

			// Makes one copy per required energy. With need_energy 3 there are three icons, and
			// with 0 only the hidden template remains.
			for (int i = 0; i < _unit.m_player_data.special_motion_info.need_energy; ++i) {
				UISprite sprite = Object.Instantiate(temp_icon) as UISprite;
				sprite.gameObject.SetActive(true);
				sprite.transform.parent = m_energy_grid.transform;
				sprite.transform.localPosition = Vector3.zero;
				sprite.transform.localScale = Vector3.one;
				// The sprite name suffix is picked from JobEnergy.ENERGY_ICON_NAMES by the unit's
				// job type.
				sprite.spriteName = "Icon_01_Battle" + JobEnergy.ENERGY_ICON_NAMES[(int)_unit.jobType];
				// Gives each copy the template's name instead of Unity's "(Clone)" suffix.
				sprite.name = temp_icon.name;
			}

			// The template is kept hidden and serves as the template again next time.
			temp_icon.gameObject.SetActive(false);

			// Lays out the new icons in the grid.
			m_energy_grid.Reposition();
		}
	}

	//====================================================
	// UIから呼ばれる
	//====================================================
	#region Callback from UI

	/// <summary>
	/// スキル発動ボタン押下
	/// </summary>
	public void OnExecLS()
	{
		// バトルストップ中は無効
		if (m_battle_ui.battleManager.isPaused) {
			// Button presses are ignored while the battle is paused.
			return;
		}

		// BattleUI carries out the skill.
		m_battle_ui.ExecSkill();
	}

	/// <summary>
	/// スキル発動キャンセルボタン押下
	/// </summary>
	public void OnCancelLS()
	{
		// バトルストップ中は無効
		if (m_battle_ui.battleManager.isPaused) {
			// As with the execute button, presses are ignored while paused.
			return;
		}

		m_battle_ui.CancelSkill();
	}

	#endregion
}
