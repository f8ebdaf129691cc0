/*
 * Runs the battle HUD. Init builds the unit buttons from the active deck and records the resting
 * heights of the header, footer and footer-top panels, and Update then slides those panels toward
 * or away from those heights each frame. A four-state machine (NORMAL, SM_SELECT_AREA, SM_EXEC,
 * SM_CUTIN) drives special-motion targeting. SetupSkill stores smUnit and enters area selection,
 * which dims the screen and spawns the hit-area and enable-range objects. ExecSkill leaves
 * selection toward SM_EXEC, so the exit handler fires smUnit.ExecuteSkill with the captured
 * targets; CancelSkill tears everything down and returns to NORMAL. Run must be called every frame
 * from outside to advance the state machine, while Update only slides panels and handles forced
 * cancellation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SpAbility = GameClass.SpecialMotionInfo;

// バトル中UI
public class BattleUI : BattleBehaviour
{
	/// <summary>
	/// Range indicator prefabs for area selection. StmEnterSMSelectArea uses the plain variants
	/// when the skill's isTargetEnemy is true and the "2" variants when it is false.
	/// </summary>
	const string ENABLE_RANGE_BAR_PREFAB_PATH = "Prefabs/Battle/LSFSEnableRangeBar";
	const string ARTS_RANGE_AIR_PREFAB_PATH = "Prefabs/Battle/ArtsRange_Air";
	const string ARTS_RANGE_GROUND_PREFAB_PATH = "Prefabs/Battle/ArtsRange_Ground";
	const string ARTS_RANGE_AIRGROUND_PREFAB_PATH = "Prefabs/Battle/ArtsRange_AirGround";
	const string ARTS_RANGE_AIR_FRIEND_PREFAB_PATH = "Prefabs/Battle/ArtsRange_Air2";
	const string ARTS_RANGE_GROUND_FRIEND_PREFAB_PATH = "Prefabs/Battle/ArtsRange_Ground2";
	const string ARTS_RANGE_AIRGROUND_FRIEND_PREFAB_PATH = "Prefabs/Battle/ArtsRange_AirGround2";

	/// <summary>
	/// Cannon and ground buttons load the same prefab path. They differ only in their parent
	/// container and in the extra true argument that cannon slots pass to Init.
	/// </summary>
	const string PATH_UNIT_BUTTON_PREFAB = "Prefabs/UI/BattleUnitButton";
	const string PATH_CANNON_UNIT_BUTTON_PREFAB = "Prefabs/UI/BattleUnitButton";
	/// <summary>
	/// A panel moves AWAY_LENGTH_Y / AWAY_TIME = 350 / 0.2 = 1750 units per second of unscaled
	/// time, so a full slide takes 0.2 s even when the game is paused or sped up.
	/// </summary>
	const float AWAY_LENGTH_Y = 350f;
	const float AWAY_TIME = 0.2f;
	const string BOSS_CUTIN_PREFAB = "Ui/BattleIndicator/Prefab/BattleBossName";

	/// <summary>
	/// The handler table for these states is built lazily in the stateMachine property.
	/// </summary>
	protected enum eState
	{
		NORMAL = 0,
		SM_SELECT_AREA,
		SM_EXEC,
		SM_CUTIN,
	}

	[SerializeField]
	private float m_icon_distance;

	private Transform m_unit_buttons_ground;
	/// <summary>
	/// Looked up on first use and cached. If the path is missing, the field stays null and the
	/// lookup is retried on the next access.
	/// </summary>
	private Transform unitButtonsGround
	{
		get
		{
			if (m_unit_buttons_ground == null)
			{
				m_unit_buttons_ground = transformex.transform.FindChild("FooterUI/UnitButtons/Attach");
			}
			return m_unit_buttons_ground;
		}
	}
	private Transform m_unit_buttons_baller;
	private Transform unitButtonsBaller
	{
		get
		{
			if (m_unit_buttons_baller == null)
			{
				// If the cannon button path is missing or throws, the header button container is used instead.
				try{
					m_unit_buttons_baller = transformex.transform.FindChild("FooterUI/CannonUnitButtons/Attach");
					if (m_unit_buttons_baller == null)
					{
						m_unit_buttons_baller = transformex.transform.FindChild("HeaderUI/UnitButtons/Attach");
					}
				}
				catch(System.Exception)
				{
					m_unit_buttons_baller = transformex.transform.FindChild("HeaderUI/UnitButtons/Attach");
				}
			}
			return m_unit_buttons_baller;
		}
	}
	private Transform m_unit_buttons_friend;
	private Transform unitButtonsFriend
	{
		get
		{
			if (m_unit_buttons_friend == null)
			{
				m_unit_buttons_friend = transformex.transform.FindChild("FooterUI/FriendUnitButton/Attach");
			}
			return m_unit_buttons_friend;
		}
	}

	/// <summary>
	/// Backing fields for the lazily built panel properties below.
	/// </summary>
	private Transform m_header;
	private Transform m_footer;
	private Transform m_footer_top;

	private Transform m_pause_button;
	private Transform pauseButton
	{
		get 
		{
			if (m_pause_button == null) 
			{
				m_pause_button = transformex.transform.FindChild("ButtonPause");
			}

			return m_pause_button;
		}
	}

	private Transform m_speed_button;
	private Transform speedButton
	{
		get
		{
			if (m_speed_button == null)
			{
				m_speed_button = transformex.transform.FindChild("ButtonSpeedUp");
			}

			return m_speed_button;
		}
	}

	private Transform m_speed_button_visual;
	private Transform speedButtonVisual
	{
		get
		{
			if (m_speed_button_visual == null)
			{
				m_speed_button_visual = transformex.transform.FindChild("ButtonSpeedUpVisual");
			}

			return m_speed_button_visual;
		}
	}

	/// <summary>
	/// On first access, every child sprite's anchor targets are cleared and every UIAnchor is set
	/// to run only once. This stops the anchor system from repositioning the panel each frame,
	/// which would overwrite the localPosition that StepAwayHeaderUI animates.
	/// </summary>
	private Transform header
	{
		get
		{
			if (m_header == null)
			{
				m_header = transformex.transform.FindChild("HeaderUI");
				UISprite[] sprites = m_header.gameObject.GetComponentsInChildren<UISprite>();
				foreach (UISprite sprite in sprites)
				{
					sprite.topAnchor.target = null;
					sprite.bottomAnchor.target = null;
					sprite.leftAnchor.target = null;
					sprite.rightAnchor.target = null;
				}
				UIAnchor[] anchors = m_header.gameObject.GetComponentsInChildren<UIAnchor>();
				foreach (UIAnchor anchor in anchors)
				{
					anchor.runOnlyOnce = true;
				}
			}

			return m_header;
		}
	}

	/// <summary>
	/// X origins of the first ground button and the first cannon button, used by Init when placing
	/// buttons.
	/// </summary>
	private float m_start_xpos;
	private float m_start_xpos_baller;

	/// <summary>
	/// Like the header and the footer top, the footer's UIAnchors run only once
	/// (runOnlyOnce true).
	/// </summary>
	private Transform footer
	{
		get
		{
			if (m_footer == null)
			{
				m_footer = transformex.transform.FindChild("FooterUI");
				UISprite[] sprites = m_footer.gameObject.GetComponentsInChildren<UISprite>();
				foreach (UISprite sprite in sprites)
				{
					sprite.topAnchor.target = null;
					sprite.bottomAnchor.target = null;
					sprite.leftAnchor.target = null;
					sprite.rightAnchor.target = null;
				}
				UIAnchor[] anchors = m_footer.gameObject.GetComponentsInChildren<UIAnchor>();
				foreach (UIAnchor anchor in anchors)
				{
					anchor.runOnlyOnce = true;
				}
			}
			return m_footer;
		}
	}

	private Transform footerTop
	{
		get
		{
			if (m_footer_top == null)
			{
				m_footer_top = transformex.transform.FindChild("FooterTopUI");
				UISprite[] sprites = m_footer_top.gameObject.GetComponentsInChildren<UISprite>();
				foreach (UISprite sprite in sprites)
				{
					sprite.topAnchor.target = null;
					sprite.bottomAnchor.target = null;
					sprite.leftAnchor.target = null;
					sprite.rightAnchor.target = null;
				}
				UIAnchor[] anchors = m_footer_top.gameObject.GetComponentsInChildren<UIAnchor>();
				foreach (UIAnchor anchor in anchors)
				{
					anchor.runOnlyOnce = true;
				}
			}
			return m_footer_top;
		}
	}

	private Camera m_ui_camera;
	/// <summary>
	/// The first Camera found on this object or its parents. It is handed to the hit area during
	/// area selection.
	/// </summary>
	public Camera uiCamera
	{
		get
		{
			if (m_ui_camera == null)
			{
				m_ui_camera = GetComponentInParent<Camera>();
			}
			return m_ui_camera;
		}
	}

	/// <summary>
	/// Resting Y positions captured in Init. The slide steps return panels to these values, and
	/// isStandbyUI compares against them.
	/// </summary>
	private float m_header_base_pos;
	private float m_footer_base_pos;
	private float m_footertop_base_pos;

	/// <summary>
	/// Targets for the per-frame slides. Setting a flag does not move anything at once; the
	/// StepAway methods ease the panel over about AWAY_TIME.
	/// </summary>
	private bool m_header_away;
	private bool m_footer_away;
	private bool m_footertop_away;

	/// <summary>
	/// Gates the slide steps in Update until Init has recorded the base positions. Without it, the
	/// panels would be driven toward a base of 0.
	/// </summary>
	private bool m_away_pos_checked;

	private DropItemCounter m_drop_item_counter;

	private SoulSkillButton m_soul_skill_button;
	private SoulSkillButton soulSkillButton
	{
		get
		{
			if (m_soul_skill_button == null)
			{
				m_soul_skill_button = transformex.transform.FindChild("FooterUI/SoulButton").GetComponent<SoulSkillButton>();
			}
			return m_soul_skill_button;
		}
	}

	private SoulSkillDescription m_soul_skill_description;
	public SoulSkillDescription soulSkillDescription
	{
		get
		{
			if (m_soul_skill_description == null)
			{
				m_soul_skill_description = transformex.transform.FindChild("SoulSkillDescription").GetComponent<SoulSkillDescription>();
			}
			return m_soul_skill_description;
		}
	}

	/// <summary>
	/// Filled by Init in this order: cannon slots, then ground slots, then the helper. The list is
	/// cleared at the start of each Init.
	/// </summary>
	private List<BattleUnitButton> m_entry_unit_buttons = new List<BattleUnitButton>();
	private BattleUnitButtonManager m_unit_button_manager = new BattleUnitButtonManager();
	public List<BattleUnitButton> entryUnitButtonList { get { return m_entry_unit_buttons; } }

	private TelvaTixBase m_sm_unit;
	/// <summary>
	/// The unit whose special motion is being set up. It is assigned by SetupSkill and read by
	/// every SM state handler, so it must be non-null before SM_SELECT_AREA is entered.
	/// </summary>
	public TelvaTixBase smUnit
	{
		get
		{
			return m_sm_unit;
		}
		set
		{
			m_sm_unit = value;
		}
	}

	private int m_sm_total_damage;
	/// <summary>
	/// A written value is kept only while in SM_EXEC or SM_CUTIN. In any other state a write stores
	/// 0, e.g. assigning 500 during NORMAL reads back as 0.
	/// </summary>
	public int smTotalDamage
	{
		get
		{
			return m_sm_total_damage;
		}
		set
		{
			if (stateMachine.stateCur == eState.SM_EXEC || stateMachine.stateCur == eState.SM_CUTIN)
			{
				m_sm_total_damage = value;
			}
			else
			{
				m_sm_total_damage = 0;
			}
		}
	}

	/// <summary>
	/// Captured from the hit area when area selection exits, then passed to smUnit.ExecuteSkill.
	/// </summary>
	private Vector3 m_skill_target_position;
	private List<UnitBase> m_skill_main_targets;
	public List<UnitBase> skillMainTargets { get { return m_skill_main_targets; } }
	private List<UnitBase> m_skill_sub_targets;
	/// <summary>
	/// Dereferences m_skill_area, so it is only usable once area selection has created the hit
	/// area.
	/// </summary>
	public bool isExistSkillTargetInArea { get { return m_skill_area.IsExistUnitInArea(); } }
	private LSHitArea m_skill_area;
	public LSHitArea skillArea { get{return m_skill_area;}}
	private LSEnableRangeArea m_skill_enable_area;
	public LSEnableRangeArea skillEnableArea {get{return m_skill_enable_area;}}
	private UseSkillNavigation m_skill_navi;
	/// <summary>
	/// Found under this transform on first use, and Init is called on it only if it reports it is
	/// not yet initialized.
	/// </summary>
	private UseSkillNavigation skillNatigation
	{
		get
		{
			if (m_skill_navi == null)
			{
				m_skill_navi = transformex.transform.FindChild("UseSkillNavigation").GetComponent<UseSkillNavigation>();
				if (m_skill_navi.isInitialized == false)
				{
					m_skill_navi.Init();
				}
			}
			return m_skill_navi;
		}
	}

	private CallCharacter m_call_character;
	public CallCharacter callCharacter
	{
		get
		{
			if (m_call_character == null)
			{
				// The true argument makes the search include inactive children.
				m_call_character = transformex.transform.GetComponentInChildren<CallCharacter>(true);
			}
			return m_call_character;
		}
	}

	private UICannonMode m_ui_cannon_mode;
	private UICannonMode uiCannonMode
	{
		get
		{
			if(m_ui_cannon_mode==null)
			{
				m_ui_cannon_mode = transformex.transform.FindChild("CannonMode").GetComponent<UICannonMode>();
			}
			return m_ui_cannon_mode;
		}
	}

	private TutorialSerif m_tutorial_serif;
	public TutorialSerif tutorialSerif
	{
		get
		{
			if (m_tutorial_serif == null)
			{
				m_tutorial_serif = TutorialSerif.Load(transform);
			}

			return m_tutorial_serif;
		}
	}
	
	private TutorialAttention m_tutorial_attention;
	public TutorialAttention tutorialAttention
	{
		get
		{
			if (m_tutorial_attention == null)
			{
				m_tutorial_attention = TutorialAttention.Load(transform);
			}

			return m_tutorial_attention;
		}
	}

	/// <summary>
	/// StmEnterNormal sets both flags back to true each time NORMAL is entered.
	/// </summary>
	private bool m_is_can_spawn_reserve = true;
	public bool isCanSpawnReserve { get { return m_is_can_spawn_reserve; } set { m_is_can_spawn_reserve = value; } }
	private bool m_is_can_use_skill = true;
	public bool isCanUseSkill { get { return m_is_can_use_skill; } set { m_is_can_use_skill = value; } }

	/// <summary>
	/// True only when every panel is at or inside its rest position: the header not above its base,
	/// and the footer and footer top not below theirs. A panel that is away or still sliding makes
	/// this false, e.g. a header at base + 10 returns false.
	/// </summary>
	public bool isStandbyUI
	{
		get 
		{
			if (header.localPosition.y > m_header_base_pos)
			{
				return false;
			}

			if (footer.localPosition.y < m_footer_base_pos)
			{
				return false;
			}

			if (footerTop.localPosition.y < m_footertop_base_pos)
			{
				return false;
			}

			return true;
		}
	}
	public bool isCannonUiDisplayed{get{return uiCannonMode.IsDisplayed;}}

	public bool isHeaderAway{get{return m_header_away;}}

	private LSFSDescription m_lsfs_description;
	private LSFSDescription lsfsDescription
	{
		get
		{
			if (m_lsfs_description == null)
			{
				// Searched with inactive children included, then cached.
				m_lsfs_description = GetComponentInChildren<LSFSDescription>(true);
			}
			return m_lsfs_description;
		}
	}

	public DropItemCounter dropItemCounter
	{
		get
		{
			if (m_drop_item_counter == null)
			{
				m_drop_item_counter = transformex.transform.FindChild("HeaderUI/CollectItems/Items").GetComponent<DropItemCounter>();
			}

			return m_drop_item_counter;
		}
	}
	/// <summary>
	/// Static, so one value is shared by all instances. Run adds scaled deltaTime to it each frame,
	/// and Init resets it to 0.
	/// </summary>
	public static float timeForEffect { get { return m_time_for_effect; } }
	private static float m_time_for_effect;
	
	/// <summary>
	/// Must run before Update's slides or Run. It creates the buttons, captures the panel base
	/// positions (after the getters have detached anchors), and initializes navigation, cannon mode
	/// and the soul button.
	/// </summary>
	public virtual void Init()
	{
		dropItemCounter.Init();
		m_time_for_effect = 0f;

		m_mask.sortingOrder = OKUtility.MASK_ORDER_IN_LAYER_DEFAULT;
		m_default_mask_position = m_mask.transform.position;
		m_entry_unit_buttons.Clear();
		
		// deck_id is 1-based: a deck_id of 1 selects decks[0].
		GameClass.DeckData deck = ServerCache.cacheGameData.decks[ServerCache.battleStartData.deck_id - 1];
		List<TelvaTixBase> playerUnitsTable = new List<TelvaTixBase>();
		List<TelvaTixBase> CannonUnitsTable = new List<TelvaTixBase>();
		List<TelvaTixBase> GroundUnitsTable = new List<TelvaTixBase>();
		// Find is used only to visit the units. The lambda always returns false, so it walks every
		// player unit and sorts the non-core, non-friend TelvaTixBase units into the aerial and
		// ground tables.
		unitManager.playerUnits.Find((unit) =>
		{
			if (unit.isCoreUnit)
			{
				return false;
			}

			TelvaTixBase uPlayer = unit as TelvaTixBase;
			if (uPlayer == null)
			{
				return false;
			}

			if (uPlayer.IsFriend())
			{
				return false;
			}

			if (uPlayer.jobType == GameClass.WeaponParams.eJobType.ARIAL)
			{
				CannonUnitsTable.Add(uPlayer);
			}
			else
			{
				GroundUnitsTable.Add(uPlayer);
			}
			return false;
		});
		
		// Sorts by ascending attack range. The combined table lists all aerial units first, then
		// ground units, so with 2 aerial units the ground unit with the shortest range gets index
		// 2.
		System.Comparison<TelvaTixBase> comp = (TelvaTixBase a, TelvaTixBase b) => { return a.attackRange.CompareTo(b.attackRange); };  // 比較式
		
		CannonUnitsTable.Sort(comp);
		GroundUnitsTable.Sort(comp);
		
		playerUnitsTable.AddRange(CannonUnitsTable);
		playerUnitsTable.AddRange(GroundUnitsTable);
		
		// ボール
		for (int i = 0; i < deck.cannon_user_weapon_ids.Length; i++)
		{
			// An id of 0 or less marks an empty cannon slot; it gets no button, but its index
			// still shifts later buttons.
			if(deck.cannon_user_weapon_ids[i] <= 0)
			{
				continue;
			}
			
			UnitBase unit = unitManager.playerUnits.Find((target) =>
			{
				return target.uId == deck.cannon_user_weapon_ids[i];
			});

			GameObject unit_button_object = GL3UIUtility.LoadPrefab(PATH_CANNON_UNIT_BUTTON_PREFAB, unitButtonsBaller.transform);
			unit_button_object.transform.localPosition = new Vector3(m_start_xpos_baller + (m_icon_distance * i), 0f, 0f);
			BattleUnitButton unit_button = unit_button_object.GetComponent<BattleUnitButton>();

			unit_button.Init(unit, true);
			m_entry_unit_buttons.Add(unit_button);
			
			// formationSort becomes the unit's position in the combined aerial-then-ground table.
			// FindIndex yields -1 when no entry matches the id.
			unit.formationSort = playerUnitsTable.FindIndex((TelvaTixBase u)=>{ return u.uId == deck.cannon_user_weapon_ids[i]; });
		}

		// ここはすべてのボタンに対してする.
		for (int i = 0; i < deck.ground_user_weapon_ids.Length; i++)
		{
			// An id of 0 or less marks an empty ground slot, handled the same way as the cannon
			// slots.
			if (deck.ground_user_weapon_ids[i] <= 0)
			{
				continue;
			}
			
			UnitBase unit = unitManager.playerUnits.Find((target) =>
			{
				return target.uId == deck.ground_user_weapon_ids[i];
			});

			GameObject unit_button_object = GL3UIUtility.LoadPrefab(PATH_UNIT_BUTTON_PREFAB, unitButtonsGround.transform);
			unit_button_object.transform.localPosition = new Vector3(m_start_xpos + (m_icon_distance * i), 0f, 0f);
			BattleUnitButton unit_button = unit_button_object.GetComponent<BattleUnitButton>();

			unit_button.Init(unit);
			m_entry_unit_buttons.Add(unit_button);
			
			unit.formationSort = playerUnitsTable.FindIndex((TelvaTixBase u)=>{ return u.uId == deck.ground_user_weapon_ids[i]; });
		}

		// The helper (friend) unit gets one button at the origin of its own container. Its
		// IsBaller result selects the cannon-style Init. Its friend mark is cached so area
		// selection can hide it and NORMAL can show it again.
		if (unitManager.helper != null)
		{
			GameObject unit_button_object = GL3UIUtility.LoadPrefab(PATH_UNIT_BUTTON_PREFAB, unitButtonsFriend.transform);
			unit_button_object.transform.localPosition = new Vector3(0f, 0f, 0f);
			BattleUnitButton unit_button = unit_button_object.GetComponent<BattleUnitButton>();

			unit_button.Init(unitManager.helper, unitManager.helper.IsBaller());
			m_entry_unit_buttons.Add(unit_button);
			m_friendMark = unitManager.helper.transform.Find("UnitImage/BattleFriendMark(Clone)").gameObject;
		}

		// Reading header, footer and footerTop here also triggers their first-access anchor
		// detaching, so the recorded Y values are not reset by later anchoring.
		m_header_base_pos = header.localPosition.y;
		m_footer_base_pos = footer.localPosition.y;
		m_footertop_base_pos = footerTop.localPosition.y;
		m_away_pos_checked = true;

		if (skillNatigation.isInitialized == false)
		{
			skillNatigation.Init();
		}
		uiCannonMode.Init();

		// The soul skill button is given its manager data and then hidden.
		soulSkillButton.Init(this, battleManager.soulSkillManager.soulSkillInfo);
		soulSkillButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Slides panels every frame once Init has run. If the battle stops being playable during area
	/// selection, it cancels the skill, forces NORMAL without waiting for a normal transition, and
	/// hides the description with no animation.
	/// </summary>
	public void Update()
	{
		if(m_away_pos_checked == true)
		{
			StepAwayHeaderUI();
			StepAwayFooterUI();
			StepAwayFooterTopUI();
		}
		
		if (battleManager.isPlayable == false && stateMachine.stateCur == eState.SM_SELECT_AREA)
		{
			CancelSkill();
			stateMachine.ChangeStateImmediate(eState.NORMAL);
			skillNatigation.HideSkillDescImmediate();
		}
	}

	/// <summary>
	/// Linear search by reference over the entry buttons; returns null when no button holds this
	/// unit.
	/// </summary>
	public BattleUnitButton FindUnitButton(UnitBase unit)
	{
		foreach(BattleUnitButton v in entryUnitButtonList)
		{
			if(v.m_unit == unit)
			{
				return v;
			}
		}
		
		return null;
	}

	public void SetResumeData(BattleDropItemData _drop_item_data)
	{
		dropItemCounter.SetResumeData(_drop_item_data);
	}
	
	//---------------------------------

	private StateMachine<eState> m_fsm_etry;
	/// <summary>
	/// Each Add registers the update handler first and the enter and exit handlers in the fifth and
	/// sixth slots. SM_EXEC has only an empty update, so it sits there until an outside call
	/// changes the state.
	/// </summary>
	protected StateMachine<eState> stateMachine
	{
		get
		{
			if (m_fsm_etry == null)
			{
				m_fsm_etry = new StateMachine<eState>(eState.NORMAL);
				m_fsm_etry.Add(eState.NORMAL, StmUpdateNormal, null, null, StmEnterNormal, null);
				m_fsm_etry.Add(eState.SM_SELECT_AREA, StmUpdateSMSelectArea, null, null, StmEnterSMSelectArea, StmExitSMSelectArea);
				m_fsm_etry.Add(eState.SM_EXEC, StmUpdateNone, null, null, null, null);
				m_fsm_etry.Add(eState.SM_CUTIN, StmUpdateSMCutin, null, null, StmEnterSMCutin, null);
			}
			return m_fsm_etry;
		}
	}

	/// <summary>
	/// Re-enables reserve spawning and skill use, and shows the friend mark again after area
	/// selection hid it.
	/// </summary>
	private void StmEnterNormal()
	{
		isCanSpawnReserve = true;
		isCanUseSkill = true;
		if(m_friendMark !=null)
		{
			m_friendMark.SetActive(true);
		}
	}

	/// <summary>
	/// Unit buttons are ticked only while the battle is not paused, not aiming the ship, and no
	/// active skill is pausing play.
	/// </summary>
	private void StmUpdateNormal()
	{
		if (!IsEnableRun())
		{
			return;
		}

		// ユニットボタンの管理
		if (m_entry_unit_buttons != null)
		{
			foreach(BattleUnitButton v in m_entry_unit_buttons)
			{
				v.Run();
			}
		}
	}

	private bool IsEnableRun()
	{
		if (battleManager.isPaused || battleManager.pauseShipAiming || battleManager.pauseActvSkill)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Entering selection finishes any energy conversion at once and pauses active skills. It then
	/// dims the screen, locks the tank buttons, switches units to arts mode, spawns the hit area
	/// and the enable-range bar under the effect generator, and slides the footer away.
	/// </summary>
	private void StmEnterSMSelectArea()
	{
		if (jobEnergyPool != null)
		{
			jobEnergyPool.FinishConvertImmediate();
		}

		battleManager.m_lsfs_skill_selectable = true;
		battleManager.pauseActvSkill = true;
		BeginDim();

		battleUI.LockTankButton(true);

		unitManager.SetArtsMode(true);

		// Ground-only and fly-only search types pick their own prefab, and any other type uses the
		// air-and-ground prefab. Each comes in an enemy or friend variant.
		string path = ARTS_RANGE_AIRGROUND_PREFAB_PATH;
		bool bak = smUnit.specialMotionMgr.isTargetEnemy;
		if(smUnit.m_player_data.special_motion_info.search_target_type == UnitBase.eFindTargetType.GROUND_ONLY)
		{
			path = bak ? ARTS_RANGE_GROUND_PREFAB_PATH : ARTS_RANGE_GROUND_FRIEND_PREFAB_PATH;
		}
		else if( smUnit.m_player_data.special_motion_info.search_target_type == UnitBase.eFindTargetType.FLY_ONLY )
		{
			path = bak ? ARTS_RANGE_AIR_PREFAB_PATH : ARTS_RANGE_AIR_FRIEND_PREFAB_PATH;
		}
		else
		{
			path = bak ? ARTS_RANGE_AIRGROUND_PREFAB_PATH : ARTS_RANGE_AIRGROUND_FRIEND_PREFAB_PATH;
		}
		var prefab = ResourceManager.LoadToLocal<GameObject>(path);

		var obj = GL3UIUtility.CreateInstance(prefab, effectGenerator.transformex.transform);
		m_skill_area = obj.GetComponent<LSHitArea>();
		m_skill_area.Init(smUnit);
		m_skill_area.skillNavi = skillNatigation;
		m_skill_area.uiCamera = uiCamera;
		
		// The camera moves to PREPARE_SKILL only when the battle flag is set.
		if (battleManager.isBattle)
		{
			battleCamera.StateChangeEeee(BattleCamera.eState.PREPARE_SKILL, smUnit);
		}
		
		var enable_prefab = ResourceManager.LoadToLocal<GameObject>(ENABLE_RANGE_BAR_PREFAB_PATH);
		var enable_obj = GL3UIUtility.CreateInstance(enable_prefab, effectGenerator.transformex.transform);
		m_skill_enable_area = enable_obj.GetComponent<LSEnableRangeArea>();
		m_skill_enable_area.Init(smUnit);
		// The bar receives the full width of 2 × skillRange, e.g. a skillRange of 300 gives a
		// width of 600.
		m_skill_enable_area.SetWidth(smUnit.specialMotionMgr.skillRange * 2f);

		// For MYSELF or OTHER area types, the range bar is hidden. OTHER also hides the hit area,
		// while MYSELF keeps it. For other area types, description 1 is shown when no unit
		// overlaps the enable range, and description 0 when at least one does.
		bool isMyself = smUnit.m_player_data.special_motion_info.area_type == SpAbility.eEffectAreaType.MYSELF;
		bool isOther = smUnit.m_player_data.special_motion_info.area_type == SpAbility.eEffectAreaType.OTHER;
		bool existsMyUnitInArea = isOther || isMyself;
		bool ignoreOtherArea = isMyself;
		if(existsMyUnitInArea)
		{
			//範囲表示を消す
			m_skill_enable_area.gameObject.SetActive(false);
			if(!ignoreOtherArea)
			{
				m_skill_area.gameObject.SetActive(false);
			}
		}
		else
		{
			int idx = m_skill_enable_area.GetOverlapUnits().Count <= 0 ? 1 : 0;
			lsfsDescription.ChangeDescription(idx);
			lsfsDescription.View(true);
		}
	
		skillNatigation.DisplaySkillDesc(smUnit);

		if (jobEnergyPool != null)
		{
			jobEnergyPool.SetEnergyAppeal(smUnit.jobTypes, smUnit.m_player_data.special_motion_info.need_energy, true);
		}
	
		AwayFooterUI(true);
		if(m_friendMark !=null)
		{
			m_friendMark.SetActive(false);
		}
	}

	/// <summary>
	/// Runs once per frame while waiting for a tap. Navigation is enabled only while the hit area
	/// contains a unit, so confirming is impossible with an empty area.
	/// </summary>
	private void StmUpdateSMSelectArea()
	{
		// クリック待ち.
		m_skill_area.Run();
		UpdateUnitEffectsDepth();

		skillNatigation.SetIsEnable(m_skill_area.IsExistUnitInArea());
	}

	private void UpdateUnitEffectsDepth()
	{
		foreach (UnitBase unit in unitManager.playerUnits)
		{
			if (unit != null)
			{
				unit.UpdateEffectsDepth();
			}
		}

		foreach (UnitBase unit in unitManager.enemyUnits)
		{
			if (unit != null)
			{
				unit.UpdateEffectsDepth();
			}
		}
	}

	/// <summary>
	/// Unlocks the tank buttons and hides the range objects. Then it captures the area's position,
	/// bounds and targets, and hides those targets' HP bars over 0.5 s. If the next state is
	/// SM_EXEC, it fires the skill with the captured values; otherwise it restores the footer and
	/// returns the camera to AUTO. The capture must come before the objects are destroyed
	/// elsewhere.
	/// </summary>
	private void StmExitSMSelectArea()
	{
		battleManager.m_lsfs_skill_selectable = false;
		battleUI.LockTankButton(false);

		lsfsDescription.View(false);

		if (m_skill_area != null)
		{
			m_skill_area.Hide();
		}

		if (m_skill_enable_area != null)
		{
			m_skill_enable_area.Hide();
		}

		skillNatigation.HideSkillDesc();

		if (smUnit.m_player_data.special_motion_info != null)
		{
			if (jobEnergyPool != null)
			{
				jobEnergyPool.SetEnergyAppeal(smUnit.jobTypes, smUnit.m_player_data.special_motion_info.need_energy, false);
			}
		}

		if (m_skill_area != null)
		{
			m_skill_target_position = m_skill_area.transformex.position;
			m_bounds = m_skill_area.CalculateBounds();
		}
		if (m_skill_area != null)
		{
			m_skill_main_targets = m_skill_area.targetUnits;
		}
		if (m_skill_area != null)
		{
			m_skill_sub_targets = m_skill_area.subTargetUnits;
		}

		if (m_skill_main_targets != null)
		{
			foreach(var u in m_skill_main_targets)
			{
				u.HideHpBar(0.5f);
			}
		}

		if (m_skill_sub_targets != null)
		{
			foreach(var u in m_skill_sub_targets)
			{
				u.HideHpBar(0.5f);
			}
		}

		if (stateMachine.stateNext != eState.SM_EXEC)
		{
			AwayFooterUI(false);
			battleCamera.StateChangeEeee(BattleCamera.eState.AUTO, null);
		}
		else
		{
			smUnit.ExecuteSkill(m_skill_target_position, m_bounds, m_skill_main_targets, m_skill_sub_targets);
		}
	}
	
	/// <summary>
	/// Starts the cutin. StmUpdateSMCutin then polls until it stops playing and switches to
	/// SM_EXEC.
	/// </summary>
	private void StmEnterSMCutin()
	{
		cutinManager.PlayCutin(smUnit);
	}

	private void StmUpdateSMCutin()
	{
		if (cutinManager.IsCutinPlaying)
		{
			return ;
		}
		stateMachine.ChangeState(eState.SM_EXEC);
	}

	private void StmUpdateNone()
	{
	}

	//---------------------------------
	//---------------------------------
	// ------ 外部からのコンタクト ------
	//---------------------------------
	//---------------------------------
	public bool StateSelectArea()
	{
		return stateMachine.stateCur == eState.SM_SELECT_AREA;
	}

	public bool StateFire()
	{
		return stateMachine.stateCur == eState.SM_CUTIN || stateMachine.stateCur == eState.SM_EXEC;
	}

	/// <summary>
	/// Checks the away flags, not the panel positions. A panel still sliding back therefore counts
	/// as available as soon as its flag clears, provided the state is NORMAL.
	/// </summary>
	public bool IsCanPushUnitButton()
	{
		if (m_header_away || m_footer_away || (stateMachine.stateCur != eState.NORMAL))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The footer GameObject is always left active. Hiding slides it away and disables the unit
	/// buttons, while the header and footer top are switched on and off directly.
	/// </summary>
	public void SetActiveUI(bool _is_active)
	{
		header.gameObject.SetActive(_is_active);
		AwayFooterUI(!_is_active);
		footer.gameObject.SetActive(true);
		footerTop.gameObject.SetActive(_is_active);
	}

	public void SetActiveFooterTopUI(bool _is_active)
	{
		footerTop.gameObject.SetActive(_is_active);
	}

	public void SetActiveFooterUI()
	{
		footer.gameObject.SetActive(true);
		footerTop.gameObject.SetActive(true);
		AwayFooterUI(false);
	}

	/// <summary>
	/// Does nothing if there is no pause button. The speed button is shown only with no active
	/// tutorial, speedModeAvailable above 0 and isCleared set; otherwise it is forced off. The
	/// speed visual is hidden once isBattle is true, whatever _is_active is.
	/// </summary>
	public void SetActivePauseUI(bool _is_active)
	{
		if (pauseButton == null)
		{
			return;
		}

		pauseButton.gameObject.SetActive(_is_active);

		if (speedButton != null)
		{
			// チュートリアル中、スピードを解放していない、ボス戦前のデモ中は表示させない
			if (BattleTutorialManager.activeTutorialController == null && ServerCache.cacheGameData.speedModeAvailable > 0 && battleManager.isCleared == true)
			{
				speedButton.gameObject.SetActive(_is_active);
			}
			else
			{
				speedButton.gameObject.SetActive(false);
			}
			// バトル開始後は表示させない
			if (battleManager.isBattle == true)
			{
				speedButtonVisual.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Applies the same three conditions as SetActivePauseUI, but to the speed visual only.
	/// </summary>
	public void SetActiveSpeedUI(bool _is_active)
	{
		if (speedButtonVisual == null)
		{
			return;
		}

		// チュートリアル中、スピードを解放していない、ボス戦前のデモ中は表示させない
		if (BattleTutorialManager.activeTutorialController == null && ServerCache.cacheGameData.speedModeAvailable > 0 && battleManager.isCleared == true)
		{
			speedButtonVisual.gameObject.SetActive(_is_active);
		}
		else
		{
			speedButtonVisual.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Only sets the flag. StepAwayHeaderUI performs the movement over the following frames.
	/// </summary>
	public void AwayHeaderUI(bool _away)
	{
		m_header_away = _away;
	}

	/// <summary>
	/// Besides setting the flag, it turns every entry button off when away and on when returning,
	/// effective at once.
	/// </summary>
	public void AwayFooterUI(bool _away)
	{
		m_footer_away = _away;

		foreach(BattleUnitButton v in entryUnitButtonList)
		{
			v.SetActive(!_away);
		}
	}

	public void SetUnitButtonsBattleEnd()
	{
		foreach (BattleUnitButton v in entryUnitButtonList)
		{
			v.SetBattleEnd();
		}
	}

	public void AwayFooterTopUI(bool _away)
	{
		m_footertop_away = _away;
	}

	public void AwayUICannonMode(bool _away)
	{
		if(_away) uiCannonMode.Hide();
		else	uiCannonMode.Display();
	}
	public void DisplayUICannonMode(bool _isActive, bool _isRedisplay = false)
	{
		uiCannonMode.CannonUIDisplay(_isActive, _isRedisplay);
	}

	/// <summary>
	/// Hides the pause UI and sends the header, footer and footer top away together, or brings them
	/// all back.
	/// </summary>
	public void AwayStandardUI(bool _away)
	{
		SetActivePauseUI(!_away);
		AwayHeaderUI(_away);
		AwayFooterUI(_away);
		AwayFooterTopUI(_away);
	}

	/// <summary>
	/// Entry point for a special motion. smUnit must be assigned before the state change, because
	/// the enter handler reads it.
	/// </summary>
	public void SetupSkill(TelvaTixBase _unit)
	{
		smUnit = _unit;
		stateMachine.ChangeState(eState.SM_SELECT_AREA);
	}

	/// <summary>
	/// Undoes selection: HP bars and arts mode go off and active skills resume. The hit area and
	/// range bar are destroyed together because they are always created together. In battle the dim
	/// is removed; otherwise the camera goes to MOVE_FAIL aimed at the cannon. Finally the state
	/// returns to NORMAL.
	/// </summary>
	public void CancelSkill()
	{
		unitManager.ForceDisplayHpBar(false);
		unitManager.SetArtsMode(false);
		effectGenerator.SetmArtsRangeSelectingFlg(false);

		battleManager.pauseActvSkill = false;

		if (m_skill_area != null)
		{
			Destroy(m_skill_area.gameObject);
			Destroy(m_skill_enable_area.gameObject);
		}

		if (battleManager.isBattle)
		{
			EndDim();
		}
		else
		{
			battleCamera.StateChangeEeee(BattleCamera.eState.MOVE_FAIL, uiCannonMode.GetCannon());
		}

		stateMachine.ChangeState(eState.NORMAL);
	}

	/// <summary>
	/// Confirms the target. Leaving SM_SELECT_AREA for SM_EXEC makes its exit handler call
	/// ExecuteSkill with the captured targets. The unit is then flagged IsReserveSM and given a
	/// forced landing position.
	/// </summary>
	public void ExecSkill()
	{
		effectGenerator.SetmArtsRangeSelectingFlg(false);
		// ここで、開始. cutin と効果は別なのだ.
		m_skill_area.HideSkillTarget();
		stateMachine.ChangeState(eState.SM_EXEC);
		// セット完了したので、出力に回したよ.
		smUnit.IsReserveSM = true;
		smUnit.SetForceLandingPosition();
	}
	
	public void LockTankButton(bool _is_lock)
	{
		if (jobEnergyPool != null)
		{
			jobEnergyPool.LockTankButton(_is_lock);
		}
	}

	//----------------
	// maks
	//===
	[SerializeField]
	protected SpriteRenderer m_mask;
	/// <summary>
	/// The mask's resting position, saved in Init so that BeginDim can reuse its z in the
	/// foreground case.
	/// </summary>
	protected Vector3 m_default_mask_position;
	private Bounds m_bounds;
	/// <summary>
	/// With _is_foreground set, the mask keeps its default z. Otherwise it goes 10 past the largest
	/// unit image z, e.g. a largest z of 50 gives 60 (or the default z plus 10 if that is larger).
	/// The mask is centered on the camera, starts fully transparent and tweens to _alpha; a time of
	/// 0 applies it instantly.
	/// </summary>
	public virtual void BeginDim(float _alpha = 0.7f, bool _is_foreground = true, float time = 0f)
	{
		float z = m_default_mask_position.z;
		m_mask.sortingOrder = OKUtility.MASK_ORDER_IN_LAYER_ARTS;
		if (!_is_foreground)
		{
			float maxZ = z;
			for (int i = 0; i < unitManager.playerUnits.Count; i++)
			{
				if (maxZ >= unitManager.playerUnits[i].unitImage.position.z)
				{
					continue;
				}
				maxZ = unitManager.playerUnits[i].unitImage.position.z;
			}

			for (int i = 0; i < unitManager.enemyUnits.Count; i++)
			{
				if (maxZ >= unitManager.enemyUnits[i].unitImage.position.z)
				{
					continue;
				}
				maxZ = unitManager.enemyUnits[i].unitImage.position.z;
			}
			z = maxZ + 10f;
		}
		m_mask.transform.position = new Vector3(battleCamera.transformex.position.x, battleCamera.transformex.position.y, z);
		m_mask.color = new Color(m_mask.color.r, m_mask.color.g, m_mask.color.b, 0f);
		m_mask.gameObject.SetActive(true);
		StartCoroutine(RoutineTweenMaskAlpha(0f, _alpha, time));
		effectGenerator.SetmArtsRangeSelectingFlg(true);

		effectGenerator.OnCutSceneHide(true);
		shellManager.OnCutSceneHide(true);
		battleManager.bgManager.SetBgNearSortingLayerToBack(true);
		AddUnitEffectsCutSceneHide();
	}

	public void SetMaskSortingLayer(string layerName)
	{
		m_mask.sortingLayerName = layerName;
	}

	/// <summary>
	/// Durations under 0.01 s jump straight to the target alpha. Otherwise alpha is lerped per
	/// frame with scaled deltaTime and t is clamped, so the final frame lands exactly on `to`; e.g.
	/// time 0.5 at timer 0.25 gives the midpoint. A time scale of 0 stalls the tween.
	/// </summary>
	IEnumerator RoutineTweenMaskAlpha(float from, float to, float time)
	{
		Color color = m_mask.color;

		if (time < 0.01f)
		{
			color.a = to;
			m_mask.color = color;
			yield break;
		}

		color.a = from;
		m_mask.color = color;

		float timer = 0f;
		float t = 0f;
		while (timer < time)
		{
			timer += Time.deltaTime;

			t = timer / time;
			t = Mathf.Clamp01(t);
			color.a = Mathf.Lerp(from, to, t);
			m_mask.color = color;

			yield return null;
		}
	}

	protected void AddUnitEffectsCutSceneHide()
	{
		foreach (var unit in unitManager.playerUnits)
		{
			if (unit != null)
			{
				unit.AddEffectsCutSceneHide();
			}
		}

		foreach (var unit in unitManager.enemyUnits)
		{
			if (unit != null)
			{
				unit.AddEffectsCutSceneHide();
			}
		}
	}

	/// <summary>
	/// Hides the mask and restores its default sorting order. If the skill area still exists, its
	/// targets' depths are reset before it and the range bar are destroyed. Cut-scene hiding on
	/// effects, shells and the near background is switched off.
	/// </summary>
	public void EndDim()
	{
		m_mask.gameObject.SetActive(false);
		m_mask.sortingOrder = OKUtility.MASK_ORDER_IN_LAYER_DEFAULT;

		if (m_skill_area != null)
		{
			m_skill_area.ResetTargetUnitsDepth();
			Destroy(m_skill_area.gameObject);
			Destroy(m_skill_enable_area.gameObject);
		}

		effectGenerator.OnCutSceneHide(false);
		shellManager.OnCutSceneHide(false);
		battleManager.bgManager.SetBgNearSortingLayerToBack(false);
	}

	public void SetMaskColor(Color c)
	{
		m_mask.color = c;
	}

	/// <summary>
	/// Returns 10 whenever the mask is inactive, not its real z.
	/// </summary>
	public float GetMaskZ()
	{
		if (!m_mask.gameObject.activeSelf)
		{
			return 10.0f;
		}
		return m_mask.transform.position.z;
	}
	//===
	//----------------

	public virtual void StartCutIn()
	{
		// The enter handler plays the cutin, and its update handler advances to SM_EXEC when the
		// cutin ends.
		stateMachine.ChangeState(eState.SM_CUTIN);
	}

	public void StopCutScene()
	{
		unitManager.SetArtsMode(false);
		stateMachine.ChangeState(eState.NORMAL);
	}

	public bool IsInCutIn()
	{
		return stateMachine.stateCur == eState.SM_CUTIN;
	}

	public void UnitMoveEffect(bool _isMove = false)
	{
		foreach (BattleUnitButton button in m_entry_unit_buttons)
		{
			button.UnitMoveEffect(_isMove);
		}
	}

	public void UnitRemoveEffect()
	{
		foreach (BattleUnitButton button in m_entry_unit_buttons)
		{
			button.UnitRemoveEffect();
		}
	}

	/// <summary>
	/// Reads the field directly, not the lazy property, so it depends on Init having already
	/// populated it through uiCannonMode.
	/// </summary>
	public bool CannonModeBarMax()
	{
		return m_ui_cannon_mode.IsBarMax();
	}

	/// <summary>
	/// Called externally once per frame. It accumulates effect time, advances the state machine,
	/// then ticks navigation, cannon mode, the tutorial text, the static button update and the
	/// button manager, in that order.
	/// </summary>
	public virtual void Run()
	{
		m_time_for_effect += Time.deltaTime;

		stateMachine.ExecUpdate();
		skillNatigation.Run();
		uiCannonMode.Run();
		tutorialSerif.Run();
		BattleUnitButton.StaticUpdate();

		unitButtonManager.Run();
	}

	/// <summary>
	/// Keeps the mask centered on the camera in x and y while leaving its z unchanged.
	/// </summary>
	public void UpdateMaskPos()
	{
		Vector3 local_pos = m_mask.transform.position;
		local_pos.x = battleCamera.transformex.positionX;
		local_pos.y = battleCamera.transformex.positionY;
		m_mask.transform.position = local_pos;
	}

	public BattleUnitButtonManager unitButtonManager { get { return m_unit_button_manager; } }

	#region 画面外し
	/// <summary>
	/// The header slides upward when away, and the footer and footer top slide downward. Each frame
	/// moves 1750 × unscaled dt, e.g. about 29.2 units at 1/60 s, clamped so the panel stops
	/// exactly at base ± 350 or at base.
	/// </summary>
	void StepAwayHeaderUI()
	{
		float t = Time.unscaledDeltaTime;
		
		if (m_header_away)
		{
			if (header.localPosition.y < m_header_base_pos + AWAY_LENGTH_Y)
			{
				header.localPosition = new Vector3(header.localPosition.x, Mathf.Min(m_header_base_pos + AWAY_LENGTH_Y, header.localPosition.y + (AWAY_LENGTH_Y * t / AWAY_TIME)), header.localPosition.z);
			}
		}
		else if (header.localPosition.y > m_header_base_pos)
		{
			header.localPosition = new Vector3(header.localPosition.x, Mathf.Max(m_header_base_pos, header.localPosition.y - (AWAY_LENGTH_Y * t / AWAY_TIME)), header.localPosition.z);
		}
	}

	/// <summary>
	/// The same easing as the header, mirrored downward: the away target is base − 350, and
	/// returning stops at base.
	/// </summary>
	void StepAwayFooterUI()
	{
		float t = Time.unscaledDeltaTime;

		if (m_footer_away)
		{
			if (footer.localPosition.y > m_footer_base_pos - AWAY_LENGTH_Y)
			{
				footer.localPosition = new Vector3(footer.localPosition.x, Mathf.Max(m_footer_base_pos - AWAY_LENGTH_Y, footer.localPosition.y - (AWAY_LENGTH_Y * t / AWAY_TIME)), footer.localPosition.z);
			}
		}
		else if (footer.localPosition.y < m_footer_base_pos)
		{
			footer.localPosition = new Vector3(footer.localPosition.x, Mathf.Min(m_footer_base_pos, footer.localPosition.y + (AWAY_LENGTH_Y * t / AWAY_TIME)), footer.localPosition.z);
		}
	}

	/// <summary>
	/// Identical to the footer step, using the footer top's own flag and base.
	/// </summary>
	void StepAwayFooterTopUI()
	{
		float t = Time.unscaledDeltaTime;

		if (m_footertop_away) 
		{
			if (footerTop.localPosition.y > m_footertop_base_pos - AWAY_LENGTH_Y) 
			{
				footerTop.localPosition = new Vector3(footerTop.localPosition.x, Mathf.Max(m_footertop_base_pos - AWAY_LENGTH_Y, footerTop.localPosition.y - (AWAY_LENGTH_Y * t / AWAY_TIME)), footerTop.localPosition.z);
			}
		} 
		else if (footerTop.localPosition.y < m_footertop_base_pos) 
		{
			footerTop.localPosition = new Vector3(footerTop.localPosition.x, Mathf.Min(m_footertop_base_pos, footerTop.localPosition.y + (AWAY_LENGTH_Y * t / AWAY_TIME)), footerTop.localPosition.z);
		}
	}
	#endregion

	/// <summary>
	/// Assigned only when a helper exists, so every use checks it for null.
	/// </summary>
	GameObject m_friendMark;

	// ボスデモ．
	public void StartBossCutIn(UnityEngine.Animator _anim)
	{
		// Spawned 250 below this transform's local position and 20 further in z. The name is set
		// once per boss found, so with several bosses the last one in the enemy list wins.
		var cutin_object = GL3UIUtility.LoadPrefab(BOSS_CUTIN_PREFAB, transform);
		cutin_object.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y - 250.0f, transform.localPosition.z + 20.0f);
		var cutin = cutin_object.GetComponent<BattleBossName>();
		foreach (UnitEnemyBase enemy in unitManager.enemyUnits)
		{
			if (enemy.isBoss)
			{
				cutin.SetName(enemy.m_enemy_data.name, enemy.m_enemy_data.japanese_name, _anim);
			}
		}
	}

	public void SetCutSceneUnitsDepth(UnitBase main, List<UnitBase> targets)
	{
		// Sorts the caller's list in place. The main unit goes last, and the rest go in descending
		// image z, truncated to int, so images less than one unit apart compare equal.
		targets.Sort(delegate (UnitBase a, UnitBase b){
			if (a == main)
			{
				return 1;
			}

			if (b == main)
			{
				return -1;
			}

			var ret = (int)b.unitImage.localPosition.z - (int)a.unitImage.localPosition.z;
			return ret;
		});

		// The first target is placed at -(|maskZ| + UNIT_Z_DISTANCE) with order
		// MASK_ORDER_IN_LAYER_ARTS + 5. Each later target sits one UNIT_Z_DISTANCE further and one
		// order higher, so the main unit gets the deepest z and the highest order.
		float maskZ = m_mask.transform.localPosition.z;
		float depth = -(Mathf.Abs(maskZ) + OKUtility.UNIT_Z_DISTANCE);
		int order = OKUtility.MASK_ORDER_IN_LAYER_ARTS + 5;
		for (int i = 0, cnt = targets.Count; i < cnt; i++)
		{
			var target = targets[i];
			// The image's own local z is subtracted so that the image, not its parent, ends up at
			// the computed depth.
			target.transformex.localPositionZ = depth - target.unitImage.localPosition.z;
			target.SetOrderInLayer(order);
			depth -= OKUtility.UNIT_Z_DISTANCE;
			order++;
		}
	}

	/// <summary>
	/// Puts each target back at local z 0 and restores its default order. It undoes
	/// SetCutSceneUnitsDepth for the same list.
	/// </summary>
	public void ResetCutSceneUnitDepth(List<UnitBase> targets)
	{
		for (int i = 0, cnt = targets.Count; i < cnt; i++)
		{
			var target = targets[i];
			target.transformex.localPositionZ = 0;
			target.ResetOrderInLayer();
		}
	}

	// 次のバトルに持ち越さないようにボタン状態をクリア
	public void ResetSpeedButton()
	{
		// Clears the ButtonSpeed component's state if the speed button exists.
		if (speedButton != null)
		{
			speedButton.GetComponent<ButtonSpeed>().Clear();
		}
	}
}
