/*
 * Drives one unit's battle button. Two state machines run side by side: one follows the unit's
 * role (standby, reserved, fighting, disabled, dead) and one follows the button's Animator clips.
 * Init must run before Run, which is called from outside each frame and does nothing while m_unit
 * is null. A tap moves the button to RESERVED and plays the tap animation. The cannon entry effect
 * then ends in OnCannonEntryEffectEnd, which seats the unit or sends it to FIGHTING. After a
 * death, the DEAD and DISABLE states count the cost label up to the penalised cost and then pulse
 * it, using a phase shared through the static StaticUpdate.
 */
using System;
using GameClass;
using UnityEngine;

public class BattleUnitButton : BattleBehaviour
{
	#region Animation names.

	/** Button animations. Not from animator. They use in only this code. */
	private const string ANIM_IDLE = "Idle";
	/// <summary>
	/// Each name is passed to Animator.Play through ButtonPlay and checked back with IsName, so it
	/// must match a state name in the button's Animator controller.
	/// </summary>
	private const string ANIM_IDLE_COST_OK = "Idle_CostOK";
	private const string ANIM_BATTLE_START = "BattleStart";
	private const string ANIM_BATTLE_START_COST_OK = "BattleStart_CostOK";
	private const string ANIM_COST_OK = "CostOK";
	private const string ANIM_BATTLE_START_TAP = "BattleStartTap";	/** 出撃枠になった時, 戦闘状態に移っていくアニメーション. */
	private const string ANIM_ARTS_START = "ArtsStart";
	private const string ANIM_ARTS_START_POINT_OK = "ArtsStart_PointOK";
	private const string ANIM_ARTS_IDLE = "ArtsIdle";
	private const string ANIM_ARTS_IDLE_POINT_OK = "ArtsIdle_PointOK";
	private const string ANIM_ARTS_STAND_BY_OK = "ArtsStandByOK";
	private const string ANIM_ARTS_STAND_BY = "ArtsStandBy";
	private const string ANIM_DEAD_UNIT = "DeadUnit"; /** ユニット死亡. */
	private const string ANIM_BATTLE_END = "BattleEnd";

	#endregion

	/// <summary>
	/// Set from outside through SetActive; OnClick ignores taps while it is false.
	/// </summary>
	private bool m_is_active = false;
	/// <summary>
	/// True from CannonSetUnit until the entry effect ends or is cancelled; OnClick ignores taps
	/// meanwhile.
	/// </summary>
	private bool m_is_play_entry_effect = false;
	/// <summary>
	/// Cleared only by SetBattleEnd, after which Run and OnClick return at once.
	/// </summary>
	private bool m_is_work = true;
	/// <summary>
	/// Chosen in Init. It decides the cannon or ground background and frame, and whether the
	/// finished entry effect seats the unit on the cannon or sends it into the fight.
	/// </summary>
	private bool m_is_baller = false;
	/// <summary>
	/// Set by OnClick for a unit already on the field. Run reads it at the end of the frame, calls
	/// StartSetupSkill, then clears it.
	/// </summary>
	private bool m_is_request_sm = false;

	/// <summary>
	/// Starts at the full count-up duration so that StmUpdateDisable's "still counting" guard does
	/// not block before any penalty animation has started.
	/// </summary>
	private float m_penalty_cost_count_up_time = OKUtility.COST_PENALTY_COUNT_UP_SEC;

	public GameObject[] obj_char = new GameObject[2];
	public UISprite[] spr_weapon = new UISprite[2];
	public UISprite[] spr_weapon_sub = new UISprite[2];
	public UISprite spr_weapon_white;
	/// <summary>
	/// Index 0 is the standby-side icon and index 1 the battle-side icon; Init gives both the same
	/// atlas and sprite.
	/// </summary>
	private UISprite[] m_unit_icon = new UISprite[2];

	public TelvaTixBase m_unit;

	private Cannon m_cannon;

	#region State machines

	/// <summary>
	/// Phases of the cost-label penalty display: IDLE shows plain red or white, COST_UP counts the
	/// number up, COST_DOWN pulses its colour until the added cost is gone.
	/// </summary>
	private enum eCostPenaltyState
	{
		IDLE,
		COST_UP,
		COST_DOWN			
	}

	private enum eState
	{
		RESERVED,	// 出撃枠
		FIGHTING,	// 戦闘中
		STANDBY,	// 出撃可能状態
		DISABLE,	// 出撃できない
		DEAD,		// 撃破
	}

	public enum eStateAnim
	{
		IDLE,
		IDLE_COST_OK,
		BATTLE_START,
		BATTLE_START_COST_OK,
		COST_OK,
		BATTLE_START_TAP,
		ARTS_START,
		ARTS_START_POINT_OK,
		ARTS_IDLE,
		ARTS_IDLE_POINT_OK,
		ARTS_STAND_BY_OK,
		ARTS_STAND_BY,
		DEAD_UNIT,
		BATTLE_END,
	}

	/// <summary>
	/// Built lazily by the stateMachine property; read it through that property only, never this
	/// field directly.
	/// </summary>
	private StateMachine<eState> m_fsm_etry = null;
	private StateMachine<eStateAnim> m_anim_state = null;
	private eCostPenaltyState m_cost_penalty_state;

	#endregion

	private UISprite spr_cost = null;
	private UILabel m_mana_cost_label;
	/// <summary>
	/// Last clip name passed to ButtonPlay; Update_Default checks its "Idle" prefix.
	/// </summary>
	private string m_before_anim = string.Empty;
	/// <summary>
	/// Set on entering DEAD and consumed by StmUpdateDisable, which starts the COST_UP phase once
	/// the death animation is over.
	/// </summary>
	private bool m_is_need_penalty_anim = false;

	private UILabel m_penalty_cost;

	private Transform m_penalty_cost_up_icon;
	private Transform m_penalty_cost_down_icon;
	private Transform m_penalty_cost_icon;

	/// <summary>
	/// Static, so every button pulses its cost colour in step. StaticUpdate advances it from 0
	/// towards π, so its sine rises from 0 to 1 and back.
	/// </summary>
	private static float m_radian_cost_penalty = 0f;

	// mode フラグ
	private const int OBJ_MODE_STANDBY = 0;	// 待機
	private const int OBJ_MODE_BATTLE = 1;	// 戦闘
	/// <summary>
	/// Switched to battle while the tap animation plays and back to standby when the death
	/// animation is started.
	/// </summary>
	private int current_mode = OBJ_MODE_STANDBY;

	private GameObject m_standby_obj;
	private UISprite m_standby_icon;
	private UIGrid m_need_energy_grid;

	private bool m_is_has_skill = false;
	/// <summary>
	/// Standby icon's resting Y, captured in Awake; StmUpdateStandby bobs the icon around it.
	/// </summary>
	private float m_standby_icon_default_posY = 0f;

	private Animator m_button_anim;
	/// <summary>
	/// True while the role machine is FIGHTING; Update_Default uses it to play the death animation
	/// once when the button leaves that state.
	/// </summary>
	private bool m_fight = false;

	/// <summary>
	/// Last attack element rate shown; ChangeElement rewrites the percent label only when the
	/// unit's rate differs from it.
	/// </summary>
	private float m_element_rate;
	/// <summary>
	/// Indexed directly by the unit's element enum value in Init, so the order of entries must
	/// follow the enum; the first two entries cover values below FIRE.
	/// </summary>
	private Color[] m_element_colors = {
		Color.white,
		Color.white,
		new Color(255.0f / 255.0f, 107.0f / 255.0f, 107.0f / 255.0f), // fire
		new Color(116.0f / 255.0f, 198.0f / 255.0f, 1.0f),			  // water
		new Color(94.0f / 255.0f, 1.0f, 94.0f / 255.0f),			  // wood
		new Color(1.0f, 1.0f, 110.0f / 255.0f),						  // light
		new Color(170.0f / 255.0f, 16.0f / 255.0f, 16.0f / 255.0f),	  // dark
	};

	public UILabel artsPointCount;
	public UILabel classLevel;
	public UILabel elementTitle;
	public UISprite elementSprite;
	public UILabel elementPercent;

	public GameObject elementUp;

	/// <summary>
	/// 小大砲演出エフェクト
	/// </summary>
	private BattleCannonEntryEffect m_move_effect;

	#region 状態フラグ.

	/// <summary>
	/// Set once a battle-start animation has been requested or finished. OnEnable then skips
	/// replaying it, and Update_Default uses it to choose between the death clip and the
	/// battle-start clip.
	/// </summary>
	private bool passed = false;

	#endregion

	/// <summary>
	/// Lazily creates the role machine starting in STANDBY. RESERVED shares FIGHTING's handlers,
	/// and DEAD shares DISABLE's update with its own enter handler.
	/// </summary>
	StateMachine<eState> stateMachine
	{
		get
		{
			if(m_fsm_etry == null)
			{
				m_fsm_etry = new StateMachine<eState>(eState.STANDBY);
				// 出撃枠
				m_fsm_etry.Add(eState.RESERVED, StmUpdateFighting, null, null, StmEnterFighting, null);
				// 戦闘中
				m_fsm_etry.Add(eState.FIGHTING, StmUpdateFighting, null, null, StmEnterFighting, null);
				// 出撃可能状態
				m_fsm_etry.Add(eState.STANDBY, StmUpdateStandby, null, null, StmEnterStandby, null);
				// inactive time
				m_fsm_etry.Add(eState.DISABLE, StmUpdateDisable, null, null, StmEnterDisable, null);
				// dead unit
				m_fsm_etry.Add(eState.DEAD, StmUpdateDisable, null, null, StmEnterDead, null);
			}
			return m_fsm_etry;
		}
	}

	/// <summary>
	/// Lazily creates the button-animation machine starting in IDLE. Each state's enter handler
	/// plays its clip, and its update handler decides the next state once the clip is current.
	/// </summary>
	StateMachine<eStateAnim> animStateMachine
	{
		get
		{
			if (m_anim_state == null)
			{
				m_anim_state = new StateMachine<eStateAnim>(eStateAnim.IDLE);

				m_anim_state.Add(eStateAnim.IDLE, AnimStateIdle_Update, null, null, AnimStateIdle_Enter, null);
				m_anim_state.Add(eStateAnim.IDLE_COST_OK, AnimStateIdleCostOK_Update, null, null, AnimStateIdleCostOK_Enter, null);
				m_anim_state.Add(eStateAnim.BATTLE_START, AnimStateBattleStart_Update, null, null, AnimStateBattleStart_Enter, null);
				m_anim_state.Add(eStateAnim.BATTLE_START_COST_OK, AnimStateBattleStartCostOK_Update, null, null, AnimStateBattleStartCostOK_Enter, null);
				m_anim_state.Add(eStateAnim.COST_OK, AnimStateCostOK_Update, null, null, AnimStateCostOK_Enter, null);
				m_anim_state.Add(eStateAnim.BATTLE_START_TAP, AnimStateBattleStartTap_Update, null, null, AnimStateBattleStartTap_Enter, null);
				m_anim_state.Add(eStateAnim.ARTS_START, AnimStateArtsStart_Update, null, null, AnimStateArtsStart_Enter, null);
				m_anim_state.Add(eStateAnim.ARTS_START_POINT_OK, AnimStateArtsStartPointOK_Update, null, null, AnimStateArtsStartPointOK_Enter, null);
				m_anim_state.Add(eStateAnim.ARTS_IDLE, AnimStateArtsIdle_Update, null, null, AnimStateArtsIdle_Enter, null);
				m_anim_state.Add(eStateAnim.ARTS_IDLE_POINT_OK, AnimStateArtsIdlePointOK_Update, null, null, AnimStateArtsIdlePointOK_Enter, null);
				m_anim_state.Add(eStateAnim.ARTS_STAND_BY, AnimStateArtsStandBy_Update, null, null, AnimStateArtsStandBy_Enter, null);
				m_anim_state.Add(eStateAnim.ARTS_STAND_BY_OK, AnimStateArtsStandByOK_Update, null, null, AnimStateArtsStandByOK_Enter, null);
				m_anim_state.Add(eStateAnim.DEAD_UNIT, AnimStateDeadUnit_Update, null, null, AnimStateDeadUnit_Enter, null);
				m_anim_state.Add(eStateAnim.BATTLE_END, AnimStateBattleEnd_Update, null, null, AnimStateBattleEnd_Enter, null);
			}

			return m_anim_state;
		}
	}

	private Cannon cannon {
		get {
			if (m_cannon == null) {
				// Looks the cannon up by object name on first use and caches it; a missing
				// "CannonMock" object makes this throw.
				m_cannon = GameObject.Find("CannonMock").GetComponent<Cannon>();
			}
			return m_cannon;
		}
	}

	#region properties.

	/// <summary>
	/// 自身が戦闘員であるかどうか.
	/// </summary>
	public bool isStateFighting {
		// Only FIGHTING counts; RESERVED and the other states give false.
		get { return (stateMachine.stateCur == eState.FIGHTING); }
	}

	/// <summary>
	/// エントリーエフェクトを再生中かどうか.
	/// </summary>
	public bool isStateCannon {
		get { return m_is_play_entry_effect; }
	}

	#endregion

	/// <summary>
	/// Mana and cost-penalty colour channels written as 0–1 floats; 135/255 is about 0.53.
	/// </summary>
	private const float mana_color_r = 135f / 255f;
	private const float mana_color_g = 0.99215686f;
	private const float mana_color_b = 0.8745098f;

	private const float cost_penalty_r = 0f;
	private const float cost_penalty_g = 1f;
	private const float cost_penalty_b = 1f;

	/// <summary>
	/// Caches child UI parts by path relative to this button. A renamed or missing child makes
	/// FindChild return null and the following call throw.
	/// </summary>
	void Awake()
	{
		m_cost_penalty_state = eCostPenaltyState.IDLE;

		// バトル待機状態のときコスト表示
		(obj_char[0].transform.FindChild("CostGauge")).gameObject.SetActive(true);
		spr_cost = (obj_char[0].transform.FindChild("CostGauge")).GetComponentsInChildren<UISprite>(true)[0];
		spr_cost.fillAmount = 0f;

		// UIRoot/UI_Battle/UI/Pivot/Standby/Cost/Lbl1_Cost
		m_mana_cost_label = transformex.transform.FindChild("Pivot/Standby/Cost/Lbl1_Cost").GetComponent<UILabel>();
		m_mana_cost_label.color = Color.white;

		m_standby_obj = transformex.transform.FindChild("Pivot/Standby").gameObject;
		m_unit_icon[0] = transformex.transform.FindChild ("Pivot/Character_Standby/Unit/UnitButtonActive").GetComponent<UISprite>();
		m_unit_icon[1] = transformex.transform.FindChild ("Pivot/Character_Battle/Unit/UnitButtonActive").GetComponent<UISprite>();
		m_standby_icon = transformex.transform.FindChild ("Pivot/Standby/StandbyIcon").GetComponent<UISprite>();
		m_need_energy_grid = transformex.transform.FindChild("Pivot/NeedSkillEnergy").GetComponent<UIGrid>();

		m_penalty_cost = transformex.transform.FindChild("Pivot/Character_Standby/Unit/Lbl1_PenaltyCost").GetComponent<UILabel>();
		m_penalty_cost_up_icon = transformex.transform.FindChild("Pivot/Standby/Cost/CostupIcon");
		m_penalty_cost_down_icon = transformex.transform.FindChild("Pivot/Standby/Cost/CostdownIcon");
		m_penalty_cost_icon = transformex.transform.FindChild("Pivot/Standby/Cost/Icon");

		// Stored once so the bobbing offset in StmUpdateStandby never accumulates.
		m_standby_icon_default_posY = m_standby_icon.transform.localPosition.y;

		m_button_anim = this.GetComponent<Animator> ();
	}

	void OnEnable()
	{
		try
		{
			// Runs once per button. The catch only logs, so an enable before Init or a missing
			// component does not break the scene.
			if (this.passed || this.m_unit == null) {
				return;
			}

			// Picks the cost-OK variant of the opening clip when there is already enough anima for
			// this unit.
			var nextState = (this.animaManager.anima >= this.m_unit.animaCost) ? eStateAnim.BATTLE_START_COST_OK : eStateAnim.BATTLE_START;
			this.animStateMachine.ChangeStateImmediate(nextState);

			this.passed = true;
		}
		catch (Exception e) {
			Debug.LogWarning("Do not set UnitButton!!\n" + e);
		}
	}

	/// <summary>
	/// 出撃準備に移動できるかどうかの情報. (出撃枠に行けるかどうかの情報).
	/// </summary>
	bool IsClickable()
	{
		// Requires a live unit with enough anima, a free cannon, an open reserve slot and a
		// running battle.
		return this.IsCannonSetUnit () && this.cannon.isCanSetUnit && this.battleUI.isCanSpawnReserve && this.battleManager.isBattle;
	}

	/// <summary>
	/// ユニットボタンを押した時
	/// </summary>
	public void OnClick()
	{
		// Every guard below must pass before a tap does anything: the button must be working and
		// active, the UI pushable and playable, the battle running, the unit neither on the cannon
		// already nor mid-entry, and its role neither disabled, dead nor reserved.
		if( !m_is_work )
			return;
		if( !m_is_active )
		    return;

		// バトル中でかつプレイアブルでない場合何かしらの演出中のため、ボタン押しは無効.
		if ( !battleManager.isPushableUI )
			return;

		// プレイアブルでない場合は悟空砲枠を押してはいけないので確認する.
		if ( !battleManager.isPlayable )
			return;
		
		// バトル中でないとタッチしてはいけない.
		if( !battleManager.isBattle )
			return;

		// 既に大砲にセットされているユニットなら無効.
		if (IsAlreadyCannonSet())
			return;

		// 小大砲演出中は無反応.
		if( m_is_play_entry_effect )
			return;

		// ユニットが戦闘不能のときエントリーを拒否する
		if (stateMachine.stateCur == eState.DISABLE ||
			stateMachine.stateCur == eState.DEAD) {
			return;
		}

		// If it is RESERVED, return.
		if (stateMachine.stateCur == eState.RESERVED) {
			return;
		}

		if (this.battleUI.IsCanPushUnitButton() == false) {
			return;
		}

		// 既に出撃しているなら必殺技をリクエスト, そうでなければ出撃枠へ.
		UnitBase fieldUnit = unitManager.IsTherePlayerUnit(m_unit.uId);
		// A unit already on the field gets a special-move request, handled at the end of the next
		// Run; otherwise the button tries to enter the reserve slot.
		if (fieldUnit != null)
		{
			m_is_request_sm = true;
		}
		else if( IsCannonSetUnit() && cannon.isCanSetUnit && battleUI.isCanSpawnReserve && battleManager.isBattle )
		{
			// Registers the button, blocks skill use and plays the tap clip. The tap clip later
			// leads into the arts animations.
			battleUI.unitButtonManager.Add(this);
			stateMachine.ChangeState(eState.RESERVED);
			battleUI.isCanUseSkill = false;
			cannon.isUnitSorie = true;
			animStateMachine.ChangeStateImmediate(eStateAnim.BATTLE_START_TAP);
		}
	}

	#region Cannon...

	/// <summary>
	/// Stops quietly if the unit has no special move, skills are blocked, the unit is dead or
	/// standing by, it lacks job energy, or its special-motion manager refuses. Only when all pass
	/// does it hand the unit to battleUI.SetupSkill and block reserve spawning and further skills.
	/// </summary>
	private void StartSetupSkill()
	{
		// If this unit doesn't have skill.
		if (!m_is_has_skill) {
			return;
		}

		// Skill can't be used now.
		if (!battleUI.isCanUseSkill) {
			return;
		}

		// Living. And not stand by.
		if (m_unit.IsStateLiving() && !m_unit.IsStatePlyStandBy()) {
			if (!jobEnergyPool.IsHasEnergy(m_unit.jobTypes, m_unit.m_player_data.special_motion_info.need_energy)) {
				return;
			}
		}
		// Not living. Or stand by.
		else {
			jobEnergyPool.IsHasEnergy(m_unit.jobTypes, 0);
			return;
		}

		if (!m_unit.specialMotionMgr.IsEnableSM()) {
			return;
		}

		m_is_request_sm = true;
		battleUI.SetupSkill(m_unit);
		battleUI.isCanSpawnReserve = false;
		battleUI.isCanUseSkill = false;
	}

	/// <summary>
	/// ユニットボタンのエントリーエフェクト(小大砲演出)終了
	/// </summary>
	public void OnCannonEntryEffectEnd()
	{
		// Callback given to the entry effect in CannonSetUnit. It clears the effect and the
		// in-entry flag on both paths, so taps are accepted again afterwards.
		if (m_is_baller)
		{
			battleUI.isCanUseSkill = true;
			cannon.SetUnit(this);
			SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_CANNON_DROP);
		}
		else
		{
			cannon.CannonWarpath(this);
			m_unit.SetReady();	// モーションの切り替え
			stateMachine.ChangeState(eState.FIGHTING);
		}
		m_move_effect = null;
		m_is_play_entry_effect = false;
	}

	/// <summary>
	/// ユニットボタンのエントリーアニメーションを中止,
	/// 悟空砲待機状態にする
	/// </summary>
	public void CancelEntryUnit()
	{
		// Returns the role to STANDBY; the effect object itself is dropped by UnitRemoveEffect.
		m_is_play_entry_effect = false;
		this.stateMachine.ChangeState(eState.STANDBY);
	}
	#endregion Cannon

	/// <summary>
	/// Each call adds 0.1 and wraps at π, so one pulse lasts 32 calls (0.1 × 32 = 3.2 ≥ π).
	/// </summary>
	public static void StaticUpdate()
	{
		m_radian_cost_penalty += 0.1f;
		if (m_radian_cost_penalty >= Mathf.PI) { m_radian_cost_penalty = 0; }
	}

	/// <summary>
	/// ボタンのセットアップ
	/// </summary>
	/// <param name="_unit">functional objects -> content or boss</param>
	/// <param name="_is_baller">If unit is boss and baller...</param>
	public void Init(UnitBase _unit, bool _is_baller = false)
	{
		// A unit that is not a TelvaTixBase leaves m_unit null; Run then keeps skipping this
		// button.
		m_unit = _unit as TelvaTixBase;

		if (!m_unit)
		{
			Debug.LogError("ButtonEntryUnit.cs => ユニットの指定がおかしい");
			return;
		}

		// フレームを切り替える.
		try {
			// Rarity becomes a two-digit frame name, e.g. rarity 5 gives "Frame_Rarity_05". A
			// missing sprite path only logs a warning.
			transformex.transform.FindChild("Pivot/Character_Standby/Unit/UnitFrame").GetComponentsInChildren<UISprite>(true)[0].spriteName = string.Format("Frame_Rarity_{0:D2}", m_unit.m_player_data.rarity);
			transformex.transform.FindChild("Pivot/Character_Battle/Unit/UnitFrame").GetComponentsInChildren<UISprite>(true)[0].spriteName = string.Format("Frame_Rarity_{0:D2}", m_unit.m_player_data.rarity);
		} catch (Exception e) {
			Debug.LogWarning("Do not create unit frame " + string.Format("Frame_Rarity_{0:D2}", m_unit.m_player_data.rarity) + "\n" + e);
		}

		// フレンズの持つ: 必殺技の有無.
		this.m_is_has_skill = !(m_unit.m_player_data.special_motion_info == null);

		// ユニットボタンの情報
		m_is_baller = _is_baller;

		// ユニットのアイコン変更.
		ResourceManager.OpenAB(_unit.iconABPath);
		// Both icons share one atlas loaded from the unit's icon asset bundle.
		var uiAtlas = ResourceManager.LoadToAB<UIAtlas>(_unit.iconABPath, _unit.iconABName, true);
		m_unit_icon[0].atlas = uiAtlas;
		m_unit_icon[0].spriteName = _unit.iconABName;
		m_unit_icon[1].atlas = uiAtlas;
		m_unit_icon[1].spriteName = _unit.iconABName;

		m_mana_cost_label.text = m_unit.animaCost.ToString();

		// スタンバイ画面で初期状態からスタンバイ画面指定
		stateMachine.ChangeStateImmediate(eState.STANDBY);

		m_is_play_entry_effect = false;

		// weapon
		spr_weapon[0].spriteName = m_unit.weaponTypeGroupSpriteNameBattle;
		spr_weapon[1].spriteName = m_unit.weaponTypeGroupSpriteNameBattle;
		spr_weapon_white.spriteName = "Icon_03_Battle" + JobEnergy.ENERGY_ICON_NAMES[(int)m_unit.jobType];
		// background
		SetBackgroundSprite();
		
		// frame
		if (m_unit.IsFriend()) {
			transformex.transform.FindChild ("Pivot/Standby/Friend").gameObject.SetActive(true);
		} else if (m_is_baller) {
			transformex.transform.FindChild ("Pivot/Standby/Cannon").gameObject.SetActive(true);
		} else {
			transformex.transform.FindChild ("Pivot/Standby/Ground").gameObject.SetActive(true);
		}

		// Element display is filled only for FIRE and later values; lower values leave the element
		// widgets untouched.
		if (m_unit.elementType >= UnitBase.eUnitElementType.FIRE) {
			
			elementTitle.text = string.Empty;
			elementSprite.spriteName = string.Format("Icon_Battle_{0}_01", GetElementName(m_unit.elementType));
			elementSprite.gameObject.SetActive(true);

			// Atk element rate
			elementPercent.text = string.Empty + Mathf.Round(m_unit.atkElementRate * 100) + "%";
			m_element_rate = m_unit.atkElementRate;
			elementPercent.color = m_element_colors[(int)m_unit.elementType];
			if (m_unit.elementType == UnitBase.eUnitElementType.DARK) {
				elementPercent.effectColor = Color.white;
			}
		}

		classLevel.text = string.Empty + m_unit.m_player_data.weapon_level;

		// Without a special move the arts cost stays blank and the battle-side weapon icons are
		// hidden.
		if (m_unit.m_player_data.special_motion_info != null) {
			artsPointCount.text = string.Empty + m_unit.m_player_data.special_motion_info.need_energy;
		} else {
			artsPointCount.text = string.Empty;
			spr_weapon[1].gameObject.SetActive(false);
			spr_weapon_sub[1].transform.parent.gameObject.SetActive(false);
		}

		SkillAbilityInfo other_weapon_info = m_unit.GetDiversionAbility();
		// 武器流用アビリティ
		if (other_weapon_info.effect_type == 14) {
			spr_weapon_sub[0].spriteName = OKUtility.WEAPON_TYPE_GROUP_SPRITE_NAME_BATTLE_LOCAL[other_weapon_info.effect_type_value];
			spr_weapon_sub[1].spriteName = OKUtility.WEAPON_TYPE_GROUP_SPRITE_NAME_BATTLE_LOCAL[other_weapon_info.effect_type_value];
		} else {
			spr_weapon_sub[0].transform.parent.gameObject.SetActive (false);
			spr_weapon_sub[1].transform.parent.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// 小砲に乗った時.
	/// </summary>
	public void CannonSetUnit(GameObject _target,BattleCannonEntryEffect.eEntryType _type )
	{
		// A cannon-bound unit that cannot currently be set returns without starting an effect.
		if (m_is_baller && !IsCannonSetUnit() ) {
			return;
		}
		// 小大砲演出エフェクトを生成.
		if(m_move_effect==null)
		{
			m_move_effect = preloader.Instantiate(OKUtility.PATH_CANNON_ENTRY_EFFECT_PREFAB).GetComponent<BattleCannonEntryEffect>();
			m_move_effect.Init( _target , _type , OnCannonEntryEffectEnd );
		}
		m_is_play_entry_effect = true;
		battleUI.isCanUseSkill = false;
	}

	/// <summary>
	/// functional object -> ready or stand by.
	/// </summary>
	public void Reset()
	{
		// A unit not standing by is treated as fighting. A standing-by unit becomes STANDBY or
		// DISABLE depending on whether the anima covers its cost.
		if (!m_unit.IsStatePlyStandBy()) {
			stateMachine.ChangeState(eState.FIGHTING);
			return;
		}

		if (this.animaManager.anima < this.m_unit.animaCost) {
			stateMachine.ChangeState(eState.DISABLE);
		} else {
			stateMachine.ChangeState(eState.STANDBY);
		}
	}

	public void SetStateFighting()
	{
		stateMachine.ChangeState(eState.FIGHTING);
	}

	/// <summary>
	/// Get unit element name.
	/// </summary>
	/// <returns>The element name.</returns>
	/// <param name="elementType">element type.</param>
	private string GetElementName(UnitBase.eUnitElementType elementType)
	{
		// Names feed the "Icon_Battle_{0}_01" sprite pattern in Init; WATER maps to "Ice", and any
		// other value gives "Non".
		string elementName = "Non";

		switch(elementType)
		{
		case UnitBase.eUnitElementType.FIRE:
			elementName = "Fire";
			break;

		case UnitBase.eUnitElementType.WATER:
			elementName = "Ice";
			break;

		case UnitBase.eUnitElementType.WOOD:
			elementName = "Wood";
			break;

		case UnitBase.eUnitElementType.LIGHT:
			elementName = "Light";
			break;

		case UnitBase.eUnitElementType.DARK:
			elementName = "Dark";
			break;
		}

		return elementName;
	}

	/// <summary>
	/// The role update runs first. It may change state, which the rest of the frame then follows.
	/// </summary>
	public void Run()
	{
		// 実行フラグがオフならリターン
		if( !m_is_work )
			return;

		// UnityEngine オブジェクトが存在しない場合何もしない.
		if (this.m_unit == null) {
			return;
		}

		// ステートマシンが無い場合はリターン.
		if (this.stateMachine == null) {
			return;
		}

		stateMachine.ExecUpdate();

		// Cleared every frame and raised to full only by the cost-up step later in this same
		// frame, so the gauge shows only while the count-up runs.
		spr_cost.fillAmount = 0f;

		// Game release first, seems that m_button_anim is null.
		if (m_button_anim == null) {
			return;
		}
		// Skipped when the Animator is missing, because every animation handler reads it.
		animStateMachine.ExecUpdate();

		// RESERVED gets no extra work; FIGHTING refreshes the element display; all other roles run
		// the death, battle-start and penalty display logic.
		switch (stateMachine.stateCur)
		{
		case eState.RESERVED:
			break;

		case eState.FIGHTING:
			Update_Fighting();
			break;

		default:
			Update_Default();
			break;
		}

		// Handled after all updates so a tap's request sees this frame's state; cleared whether or
		// not the skill starts.
		if (m_is_request_sm) {
			StartSetupSkill();
			m_is_request_sm = false;
		}
	}

	private void AnimStateIdle_Enter()
	{
		ButtonPlay(ANIM_IDLE);
	}

	private void AnimStateIdle_Update()
	{
		// Waits until the Animator reports the clip that was just played. Play takes effect on the
		// Animator's next update, so acting earlier would read the previous clip's state.
		if (!this.IsAnimatorState(ANIM_IDLE)) {
			return;
		}

		// ユニットボタンを押しても良くて, GPがある.
		if (this.IsClickable() && this.animaManager.anima >= this.m_unit.animaCost) {
			this.animStateMachine.ChangeState(eStateAnim.COST_OK, false);
		}
		// ユニットボタンを押す事が可能かどうか.
		else if (this.IsClickable()) {
			this.animStateMachine.ChangeState(eStateAnim.IDLE_COST_OK, false);
		}
	}

	private void AnimStateIdleCostOK_Enter()
	{
		ButtonPlay(ANIM_IDLE_COST_OK);
	}

	private void AnimStateIdleCostOK_Update()
	{
		if (!this.IsAnimatorState(ANIM_IDLE_COST_OK)) {
			return;
		}

		// GPがなくなった時, もしくはスロット満タンになった時.
		if (!this.IsClickable() || this.animaManager.anima < this.m_unit.animaCost) {
			this.animStateMachine.ChangeState(eStateAnim.IDLE, false);
		}
	}

	private void AnimStateBattleStart_Enter()
	{
		ButtonPlay(ANIM_BATTLE_START);
	}

	private void AnimStateBattleStart_Update()
	{
		var stateInfo = this.m_button_anim.GetCurrentAnimatorStateInfo(0);
		if (!stateInfo.IsName(ANIM_BATTLE_START)) {
			return;
		}

		// Animation end.
		if (stateInfo.normalizedTime >= 1.0f) {
			this.passed = true;
			var nextState = (animaManager.anima >= m_unit.animaCost) ? eStateAnim.IDLE_COST_OK : eStateAnim.IDLE;
			this.animStateMachine.ChangeState(nextState, false);
		}
	}

	private void AnimStateBattleStartCostOK_Enter()
	{
		ButtonPlay(ANIM_BATTLE_START_COST_OK);
	}

	private void AnimStateBattleStartCostOK_Update()
	{
		var stateInfo = this.m_button_anim.GetCurrentAnimatorStateInfo(0);
		if (!stateInfo.IsName(ANIM_BATTLE_START_COST_OK)) {
			return;
		}

		// Animation end.
		if (stateInfo.normalizedTime >= 1.0f) {
			this.passed = true;
			var nextState = (animaManager.anima >= m_unit.animaCost) ? eStateAnim.IDLE_COST_OK : eStateAnim.IDLE;
			this.animStateMachine.ChangeState(nextState, false);
		}
	}

	private void AnimStateCostOK_Enter()
	{
		ButtonPlay(ANIM_COST_OK);
	}

	private void AnimStateCostOK_Update()
	{
		var stateInfo = this.m_button_anim.GetCurrentAnimatorStateInfo(0);
		if (!stateInfo.IsName(ANIM_COST_OK)) {
			return;
		}

		if (stateInfo.normalizedTime >= 1.0f) {
			this.animStateMachine.ChangeState(eStateAnim.IDLE_COST_OK, false);
		}
	}

	private void AnimStateBattleStartTap_Enter()
	{
		ButtonPlay(ANIM_BATTLE_START_TAP);
	}

	private void AnimStateBattleStartTap_Update()
	{
		var stateInfo = this.m_button_anim.GetCurrentAnimatorStateInfo(0);
		if (!stateInfo.IsName(ANIM_BATTLE_START_TAP)) {
			return;
		}

		// Switches the mode to battle as soon as the tap clip is current, before it ends.
		current_mode = OBJ_MODE_BATTLE;

		// Animation end.
		if (stateInfo.normalizedTime >= 1.0f) {

			// The arts clips that follow show whether the unit can afford its special move now.
			var isEnegyOk = this.IsArtsEnergyOK();
			var nextState = isEnegyOk ? eStateAnim.ARTS_START_POINT_OK : eStateAnim.ARTS_START;
			this.animStateMachine.ChangeState(nextState, false);
		}
	}

	private void AnimStateArtsStart_Enter()
	{
		// The red arts counter marks too little energy; the POINT_OK variants set it white.
		this.artsPointCount.color = Color.red;
		ButtonPlay(ANIM_ARTS_START);
	}

	private void AnimStateArtsStart_Update()
	{
		var stateInfo = this.m_button_anim.GetCurrentAnimatorStateInfo(0);
		if (!stateInfo.IsName(ANIM_ARTS_START)) {
			return;
		}

		// Animation end.
		if (stateInfo.normalizedTime >= 1.0f) {
			var isEnegyOk = this.IsArtsEnergyOK();
			var nextState = isEnegyOk ? eStateAnim.ARTS_IDLE_POINT_OK : eStateAnim.ARTS_IDLE;
			this.animStateMachine.ChangeState(nextState, false);
		}
	}

	private void AnimStateArtsStartPointOK_Enter()
	{
		this.artsPointCount.color = Color.white;
		ButtonPlay(ANIM_ARTS_START_POINT_OK);
	}

	private void AnimStateArtsStartPointOK_Update()
	{
		var stateInfo = this.m_button_anim.GetCurrentAnimatorStateInfo(0);
		if (!stateInfo.IsName(ANIM_ARTS_START_POINT_OK)) {
			return;
		}
		if (stateInfo.normalizedTime >= 1.0f) {
			var isEnegyOk = this.IsArtsEnergyOK();
			var nextState = isEnegyOk ? eStateAnim.ARTS_IDLE_POINT_OK : eStateAnim.ARTS_IDLE;
			this.animStateMachine.ChangeState(nextState, false);
		}
	}

	private void AnimStateArtsIdle_Enter()
	{
		this.artsPointCount.color = Color.red;
		ButtonPlay(ANIM_ARTS_IDLE);
	}

	private void AnimStateArtsIdle_Update()
	{
		if (!this.IsAnimatorState(ANIM_ARTS_IDLE)) {
			return;
		}

		// Moves to the stand-by-OK clip, which then settles on ARTS_IDLE_POINT_OK.
		if (this.IsArtsEnergyOK()) {
			this.animStateMachine.ChangeState(eStateAnim.ARTS_STAND_BY_OK, false);
		}
	}

	private void AnimStateArtsIdlePointOK_Enter()
	{
		this.artsPointCount.color = Color.white;
		ButtonPlay(ANIM_ARTS_IDLE_POINT_OK);
	}

	private void AnimStateArtsIdlePointOK_Update()
	{
		if (!this.IsAnimatorState(ANIM_ARTS_IDLE_POINT_OK)) {
			return;
		}

		// Losing energy plays the stand-by clip, which then settles on ARTS_IDLE.
		if (!this.IsArtsEnergyOK()) {
			this.animStateMachine.ChangeState(eStateAnim.ARTS_STAND_BY, false);
		}
	}

	private void AnimStateArtsStandBy_Enter()
	{
		this.artsPointCount.color = Color.red;
		ButtonPlay(ANIM_ARTS_STAND_BY);
	}

	private void AnimStateArtsStandBy_Update()
	{
		var stateInfo = this.m_button_anim.GetCurrentAnimatorStateInfo(0);
		if (!stateInfo.IsName(ANIM_ARTS_STAND_BY)) {
			return;
		}

		// Animation end.
		if (stateInfo.normalizedTime >= 1.0f) {
			var isEnegyOk = this.IsArtsEnergyOK();
			var nextState = isEnegyOk ? eStateAnim.ARTS_IDLE_POINT_OK : eStateAnim.ARTS_IDLE;
			this.animStateMachine.ChangeState(nextState, false);
		}
	}

	private void AnimStateArtsStandByOK_Enter()
	{
		this.artsPointCount.color = Color.white;
		ButtonPlay(ANIM_ARTS_STAND_BY_OK);
	}

	private void AnimStateArtsStandByOK_Update()
	{
		var stateInfo = this.m_button_anim.GetCurrentAnimatorStateInfo(0);
		if (!stateInfo.IsName(ANIM_ARTS_STAND_BY_OK)) {
			return;
		}

		// Animation end.
		if (stateInfo.normalizedTime >= 1.0f) {
			var isEnegyOk = this.IsArtsEnergyOK();
			var nextState = isEnegyOk ? eStateAnim.ARTS_IDLE_POINT_OK : eStateAnim.ARTS_IDLE;
			this.animStateMachine.ChangeState(nextState, false);
		}
	}

	private void AnimStateDeadUnit_Enter()
	{
		ButtonPlay(ANIM_DEAD_UNIT);
	}

	private void AnimStateDeadUnit_Update()
	{
		var stateInfo = this.m_button_anim.GetCurrentAnimatorStateInfo(0);
		if (!stateInfo.IsName(ANIM_DEAD_UNIT)) {
			return;
		}

		// Animation end.
		if (stateInfo.normalizedTime >= 1.0f) {
			// After the death clip the button returns to the idle pair, chosen by whether the
			// anima covers the cost.
			var nextState = (this.animaManager.anima >= this.m_unit.animaCost) ? eStateAnim.IDLE_COST_OK : eStateAnim.IDLE;
			this.animStateMachine.ChangeState(nextState, false);
		}
	}

	private void AnimStateBattleEnd_Enter()
	{
		ButtonPlay(ANIM_BATTLE_END);
	}

	/// <summary>
	/// Terminal state; nothing leaves BATTLE_END.
	/// </summary>
	private void AnimStateBattleEnd_Update()
	{
	}

	private bool IsAnimatorState(string animName)
	{
		var stateInfo = this.m_button_anim.GetCurrentAnimatorStateInfo(0);
		return stateInfo.IsName(animName);
	}

	private bool IsArtsEnergyOK()
	{
		// Needs a living unit not standing by, a special move, arts allowed by the alteration
		// controller, and enough job energy; if any of these fails it returns false.
		if (
			this.m_unit.IsStateLiving() && !this.m_unit.IsStatePlyStandBy() &&
			this.m_is_has_skill &&
			this.m_unit.alterationController.canUseArts &&
			this.jobEnergyPool.IsHasEnergy(this.m_unit.jobTypes, this.m_unit.m_player_data.special_motion_info.need_energy)
		) {
			return true;
		} else {
			return false;
		}
	}

	void Update_Fighting()
	{
        // Hides the element-up marker while fighting and keeps the percent label current.
        if (elementUp.activeSelf)
        {
            elementUp.SetActive(false);
        }

		m_fight = true;
		ChangeElement ();
	}

	void Update_Default()
	{
		// First frame after leaving FIGHTING: plays the death clip once and clears the fight flag,
		// unless that clip is already running.
		if (m_fight)
		{
			if (this.animStateMachine.stateCur != eStateAnim.DEAD_UNIT) {
				current_mode = OBJ_MODE_STANDBY;
				this.animStateMachine.ChangeState(eStateAnim.DEAD_UNIT);
				m_fight = false;
			}
		}
		else
		{
			// Acts only when an arts or tap clip is still running outside the fight. It plays the
			// death clip, unless the last clip was an idle one, or replays battle start if it
			// never finished.
			if (!(this.animStateMachine.stateCur == eStateAnim.BATTLE_START ||
				this.animStateMachine.stateCur == eStateAnim.BATTLE_START_COST_OK ||
				this.animStateMachine.stateCur == eStateAnim.IDLE ||
				this.animStateMachine.stateCur == eStateAnim.IDLE_COST_OK ||
				this.animStateMachine.stateCur == eStateAnim.COST_OK ||
				this.animStateMachine.stateCur == eStateAnim.DEAD_UNIT)) {

				if (this.passed) {
					// The "Idle" prefix covers both "Idle" and "Idle_CostOK".
					if (!this.m_before_anim.StartsWith (ANIM_IDLE)) {
						this.animStateMachine.ChangeState (eStateAnim.DEAD_UNIT);
					}
				} else {
					var nextState = (animaManager.anima >= m_unit.animaCost) ? eStateAnim.BATTLE_START_COST_OK : eStateAnim.BATTLE_START;
					this.animStateMachine.ChangeState(nextState, false);
				}

			}
		}

		// Runs every frame outside FIGHTING and RESERVED so the cost label keeps its colour and
		// penalty phase up to date.
		StepPenaltyAnimation ();
	}

	private void ButtonPlay(string animName)
	{
		// Records the name only for the prefix check in Update_Default; the Animator itself is not
		// queried here.
		this.m_button_anim.Play(animName);
		this.m_before_anim = animName;
	}

	private bool IsAlreadyCannonSet()
	{
		// Compares unit ids, so a different button for the same unit also counts as already set.
		return cannon.buttonEntryUnit != null && cannon.buttonEntryUnit.m_unit.unitId == m_unit.unitId;
	}

	private bool IsUnitLiving()
	{
		var ret = false;

		if (!m_unit.isDeadEnd && m_unit.lifeHp > 0)
		{
			ret = true;
		}

		return ret;
	}

	private bool IsCannonSetUnit()
	{
		var ret = false;

		// Besides being alive, the unit must be affordable with the current anima.
		if (!m_unit.isDeadEnd && m_unit.lifeHp > 0 && animaManager.anima >= m_unit.animaCost)
		{
			ret = true;
		}

		return ret;
	}

	/// <summary>
	/// コストアップ時のアニメーション.
	/// </summary>
	private void StepPenaltyAnimationForCostUp()
	{
		// 時間経過.
		m_penalty_cost_count_up_time += Time.deltaTime;

		// Fraction of the count-up elapsed, reaching 1 after COST_PENALTY_COUNT_UP_SEC seconds.
		float rate = m_penalty_cost_count_up_time / OKUtility.COST_PENALTY_COUNT_UP_SEC;

		var before_cost = m_unit.animaCost - m_unit.addAnimaCost;

		m_mana_cost_label.color = Color.red;
		spr_cost.fillAmount = 1f;
		// Moves the label from the old cost to the new one. With animaCost 12 and addAnimaCost 4
		// it starts at 8 and shows 10 at rate 0.5; the int cast truncates.
		m_mana_cost_label.text = ((int)(((m_unit.animaCost - before_cost) * rate) + before_cost)).ToString();

		if (rate >= 1)
		{
			m_penalty_cost_up_icon.gameObject.SetActive(false);
			// Clamping the timer to the full duration lets StmUpdateDisable get past its counting
			// guard.
			m_penalty_cost_count_up_time = OKUtility.COST_PENALTY_COUNT_UP_SEC;
			m_cost_penalty_state = eCostPenaltyState.COST_DOWN;

			m_penalty_cost_down_icon.gameObject.SetActive(true);
			m_penalty_cost_icon.gameObject.SetActive(false);

			// アニメーションの位置を全体の経過時間に合わせる.
			var tweenAlpha = m_penalty_cost_down_icon.GetComponent<TweenAlpha>();
			// Starts the fade at the global effect time's phase; duration 0.5 at time 1.3 gives
			// 0.3 / 0.5 = 0.6.
			tweenAlpha.tweenFactor = BattleUI.timeForEffect % tweenAlpha.duration / tweenAlpha.duration;
		}
	}

	/// <summary>
	/// コストダウン時のアニメーション
	/// </summary>
	private void StepPenaltyAnimationForCostDown()
	{
		var r = 1f;
		var g = 1f;
		var b = 1f;

		// In STANDBY red pulses 0→1 with green and blue fixed at 1, a cyan-to-white pulse.
		// Otherwise red pulses 0.7→1 with no green or blue, a dark-to-bright red pulse.
		if (stateMachine.stateCur == eState.STANDBY) {
			r = Color.white.r * Mathf.Sin (m_radian_cost_penalty);
			g = (Color.white.g - 1) * Mathf.Sin (m_radian_cost_penalty) + 1f;
			b = (Color.white.b - 1) * Mathf.Sin (m_radian_cost_penalty) + 1f;
		} else {
			r = (Color.red.r - 0.7f) * Mathf.Sin (m_radian_cost_penalty) + 0.7f;
			g = Color.red.g * Mathf.Sin (m_radian_cost_penalty) ;
			b = Color.red.b * Mathf.Sin (m_radian_cost_penalty);

		}
		m_mana_cost_label.text = m_unit.animaCost.ToString();
		m_mana_cost_label.color = new Color(r, g, b);

		// Pulsing lasts until the added cost is gone; then the plain icon returns and the phase
		// goes back to IDLE.
		if (m_unit.addAnimaCost <= 0)
		{
			m_penalty_cost_down_icon.gameObject.SetActive(false);
			m_penalty_cost_icon.gameObject.SetActive(true);
			m_mana_cost_label.color = Color.white;
			m_cost_penalty_state = eCostPenaltyState.IDLE;
		}
	}

	private void StepPenaltyAnimation()
	{
		// Leaves the label alone while the death clip plays.
		if (this.m_button_anim.GetCurrentAnimatorStateInfo(0).IsName(ANIM_DEAD_UNIT)) {
			return;
		}

		switch (m_cost_penalty_state)
		{
		case eCostPenaltyState.COST_UP:
			StepPenaltyAnimationForCostUp();
			break;

		case eCostPenaltyState.COST_DOWN:
			StepPenaltyAnimationForCostDown();
			break;

		default:
			if (m_unit.addAnimaCost <= 0)
			{
				m_penalty_cost_down_icon.gameObject.SetActive(false);
			}

			// Red when the cost plus the pending penalty exceeds the anima now available.
			if (m_unit.animaCost + m_unit.addAnimaCost > animaManager.anima)
			{
				m_mana_cost_label.color = Color.red;
			}
			else
			{
				m_mana_cost_label.color = Color.white;
			}
			break;
		}

	}

	/// <summary>
	/// ボス/キャラ共にセットアップ.
	/// </summary>
	private void SetBackgroundSprite()
	{
		// Hides every background child, then shows only "Cannon" or "Ground", so exactly one is
		// visible if that child exists.
		var background = transformex.transform.FindChild("Pivot/Background").gameObject;

		foreach (Transform t in background.transform)
		{
			t.gameObject.SetActive(false);
		}

		var spriteName = "Ground";
		if(m_is_baller) {
			spriteName = "Cannon";
		}

		background.transform.FindChild(spriteName).gameObject.SetActive(true);
	}

	#region Cannon functions.

	/// <summary>
	/// 小大砲演出エフェクトの一時停止を切り替える.
	/// </summary>
	public void UnitMoveEffect(bool _isMove)
	{
		if (m_move_effect != null)
		{
			// Pauses the effect when _isMove is false and resumes it when true; it does nothing
			// without an effect.
			m_move_effect.m_is_pause = !_isMove;
		}
	}

	public void UnitRemoveEffect()
	{
		// Stops the effect, empties the button manager's list and returns this button to STANDBY.
		if (m_move_effect != null)
		{
			m_move_effect.m_is_active = false;
			battleUI.unitButtonManager.Clear();
			m_move_effect = null;
			CancelEntryUnit();
		}
	}
	#endregion

	#region State machine.

	#region Fighting (Cannon...)

	void StmEnterFighting()
	{
		// Swaps the standby panel and cost label for the energy-cost grid.
		m_need_energy_grid.gameObject.SetActive(true);
		m_standby_obj.SetActive(false);
		m_mana_cost_label.gameObject.SetActive(false);
	}

	void StmUpdateFighting()
	{
		// RESERVED shares this handler but stays put here; it is left only through
		// OnCannonEntryEffectEnd, CancelEntryUnit or Reset. A unit not standing by is still in
		// play, so nothing changes.
		if (!m_unit.IsStatePlyStandBy() || stateMachine.stateCur == eState.RESERVED) {
			return;
		}

		// A death sends the role to DEAD, which starts the penalty display, and refreshes the job
		// types used for arts.
		if (m_unit.IsStateDeadPrev()) {
			m_fight = false;
			unitManager.UpdateArtsJobTypes();
			stateMachine.ChangeState(eState.DEAD);
			return;
		}

		if (!m_unit.IsStateReadyNext() ) {
			m_fight = false;
			stateMachine.ChangeState(eState.STANDBY);
			// Runs the standby update in the same frame, so a unit that cannot afford re-entry
			// moves on to DISABLE at once.
			stateMachine.ExecUpdate();	// Play "NeedCost" animation too.
			animStateMachine.ChangeState(eStateAnim.IDLE_COST_OK, false);
		}
	}
	#endregion

	#region Standby

	void StmEnterStandby()
	{
		m_standby_obj.SetActive(true);

		m_standby_icon.gameObject.SetActive(true);
		m_mana_cost_label.gameObject.SetActive(true);
		m_need_energy_grid.gameObject.SetActive(false);
	}

	void StmUpdateStandby()
	{
		// functional objects, ready or stand by -> Fighting animation.
		if (this.m_unit.IsStatePlyStandBy() == false && this.m_unit.IsStateReady() == false) {
			stateMachine.ChangeState (eState.FIGHTING);
			return;
		}
		// functional objects, ready or stand by -> Disable animation.
		else if (this.m_unit.IsStateReadyNext() == false && this.m_unit.IsStateReady() == false && animaManager.anima < m_unit.animaCost) {
			stateMachine.ChangeState(eState.DISABLE);
			return;
		}

		// 480 degrees per second with a 3-unit amplitude gives a 0.75 s bob; at time 0.1875 the
		// angle is 90° and the icon sits 3 above rest.
		var f = Mathf.Sin(BattleUI.timeForEffect * 480f * Mathf.PI / 180) * 3f;
		m_standby_icon.transform.localPosition = new Vector3(m_standby_icon.transform.localPosition.x, m_standby_icon_default_posY + f, m_standby_icon.transform.localPosition.z);
	}
	#endregion

	#region Default.

	/// <summary>
	/// Keeps the standby panel but hides its standby icon.
	/// </summary>
	void StmEnterDisable()
	{
		m_standby_obj.SetActive (true);
		m_standby_icon.gameObject.SetActive (false);
	}
	
	void StmUpdateDisable()
	{
		// Also the update for DEAD: it starts the penalty count-up after the death clip, blocks
		// until counting finishes, may start the tutorial, then returns to STANDBY once the anima
		// covers the cost.
		m_mana_cost_label.gameObject.SetActive(true);

		// ペナルティアニメーションを開始.
		if (m_is_need_penalty_anim) {
			// 撃破アニメーション中は待つ.
			var animInfo = this.m_button_anim.GetCurrentAnimatorStateInfo(0);
			if (animInfo.IsName(ANIM_DEAD_UNIT)) {
				return;
			}

			m_penalty_cost_up_icon.gameObject.SetActive(true);
			m_penalty_cost_icon.gameObject.SetActive(false);
			m_penalty_cost_count_up_time = 0;
			m_cost_penalty_state = eCostPenaltyState.COST_UP;
			m_is_need_penalty_anim = false;
		}

		// Still counting up: the role change waits until the label has reached the new cost.
		if (m_penalty_cost_count_up_time < OKUtility.COST_PENALTY_COUNT_UP_SEC) {
			return;
		}

		// Tutorial
		if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.BATTLE_CHANGE_AIR) &&
			m_cost_penalty_state == eCostPenaltyState.COST_DOWN && !UITutorialManager.IsPlaying()) {
			UITutorialManager.Setup(Tutorial.eFlags.BATTLE_CHANGE_AIR, 0);
			if (UITutorialManager.IsPlaying()) {
				var tutor = (UITutorialManager.activeTutorialController as UITutorialBattleDesc2);
				tutor.TargetUnit(this, m_mana_cost_label, cannon);
				return;
			}
		}


		if (m_unit.IsStatePlyStandBy() && this.animaManager.anima >= this.m_unit.animaCost) {
			stateMachine.ChangeState(eState.STANDBY);
			m_mana_cost_label.color = Color.white;
		}
	}
	
	void StmEnterDead()
	{
		// 基本的な表示を優先
		m_standby_obj.SetActive(true);
		m_standby_icon.gameObject.SetActive(false);
		m_need_energy_grid.gameObject.SetActive(false);
		
		// ペナルティアニメーション
		var animator = obj_char[0].GetComponent<Animator>();
		if (animator != null) {
			// Jumps the character animator to the start of "Penalty" and evaluates it at once, so
			// the first frame already shows it.
			animator.Play ("Penalty", 0, 0);
			animator.Update (0);
		}

		m_penalty_cost.text = "+" + m_unit.addAnimaCost.ToString();
		// Shows the pre-penalty cost with a "+N" beside it; for cost 12 with 4 added the label
		// reads 8 and "+4", and the count-up then climbs to 12.
		m_mana_cost_label.text = (m_unit.animaCost - m_unit.addAnimaCost).ToString();
		
		
		m_is_need_penalty_anim = true;
	}
	
	void StmUpdateNone()
	{
	}

	#endregion

	#endregion

	#region 

	public void ChangeElement() {
		// Exact float comparison; only a change in the unit's rate rewrites the label.
		if (m_unit.atkElementRate == m_element_rate) return;

		m_element_rate = m_unit.atkElementRate;
		elementPercent.text = string.Empty + Mathf.RoundToInt(m_element_rate * 100) + "%";
	}

	/// Set enable of unitbutton active display.
	public void SetActive(bool active) {
		m_is_active = active;
	}

	/// <summary>
	/// Battle results.
	/// </summary>
	public void SetBattleEnd() {
		// Set data.
		m_is_active = false;
		// Stops Run and OnClick for good, shows the standby layout, plays the end clip and
		// disables every child collider, inactive ones included.
		m_is_work = false;

		m_standby_obj.SetActive(true);
		m_standby_icon.gameObject.SetActive(true);
		m_mana_cost_label.gameObject.SetActive(true);
		m_need_energy_grid.gameObject.SetActive(false);
		animStateMachine.ChangeState(eStateAnim.BATTLE_END, false);

		// Disable colliders.
		var cols = GetComponentsInChildren<Collider>(true);
		foreach (var col in cols) {
			col.enabled = false;
		}
	}

	#endregion
}
