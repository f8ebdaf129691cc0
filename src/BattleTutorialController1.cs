/*
 * Runs the first battle tutorial as a chain of eState steps held in a StateMachine, advanced one
 * frame per Run call. The wave-one steps focus the camera, show serif text and have the player
 * deploy the units with ids CHARA01_ID to CHARA03_ID. The wave-two steps teach moving the cannon,
 * cannon mode with CHARA04_ID and an arts attack, and the RE steps follow the result screen. Most
 * steps set battleManager.pauseScenario and isPushableUI, and many hand off through m_next_state,
 * which StmScenarioWait reads. UndeadUnitDenialDead tops up m_undead_unit each frame, so a chosen
 * enemy stays alive until the lesson that is meant to defeat it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleTutorialController1 : BattleTutorialController
{
	/// <summary>
	/// Text set name passed together with a number to every tutorialSerif Setup and SetupAutoNext
	/// call in this class.
	/// </summary>
	const string TUTORIAL_TEXT_KEY = "Battle1";
	/// <summary>
	/// Values are in tutorial order and numbered from 0, so a state's integer doubles as the page
	/// number that GetCurrentPage reports. FINISH, the last entry, is 44. Inserting or reordering
	/// entries changes those page numbers.
	/// </summary>
	enum eState { 
		W1_START_WAIT = 0,
		W1_ENEMY_FOCUS,
		W1_ENEMY_DESC,
		W1_CANNON_FOCUS_01,
		W1_CANNON_DESC,
		W1_AIR_DESC,
		W1_CHARA_START_01,
		W1_CHARA_TAP_01,
		W1_INTERVAL_01,
		W1_CHARA_START_02,
		W1_CHARA_TAP_02,
		W1_INTERVAL_02,
		W1_CHARA_START_03,
		W1_CHARA_TAP_03,
		W1_INTERVAL_03,
		W1_CHARA_MERIT_DESC,
		W1_CLIMAX,
		W1_CLEAR_WAVE_02,
		W2_INIT,
		W2_START,
		W2_INTERVAL_04,
		W2_AERIAL_ATTACK_DESC1,
		W2_CANNON_MOVE_FOR_AERIAL, 
		W2_CHARA_START_04,
		W2_CHARA_TAP_04,
		W2_CHARA_SHOT_WAIT,
		W2_AERIAL_ATTACK_WAIT,
		W2_AERIAL_ATTACK_DESC2,
		W2_INTERVAL_05,
		W2_ARTS_IN_RANGE_WAIT,
		W2_ARTS_DESC,
		W2_ARTS_CHARA_TAP,
		W2_ARTS_EXEC_TAP,
		W2_ARTS_EXEC,
		W2_ALL_ENMEY_BREAK_WAIT,
		W2_ALL_ENMEY_BREAK_SUCCESS,
		W2_HEADQUARTER_FOCUS,
		W2_HEADQUARTER_DESC,
		W2_CLIMAX,
		RE_START_WAIT,
		RE_WIN_SERIF,
		RE_UNIT_LEVEL_UP_WAIT,
		RE_UNIT_LEVEL_UP,
		WAIT_TIME,
		FINISH
	};

	/// <summary>
	/// Y positions given to the serif box: the usual spot, and TUTORIAL_SERIF_UNDER_POS_Y for steps
	/// that place the text lower, such as while the headquarter is highlighted.
	/// </summary>
	readonly float TUTORIAL_SERIF_POS_Y = 150.0f;
	readonly float TUTORIAL_SERIF_UNDER_POS_Y = -330.0f;
	/// <summary>
	/// Added to the local x of the trigger enemy when wave one is cleared, moving it 900 units
	/// toward negative x.
	/// </summary>
	const float ENEMY_POS = -900.0f;
	/// <summary>
	/// Unit ids matched against player units and entry buttons to find the one unit that each step
	/// points the player at.
	/// </summary>
	const int CHARA01_ID = 47;
	const int CHARA02_ID = 46;
	const int CHARA03_ID = 52;
	const int CHARA04_ID = 48;
	/// <summary>
	/// Player units found by id in Init. m_unit_03 supplies the opening voice and call-in, and
	/// m_unit_04's position and action state drive the wave-two arts checks. Each is null if no
	/// player unit has that id.
	/// </summary>
	TelvaTixBase m_unit_03;
	TelvaTixBase m_unit_04;

	/// <summary>
	/// Enemy carried from wave one into wave two. CanShot limits cannon shots to it, and several
	/// wave-two steps measure distance to it or wait for its end.
	/// </summary>
	UnitBase m_trigger_unit;
	float m_trigger_value;

	/// <summary>
	/// Snapshot taken on entering W1_INTERVAL_03. The list is not refreshed while that state runs.
	/// </summary>
	List<UnitBase> m_flying_enemies;

	/// <summary>
	/// HP floors for the protected enemy. The floor is 500 during the cannon lessons and 200 from
	/// W2_AERIAL_ATTACK_WAIT on, so the enemy can be worn down to the level W2_ARTS_IN_RANGE_WAIT
	/// checks for.
	/// </summary>
	readonly int UNDEAD_UNIT_KEEP_HP_VALUE1 = 500;
	readonly int UNDEAD_UNIT_KEEP_HP_VALUE2 = 200;

	/// <summary>
	/// Enemy that UndeadUnitDenialDead heals back up to a floor; null means no enemy is protected.
	/// It is first the wave-one target, then the trigger enemy.
	/// </summary>
	UnitBase m_undead_unit;
	public UnitBase undead_unit { get { return m_undead_unit; } }

	/// <summary>
	/// Used by ControlJobEnergy: the pool count seen last, and the index of the next
	/// GENERATE_JOB_ENERGY_LIST entry to hand out.
	/// </summary>
	int pre_energy_count;
	int m_energy_index;

	/// <summary>
	/// Types fed to the job energy pool, both as its stock list at battle start and one at a time
	/// through ControlJobEnergy, which stops once its index reaches the six entries.
	/// </summary>
	readonly GameClass.WeaponParams.eJobType[] GENERATE_JOB_ENERGY_LIST = 
		{ GameClass.WeaponParams.eJobType.ARIAL, 
		GameClass.WeaponParams.eJobType.ARIAL,
		GameClass.WeaponParams.eJobType.ARIAL,
		GameClass.WeaponParams.eJobType.ARIAL,
		GameClass.WeaponParams.eJobType.ARIAL,
		GameClass.WeaponParams.eJobType.ARIAL };

	StateMachine<eState> m_state_machine;
	/// <summary>
	/// Built on first access and starts in W1_START_WAIT. Each Add passes the update handler second
	/// and the enter handler last. States with no update handler, such as the CHARA_START ones,
	/// change state from inside their enter handler. Shared handlers like StmScenarioWait serve
	/// several states.
	/// </summary>
	StateMachine<eState> stm
	{
		get
		{
			if (m_state_machine == null)
			{
				m_state_machine = new StateMachine<eState>(eState.W1_START_WAIT);
				m_state_machine.Add(eState.W1_START_WAIT, StmStartWaitUpdate);
				m_state_machine.Add(eState.W1_ENEMY_FOCUS, StmEnemyFocusUpdate, null, null, StmEnemyFocusEnter);
				m_state_machine.Add(eState.W1_ENEMY_DESC, StmScenarioWait, null, null, StmEnemyDescEnter);
				m_state_machine.Add(eState.W1_CANNON_FOCUS_01, StmCannonFocus01Update, null, null, StmCannonFocus01Enter);
				m_state_machine.Add(eState.W1_CANNON_DESC, StmScenarioWait, null, null, StmCannonDescEnter);
				m_state_machine.Add(eState.W1_AIR_DESC, StmScenarioWait, null, null, StmAirDescEnter);
				m_state_machine.Add(eState.W1_CHARA_START_01, null, null, null, StmCharaStart01Enter);
				m_state_machine.Add(eState.W1_CHARA_TAP_01, StmCharaTap01Update, null, null, StmCharaTap01Enter);
				m_state_machine.Add(eState.W1_INTERVAL_01, StmInterval01Update, null, null, StmInterval01Enter);
				m_state_machine.Add(eState.W1_CHARA_START_02, null, null, null, StmCharaStart02Enter);
				m_state_machine.Add(eState.W1_CHARA_TAP_02, StmHeroCharaTap02Update, null, null, StmHeroCharaTap02Enter);
				m_state_machine.Add(eState.W1_INTERVAL_02, StmInterval02Update, null, null, StmInterval02Enter);
				m_state_machine.Add(eState.W1_CHARA_START_03, null, null, null, StmCharaStart03Enter);
				m_state_machine.Add(eState.W1_CHARA_TAP_03, StmHeroCharaTap03Update, null, null, StmHeroCharaTap03Enter);
				m_state_machine.Add(eState.W1_INTERVAL_03, StmInterval03Update, null, null, StmInterval03Enter);
				m_state_machine.Add(eState.W1_CHARA_MERIT_DESC, StmCharaMeritDescUpdate, null, null, StmCharaMeritDescEnter);
				m_state_machine.Add(eState.W1_CLIMAX, StmClimax2Update, null, null, StmClimax2Enter);
				m_state_machine.Add(eState.W1_CLEAR_WAVE_02, StmClearWave02Update, null, null, StmClearWave02Enter);

				m_state_machine.Add(eState.W2_INIT, StmWave3InitUpdate, null, null, StmWave3InitEnter);
				m_state_machine.Add(eState.W2_START, StmScenarioWait, null, null, StmWave3StartEnter);
				m_state_machine.Add(eState.W2_INTERVAL_04, StmInterval04Update, null, null, StmInterval04Enter);
				m_state_machine.Add(eState.W2_AERIAL_ATTACK_DESC1, StmAerialAttackDesc1Update, null, null, StmAerialAttackDesc1Enter);
				m_state_machine.Add(eState.W2_CANNON_MOVE_FOR_AERIAL, StmCannonMoveForAerialUpdate, null, null, StmCannonMoveForAerialEnter);
				m_state_machine.Add(eState.W2_CHARA_START_04, null, null, null, StmCharaStart04Enter);
				m_state_machine.Add(eState.W2_CHARA_TAP_04, StmHeroCharaTap04Update, null, null, StmHeroCharaTap04Enter);
				m_state_machine.Add(eState.W2_CHARA_SHOT_WAIT, StmHeroCharaShotWaitUpdate, null, null, StmHeroCharaShotWaitEnter);
				m_state_machine.Add(eState.W2_AERIAL_ATTACK_WAIT, StmAerialAttackWaitUpdate, null, null, StmAerialAttackWaitEnter);
				m_state_machine.Add(eState.W2_AERIAL_ATTACK_DESC2, StmScenarioWait, null, null, StmAerialAttackDesc2Enter);
				m_state_machine.Add(eState.W2_INTERVAL_05, StmInterval05Update, null, null, StmInterval05Enter);
				m_state_machine.Add(eState.W2_ARTS_IN_RANGE_WAIT, StmArtsInRangeWaitUpdate, null, null, StmArtsInRangeWaitEnter);
				m_state_machine.Add(eState.W2_ARTS_DESC, StmScenarioWait, null, null, StmArtsDescEnter);
				m_state_machine.Add(eState.W2_ARTS_CHARA_TAP, StmArtsCharaTapUpdate, null, null, StmArtsCharaTapEnter);
				m_state_machine.Add(eState.W2_ARTS_EXEC_TAP, StmArtsExecTapUpdate, null, null, StmArtsExecTapEnter);
				m_state_machine.Add(eState.W2_ARTS_EXEC,  StmArtsExecUpdate, null, null, StmArtsExecEnter);
				m_state_machine.Add(eState.W2_ALL_ENMEY_BREAK_WAIT, StmAllEnemyBreakWaitUpdate, null, null, StmAllEnemyBreakWaitEnter);
				m_state_machine.Add(eState.W2_ALL_ENMEY_BREAK_SUCCESS, StmScenarioWait, null, null, StmAllEnemyBreakSuccessEnter);
				m_state_machine.Add(eState.W2_HEADQUARTER_FOCUS, StmHeadquarterFocusUpdate, null, null, StmHeadquarterFocusEnter);
				m_state_machine.Add(eState.W2_HEADQUARTER_DESC, StmScenarioWait, null, null, StmHeadquarterDescEnter);
				m_state_machine.Add(eState.W2_CLIMAX, StmScenarioWait, null, null, StmClimax3Enter);
				m_state_machine.Add(eState.RE_START_WAIT, StmReStartWaitUpdate, null, null, StmReStartWaitEnter);
				m_state_machine.Add(eState.RE_WIN_SERIF, StmReWinSerifUpdate, null, null, StmReWinSerifEnter);
				m_state_machine.Add(eState.RE_UNIT_LEVEL_UP_WAIT, StmReUnitLevelUpWaitUpdate, null, null, StmReUnitLevelUpWaitEnter);
				m_state_machine.Add(eState.RE_UNIT_LEVEL_UP, StmReUnitLevelUpUpdate, null, null, StmReUnitLevelUpEnter);

				m_state_machine.Add(eState.WAIT_TIME, StmWaitTimeUpdate, null, null, StmWaitTimeEnter);
				m_state_machine.Add(eState.FINISH, null, null, null, StmFinishEnter);
			}
			return m_state_machine;
		}
	}

	/// <summary>
	/// Looks up the two units by id after the base setup. The cast assumes those player units are
	/// TelvaTixBase.
	/// </summary>
	public override void Init(StateMachine<BattleManager.eState> _battle_stm)
	{
		base.Init(_battle_stm);
		m_unit_03 = (TelvaTixBase)battleManager.unitManager.playerUnits.Find(unit => unit.unitId == CHARA03_ID);
		m_unit_04 = (TelvaTixBase)battleManager.unitManager.playerUnits.Find(unit => unit.unitId == CHARA04_ID);
	}
	
	/// <summary>
	/// Steps the tutorial one frame, then hides the pause UI again, so the player cannot pause
	/// while this controller runs.
	/// </summary>
	public override void Run()
	{
		stm.ExecUpdate();
		battleManager.battleUI.SetActivePauseUI(false);
	}

	float m_wait_time_target = 1.0f;
	/// <summary>
	/// Stores the state to resume and the seconds to wait, then enters WAIT_TIME, whose update
	/// counts m_wait_time up from 0. For SetWaitTime(X, 1.5f), the machine enters X once the summed
	/// frame times reach 1.5 seconds.
	/// </summary>
	void SetWaitTime(eState _next_state, float _wait_time)
	{
		m_next_state = eState.WAIT_TIME;
		m_wait_state = _next_state;
		m_wait_time_target = _wait_time;
		stm.ChangeState(m_next_state);
	}

	/// <summary>
	/// The cannon may fire freely once FINISH is reached or while no trigger enemy is set.
	/// Otherwise a shot is allowed only if the cannon's HitTarget reports the trigger enemy.
	/// </summary>
	public override bool CanShot()
	{
		if (stm.stateCur == eState.FINISH)
		{
			//	処理終了状態
			return true;
		}
		if (m_trigger_unit == null)
		{
			return true;
		}
		return battleManager.unitManager.cannonUnit.HitTarget(m_trigger_unit);
	}

	/// <summary>
	/// Each time the pool's energyCount rises above the last value seen, the next list entry
	/// becomes the pool's next energy type and the index moves on. A count that stays the same or
	/// drops changes nothing. After six entries the method returns at once.
	/// </summary>
	void ControlJobEnergy()
	{
		if (m_energy_index >= GENERATE_JOB_ENERGY_LIST.Length)
		{
			return;
		}
		if (pre_energy_count < battleManager.jobEnergyPool.energyCount)
		{
			pre_energy_count = battleManager.jobEnergyPool.energyCount;
			battleManager.jobEnergyPool.SetNextEnergyType(GENERATE_JOB_ENERGY_LIST[m_energy_index]);
			m_energy_index++;
		}
	}

	/// <summary>
	/// Heals the protected enemy up to _keep_hp instead of letting it die. With _keep_hp 500 and
	/// lifeHp 320, burst_damage is 180 and 180 HP is restored. At 500 HP or above nothing happens,
	/// so the enemy can still take damage down to the floor each frame.
	/// </summary>
	void UndeadUnitDenialDead(int _keep_hp)
	{
		if (m_undead_unit == null)
		{
			return;
		}
		float burst_damage = _keep_hp - m_undead_unit.lifeHp;
		if (burst_damage > 0)
		{
			m_undead_unit.RecoverHp((int)burst_damage);
		}
	}

	/// <summary>
	/// Reports progress as the state ordinal, so W1_ENEMY_FOCUS is page 1 and GetLastPage gives 44.
	/// </summary>
	public override int GetCurrentPage()
	{
		return (int)stm.stateCur;
	}

	public override int GetLastPage()
	{
		return (int)eState.FINISH;
	}

	/// <summary>
	/// While the battle is in ENTRY_CANNON_LIFE_GAUGE, m_unit_03's start voice and call-in play
	/// whenever no voice is playing, so they can repeat if that phase outlasts the voice.
	/// </summary>
	void StmStartWaitUpdate()
	{
		if (m_battle_stm.stateCur == BattleManager.eState.ENTRY_CANNON_LIFE_GAUGE)
		{
			if (!GlobalObject.Instance.soundManager.IsVoicePlaying())
			{
				string voice_obj_name = m_unit_03.GetVoiceObjName(5);
				GlobalObject.Instance.soundManager.PlayVoice(m_unit_03.m_voice_path, voice_obj_name);
				battleManager.battleUI.callCharacter.PlayCallCharacter( m_unit_03.m_player_data.data_name );
				battleManager.battleUI.callCharacter.SetCharaSerif(m_unit_03.voiceSoundController.GetSerifText(VoiceSoundController.VoiceId.BATTLE_START_01));
			}
		}
		// Once the battle runs with the standby UI shown, this freezes and protects the first wave
		// target and lets the cannon move. It also blocks UI pushes, fills anima to its max and
		// starts the pool stocking energy with 3 and the job list.
		if (((m_battle_stm.stateCur == BattleManager.eState.BATTLE) &&
			(battleManager.battleUI.isStandbyUI == true)))
		{
			stm.ChangeState(eState.W1_ENEMY_FOCUS);
			UnitEnemyBase enemy = battleManager.unitManager.waveTargetEnemies[0];
			enemy.SetEnableMove(false);
			m_undead_unit = enemy;
			battleManager.unitManager.cannonUnit.SetEnableMove(true);
			battleManager.isPushableUI = false;
			TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "wave1開始", string.Empty);
			battleManager.animaManager.UpdateImmediate(battleManager.animaManager.animaMax);
			battleManager.jobEnergyPool.StartStockEnergy(3, GENERATE_JOB_ENERGY_LIST);
		}
	}

	void StmEnemyFocusEnter()
	{
		battleManager.battleCamera.StateChangeEeee(BattleCamera.eState.MOVE_UNIT, battleManager.unitManager.waveTargetEnemies[0]);
		// Camera moves to the wave target. The focus then holds for 0.8 s.
		m_wait_time = 0.8f;
	}

	/// <summary>
	/// The countdown only runs while no voice is playing, so the enemy description waits for the
	/// start voice to end.
	/// </summary>
	void StmEnemyFocusUpdate()
	{
		if (GlobalObject.Instance.soundManager.IsVoicePlaying())
		{
			return;
		}
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f)
		{
			stm.ChangeState(eState.W1_ENEMY_DESC);
		}
	}

	/// <summary>
	/// Description steps set m_next_state here because StmScenarioWait, their shared update,
	/// switches to it when the serif finishes. Pausing the scenario and blocking the UI hold the
	/// battle while the text shows.
	/// </summary>
	void StmEnemyDescEnter()
	{
		battleManager.battleUI.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 300, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
		m_next_state = eState.W1_CANNON_FOCUS_01;
	}

	void StmCannonFocus01Enter()
	{
		battleManager.battleCamera.StateChangeEeee(BattleCamera.eState.MOVE_UNIT, battleManager.unitManager.cannonUnit);
		m_wait_time = 1.0f;
	}

	void StmCannonFocus01Update()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f)
		{
			stm.ChangeState(eState.W1_CANNON_DESC);
		}
	}

	void StmCannonDescEnter()
	{
		battleManager.battleUI.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 310, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
		m_next_state = eState.W1_AIR_DESC;
	}

	/// <summary>
	/// Highlights the anima point in the footer's job energy pool. Its world position is converted
	/// into the battleUI transform's local space, which tutorialAttention.SetUp takes, and a 320 by
	/// 120 box is drawn there.
	/// </summary>
	void StmAirDescEnter()
	{
		Transform tjp = battleManager.battleUI.transformex.transform.FindChild("FooterTopUI/JobEnergyPool/Transform/Anima/FocusPoint");
		Vector3 pos = battleManager.battleUI.transformex.transform.InverseTransformPoint(tjp.position);
		battleManager.battleUI.tutorialAttention.SetUp(new Vector2(pos.x, pos.y), new Vector2(320.0f, 120.0f), false, false, false);

		battleManager.battleUI.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 320, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
		m_next_state = eState.W1_CHARA_START_01;
	}

	/// <summary>
	/// Clears the anima highlight, shows auto-advancing text and points an arrow at the CHARA01_ID
	/// entry button. It then moves straight to the tap step, since this state has no update
	/// handler.
	/// </summary>
	void StmCharaStart01Enter()
	{
		battleManager.battleUI.tutorialAttention.Clear();
		// エアリアルを攻撃させるために敵のAIを変更する
		foreach (UnitBase unit in battleManager.unitManager.enemyUnits)
		{
			// Enemies already at 0 HP keep their AI.
			if (unit.lifeHp <= 0) continue;
			((UnitEnemyBase)unit).ChangeAiTypeAssault();
		}
		battleManager.battleUI.tutorialSerif.SetupAutoNext(TUTORIAL_TEXT_KEY, 330, 2.0f, false, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
		// Find is used only to stop at the first matching button, and its result is discarded. The
		// button position is mapped into battleUI local space, as in StmAirDescEnter.
		battleManager.battleUI.entryUnitButtonList.Find(bub => {
			if (bub.m_unit.unitId == CHARA01_ID)
			{
				Vector3 pos = battleManager.battleUI.transformex.transform.InverseTransformPoint(bub.transformex.position);
				battleManager.battleUI.tutorialAttention.SetUp(new Vector2(pos.x, pos.y), new Vector2(180.0f, 180.0f), true, false, false);
				return true;
			}
			return false;
		} );
		stm.ChangeState(eState.W1_CHARA_TAP_01);
	}

	void StmCharaTap01Enter()
	{
		// UI input opens only now, after the arrow is in place.
		battleManager.isPushableUI = true;
	}

	/// <summary>
	/// Once the button's unit is fighting, the scenario is unpaused and the arrow cleared on every
	/// frame. The step moves on only when that unit reaches MOVE_EXEC, so the interval starts after
	/// the unit begins moving.
	/// </summary>
	void StmCharaTap01Update()
	{
		battleManager.battleUI.entryUnitButtonList.ForEach(bub =>
		{
			if (bub.m_unit.unitId == CHARA01_ID && bub.isStateFighting)
			{
				battleManager.pauseScenario = false;
				battleManager.isPushableUI = false;
				// 矢印を消す
				battleManager.battleUI.tutorialAttention.Clear();
				
				// 移動まで待つ
				if (bub.m_unit.IsActionState(TelvaTixBase.eState.MOVE_EXEC))
				{
					stm.ChangeState(eState.W1_INTERVAL_01);
				}
			}
		}
		);
	}

	void StmInterval01Enter()
	{
		// Two seconds of play before the next deployment lesson.
		m_wait_time = 2.0f;
	}

	void StmInterval01Update()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f)
		{
			stm.ChangeState(eState.W1_CHARA_START_02);
		}
	}

	void StmCharaStart02Enter()
	{
		// Same pattern as StmCharaStart01Enter for CHARA02_ID, but without new text.
		battleManager.battleUI.tutorialAttention.Clear();
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
		battleManager.battleUI.entryUnitButtonList.Find(bub => {
			if (bub.m_unit.unitId == CHARA02_ID)
			{
				Vector3 pos = battleManager.battleUI.transformex.transform.InverseTransformPoint(bub.transformex.position);
				battleManager.battleUI.tutorialAttention.SetUp(new Vector2(pos.x, pos.y), new Vector2(180.0f, 180.0f), true, false, false);
				return true;
			}
			return false;
		} );
		stm.ChangeState(eState.W1_CHARA_TAP_02);
	}

	void StmHeroCharaTap02Enter()
	{
		battleManager.isPushableUI = true;
	}

	void StmHeroCharaTap02Update()
	{
		battleManager.battleUI.entryUnitButtonList.ForEach(bub =>
		{
			if (bub.m_unit.unitId == CHARA02_ID && bub.isStateFighting)
			{
				// 矢印を消す
				battleManager.battleUI.tutorialAttention.Clear();
				battleManager.pauseScenario = false;
				battleManager.isPushableUI = false;
				// 移動まで待つ
				if (bub.m_unit.IsActionState(TelvaTixBase.eState.MOVE_EXEC))
				{
					stm.ChangeState(eState.W1_INTERVAL_02);
				}
			}
		}
		);
	}

	void StmInterval02Enter()
	{
		m_wait_time = 2.0f;
	}

	void StmInterval02Update()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f)
		{
			stm.ChangeState(eState.W1_CHARA_START_03);
		}
	}

	void StmCharaStart03Enter()
	{
		// Same pattern for CHARA03_ID, the last deployment of wave one.
		battleManager.battleUI.tutorialAttention.Clear();
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
		battleManager.battleUI.entryUnitButtonList.Find(bub => {
			if (bub.m_unit.unitId == CHARA03_ID)
			{
				Vector3 pos = battleManager.battleUI.transformex.transform.InverseTransformPoint(bub.transformex.position);
				battleManager.battleUI.tutorialAttention.SetUp(new Vector2(pos.x, pos.y), new Vector2(180.0f, 180.0f), true, false, false);
				return true;
			}
			return false;
		} );
		stm.ChangeState(eState.W1_CHARA_TAP_03);
	}

	void StmHeroCharaTap03Enter()
	{
		battleManager.isPushableUI = true;
	}

	/// <summary>
	/// Works like the earlier tap steps, but also clears the serif, since no further deploy text
	/// follows.
	/// </summary>
	void StmHeroCharaTap03Update()
	{
		battleManager.battleUI.entryUnitButtonList.ForEach( bub =>
		{
			if (bub.m_unit.unitId == CHARA03_ID && bub.isStateFighting)
			{
				// 矢印を消す
				battleManager.battleUI.tutorialAttention.Clear();
				battleManager.battleUI.tutorialSerif.Clear();
				battleManager.pauseScenario = false;
				battleManager.isPushableUI = false;
				if (bub.m_unit.IsActionState(TelvaTixBase.eState.MOVE_EXEC))
				{
					stm.ChangeState(eState.W1_INTERVAL_03);
				}
			}
		}
		);
	}

	void StmInterval03Enter()
	{
		m_flying_enemies = battleManager.unitManager.enemyUnits.FindAll(enemy => enemy.isFlying);
	}

	/// <summary>
	/// Waits until something else pauses the scenario, then moves to the merit text. The rest of
	/// this update still runs on that frame.
	/// </summary>
	void StmInterval03Update()
	{
		if (battleManager.pauseScenario)
		{
			battleManager.isPushableUI = false;
			stm.ChangeState(eState.W1_CHARA_MERIT_DESC);
		}
		// Highlights only the first flying enemy that has taken damage. Its UnitImage position is
		// raised by a quarter of its y, so y 2.0 becomes 2.5. That point is projected to the
		// screen by the battle camera and back out through the UI camera. The box is sized from
		// the BoxCollider2D of the Ene0005(Clone) child. After the loop, the wave target is held
		// at full HP.
		for (int j = 0; j < m_flying_enemies.Count; j++)
		{
			if (m_flying_enemies[j].lifeHp < m_flying_enemies[j].lifeHpMax)
			{
				Transform image_transform = m_flying_enemies[j].transformex.transform.FindChild("UnitImage");
				Vector3 box_collider_world_pos = new Vector2(image_transform.position.x, image_transform.position.y + image_transform.position.y / 4f);
				Vector2 box_collider_world_size = image_transform.FindChild("Ene0005(Clone)").GetComponent<BoxCollider2D>().size;
				Vector3 box_collider_screen_pos = battleManager.battleCamera.mainCamera.WorldToScreenPoint(box_collider_world_pos);
				Vector3 ui_world_pos = battleManager.battleUI.uiCamera.ScreenToWorldPoint(box_collider_screen_pos);
				battleManager.battleUI.tutorialAttention.SetUpByWorldPos(ui_world_pos, box_collider_world_size, false, false, false);
				break;
			}
		}
		// 無敵状態
		UndeadUnitDenialDead( (int)battleManager.unitManager.waveTargetEnemies[0].lifeHpMax );
	}

	void StmCharaMeritDescEnter()
	{
		battleManager.battleUI.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 340, TUTORIAL_SERIF_UNDER_POS_Y);
	}

	/// <summary>
	/// When the merit text finishes, the battle resumes and the highlight is removed.
	/// </summary>
	void StmCharaMeritDescUpdate()
	{
		if (battleManager.battleUI.tutorialSerif.isFinish)
		{
			battleManager.pauseScenario = false;
			battleManager.isPushableUI = false;
			battleManager.battleUI.tutorialAttention.Clear();
			m_state_machine.ChangeState(eState.W1_CLIMAX);
		}
	}

	void StmClimax2Enter()
	{
		battleManager.battleUI.tutorialAttention.SetPositionZ(0f);
		battleManager.battleUI.tutorialAttention.Clear();
		battleManager.pauseScenario = false;
		battleManager.isPushableUI = false;
	}

	/// <summary>
	/// Moves to W1_CLEAR_WAVE_02 once the battle sets up the next wave. While two or more enemies
	/// remain, the wave target stays at full HP. Once fewer remain, it gets the ASSAULT_BOSS AI,
	/// may move again and is no longer protected, so it can fall. Any pause raised in the meantime
	/// is cleared.
	/// </summary>
	void StmClimax2Update()
	{
		if (battleManager.state == BattleManager.eState.WAVE_SETUP)
		{
			stm.ChangeState(eState.W1_CLEAR_WAVE_02);
			return;
		}
		if (battleManager.unitManager.enemyUnits.Count >= 2)
		{
			// 無敵状態
			UndeadUnitDenialDead((int)battleManager.unitManager.waveTargetEnemies[0].lifeHpMax);
		}
		else
		{
			if (m_undead_unit != null)
			{
				((UnitEnemyBase)m_undead_unit).ChangeAiType(GameClass.EnemyGroup.eAiType.ASSAULT_BOSS);
				m_undead_unit.SetEnableMove(true);
				m_undead_unit = null;
			}
		}
		if (battleManager.pauseScenario)
		{
			battleManager.pauseScenario = false;
			battleManager.isPushableUI = false;
		}
	}

	/// <summary>
	/// Takes the first living non-core enemy as the trigger enemy for wave two, shifts it by
	/// ENEMY_POS and protects it. It then sets the wave target's HP to 0 so the wave can end.
	/// </summary>
	void StmClearWave02Enter()
	{
		m_trigger_unit = battleManager.unitManager.enemyUnits.Find(enemy => !enemy.isCoreUnit && enemy.lifeHp > 0);
		m_trigger_unit.transformex.localPositionX += ENEMY_POS;
		// 倒されず生き残るように設定
		m_undead_unit = m_trigger_unit;
		// 倒させる
		UnitEnemyBase unit = battleManager.unitManager.waveTargetEnemies[0];
		unit.SetLifeHp(0.0f);		// 即死させる
	}

	void StmClearWave02Update()
	{
		// Reads battleManager.state to wait until the next wave reaches BATTLE.
		if (battleManager.state == BattleManager.eState.BATTLE)
		{
			stm.ChangeState(eState.W2_INIT);
		}
	}

	void StmWave3InitEnter()
	{
		TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "wave2開始", string.Empty);
	}

	void StmWave3InitUpdate()
	{
		// Waits on the battle state machine for BATTLE before the wave-two text starts.
		if (m_battle_stm.stateCur == BattleManager.eState.BATTLE)
		{
			stm.ChangeState(eState.W2_START);
		}
	}

	/// <summary>
	/// The text advances by itself, and StmScenarioWait moves on to W2_INTERVAL_04 when it
	/// finishes. The battle stays unpaused throughout.
	/// </summary>
	void StmWave3StartEnter()
	{
		battleManager.battleUI.tutorialSerif.SetupAutoNext(TUTORIAL_TEXT_KEY, 350, 2.0f, true, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = false;
		battleManager.isPushableUI = false;
		m_next_state = eState.W2_INTERVAL_04;
	}

	void StmInterval04Enter()
	{
		m_wait_time = 6.0f;
	}

	/// <summary>
	/// Six seconds of wave-two play, with the trigger enemy kept at 500 HP or more.
	/// </summary>
	void StmInterval04Update()
	{
		// 無敵状態
		UndeadUnitDenialDead(UNDEAD_UNIT_KEEP_HP_VALUE1);
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f)
		{
			stm.ChangeState(eState.W2_AERIAL_ATTACK_DESC1);
		}
	}

	void StmAerialAttackDesc1Enter()
	{
		battleManager.battleUI.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 360, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
	}

	/// <summary>
	/// After the aerial text ends, shows the serif target, the follow-up auto text and the cannon's
	/// instruction object, then waits for the cannon to be moved.
	/// </summary>
	void StmAerialAttackDesc1Update()
	{
		if (battleManager.battleUI.tutorialSerif.isFinish)
		{
			battleManager.battleUI.tutorialSerif.targetTransform.SetActive(true);
			battleManager.battleUI.tutorialSerif.SetupAutoNext(TUTORIAL_TEXT_KEY, 365, 2.0f, false, TUTORIAL_SERIF_POS_Y);
			CannonControl cc = battleManager.GetComponentInChildren<CannonControl>();
			cc.InstructionObj.SetActive(true);
			stm.ChangeState(eState.W2_CANNON_MOVE_FOR_AERIAL);
		}
	}

	void StmCannonMoveForAerialEnter()
	{
		battleManager.pauseScenario = false;
		battleManager.isPushableUI = false;
	}

	/// <summary>
	/// Advances once the cannon is within 800 local x units of the trigger enemy. With the enemy at
	/// -1500 and the cannon at -800, the distance is 700, so the instruction is hidden and the
	/// CHARA04_ID lesson starts.
	/// </summary>
	void StmCannonMoveForAerialUpdate()
	{
		// 無敵状態
		UndeadUnitDenialDead(UNDEAD_UNIT_KEEP_HP_VALUE1);
		float distance = Mathf.Abs(m_trigger_unit.transformex.localPositionX - battleManager.unitManager.cannonUnit.transformex.localPositionX);
		if (distance <= 800f)
		{
			battleManager.battleUI.tutorialSerif.Clear();
			CannonControl cc = battleManager.GetComponentInChildren<CannonControl>();
			cc.InstructionObj.SetActive(false);
			stm.ChangeState(eState.W2_CHARA_START_04);
		}
	}

	void StmCharaStart04Enter()
	{
		battleManager.battleUI.tutorialAttention.Clear();
		battleManager.battleUI.tutorialSerif.SetupAutoNext(TUTORIAL_TEXT_KEY, 370, 2.0f, false, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
		battleManager.battleUI.entryUnitButtonList.Find(bub => {
			if (bub.m_unit.unitId == CHARA04_ID)
			{
				Vector3 pos = battleManager.battleUI.transformex.transform.InverseTransformPoint(bub.transformex.position);
				battleManager.battleUI.tutorialAttention.SetUp(new Vector2(pos.x, pos.y), new Vector2(180.0f, 180.0f), true, false, false);
				return true;
			}
			return false;
		} );
		stm.ChangeState(eState.W2_CHARA_TAP_04);
	}

	void StmHeroCharaTap04Enter()
	{
		battleManager.isPushableUI = true;
	}

	/// <summary>
	/// Clears the prompts once the CHARA04_ID button is in cannon state. The step changes only when
	/// CannonModeBarMax reports the bar full, a check made separately from the button.
	/// </summary>
	void StmHeroCharaTap04Update()
	{
		// 無敵状態
		UndeadUnitDenialDead(UNDEAD_UNIT_KEEP_HP_VALUE1);

		battleManager.battleUI.entryUnitButtonList.ForEach(bub =>
		{
			if (bub.m_unit.unitId == CHARA04_ID && bub.isStateCannon)
			{
				battleManager.battleUI.tutorialSerif.Clear();
				battleManager.battleUI.tutorialAttention.Clear();
				battleManager.isPushableUI = false;
				battleManager.pauseScenario = false;
			}
		}
		);
		if (battleManager.battleUI.CannonModeBarMax())
		{
			stm.ChangeState(eState.W2_CHARA_SHOT_WAIT);
		}
	}

	void StmHeroCharaShotWaitEnter()
	{
		battleManager.pauseScenario = false;
		battleManager.isPushableUI = false;
		battleManager.battleUI.tutorialSerif.SetupAutoNext(TUTORIAL_TEXT_KEY, 375, 2.0f, false, TUTORIAL_SERIF_UNDER_POS_Y);
	}

	/// <summary>
	/// Waits for the cannon to fire, then hides the serif target.
	/// </summary>
	void StmHeroCharaShotWaitUpdate()
	{
		// 無敵状態
		UndeadUnitDenialDead(UNDEAD_UNIT_KEEP_HP_VALUE1);

		if (battleManager.unitManager.cannonUnit.isStateShot)
		{
			battleManager.battleUI.tutorialSerif.targetTransform.SetActive(false);
			stm.ChangeState(eState.W2_AERIAL_ATTACK_WAIT);
		}
	}

	void StmAerialAttackWaitEnter()
	{
	}

	/// <summary>
	/// The floor drops to 200 here. The step moves on once the CHARA04_ID unit is back in
	/// MOVE_WAIT.
	/// </summary>
	void StmAerialAttackWaitUpdate()
	{
		// 無敵状態
		UndeadUnitDenialDead(UNDEAD_UNIT_KEEP_HP_VALUE2);

		battleManager.battleUI.entryUnitButtonList.ForEach(bub =>
		{
			if (bub.m_unit.unitId == CHARA04_ID && bub.m_unit.IsActionState(TelvaTixBase.eState.MOVE_WAIT))
			{
				stm.ChangeState(eState.W2_AERIAL_ATTACK_DESC2);
			}
		});
	}

	void StmAerialAttackDesc2Enter()
	{
		battleManager.battleUI.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 380, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
		m_next_state = eState.W2_INTERVAL_05;
	}

	void StmInterval05Enter()
	{
		// Play resumes for two seconds before the arts lesson.
		battleManager.pauseScenario = false;
		battleManager.isPushableUI = false;
		m_wait_time = 2.0f;
	}

	void StmInterval05Update()
	{
		// 無敵状態
		UndeadUnitDenialDead(UNDEAD_UNIT_KEEP_HP_VALUE2);
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f)
		{
			stm.ChangeState(eState.W2_ARTS_IN_RANGE_WAIT);
		}
	}

	void StmArtsInRangeWaitEnter()
	{
		// Window during which the trigger enemy stays protected.
		m_wait_time = 10.0f;
	}

	/// <summary>
	/// For the first 10 seconds the trigger enemy keeps at least 200 HP, and after that it is no
	/// longer protected. The arts text starts when m_unit_04 is within 500 local x units of the
	/// enemy and the enemy's HP is at or under 200. The timer is lowered after the check, so the
	/// first frame sees the full 10.
	/// </summary>
	void StmArtsInRangeWaitUpdate()
	{
		if (m_wait_time > 0.0f)
		{
			// 無敵状態
			UndeadUnitDenialDead(UNDEAD_UNIT_KEEP_HP_VALUE2);
		}
		else
		{
			if (m_undead_unit != null)
			{
				m_undead_unit = null;
			}
		}

		float distance = Mathf.Abs(m_trigger_unit.transformex.localPositionX - m_unit_04.transformex.localPositionX);
		if (distance <= 500f && m_trigger_unit.lifeHp <= UNDEAD_UNIT_KEEP_HP_VALUE2)
		{
			stm.ChangeState(eState.W2_ARTS_DESC);
		}
		m_wait_time -= Time.deltaTime;
	}

	void StmArtsDescEnter()
	{
		battleManager.battleUI.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 390, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
		m_next_state = eState.W2_ARTS_CHARA_TAP;
	}

	/// <summary>
	/// Opens UI input and points at the CHARA04_ID button. The step ends as soon as battleUI
	/// reports the area-select state.
	/// </summary>
	void StmArtsCharaTapEnter()
	{
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = true;
		battleManager.battleUI.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 400, TUTORIAL_SERIF_POS_Y);
		battleManager.battleUI.entryUnitButtonList.Find(bub => {
			if (bub.m_unit.unitId == CHARA04_ID)
			{
				Vector3 pos = battleManager.battleUI.transformex.transform.InverseTransformPoint(bub.transformex.position);
				battleManager.battleUI.tutorialAttention.SetUp(new Vector2(pos.x, pos.y), new Vector2(180.0f, 180.0f), true, false, false);
				return true;
			}
			return false;
		} );
	}

	void StmArtsCharaTapUpdate()
	{
		if (battleManager.battleUI.StateSelectArea())
		{
			battleManager.pauseScenario = false;
			stm.ChangeState(eState.W2_ARTS_EXEC_TAP);
			battleManager.battleUI.tutorialAttention.Clear();
		}

		// 無敵状態
		UndeadUnitDenialDead(UNDEAD_UNIT_KEEP_HP_VALUE2);
	}

	/// <summary>
	/// Disables the cancel button of the skill navigation so the player cannot back out through it.
	/// The 0.3 s delay holds back the arrow on the yes button.
	/// </summary>
	void StmArtsExecTapEnter()
	{
		m_wait_time = 0.3f;
		battleManager.battleUI.transformex.transform.FindChild("UseSkillNavigation/Transform/Button/CancelButton").GetComponent<UIButton>().isEnabled = false;
	}
	
	/// <summary>
	/// Each frame, the arrow sits on the yes button once 0.3 s have passed and a skill target is in
	/// the area, and is cleared otherwise. Leaving the area-select state ends this step.
	/// </summary>
	void StmArtsExecTapUpdate()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0f && battleManager.battleUI.isExistSkillTargetInArea)
		{
			// はいボタンにアンチャットをつける
			Transform ft = battleManager.battleUI.transformex.transform.FindChild("UseSkillNavigation/Transform/Button/YesButton");
			Vector3 pos = battleManager.battleUI.transformex.transform.InverseTransformPoint(ft.position);
			battleManager.battleUI.tutorialAttention.SetUp(new Vector2(pos.x, pos.y), new Vector2(170.0f, 100.0f), true, false, false);
		}
		else
		{
			battleManager.battleUI.tutorialAttention.Clear();
		}

		// 無敵状態
		UndeadUnitDenialDead(UNDEAD_UNIT_KEEP_HP_VALUE2);

		if (!battleManager.battleUI.StateSelectArea())
		{
			battleManager.battleUI.tutorialAttention.Clear();	//	アンチャットをクリア
			stm.ChangeState(eState.W2_ARTS_EXEC);
		}
	}
	
	/// <summary>
	/// Stops protecting any enemy and restores the wave target to full HP.
	/// </summary>
	void StmArtsExecEnter()
	{
		// 無敵を解除
		m_undead_unit = null;
		UnitEnemyBase unit = battleManager.unitManager.waveTargetEnemies[0];
		unit.SetLifeHp(unit.lifeHpMax);
	}

	/// <summary>
	/// Waits for m_unit_04 to return to MOVE_WAIT after its arts, then blocks the UI.
	/// </summary>
	void StmArtsExecUpdate()
	{
		if (m_unit_04.IsActionState(TelvaTixBase.eState.MOVE_WAIT))
		{
			stm.ChangeState(eState.W2_ALL_ENMEY_BREAK_WAIT);
			battleManager.isPushableUI = false;
		}
	}

	void StmAllEnemyBreakWaitEnter()
	{
	}

	/// <summary>
	/// Succeeds once the trigger enemy is null or reports isDeadEnd.
	/// </summary>
	void StmAllEnemyBreakWaitUpdate()
	{
		if (m_trigger_unit == null || m_trigger_unit.isDeadEnd)
		{
			stm.ChangeState(eState.W2_ALL_ENMEY_BREAK_SUCCESS);
		}
	}

	void StmAllEnemyBreakSuccessEnter()
	{
		battleManager.battleUI.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 410, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
		m_next_state = eState.W2_HEADQUARTER_FOCUS;
	}

	/// <summary>
	/// Points the camera at the wave target in the tutorial focus mode and waits one second.
	/// </summary>
	void StmHeadquarterFocusEnter()
	{
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
		m_wait_time = 1.0f;
		battleManager.battleCamera.StateChangeEeee(BattleCamera.eState.TUTORIAL_FOUCS, battleManager.unitManager.waveTargetEnemies[0]);
	}

	void StmHeadquarterFocusUpdate()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f)
		{
			stm.ChangeState(eState.W2_HEADQUARTER_DESC);
		}
	}

	/// <summary>
	/// Highlights the wave target. Its world position, offset by 0.25 in x and 1.75 in y, is
	/// projected through the battle camera and then the UI camera, and a 500 by 700 attention area
	/// is placed there.
	/// </summary>
	void StmHeadquarterDescEnter()
	{
		battleManager.battleUI.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 420, TUTORIAL_SERIF_UNDER_POS_Y);
		battleManager.pauseScenario = true;
		battleManager.isPushableUI = false;
		Vector3 pos = battleManager.unitManager.waveTargetEnemies[0].transformex.position;
		Vector2 ui_pos = new Vector2(pos.x + 0.25f, pos.y + 1.75f);
		Vector2 attention_scale = new Vector2(500.0f, 700.0f);
		Vector3 screen_pos = battleManager.battleCamera.mainCamera.WorldToScreenPoint(ui_pos);
		Vector3 ui_world_pos = battleManager.battleUI.uiCamera.ScreenToWorldPoint(screen_pos);
		battleManager.battleUI.tutorialAttention.SetUpByWorldPos(ui_world_pos, attention_scale, false, true, false);
		m_next_state = eState.W2_CLIMAX;
	}

	/// <summary>
	/// Returns the camera to AUTO, clears the highlight and lets the auto text run out before
	/// waiting for the result.
	/// </summary>
	void StmClimax3Enter()
	{
		battleManager.battleCamera.StateChangeEeee(BattleCamera.eState.AUTO, null);
		battleManager.battleUI.tutorialAttention.Clear();
		battleManager.battleUI.tutorialSerif.SetupAutoNext(TUTORIAL_TEXT_KEY, 430, 2.0f, true, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = false;
		battleManager.isPushableUI = false;
		m_next_state = eState.RE_START_WAIT;
	}

	BattleResultWin m_battle_result;
	void StmReStartWaitEnter()
	{
	}

	/// <summary>
	/// Waits for RESULT_FIX, then finds the BattleResultWin once, inactive objects included, and
	/// caches it. The win text starts once the window reports the reward item check.
	/// </summary>
	void StmReStartWaitUpdate()
	{
		// バトル終了待機
		if (battleManager.state == BattleManager.eState.RESULT_FIX)
		{
			if (m_battle_result == null)
			{
				m_battle_result = battleManager.GetComponentInChildren<BattleResultWin>(true);
			}
			if (m_battle_result != null && m_battle_result.IsCheckRewardItem())
			{
				stm.ChangeState(eState.RE_WIN_SERIF);
			}
		}
	}

	void StmReWinSerifEnter()
	{
		TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "初回クリア", string.Empty);
		battleManager.battleUI.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 440, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = false;	//	クリック誘導をさせるために停止を解除
		battleManager.isPushableUI = true;
	}
	
	void StmReWinSerifUpdate()
	{
		// In the result steps this controller calls the serif's Run itself each frame, before
		// checking isFinish.
		battleManager.battleUI.tutorialSerif.Run();
		if (battleManager.battleUI.tutorialSerif.isFinish)
		{
			stm.ChangeState(eState.RE_UNIT_LEVEL_UP_WAIT);
		}
	}

	void StmReUnitLevelUpWaitEnter()
	{
	}

	/// <summary>
	/// Looks the result window up again on every frame and waits for the unit level-up display to
	/// end.
	/// </summary>
	void StmReUnitLevelUpWaitUpdate()
	{
		BattleResultWin brw = battleManager.GetComponentInChildren<BattleResultWin>(true);
		if (brw != null && brw.IsEndUnitLevelUp())
		{
			stm.ChangeState(eState.RE_UNIT_LEVEL_UP);
		}
	}
	
	void StmReUnitLevelUpEnter()
	{
		battleManager.battleUI.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 450, TUTORIAL_SERIF_POS_Y);
		battleManager.pauseScenario = false;	//	リザルト上のボタン操作を受けれるようにする
		battleManager.isPushableUI = false;
	}
	
	void StmReUnitLevelUpUpdate()
	{
		battleManager.battleUI.tutorialSerif.Run();
		if (battleManager.battleUI.tutorialSerif.isFinish)
		{
			stm.ChangeState(eState.FINISH);
		}
	}

	/// <summary>
	/// Shared update for the description steps. It switches to whatever m_next_state holds when the
	/// serif finishes, so an enter handler that uses it must set m_next_state first.
	/// </summary>
	void StmScenarioWait()
	{
		if (battleManager.battleUI.tutorialSerif.isFinish)
		{
			stm.ChangeState(m_next_state);
		}
	}

	/// <summary>
	/// m_next_state is the target of StmScenarioWait and m_wait_state the target of WAIT_TIME.
	/// m_wait_time is both the countdown of the timed steps and the count-up of WAIT_TIME, which is
	/// why entering WAIT_TIME resets it.
	/// </summary>
	eState m_next_state = eState.W1_START_WAIT;
	eState m_wait_state = eState.W1_START_WAIT;
	float m_wait_time = 0.0f;
	void StmWaitTimeEnter()
	{
		m_wait_time = 0.0f;
	}
	void StmWaitTimeUpdate()
	{
		m_wait_time += Time.deltaTime;
		if (m_wait_time >= m_wait_time_target)
		{
			stm.ChangeState(m_wait_state);
		}
	}
	/// <summary>
	/// Releases the battle and the UI, and clears the tutorial manager instance if a tutorial
	/// controller is still active.
	/// </summary>
	void StmFinishEnter()
	{
		battleManager.pauseScenario = false;
		battleManager.isPushableUI = false;
		if (BattleTutorialManager.activeTutorialController != null)
		{
			BattleTutorialManager.m_instance.Clear();
		}
	}
}
