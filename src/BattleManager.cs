/*
 * Runs one battle scene as a state machine that Update steps once per frame. The callbacks
 * registered in CreateStateMachineBtlMgr move through loading and init, per-wave setup and intro
 * effects, the BATTLE loop, the post-win finisher and delight sequence, and the result screen,
 * with a continue path back into BATTLE. m_demo_state and m_rest_effect_time are a step counter
 * and timer shared by several states, so each state's entry callback decides whether they start
 * from zero. Two pause systems exist side by side: isPaused sets Time.timeScale behind the pause
 * popup, while the nested PauseControl tracks flag-based pauses that stop unit animations and
 * particles but not time. RoutineGameInit is stepped one MoveNext per frame from INIT, and static
 * fields such as m_battle_data and IsResumeBattle share battle data with other classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x020001A2 RID: 418
public class BattleManager : BattleBehaviour
{
	// Token: 0x06000B32 RID: 2866
	protected virtual StateMachine<BattleManager.eState> CreateStateMachineBtlMgr()
	{
		// Each state gets an update delegate and an entry delegate. Most intro and continue states
		// use StmBtlMgrEntry, which resets m_demo_state to 0; states whose entry does not call it
		// keep whatever step count the previous state left. The machine starts in IDLE, and Start
		// forces IDLE again through ChangeStateImmediate.
		StateMachine<BattleManager.eState> stateMachine = new StateMachine<BattleManager.eState>(BattleManager.eState.IDLE);
		stateMachine.Add(BattleManager.eState.IDLE, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateIdle), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntry), null);
		stateMachine.Add(BattleManager.eState.LOAD, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateLoad), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntry), null);
		stateMachine.Add(BattleManager.eState.LOAD_WAIT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateLoadWait), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntry), null);
		// INIT's entry only creates the init coroutine; the update callback then steps it one
		// MoveNext per frame.
		stateMachine.Add(BattleManager.eState.INIT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateInit), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntryInit), null);
		stateMachine.Add(BattleManager.eState.SOUL_SKILL_EFFECT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateSoulSkillEffect), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEnterSoulSkillEffect), null);
		stateMachine.Add(BattleManager.eState.WAVE_SETUP, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateWaveSetup), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntryWaveSetup), null);
		stateMachine.Add(BattleManager.eState.ENTRY_CANNON_EFFECT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateEntryCannonEffect), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntry), null);
		stateMachine.Add(BattleManager.eState.ENTRY_CANNON_EFFECT_WAIT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateCannonEffectWait), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntry), null);
		// The entry slot of this state holds StmBtlMgrUpdateEntryCannonLifeGauge, which starts the
		// life gauge effect once, while StmBtlMgrUpdateCannonLifeGauge advances it each frame.
		stateMachine.Add(BattleManager.eState.ENTRY_CANNON_LIFE_GAUGE, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateCannonLifeGauge), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateEntryCannonLifeGauge), null);
		stateMachine.Add(BattleManager.eState.ENTRY_CALL_CHARA_WAIT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateCallCharaWait), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntry), null);
		stateMachine.Add(BattleManager.eState.WAVE_START_EFFECT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateWaveStartEffect), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntry), null);
		stateMachine.Add(BattleManager.eState.WAVE_NEXT_EFFECT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateWaveClearEffect), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntry), null);
		// BATTLE is the only state given an exit callback, so skill icons are locked again
		// whenever play leaves BATTLE for any other state.
		stateMachine.Add(BattleManager.eState.BATTLE, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateBattle), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntryBattle), new StateMachineContext.StateMethod(this.StmBtlMgrExitBattle));
		stateMachine.Add(BattleManager.eState.WAVE_CLEAR_BY_KILL_WAIT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateWaveClearByKillWait), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntryWaveClearByKillWait), null);
		stateMachine.Add(BattleManager.eState.WAVE_CLEAR_BY_KILL_EFFECT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateWaveClearByKillEffect), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntryWaveClearByKillEffect), null);
		stateMachine.Add(BattleManager.eState.WAVE_CLEAR_DELIGHT_EFFECT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateWaveClearDelightEffect), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntry), null);
		stateMachine.Add(BattleManager.eState.RESULT_EFFECT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateResultEffect), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntryResultEffect), null);
		stateMachine.Add(BattleManager.eState.RESULT_FIX, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateResultFix), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntryResultFix), null);
		stateMachine.Add(BattleManager.eState.CONTINUE_REVENGE_BGN, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateContinueRevengeBgn), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntry), null);
		stateMachine.Add(BattleManager.eState.CONTINUE_REVENGE_NOW, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateContinueRevengeNow), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntry), null);
		stateMachine.Add(BattleManager.eState.CONTINUE_REVENGE_END, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateContinueRevengeEnd), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEntry), null);
		stateMachine.Add(BattleManager.eState.ENTRY_BOSS_EFFECT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateEntryBossEffect), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEnterEntryBossEffect), null);
		stateMachine.Add(BattleManager.eState.ENTRY_TARGET_EFFECT, new StateMachineContext.StateMethod(this.StmBtlMgrUpdateEntryTargetEffect), null, null, new StateMachineContext.StateMethod(this.StmBtlMgrEnterEntryTargetEffect), null);
		return stateMachine;
	}

	// Token: 0x06000B34 RID: 2868
	public static bool CheckRecL()
	{
		// Returns false without touching the static CheckRecommendLevel when no value was ever
		// stored or a UI tutorial is playing, so the field keeps its earlier value in those cases.
		if (!PlayerPrefs.HasKey("CheckRecommendLevel"))
		{
			return false;
		}
		if (UITutorialManager.IsPlaying())
		{
			return false;
		}
		// Only a stored value of exactly 1 turns the check on; 0 or any other number stores false.
		BattleManager.CheckRecommendLevel = ((PlayerPrefs.GetInt("CheckRecommendLevel") != 1) ? false : true);
		return BattleManager.CheckRecommendLevel;
	}

	// Token: 0x170004AA RID: 1194
	// (get) Token: 0x06000B3B RID: 2875
	protected StateMachine<BattleManager.eState> stateMachine
	{
		get
		{
			// Built on first access, so Start, Update and every state query share one machine.
			// Update tests the field directly, so Update alone never creates it.
			if (this.m_fsm_btlm == null)
			{
				this.m_fsm_btlm = this.CreateStateMachineBtlMgr();
			}
			return this.m_fsm_btlm;
		}
	}

	// Token: 0x170004BD RID: 1213
	// (get) Token: 0x06000B59 RID: 2905
	public static GameClass.BattleData battleData
	{
		get
		{
			// Static, so every BattleManager and other classes read the same value, and it remains
			// set after the battle. It stays null until LOAD_WAIT takes it from the loader;
			// isCleared guards against that null.
			return BattleManager.m_battle_data;
		}
	}

	// Token: 0x170004BE RID: 1214
	// (get) Token: 0x06000B5A RID: 2906
	public CacheComponent<BattleHeader> battleHeader
	{
		get
		{
			return this.m_battle_header;
		}
	}

	// Token: 0x170004BF RID: 1215
	// (get) Token: 0x06000B5B RID: 2907
	public SoulSkillManager soulSkillManager
	{
		get
		{
			return this.m_soul_skill_manager;
		}
	}

	// Token: 0x170004C0 RID: 1216
	// (get) Token: 0x06000B5C RID: 2908
	public bool isLoadedServer
	{
		get
		{
			return this.m_loaded_server;
		}
	}

	// Token: 0x170004C1 RID: 1217
	// (get) Token: 0x06000B5D RID: 2909
	// (set) Token: 0x06000B5E RID: 2910
	public bool isPushableUI { get; set; }

	// Token: 0x170004C2 RID: 1218
	// (get) Token: 0x06000B5F RID: 2911
	public bool isPlayable
	{
		get
		{
			// True only while the machine is in BATTLE; intro, wave-clear, result and continue
			// states all report false.
			return this.stateMachine.stateCur == BattleManager.eState.BATTLE;
		}
	}

	// Token: 0x170004C3 RID: 1219
	// (get) Token: 0x06000B60 RID: 2912
	public bool isBossBattle
	{
		get
		{
			return this.m_is_boss_battle;
		}
	}

	// Token: 0x170004C4 RID: 1220
	// (get) Token: 0x06000B61 RID: 2913
	public bool isBattle
	{
		get
		{
			return this.m_battle_flag;
		}
	}

	// Token: 0x170004C5 RID: 1221
	// (get) Token: 0x06000B62 RID: 2914
	public bool isBossIntro
	{
		get
		{
			// Covers the boss intro and WAVE_NEXT_EFFECT, the transition between waves that hands
			// over to the boss or target intro.
			return this.state == BattleManager.eState.ENTRY_BOSS_EFFECT || this.state == BattleManager.eState.WAVE_NEXT_EFFECT;
		}
	}

	// Token: 0x170004C6 RID: 1222
	// (get) Token: 0x06000B63 RID: 2915
	public bool isBattleEndEffect
	{
		get
		{
			// Reads the state through battleManager rather than this instance, and is true during
			// the three states that follow the final wave clear.
			return this.battleManager.state == BattleManager.eState.WAVE_CLEAR_BY_KILL_WAIT || this.battleManager.state == BattleManager.eState.WAVE_CLEAR_BY_KILL_EFFECT || this.battleManager.state == BattleManager.eState.WAVE_CLEAR_DELIGHT_EFFECT;
		}
	}

	// Token: 0x06000B66 RID: 2918
	public bool IsAccelerationAvailable()
	{
		// Relies on the numeric order of eState: every state from IDLE (0) up to
		// WAVE_CLEAR_BY_KILL_WAIT (15) allows speed-up, and later states do not. An open pause
		// menu always blocks it. Reordering the enum changes this result.
		return this.battleManager.state <= BattleManager.eState.WAVE_CLEAR_BY_KILL_WAIT && !this.isPaused;
	}

	// Token: 0x170004C7 RID: 1223
	// (get) Token: 0x06000B67 RID: 2919
	// (set) Token: 0x06000B68 RID: 2920
	public bool isBossDamaged
	{
		get
		{
			return this.m_is_boss_damaged;
		}
		set
		{
			this.m_is_boss_damaged = value;
		}
	}

	// Token: 0x170004C8 RID: 1224
	// (get) Token: 0x06000B69 RID: 2921
	public int comboCount
	{
		get
		{
			// Update resets the count to 0 once the combo window in continueCountTime runs out.
			return this.m_combo_info.count;
		}
	}

	// Token: 0x170004C9 RID: 1225
	// (get) Token: 0x06000B6A RID: 2922
	public int currentWave
	{
		get
		{
			return this.m_current_wave;
		}
	}

	// Token: 0x170004CA RID: 1226
	// (get) Token: 0x06000B6B RID: 2923
	public int waveMax
	{
		get
		{
			return this.m_wave_max;
		}
	}

	// Token: 0x170004CB RID: 1227
	// (get) Token: 0x06000B6C RID: 2924
	public int fieldWidth
	{
		get
		{
			return this.m_field_width;
		}
	}

	// Token: 0x170004CC RID: 1228
	// (get) Token: 0x06000B6D RID: 2925
	public bool isInfiniteStage
	{
		get
		{
			return this.m_infinite_stage;
		}
	}

	// Token: 0x170004CD RID: 1229
	// (get) Token: 0x06000B6E RID: 2926
	public BattleManager.eState state
	{
		get
		{
			return this.stateMachine.stateCur;
		}
	}

	// Token: 0x170004CE RID: 1230
	// (get) Token: 0x06000B6F RID: 2927
	public int goldTotal
	{
		get
		{
			return this.m_battle_drop_item_data.goldTotal;
		}
	}

	// Token: 0x170004CF RID: 1231
	// (get) Token: 0x06000B70 RID: 2928
	public GameClass.DropItemInfo[] dropItemList
	{
		get
		{
			// Callers get an array built by ToArray rather than the stored collection itself.
			return this.m_battle_drop_item_data.dropItemList.ToArray();
		}
	}

	// Token: 0x170004D0 RID: 1232
	// (get) Token: 0x06000B71 RID: 2929
	// (set) Token: 0x06000B72 RID: 2930
	public bool isLoaded
	{
		get
		{
			return this.m_loaded;
		}
		set
		{
			// Setting true first sends OnAnnounceLoaded and OnSceneLoaded to components on this
			// GameObject, so those receivers still see isLoaded as false. OnSceneLoaded in this
			// class registers the back-button handler. Setting false sends nothing.
			if (value)
			{
				base.SendMessage("OnAnnounceLoaded");
				base.SendMessage("OnSceneLoaded");
			}
			this.m_loaded = value;
		}
	}

	// Token: 0x170004D1 RID: 1233
	// (get) Token: 0x06000B73 RID: 2931
	public bool isCleared
	{
		get
		{
			// is_cleared is stored as an int and counts only when it equals 1; before the battle
			// data is loaded the result is false.
			return BattleManager.battleData != null && BattleManager.battleData.is_cleared == 1;
		}
	}

	// Token: 0x170004D2 RID: 1234
	// (get) Token: 0x06000B74 RID: 2932
	// (set) Token: 0x06000B75 RID: 2933
	public bool isPaused
	{
		get
		{
			return this.m_paused;
		}
		set
		{
			// A time scale of 0 makes Time.deltaTime 0, which freezes every timer in this class
			// that subtracts deltaTime, including the combo window and the effect timers.
			// OnDestroy sets the scale back to 1.
			this.m_paused = value;
			Time.timeScale = ((!this.m_paused) ? 1f : 0f);
		}
	}

	// Token: 0x170004D3 RID: 1235
	// (get) Token: 0x06000B76 RID: 2934
	public EntryEnemyManager entryEnemyManager
	{
		get
		{
			// Looked up from this GameObject and cached. If no EntryEnemyManager is attached it
			// stays null and the lookup repeats on every access.
			if (this.m_entry_enemy_manager == null)
			{
				this.m_entry_enemy_manager = base.gameObject.GetComponent<EntryEnemyManager>();
			}
			return this.m_entry_enemy_manager;
		}
	}

	// Token: 0x170004D4 RID: 1236
	// (get) Token: 0x06000B77 RID: 2935
	public BattleManager.PauseControl pauseCtrl
	{
		get
		{
			// Built on first use with one set/clear pair per pause flag. The set methods stop unit
			// animations, and for ship aim and active skills also particle effects; the clear
			// methods resume them. Every registered method returns true, so each set or clear call
			// that PauseControl makes succeeds at once.
			if (this.m_pause_ctrl == null)
			{
				this.m_pause_ctrl = new BattleManager.PauseControl();
				this.m_pause_ctrl.Add(BattleManager.PauseControl.ePauseFlag.FLAG_SHIP_AIM, new BattleManager.PauseControl.Context.PauseMethod(this.PauseSetShipAim), new BattleManager.PauseControl.Context.PauseMethod(this.PauseClrShipAim));
				this.m_pause_ctrl.Add(BattleManager.PauseControl.ePauseFlag.FLAG_ACTV_SKL, new BattleManager.PauseControl.Context.PauseMethod(this.PauseSetActvSkl), new BattleManager.PauseControl.Context.PauseMethod(this.PauseClrActvSkl));
				this.m_pause_ctrl.Add(BattleManager.PauseControl.ePauseFlag.FLAG_FINISH, new BattleManager.PauseControl.Context.PauseMethod(this.PauseSetFinish), new BattleManager.PauseControl.Context.PauseMethod(this.PauseClrFinish));
				this.m_pause_ctrl.Add(BattleManager.PauseControl.ePauseFlag.FLAG_SCENARIO, new BattleManager.PauseControl.Context.PauseMethod(this.PauseSetScenario), new BattleManager.PauseControl.Context.PauseMethod(this.PauseClrScenario));
				this.m_pause_ctrl.Add(BattleManager.PauseControl.ePauseFlag.FLAG_ENEMY_SKL, new BattleManager.PauseControl.Context.PauseMethod(this.PauseSetEnemy), new BattleManager.PauseControl.Context.PauseMethod(this.PauseClrEnemy));
			}
			return this.m_pause_ctrl;
		}
	}

	// Token: 0x170004D5 RID: 1237
	// (get) Token: 0x06000B78 RID: 2936
	public SMCutinManager smCutinManager
	{
		get
		{
			return this.m_sm_cutin_manager.Cache;
		}
	}

	// Token: 0x170004D6 RID: 1238
	// (get) Token: 0x06000B79 RID: 2937
	// (set) Token: 0x06000B7A RID: 2938
	[SerializeField]
	public int testScreenIndex
	{
		get
		{
			return this.m_test_screen_index;
		}
		set
		{
			this.m_test_screen_index = value;
		}
	}

	// Token: 0x170004D7 RID: 1239
	// (get) Token: 0x06000B7B RID: 2939
	public BattleTutorialManager tutorialManager
	{
		get
		{
			// Created lazily. Update runs it every frame even before loading ends, and
			// RoutineGameInit later gives it the battle id and this state machine.
			if (this.m_tutorial_manager == null)
			{
				this.m_tutorial_manager = new BattleTutorialManager();
			}
			return this.m_tutorial_manager;
		}
	}

	// Token: 0x170004D8 RID: 1240
	// (get) Token: 0x06000B7D RID: 2941
	protected BattleTalkManager battleTalkManager
	{
		get
		{
			if (this.m_talk_manager == null)
			{
				// Found under the object tagged BattleUI by the child name BattleScenario and then
				// cached, so both must exist the first time this is read.
				this.m_talk_manager = GameObject.FindGameObjectWithTag("BattleUI").transform.Find("BattleScenario").GetComponent<BattleTalkManager>();
			}
			return this.m_talk_manager;
		}
	}

	/// <summary>
	/// Ship-aim pause: freezes unit animations and particle effects through StopEffect(true), but
	/// leaves isPushableUI unchanged, so UI input stays available while aiming.
	/// </summary>
	private bool PauseSetShipAim()
	{
		this.unitManager.StopUnitsAnimation();
		this.StopEffect(true);
		return true;
	}

	/// <summary>
	/// Resumes animations and restarts the particle systems that StopEffect(true) cached in m_pss.
	/// </summary>
	private bool PauseClrShipAim()
	{
		this.unitManager.ResumeUnitsAnimation();
		this.StopEffect(false);
		return true;
	}

	/// <summary>
	/// Virtual, so a subclass can change the active-skill pause. This version also blocks UI input
	/// through isPushableUI.
	/// </summary>
	protected virtual bool PauseSetActvSkl()
	{
		this.isPushableUI = false;
		this.unitManager.StopUnitsAnimation();
		this.StopEffect(true);
		return true;
	}

	/// <summary>
	/// Gives UI input back and resumes animations and the cached particle effects, mirroring
	/// PauseSetActvSkl.
	/// </summary>
	protected virtual bool PauseClrActvSkl()
	{
		this.isPushableUI = true;
		this.unitManager.ResumeUnitsAnimation();
		this.StopEffect(false);
		return true;
	}

	/// <summary>
	/// The finish pause only freezes unit animations. Effects keep playing, and isPushableUI is not
	/// changed on set.
	/// </summary>
	private bool PauseSetFinish()
	{
		this.unitManager.StopUnitsAnimation();
		return true;
	}

	/// <summary>
	/// Clearing the finish pause turns UI input on even though setting it did not turn it off.
	/// </summary>
	private bool PauseClrFinish()
	{
		this.isPushableUI = true;
		this.unitManager.ResumeUnitsAnimation();
		return true;
	}

	/// <summary>
	/// The scenario pause blocks UI input and freezes unit animations. StmBtlMgrUpdateBattle also
	/// stops play time while this flag is applied.
	/// </summary>
	private bool PauseSetScenario()
	{
		this.isPushableUI = false;
		this.unitManager.StopUnitsAnimation();
		return true;
	}

	/// <summary>
	/// Gives UI input back and resumes unit animations. Particle effects were never stopped by this
	/// flag.
	/// </summary>
	private bool PauseClrScenario()
	{
		this.isPushableUI = true;
		this.unitManager.ResumeUnitsAnimation();
		return true;
	}

	/// <summary>
	/// The enemy-skill pause has the same effect as the scenario pause: input is blocked and unit
	/// animations freeze, with particles untouched.
	/// </summary>
	private bool PauseSetEnemy()
	{
		this.isPushableUI = false;
		this.unitManager.StopUnitsAnimation();
		return true;
	}

	/// <summary>
	/// Restores UI input and unit animations after an enemy-skill pause.
	/// </summary>
	private bool PauseClrEnemy()
	{
		this.isPushableUI = true;
		this.unitManager.ResumeUnitsAnimation();
		return true;
	}

	// Token: 0x06000B80 RID: 2944
	public void OnDestroy()
	{
		// Time.timeScale is global, so the 0 that isPaused may have set would otherwise stay after
		// this object is gone.
		Time.timeScale = 1f;
	}

	// Token: 0x06000B81 RID: 2945
	protected virtual void Start()
	{
		// The loader is looked up on this object's own transform, and the cut-in manager is found
		// by the object name SMCutinArea.
		this.m_battle_loader = new CacheComponent<BattleLoader>(this.transformex.transform);
		this.m_sm_cutin_manager = new CacheComponent<SMCutinManager>("SMCutinArea", FindType.Find, null);
		// The result manager lives under the BattleResult child of the battle UI, which
		// m_battle_ui finds by the BattleUI tag.
		Transform root = this.m_battle_ui.Cache.transformex.transform.FindChild("BattleResult");
		this.m_result_manager = new CacheComponent<BattleResultManager>(root);
		this.isPushableUI = true;
		// BattleActionManager is added at runtime. Its static members, such as playTime,
		// cannonRemainHp and instance, are used throughout this class.
		base.gameObject.AddComponent<BattleActionManager>();
		SoundUtil.SeClipCacheByCategory(SoundInfo.eSeCategoryId.SE_CATEGORY_BATTLE);
		// Forces IDLE immediately, which also creates the state machine through the stateMachine
		// property. From here on, Update drives all progress.
		this.stateMachine.ChangeStateImmediate(BattleManager.eState.IDLE);
	}

	// Token: 0x06000BAE RID: 2990
	protected virtual void Update()
	{
		// Randomizer.Update runs first in each frame, ahead of every state callback.
		Randomizer.Update();
		// Skips the state machine and talk manager until Start has created the machine. The talk
		// manager runs right after the state callbacks in the same frame.
		if (this.m_fsm_btlm != null)
		{
			this.m_fsm_btlm.ExecUpdate();
			this.battleTalkManager.Run();
		}
		// The tutorial manager runs every frame whatever the state, including before loading ends.
		this.tutorialManager.Run();
		// The combo window counts down only while positive, and the count resets once when it
		// reaches zero. Example: with 0.3 left and a 0.5 second frame, the window becomes -0.2 and
		// the count drops to 0. After that this block is skipped until SetComboCount or
		// AddComboCount refills the window.
		if (this.m_combo_info.continueCountTime > 0f)
		{
			this.m_combo_info.continueCountTime -= Time.deltaTime;
			if (this.m_combo_info.continueCountTime <= 0f)
			{
				this.m_combo_info.count = 0;
			}
		}
	}

	// Token: 0x170004D9 RID: 1241
	// (get) Token: 0x06000BAF RID: 2991
	// (set) Token: 0x06000BB0 RID: 2992
	public bool pauseActvSkill
	{
		get
		{
			// Reads the applied bits (m_cur), not the requested ones, so a flag whose set method
			// has not yet succeeded reads as false.
			return this.pauseCtrl.IsPausing(BattleManager.PauseControl.ePauseFlag.FLAG_ACTV_SKL);
		}
		set
		{
			if (value)
			{
				// Pause and Clear check the requested bits first, so setting true twice, or false
				// twice, does nothing the second time.
				this.pauseCtrl.Pause(BattleManager.PauseControl.ePauseFlag.FLAG_ACTV_SKL);
			}
			else
			{
				this.pauseCtrl.Clear(BattleManager.PauseControl.ePauseFlag.FLAG_ACTV_SKL);
			}
		}
	}

	// Token: 0x170004DA RID: 1242
	// (get) Token: 0x06000BB1 RID: 2993
	// (set) Token: 0x06000BB2 RID: 2994
	public bool pauseEnemySkill
	{
		get
		{
			// Backed by FLAG_ENEMY_SKL; PauseSetEnemy and PauseClrEnemy do the work when
			// PauseControl applies or releases it.
			return this.pauseCtrl.IsPausing(BattleManager.PauseControl.ePauseFlag.FLAG_ENEMY_SKL);
		}
		set
		{
			if (value)
			{
				this.pauseCtrl.Pause(BattleManager.PauseControl.ePauseFlag.FLAG_ENEMY_SKL);
			}
			else
			{
				this.pauseCtrl.Clear(BattleManager.PauseControl.ePauseFlag.FLAG_ENEMY_SKL);
			}
		}
	}

	// Token: 0x170004DB RID: 1243
	// (get) Token: 0x06000BB3 RID: 2995
	// (set) Token: 0x06000BB4 RID: 2996
	public bool pauseShipAiming
	{
		get
		{
			// While this or any other PauseControl flag is applied, IsEnableScroll returns false.
			return this.pauseCtrl.IsPausing(BattleManager.PauseControl.ePauseFlag.FLAG_SHIP_AIM);
		}
		set
		{
			if (value)
			{
				this.pauseCtrl.Pause(BattleManager.PauseControl.ePauseFlag.FLAG_SHIP_AIM);
			}
			else
			{
				this.pauseCtrl.Clear(BattleManager.PauseControl.ePauseFlag.FLAG_SHIP_AIM);
			}
		}
	}

	// Token: 0x170004DC RID: 1244
	// (get) Token: 0x06000BB5 RID: 2997
	// (set) Token: 0x06000BB6 RID: 2998
	public bool pauseFinish
	{
		get
		{
			// Like any flag, releasing the finish pause while another flag is still applied defers
			// its clear method inside PauseControl.
			return this.pauseCtrl.IsPausing(BattleManager.PauseControl.ePauseFlag.FLAG_FINISH);
		}
		set
		{
			if (value)
			{
				this.pauseCtrl.Pause(BattleManager.PauseControl.ePauseFlag.FLAG_FINISH);
			}
			else
			{
				this.pauseCtrl.Clear(BattleManager.PauseControl.ePauseFlag.FLAG_FINISH);
			}
		}
	}

	// Token: 0x170004DD RID: 1245
	// (get) Token: 0x06000BB7 RID: 2999
	// (set) Token: 0x06000BB8 RID: 3000
	public bool pauseScenario
	{
		get
		{
			// StmBtlMgrUpdateBattle reads this every frame and does not advance
			// BattleActionManager.playTime while it is true.
			return this.pauseCtrl.IsPausing(BattleManager.PauseControl.ePauseFlag.FLAG_SCENARIO);
		}
		set
		{
			if (value)
			{
				this.pauseCtrl.Pause(BattleManager.PauseControl.ePauseFlag.FLAG_SCENARIO);
			}
			else
			{
				this.pauseCtrl.Clear(BattleManager.PauseControl.ePauseFlag.FLAG_SCENARIO);
			}
		}
	}

	// Token: 0x06000BBA RID: 3002
	public virtual bool CanExecuteCamera()
	{
		// Returns false whenever the pause menu is open. Otherwise it returns true only for the
		// boss and target intros, the two cannon entry states, WAVE_START_EFFECT, BATTLE and the
		// three wave-clear states. Loading, soul skill, wave setup, life gauge, call-character,
		// WAVE_NEXT_EFFECT, result and continue states give false.
		bool result = false;
		if (this.isPaused)
		{
			return false;
		}
		switch (this.stateMachine.stateCur)
		{
		case BattleManager.eState.ENTRY_BOSS_EFFECT:
		case BattleManager.eState.ENTRY_TARGET_EFFECT:
		case BattleManager.eState.ENTRY_CANNON_EFFECT:
		case BattleManager.eState.ENTRY_CANNON_EFFECT_WAIT:
		case BattleManager.eState.WAVE_START_EFFECT:
		case BattleManager.eState.BATTLE:
		case BattleManager.eState.WAVE_CLEAR_BY_KILL_WAIT:
		case BattleManager.eState.WAVE_CLEAR_BY_KILL_EFFECT:
		case BattleManager.eState.WAVE_CLEAR_DELIGHT_EFFECT:
			result = true;
			break;
		}
		return result;
	}

	// Token: 0x06000BBC RID: 3004
	public virtual bool IsInIntro()
	{
		// Uses enum order: IDLE (0) through ENTRY_CANNON_EFFECT (8) count as intro.
		// ENTRY_CANNON_EFFECT_WAIT (9) and every later state, including the life gauge and wave
		// start effects, do not.
		return this.stateMachine.stateCur < BattleManager.eState.ENTRY_CANNON_EFFECT_WAIT;
	}

	// Token: 0x06000BBF RID: 3007
	public bool IsEnableScroll()
	{
		// Scrolling needs all three conditions: the BATTLE state, a cannon that is not standing by
		// to shoot, and no applied PauseControl flag. FLAG_MASK covers every bit.
		return this.stateMachine.stateCur == BattleManager.eState.BATTLE && !this.m_cannon.Cache.IsStandbyShot() && !this.pauseCtrl.IsPausing(BattleManager.PauseControl.ePauseFlag.FLAG_MASK);
	}

	// Token: 0x06000BC7 RID: 3015
	public void SetRestartRevival()
	{
		// m_is_revibal must be set before InitPlayerUnits and InitHeadQuater read it. It stays
		// true until StmBtlMgrEntryBattle uses it to skip the full HP recovery and then clears it.
		this.m_is_revibal = true;
		this.m_result_manager.Cache.EndResult();
		// Reverses what StmBtlMgrEntryResultFix set up: the mask layer goes back to Default, the
		// dim ends and the talk manager is unpaused.
		this.battleUI.SetMaskSortingLayer("Default");
		this.battleUI.EndDim();
		this.battleUI.LockTankButton(false);
		this.battleTalkManager.IsPause = false;
		this.m_battle_ui_effect.Cache.CloseResult();
		this.unitManager.InitPlayerUnits(this.m_is_revibal);
		if (this.unitManager.enemyQuarter)
		{
			this.unitManager.enemyQuarter.InitHeadQuater(this.m_is_revibal);
		}
		// A continue refills job energy to the maximum capacity, adds the cannon ship's full anima
		// amount and resets the cannon's dead end before the state change.
		this.jobEnergyPool.StartStockEnergy(OKUtility.ENERGY_CAPACITY_MAX, null);
		this.animaManager.AddAnima(BattleManager.m_battle_data.cannonShipParam.anima_max);
		this.unitManager.cannonUnit.DeadEndReset();
		// The three continue states last one update each and end in BATTLE, whose entry reads
		// m_is_revibal.
		this.stateMachine.ChangeState(BattleManager.eState.CONTINUE_REVENGE_BGN, false);
		this.m_battle_ui.Cache.SetActiveUI(true);
		// Replays the track last chosen by SetupBGM with the same rule: the boss track is stopped
		// and played again, and any other track is played directly.
		if (this.m_battle_bgm_id == BattleManager.battleData.bgm_boss_id)
		{
			SoundUtil.StopBGM(1f);
			SoundUtil.PlayBGM(this.m_battle_bgm_id, 1f, 0f);
		}
		else
		{
			SoundUtil.PlayBGM(this.m_battle_bgm_id, 1f, 1f);
		}
	}

	// Token: 0x06000BC8 RID: 3016
	public void SetGiveup()
	{
		// Giving up only removes the enemies; no state change happens here.
		this.unitManager.RemoveAllEnemy();
	}

	// Token: 0x06000BC9 RID: 3017
	public void SetComboCount(int _combo_count)
	{
		// Starts a new combo window of COMBO_CONTINUE_1STTIME seconds, replacing any time that was
		// left.
		this.m_combo_info.count = _combo_count;
		this.m_combo_info.continueCountTime = OKUtility.COMBO_CONTINUE_1STTIME;
	}

	// Token: 0x06000BCA RID: 3018
	public void AddComboCount(int _add_value = 1)
	{
		// Each hit extends the window by COMBO_CONTINUE_ADDTIME and clamps it to
		// COMBO_CONTINUE_MAXTIME. Example: with 0.4 left, an add time of 1 and a maximum of 1.2,
		// the window becomes 1.2, not 1.4. A window that has already expired at -0.2 becomes 0.8.
		this.m_combo_info.count += _add_value;
		this.m_combo_info.continueCountTime += OKUtility.COMBO_CONTINUE_ADDTIME;
		this.m_combo_info.continueCountTime = Mathf.Clamp(this.m_combo_info.continueCountTime, 0f, OKUtility.COMBO_CONTINUE_MAXTIME);
	}

	// Token: 0x06000BCB RID: 3019
	public void AddDropItem(GameClass.DropItemInfo _drop_item)
	{
		// Drops, treasures and gold all go into m_battle_drop_item_data. It is saved at each wave
		// setup and restored when a battle resumes.
		this.m_battle_drop_item_data.AddItem(_drop_item);
	}

	// Token: 0x06000BCC RID: 3020
	public void AddDropItemTreasure(GameClass.DropItemInfo _drop_item)
	{
		this.m_battle_drop_item_data.AddTreasure(_drop_item);
	}

	// Token: 0x06000BCD RID: 3021
	public void AddGold(int _gold)
	{
		this.m_battle_drop_item_data.AddGold(_gold);
	}

	// Token: 0x06000BCE RID: 3022
	private void CheckBattleFinish()
	{
		// A wave counts as cleared once no wave targets remain and the last target has entered its
		// dying state.
		if (this.unitManager.waveTargetEnemies.Count == 0 && this.unitManager.lastTargetEnemy.IsStateDying())
		{
			this.unitManager.cannonUnit.StandbyNextWave();
			// Example with waves numbered 1 to 3: clearing wave 1 or 2 moves on to wave 2 or 3
			// through WAVE_SETUP. Clearing wave 3 (3 >= 3) wins the battle and starts the finisher
			// sequence in WAVE_CLEAR_BY_KILL_WAIT.
			if (this.m_current_wave >= this.m_wave_max)
			{
				GlobalObject.Instance.soundManager.StopBGM(1f);
				this.m_battle_won = true;
				this.battleCamera.AwayFooterUI(true);
				this.battleUI.SetActiveFooterTopUI(false);
				if (this.m_battle_flag)
				{
					this.m_battle_flag = false;
				}
				// Records the cannon's remaining HP and maximum HP with BattleActionManager at the
				// moment of victory.
				BattleActionManager.cannonRemainHp.Set(this.unitManager.cannonUnit.lifeHp, this.unitManager.cannonUnit.lifeHpMax);
				this.m_cannon.Cache.OnReleaseSettingUnit();
				this.m_battle_ui.Cache.UnitRemoveEffect();
				this.battleCamera.SpeedUpToggle(false);
				this.stateMachine.ChangeState(BattleManager.eState.WAVE_CLEAR_BY_KILL_WAIT, false);
			}
			else
			{
				// The wave number is raised before WAVE_SETUP reads it to choose the field width,
				// enemies and music for the new wave.
				this.m_current_wave++;
				this.unitManager.StopUnitsAnimation();
				this.m_battle_ui.Cache.UnitMoveEffect(false);
				this.stateMachine.ChangeState(BattleManager.eState.WAVE_SETUP, false);
			}
		}
		// The defeat check is separate. The result screen starts once the cannon reaches its
		// dead-end state, and the m_battle_flag guard below makes the idle, UI and effect cleanup
		// run only once.
		if (this.unitManager.cannonUnit.isDeadEnd)
		{
			if (this.unitManager.cannonUnit.isStateDeadEnd)
			{
				this.m_battle_won = false;
				this.stateMachine.ChangeState(BattleManager.eState.RESULT_EFFECT, false);
				this.battleCamera.SpeedUpToggle(false);
				Debug.Log("LOSE");
			}
			if (this.m_battle_flag)
			{
				this.m_battle_flag = false;
				this.unitManager.AllUnitsIdle();
				this.m_battle_ui.Cache.UnitRemoveEffect();
				this.DestroyEffect();
			}
		}
	}

	// Token: 0x06000BCF RID: 3023
	private void GameProc()
	{
		// Simulation order for one frame, used by BATTLE and the post-win states: units, shells,
		// enemy entry, UI, cannon, anima, cut-ins, effects and job energy.
		this.unitManager.Run();
		this.shellManager.Run();
		this.entryEnemyManager.Run();
		this.m_battle_ui.Cache.Run();
		this.m_cannon.Cache.Run();
		this.animaManager.Run();
		this.m_sm_cutin_manager.Cache.Run();
		this.effectGenerator.Run();
		this.jobEnergyPool.Run();
	}

	// Token: 0x06000BD0 RID: 3024
	public bool IsSameState(BattleManager.eState _state)
	{
		return this.stateMachine.stateCur == _state;
	}

	// Token: 0x06000BD1 RID: 3025
	private void OnSceneChanged()
	{
	}

	// Token: 0x06000BD4 RID: 3028
	private void OnSceneLoaded()
	{
		// Reached through SendMessage when isLoaded is set true, so the back button only reaches
		// the battle after loading finishes.
		BackButtonDispatcher.Add(new BackButtonDispatcher.BackDelegate(this.OnPushBackButtonBattle));
	}

	// Token: 0x06000BD6 RID: 3030
	public virtual bool OnPushBackButtonBattle()
	{
		// The back button opens the pause menu only during BATTLE, and the method returns false in
		// every state.
		if (this.state == BattleManager.eState.BATTLE)
		{
			this.PauseOnSafe();
		}
		return false;
	}

	// Token: 0x06000BD7 RID: 3031
	public void PauseOnSafe()
	{
		// Toggles only when needed, so repeated calls never flip the pause back.
		if (!this.isPaused)
		{
			this.SwitchPause();
		}
	}

	// Token: 0x06000BD8 RID: 3032
	public void PauseOffSafe()
	{
		if (this.isPaused)
		{
			this.SwitchPause();
		}
	}

	// Token: 0x06000BDB RID: 3035
	private void StmBtlMgrEntry()
	{
		// Resetting m_demo_state lets the step-based update methods for WAVE_NEXT_EFFECT,
		// WAVE_START_EFFECT and WAVE_CLEAR_DELIGHT_EFFECT begin at step 0.
		this.m_demo_state = 0;
		this.EntryCheck();
	}

	// Token: 0x06000BDC RID: 3036
	private void EntryCheck()
	{
		// stateNext is the state being entered, so the pause button appears only when entering
		// BATTLE, which also turns off camera speed-up mode. Every other entry hides the button.
		if (this.stateMachine.stateNext == BattleManager.eState.BATTLE)
		{
			this.m_battle_ui.Cache.SetActivePauseUI(true);
			this.battleCamera.SpeedUpMode(false, false);
		}
		else
		{
			this.m_battle_ui.Cache.SetActivePauseUI(false);
		}
	}

	// Token: 0x06000BDF RID: 3039
	private void StmBtlMgrEntryResultEffect()
	{
		// m_finisher stays null unless SetFinisher was called, so a defeat can arrive here without
		// one.
		if (this.m_finisher != null)
		{
			this.m_finisher.ShrinkFinisher();
		}
		// Gives StmBtlMgrUpdateResultEffect one second before it moves on to RESULT_FIX.
		this.m_rest_effect_time = 1f;
		SoundUtil.StopAll(1f);
		this.EntryCheck();
	}

	// Token: 0x06000BE0 RID: 3040
	private void StmBtlMgrEntryResultFix()
	{
		// Hides the battle UI, dims the screen and lifts the mask to the Effect layer for the
		// result screen. SetRestartRevival reverses these steps on a continue.
		this.m_battle_ui.Cache.SetActiveUI(false);
		this.battleCamera.SpeedUpToggle(false);
		this.battleUI.ResetSpeedButton();
		this.battleTalkManager.IsPause = true;
		this.battleUI.BeginDim(0.65f, true, 0.5f);
		this.battleUI.SetMaskSortingLayer("Effect");
		if (this.m_battle_won)
		{
			this.unitManager.ForceDisplayHpBar(false);
		}
		// deck_id is 1-based, so deck 1 is decks[0]. Each of the three missions is judged here and
		// passed to the result manager as its outcome.
		this.m_result_manager.Cache.Init(GlobalObject.Instance.user_guid, this.m_battle_won, this.m_finisher, ServerCache.battleStartData.quest_ui_id, ServerCache.cacheGameData.decks[ServerCache.battleStartData.deck_id - 1].userUnitIds, this.currentWave, this.m_wave_max, this.mission1.Judge(), this.mission2.Judge(), this.mission3.Judge());
		this.EntryCheck();
	}

	// Token: 0x06000BE2 RID: 3042
	private void StmBtlMgrUpdateIdle()
	{
		// Waits in IDLE until the global object reports standby, then starts loading.
		if (!GlobalObject.Instance.isStandby)
		{
			return;
		}
		this.stateMachine.ChangeState(BattleManager.eState.LOAD, false);
	}

	// Token: 0x06000BE3 RID: 3043
	private void StmBtlMgrUpdateLoad()
	{
		// Turns off the tap effect for the load. The load request is skipped if the loader
		// component cannot be found.
		GlobalObject.Instance.SetTapEffect(false);
		this.stateMachine.ChangeState(BattleManager.eState.LOAD_WAIT, false);
		if (this.m_battle_loader != null)
		{
			if (this.m_battle_loader.Cache != null)
			{
				this.m_battle_loader.Cache.RequestLoad();
			}
		}
	}

	// Token: 0x06000BE5 RID: 3045
	private void StmBtlMgrUpdateLoadWait()
	{
		// Stays here each frame until the loader exists and reports that loading has finished.
		if (this.m_battle_loader == null)
		{
			return;
		}
		if (this.m_battle_loader.Cache == null)
		{
			return;
		}
		if (!this.m_battle_loader.Cache.IsFinishedLoad())
		{
			return;
		}
		// Once loading is done, the static battle data is taken from the loader and three mission
		// judges are built from the quest's mission ids and parameters. RESULT_FIX judges them.
		this.stateMachine.ChangeState(BattleManager.eState.INIT, false);
		BattleManager.m_battle_data = this.m_battle_loader.Cache.GetBattleData();
		GameClass.QuestBase questData = ServerCache.battleStartData.questData;
		this.mission1 = new BattleMissionJudgement(questData.mission1_id, questData.mission1_param, this);
		this.mission2 = new BattleMissionJudgement(questData.mission2_id, questData.mission2_param, this);
		this.mission3 = new BattleMissionJudgement(questData.mission3_id, questData.mission3_param, this);
	}

	// Token: 0x06000BE8 RID: 3048
	private void StmBtlMgrEnterSoulSkillEffect()
	{
		// Clears the timer only when a soul skill is set.
		if (this.soulSkillManager.isSetSkill)
		{
			this.m_rest_effect_time = 0f;
		}
	}

	// Token: 0x06000BE9 RID: 3049
	private void StmBtlMgrUpdateSoulSkillEffect()
	{
		if (!this.soulSkillManager.isSetSkill)
		{
			this.stateMachine.ChangeState(BattleManager.eState.WAVE_START_EFFECT, false);
			return;
		}
		if (this.battleUI.soulSkillDescription.isOpened)
		{
			this.m_rest_effect_time -= Time.deltaTime;
		}
		this.stateMachine.ChangeState(BattleManager.eState.WAVE_START_EFFECT, false);
	}

	// Token: 0x06000BEA RID: 3050
	private void StmBtlMgrEntryInit()
	{
		// Creates the init coroutine without handing it to Unity. StmBtlMgrUpdateInit steps it one
		// MoveNext per frame, so init only progresses while the machine is in INIT.
		this.m_routine = this.RoutineGameInit();
	}

	// Token: 0x06000BEB RID: 3051
	private void StmBtlMgrUpdateInit()
	{
		if (this.m_routine != null)
		{
			// When MoveNext returns false the routine is finished. isLoaded fires the load
			// notifications, the wave count comes from the enemy entry data, and the background
			// gets the field width of the last wave.
			if (!this.m_routine.MoveNext())
			{
				this.m_routine = null;
				this.isLoaded = true;
				this.m_wave_max = this.entryEnemyManager.GetWaveMax();
				this.stateMachine.ChangeState(BattleManager.eState.WAVE_SETUP, false);
				this.bgManager.Init(this.entryEnemyManager.GetWaveFieldWidth(this.m_wave_max));
			}
		}
	}

	// Token: 0x06000BEC RID: 3052
	private IEnumerator RoutineGameInit()
	{
		// Caches music clips in advance: only the boss track when past the first wave of a boss
		// battle, otherwise both the normal and the boss track. Ids without BGM data are skipped.
		List<int> bgmList = new List<int>();
		if (this.currentWave > 1 && this.m_is_boss_battle)
		{
			bgmList.Add(BattleManager.battleData.bgm_boss_id);
		}
		else
		{
			bgmList.Add(BattleManager.battleData.bgm_zako_id);
			bgmList.Add(BattleManager.battleData.bgm_boss_id);
		}
		foreach (int bgm in bgmList)
		{
			s_bgm_data_list.Record bgm_data = SoundUtil.GetBgmDataById(bgm);
			if (bgm_data != null)
			{
				GlobalObject.Instance.soundManager.AddClipCache(bgm_data.path, bgm_data.name, bgm_data.is_bundle == 1);
			}
		}
		// Each yield return null ends one frame's share of the work, so init is spread over
		// several frames.
		yield return null;
		ServerCache.battleFriendCacheList.InitBattleFriendCacheList();
		HeaderMenuController.instance.SetActive(false);
		GameClass.SoulSkillInfo soul_skill_info = ServerCache.cacheGameData.soulSkillList.GetSoulSkillById(BattleManager.battleData.soulSkillId);
		this.soulSkillManager.Init(soul_skill_info);
		yield return null;
		this.m_cannon.Cache.Init(true);
		yield return null;
		// The camera's horizontal range runs from -600 to the field width minus 300, using the
		// value m_field_width holds at this point. The background's StageLayerScroll children are
		// passed in, inactive ones included.
		this.battleCamera.Init(-600f, (float)this.fieldWidth - 300f, this.bgManager.GetComponentsInChildren<StageLayerScroll>(true));
		this.unitManager.Init(true);
		this.entryEnemyManager.Init();
		this.animaManager.Init(BattleManager.m_battle_data.cannonShipParam.anima_max, BattleManager.m_battle_data.cannonShipParam.anima_default, BattleManager.m_battle_data.cannonShipParam.anima_speed);
		// Waits as many frames as the unit manager needs to finish loading units before the battle
		// UI is set up.
		while (!this.unitManager.IsUnitsLoadEnd)
		{
			yield return null;
		}
		this.m_battle_ui.Cache.Init();
		GlobalObject.Instance.soundManager.StopBGM(0.3f);
		yield return null;
		// Resuming a saved battle: cannon HP is capped at its maximum, and the saved wave replaces
		// the starting one. IsResumeBattle is cleared so later battles start fresh.
		if (BattleManager.IsResumeBattle)
		{
			GameClass.BattleSaveData battle_save_data = GlobalObject.Instance.user.LoadBattleSaveData();
			this.m_cannon.Cache.SetLifeHp(Mathf.Min(this.m_cannon.Cache.lifeHpMax, (float)battle_save_data.cannon_hp));
			this.m_current_wave = battle_save_data.wave;
			// For a wave past the first, the cannon and camera are placed at x equal to the
			// previous wave's field width, where that field ended. Example: resuming wave 3 uses
			// GetWaveFieldWidth(2).
			if (this.m_current_wave > OKUtility.START_WAVE_COUNT)
			{
				int cannon_start_pos_x = this.entryEnemyManager.GetWaveFieldWidth(this.m_current_wave - 1);
				Vector3 cannon_start_pos = new Vector3((float)cannon_start_pos_x, this.m_cannon.Cache.transformex.localPositionY, this.m_cannon.Cache.transformex.localPositionZ);
				this.m_cannon.Cache.SetPositionForce(cannon_start_pos);
				Vector3 camera_start_pos = new Vector3((float)cannon_start_pos_x, this.battleCamera.transformex.localPositionY, this.battleCamera.transformex.localPositionZ);
				this.battleCamera.SetPositionForce(camera_start_pos);
				this.unitManager.cannonUnit.DisplayUI();
			}
			if (battle_save_data.drop_item_data != null)
			{
				this.m_battle_drop_item_data = battle_save_data.drop_item_data;
				this.battleUI.SetResumeData(this.m_battle_drop_item_data);
			}
			BattleActionManager.instance.SetResumeBattleParam(battle_save_data);
			BattleManager.IsResumeBattle = false;
		}
		this.unitManager.InitPlayerUnitPosition();
		this.jobEnergyPool.Init();
		// The BattleCall object under the BattleUI-tagged object is shown here. Its Animator plays
		// Close in the wave start or wave clear effect.
		this.m_obj_battle_call = GameObject.FindGameObjectWithTag("BattleUI").transform.Find("BattleCall").gameObject;
		this.m_obj_battle_call.SetActive(true);
		this.m_battle_ui.Cache.SetActiveUI(false);
		// Talk data comes from the battle data when it has any, otherwise from
		// BattleTalkTextLoader by the quest's battle id.
		if (BattleManager.battleData.battleTalks == null)
		{
			this.battleTalkManager.Init(BattleTalkTextLoader.GetBattleTalkData(ServerCache.battleStartData.questData.quest_battle_id));
		}
		else
		{
			this.battleTalkManager.Init(BattleManager.battleData.battleTalks);
		}
		this.tutorialManager.Setup(ServerCache.battleStartData.battle_id, this.stateMachine);
		// On world-map quests, a cannon ship of level 2 or more on a quest of type 1 sets up the
		// CANNON_CIRCLE tutorial.
		if (ServerCache.battleStartData.quest_type == ServerCache.BattleStartData.eType.WORLDMAP_QUEST)
		{
			GameClass.Quest quest = ServerCache.battleStartData.questData as GameClass.Quest;
			if (ServerCache.battleStartData.battle_data.cannonShipParam.level >= 2)
			{
				if (quest.type == 1)
				{
					UITutorialManager.Setup(Tutorial.eFlags.CANNON_CIRCLE, 0);
				}
			}
		}
		// The battle start sound plays only at wave 1, so a battle resumed at a later wave starts
		// without it.
		if (this.currentWave == 1)
		{
			SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_START, false, 0f);
		}
		yield return null;
		yield break;
	}

	// Token: 0x06000BED RID: 3053
	private void StmBtlMgrEntryWaveSetup()
	{
		// Freezes the field's particle effects while the wave is prepared. StmBtlMgrEntryBattle
		// resumes them with StopEffect(false).
		this.StopEffect(true);
	}

	// Token: 0x06000BEE RID: 3054
	private void StmBtlMgrUpdateWaveSetup()
	{
		// The field width is set for each wave before the camera and enemies use it, and it is
		// logged as a warning each wave.
		this.m_field_width = this.entryEnemyManager.GetWaveFieldWidth(this.m_current_wave);
		Debug.LogWarning("BattleManager Field Size = " + this.m_field_width);
		List<UnitEnemyBase> lstUnitEnemy = this.entryEnemyManager.InitEnemyEntry(this.m_current_wave);
		this.unitManager.StandbyNextWave(lstUnitEnemy);
		// A wave counts as a boss battle when its entry data contains a boss; the music choice
		// below depends on this.
		this.m_is_boss_battle = this.entryEnemyManager.isExistBoss;
		this.m_battle_ui.Cache.DisplayUICannonMode(false, true);
		// The camera stands by at the field width minus 300. Example: a 2400-wide field gives
		// 2100.
		this.battleCamera.StandbyNextWave((float)this.fieldWidth - 300f);
		this.unitManager.SortDepth();
		// Music for later waves: the normal track on middle waves, and on the last wave the boss
		// track only if that wave has a boss. Wave 1 keeps the track started in
		// ENTRY_CANNON_EFFECT_WAIT.
		if (this.currentWave > 1)
		{
			if (this.currentWave != this.m_wave_max)
			{
				this.SetupBGM(BattleManager.battleData.bgm_zako_id);
			}
			else
			{
				int newId = (!this.m_is_boss_battle) ? BattleManager.battleData.bgm_zako_id : BattleManager.battleData.bgm_boss_id;
				this.SetupBGM(newId);
			}
		}
		// With drawTargetEffect on: no enemy list goes straight to the cannon entry, and a later
		// wave goes to WAVE_NEXT_EFFECT. A starting wave that is also the last goes to the boss
		// intro, and any other starting wave shows the target intro. With it off, the camera zooms
		// out and the cannon entry runs.
		if (this.tutorialManager.drawTargetEffect)
		{
			if (lstUnitEnemy == null)
			{
				this.stateMachine.ChangeState(BattleManager.eState.ENTRY_CANNON_EFFECT, false);
			}
			else if (this.m_current_wave > OKUtility.START_WAVE_COUNT)
			{
				this.stateMachine.ChangeState(BattleManager.eState.WAVE_NEXT_EFFECT, false);
			}
			else if (this.m_current_wave >= this.waveMax)
			{
				// On this path PlayIntro is called here; WAVE_NEXT_EFFECT calls it itself before
				// its own hand-over.
				this.unitManager.PlayIntro();
				this.stateMachine.ChangeState(BattleManager.eState.ENTRY_BOSS_EFFECT, false);
			}
			else
			{
				this.stateMachine.ChangeState(BattleManager.eState.ENTRY_TARGET_EFFECT, false);
			}
		}
		else
		{
			this.battleCamera.SetCameraSizeZoomout();
			this.stateMachine.ChangeState(BattleManager.eState.ENTRY_CANNON_EFFECT, false);
		}
		this.isBossDamaged = false;
		// Stores the current play time in the static BattleStartTime at every wave setup.
		BattleManager.BattleStartTime = BattleActionManager.playTime.GetTime();
		// Saves a checkpoint of cannon HP, wave, helper unit, drops and clear state at each wave
		// setup, unless a tutorial controller is active. RoutineGameInit reads it back when
		// IsResumeBattle is set.
		if (BattleTutorialManager.activeTutorialController == null)
		{
			GlobalObject.Instance.user.SaveBattleData(this.m_cannon.Cache.lifeHp, this.m_current_wave, BattleManager.battleData.helperUnit, this.m_battle_drop_item_data, this.isCleared);
		}
	}

	// Token: 0x06000BF9 RID: 3065
	private void StmBtlMgrEnterEntryBossEffect()
	{
		// Needs at least one wave target, since index 0 is read. wait_time gives 0.5 seconds
		// before a tap can skip the warning.
		this.StmBtlMgrEntry();
		this.battleCamera.StateChangeEeee(BattleCamera.eState.MOVE_UNIT, this.unitManager.waveTargetEnemies[0]);
		this.battleCamera.SetCameraSizeZoomout();
		this.m_battle_ui_effect.Cache.PlayStartBossEffect();
		this.wait_time = 0.5f;
		SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_BOSS_WARNING, false, 0f);
	}

	// Token: 0x06000BFA RID: 3066
	private void StmBtlMgrUpdateEntryBossEffect()
	{
		// If the camera has entered a cut scene, the intro hands over to ENTRY_CANNON_EFFECT_WAIT,
		// which waits for it. The checks below still run in the same frame.
		if (this.battleCamera.IsStateCutScene())
		{
			this.stateMachine.ChangeState(BattleManager.eState.ENTRY_CANNON_EFFECT_WAIT, false);
		}
		// The intro ends when the effect finishes, or on a touch or click once wait_time has run
		// out. It goes on to the target intro only if a first target still exists, otherwise to
		// the cannon entry.
		if (this.m_battle_ui_effect.Cache.IsFinishedStartEffect() || (this.wait_time <= 0f && Input.touchCount > 0) || (Input.GetMouseButtonDown(0) && this.wait_time <= 0f))
		{
			if (this.unitManager.waveTargetEnemies.Count > 0 && this.unitManager.waveTargetEnemies[0] != null)
			{
				this.stateMachine.ChangeState(BattleManager.eState.ENTRY_TARGET_EFFECT, false);
			}
			else
			{
				this.stateMachine.ChangeState(BattleManager.eState.ENTRY_CANNON_EFFECT, false);
			}
		}
		// Counted down after the checks and with deltaTime, so time spent in the pause menu does
		// not count.
		this.wait_time -= Time.deltaTime;
	}

	// Token: 0x06000BFD RID: 3069
	private void StmBtlMgrEnterEntryTargetEffect()
	{
		this.StmBtlMgrEntry();
		this.battleCamera.StateChangeEeee(BattleCamera.eState.MOVE_UNIT, this.unitManager.waveTargetEnemies[0]);
		this.battleCamera.SetCameraSizeZoomout();
		// The marker sits at the horizontal centre of the target's fifth checked collider and the
		// top of its fourth, so the first target needs at least five entries in checkedColliders.
		Vector3 vector = new Vector3(this.unitManager.waveTargetEnemies[0].checkedColliders[4].bounds.center.x, this.unitManager.waveTargetEnemies[0].checkedColliders[3].bounds.max.y, 0f);
		this.m_battle_ui_effect.Cache.PlayStartTargetEffect(vector, this.battleCamera.mainCamera, this.unitManager.waveTargetEnemies[0]);
	}

	// Token: 0x06000BFE RID: 3070
	private void StmBtlMgrUpdateEntryTargetEffect()
	{
		// Unlike the boss intro, any touch or click skips at once, with no delay.
		if (this.m_battle_ui_effect.Cache.IsFinishedStartEffect() || Input.touchCount > 0 || Input.GetMouseButtonDown(0))
		{
			this.stateMachine.ChangeState(BattleManager.eState.ENTRY_CANNON_EFFECT, false);
		}
	}

	// Token: 0x06000C00 RID: 3072
	private void StmBtlMgrUpdateContinueRevengeBgn()
	{
		// The three continue states last one update each, so BATTLE follows on the third continue
		// update after SetRestartRevival.
		this.stateMachine.ChangeState(BattleManager.eState.CONTINUE_REVENGE_NOW, false);
	}

	// Token: 0x06000C01 RID: 3073
	private void StmBtlMgrUpdateContinueRevengeNow()
	{
		this.stateMachine.ChangeState(BattleManager.eState.CONTINUE_REVENGE_END, false);
	}

	// Token: 0x06000C02 RID: 3074
	private void StmBtlMgrUpdateContinueRevengeEnd()
	{
		// Brings the footer back, returns wave targets to their positions, kills remaining enemies
		// and resets the camera before re-entering BATTLE.
		this.battleCamera.AwayFooterUI(false);
		this.unitManager.ResetWaveTargetEnemyPos();
		this.unitManager.KillAllEnemy(false, false);
		this.battleCamera.ResetContinue();
		this.stateMachine.ChangeState(BattleManager.eState.BATTLE, false);
		this.battleUI.SetActiveSpeedUI(false);
		this.unitManager.ClearUnitEffects();
	}

	// Token: 0x06000C09 RID: 3081
	private void StmBtlMgrUpdateEntryCannonEffect()
	{
		// Later waves skip the cannon entry and call-character sequence and go straight back to
		// BATTLE with the automatic camera.
		if (this.m_current_wave > OKUtility.START_WAVE_COUNT)
		{
			this.battleCamera.StateChangeEeee(BattleCamera.eState.AUTO, null);
			this.stateMachine.ChangeState(BattleManager.eState.BATTLE, false);
			this.battleUI.SetActiveSpeedUI(false);
			return;
		}
		this.battleCamera.StateChangeEeee(BattleCamera.eState.MOVE_SHIP, this.unitManager.cannonUnit);
		// Outside a UI tutorial, a random unit plays a start voice. Its line is shown only when a
		// voice id came back, and the call-character panel plays with that unit's data name.
		if (!UITutorialManager.IsPlaying())
		{
			VoiceSoundController.VoiceId id = VoiceSoundController.VoiceId.NONE;
			TelvaTixBase call_character = this.unitManager.PlayRandomUnitVoice(SoundInfo.eBattleVoiceGroup.START, out id);
			if (id != VoiceSoundController.VoiceId.NONE)
			{
				this.battleUI.callCharacter.SetCharaSerif(call_character.voiceSoundController.GetSerifText(id));
			}
			this.battleUI.callCharacter.PlayCallCharacter(call_character.m_player_data.data_name);
		}
		this.stateMachine.ChangeState(BattleManager.eState.ENTRY_CANNON_EFFECT_WAIT, false);
	}

	// Token: 0x06000C0A RID: 3082
	private void StmBtlMgrUpdateCannonEffectWait()
	{
		// Waits while the camera plays a cut scene, including one reached from the boss intro.
		if (this.battleCamera.IsStateCutScene())
		{
			return;
		}
		if (this.m_current_wave > OKUtility.START_WAVE_COUNT)
		{
			this.battleCamera.StateChangeEeee(BattleCamera.eState.AUTO, null);
			this.stateMachine.ChangeState(BattleManager.eState.BATTLE, false);
			this.battleUI.SetActiveSpeedUI(false);
			return;
		}
		// Advances the cannon entry effect each frame. When it finishes, the normal track starts
		// and the camera moves toward x 256 before the life gauge plays.
		this.m_cannon.Cache.UpdateEntryEffect();
		if (this.m_cannon.Cache.IsFinishEntryEffect())
		{
			this.SetupBGM(BattleManager.battleData.bgm_zako_id);
			this.battleCamera.SetCameraPositionMinXAbs(256f);
			this.battleCamera.StateChangeEeee(BattleCamera.eState.MOVE_MINX, null);
			this.stateMachine.ChangeState(BattleManager.eState.ENTRY_CANNON_LIFE_GAUGE, false);
		}
	}

	// Token: 0x06000C0B RID: 3083
	private void StmBtlMgrUpdateEntryCannonLifeGauge()
	{
		// As the entry callback of ENTRY_CANNON_LIFE_GAUGE, this starts the life effect once when
		// the state is entered.
		this.m_cannon.Cache.StartLifeEffect();
	}

	// Token: 0x06000C0C RID: 3084
	private void StmBtlMgrUpdateCannonLifeGauge()
	{
		// Steps the life gauge effect and moves on when it finishes.
		this.m_cannon.Cache.UpdateLifeEffect();
		if (this.m_cannon.Cache.IsFinishLifeEffect())
		{
			this.stateMachine.ChangeState(BattleManager.eState.ENTRY_CALL_CHARA_WAIT, false);
		}
	}

	// Token: 0x06000C0D RID: 3085
	private void StmBtlMgrUpdateCallCharaWait()
	{
		// Waits for the call-character panel before the soul skill step.
		if (this.battleUI.callCharacter.IsFinished)
		{
			this.stateMachine.ChangeState(BattleManager.eState.SOUL_SKILL_EFFECT, false);
		}
	}

	// Token: 0x06000C0E RID: 3086
	private void StmBtlMgrUpdateWaveClearEffect()
	{
		// Runs WAVE_NEXT_EFFECT. m_demo_state is 0 on entry because the entry callback is
		// StmBtlMgrEntry.
		switch (this.m_demo_state)
		{
		case 0:
			this.m_obj_battle_call.GetComponent<Animator>().Play("Close");
			this.m_battle_ui_effect.Cache.PlayWaveClearEffect(this.waveMax, this.m_current_wave);
			this.m_battle_ui.Cache.SetActiveUI(false);
			this.m_rest_effect_time = 0f;
			// m_has_played_battle_ui_first_in is shared with StmBtlMgrUpdateWaveStartEffect.
			// Whichever runs first performs the 1.4-second footer and button reveal once per
			// battle; later passes use a zero timer.
			if (!this.m_has_played_battle_ui_first_in)
			{
				this.m_rest_effect_time = BattleManager.EFFECT_TIME_BATTLE_START;
				this.animaManager.UpdateImmediate(0f);
				this.m_battle_ui.Cache.SetActiveFooterUI();
				// Only tweens in group 1000 under the job energy pool are enabled and played
				// forward, inactive ones included.
				UITweener[] componentsInChildren = this.jobEnergyPool.GetComponentsInChildren<UITweener>(true);
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					if (componentsInChildren[i].tweenGroup == 1000)
					{
						componentsInChildren[i].enabled = true;
						componentsInChildren[i].PlayForward();
					}
				}
				foreach (BattleUnitButton battleUnitButton in this.m_battle_ui.Cache.entryUnitButtonList)
				{
					battleUnitButton.gameObject.SetActive(false);
				}
			}
			this.m_demo_state++;
			break;
		case 1:
			// The timer is clamped at 0, so the reveal math below never sees a negative remainder.
			this.m_rest_effect_time -= Time.deltaTime;
			this.m_rest_effect_time = Mathf.Max(this.m_rest_effect_time, 0f);
			if (!this.m_has_played_battle_ui_first_in)
			{
				this.animaManager.UpdateImmediate(this.animaManager.defaultAnima);
				// Reveals unit buttons one by one: step = 1/count, and the last shown index = (1.4
				// - time left)/step. Example: 4 buttons give a step of 0.25; with 0.9 seconds
				// left, 0.5/0.25 = 2, so buttons 0 to 2 are shown. Once the index reaches the
				// count the loop is skipped, and the final branch shows every button.
				float num = 1f / (float)this.m_battle_ui.Cache.entryUnitButtonList.Count;
				int num2 = (int)((1.4f - this.m_rest_effect_time) / num);
				if (num2 < this.m_battle_ui.Cache.entryUnitButtonList.Count)
				{
					for (int j = 0; j <= num2; j++)
					{
						BattleUnitButton battleUnitButton2 = this.m_battle_ui.Cache.entryUnitButtonList[j];
						if (!battleUnitButton2.gameObject.activeSelf)
						{
							battleUnitButton2.gameObject.SetActive(true);
						}
					}
				}
				// Anima fills over the last second: default × (1 - time left), clamped at 0.
				// Example: 1.2 seconds left gives -0.2 and so 0; 0.5 seconds left gives half the
				// default. This overwrites the default set just above in the same frame.
				float num3 = this.animaManager.defaultAnima * ((1f - this.m_rest_effect_time) / 1f);
				num3 = Mathf.Max(num3, 0f);
				this.animaManager.UpdateImmediate(num3);
			}
			// Leaves when the wave-clear effect has finished and the timer has reached 0. On the
			// last wave the boss intro follows, otherwise the target intro.
			if (this.m_battle_ui_effect.Cache.IsFinishedWaveClearEffect() && this.m_rest_effect_time < 0.001f)
			{
				this.m_battle_ui_effect.Cache.DeleteStartEffect();
				if (!this.m_has_played_battle_ui_first_in)
				{
					this.m_has_played_battle_ui_first_in = true;
					this.animaManager.UpdateImmediate(this.animaManager.defaultAnima);
				}
				this.m_battle_ui.Cache.SetActiveUI(true);
				foreach (BattleUnitButton battleUnitButton3 in this.m_battle_ui.Cache.entryUnitButtonList)
				{
					if (!battleUnitButton3.gameObject.activeSelf)
					{
						battleUnitButton3.gameObject.SetActive(true);
					}
				}
				this.unitManager.PlayIntro();
				if (this.currentWave >= this.waveMax)
				{
					this.stateMachine.ChangeState(BattleManager.eState.ENTRY_BOSS_EFFECT, false);
				}
				else
				{
					this.stateMachine.ChangeState(BattleManager.eState.ENTRY_TARGET_EFFECT, false);
				}
			}
			break;
		}
	}

	// Token: 0x06000C0F RID: 3087
	private void StmBtlMgrUpdateWaveStartEffect()
	{
		// Runs WAVE_START_EFFECT with the same two steps and first-time reveal as the wave-clear
		// transition, but plays the start effect and ends in BATTLE.
		switch (this.m_demo_state)
		{
		case 0:
			this.m_rest_effect_time = 0f;
			if (!this.m_has_played_battle_ui_first_in)
			{
				this.m_rest_effect_time = BattleManager.EFFECT_TIME_BATTLE_START;
				this.animaManager.UpdateImmediate(0f);
				this.m_battle_ui.Cache.SetActiveFooterUI();
				UITweener[] componentsInChildren = this.jobEnergyPool.GetComponentsInChildren<UITweener>(true);
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					if (componentsInChildren[i].tweenGroup == 1000)
					{
						componentsInChildren[i].enabled = true;
						componentsInChildren[i].PlayForward();
					}
				}
				foreach (BattleUnitButton battleUnitButton in this.m_battle_ui.Cache.entryUnitButtonList)
				{
					battleUnitButton.gameObject.SetActive(false);
				}
			}
			this.m_battle_ui_effect.Cache.PlayStartEffect();
			this.m_obj_battle_call.GetComponent<Animator>().Play("Close");
			this.m_demo_state++;
			break;
		case 1:
			this.m_rest_effect_time -= Time.deltaTime;
			this.m_rest_effect_time = Mathf.Max(this.m_rest_effect_time, 0f);
			if (!this.m_has_played_battle_ui_first_in)
			{
				this.animaManager.UpdateImmediate(this.animaManager.defaultAnima);
				float num = 1f / (float)this.m_battle_ui.Cache.entryUnitButtonList.Count;
				int num2 = (int)((1.4f - this.m_rest_effect_time) / num);
				if (num2 < this.m_battle_ui.Cache.entryUnitButtonList.Count)
				{
					for (int j = 0; j <= num2; j++)
					{
						BattleUnitButton battleUnitButton2 = this.m_battle_ui.Cache.entryUnitButtonList[j];
						if (!battleUnitButton2.gameObject.activeSelf)
						{
							battleUnitButton2.gameObject.SetActive(true);
						}
					}
				}
				float num3 = this.animaManager.defaultAnima * ((1f - this.m_rest_effect_time) / 1f);
				num3 = Mathf.Max(num3, 0f);
				this.animaManager.UpdateImmediate(num3);
			}
			// On the first completion only, every player unit gets its battle-start energy drop.
			// Then the start effect is removed, the UI and unit buttons appear, the camera goes
			// automatic, and the cannon and enemies show their UI.
			if (this.m_battle_ui_effect.Cache.IsFinishedStartEffect() && this.m_rest_effect_time < 0.001f)
			{
				if (!this.m_has_played_battle_ui_first_in)
				{
					this.m_has_played_battle_ui_first_in = true;
					this.animaManager.UpdateImmediate(this.animaManager.defaultAnima);
					for (int k = 0; k < this.unitManager.playerUnits.Count; k++)
					{
						this.unitManager.playerUnits[k].AbilityProc_DropEnergy(SkillManager.eEnergyDropType.BATTLE_START);
					}
				}
				this.m_battle_ui_effect.Cache.DeleteStartEffect();
				this.m_battle_ui.Cache.SetActiveUI(true);
				foreach (BattleUnitButton battleUnitButton3 in this.m_battle_ui.Cache.entryUnitButtonList)
				{
					if (!battleUnitButton3.gameObject.activeSelf)
					{
						battleUnitButton3.gameObject.SetActive(true);
					}
				}
				this.stateMachine.ChangeState(BattleManager.eState.BATTLE, false);
				this.battleCamera.StateChangeEeee(BattleCamera.eState.AUTO, null);
				this.battleUI.SetActiveSpeedUI(false);
				this.unitManager.cannonUnit.DisplayUI();
				foreach (UnitBase unitBase in this.unitManager.enemyUnits)
				{
					unitBase.DisplayUI();
				}
			}
			break;
		}
	}

	// Token: 0x06000C26 RID: 3110
	private void StmBtlMgrEntryBattle()
	{
		// Runs on every entry to BATTLE, whether from an intro, a later wave or a continue. Units
		// resume, and player HP is fully recovered unless this entry follows a revival.
		this.unitManager.ResumeUnitsAnimation();
		bool is_heal = !this.m_is_revibal;
		this.m_is_revibal = false;
		this.unitManager.RecoveryAllPlayerHp(is_heal);
		this.EntryCheck();
		// m_battle_flag marks active fighting. CheckBattleFinish clears it on the final wave clear
		// or on defeat.
		this.m_battle_flag = true;
		this.m_battle_ui.Cache.UnitMoveEffect(true);
		this.m_battle_ui.Cache.DisplayUICannonMode(true, true);
		if (this.battleUI.isCannonUiDisplayed)
		{
			this.battleUI.AwayStandardUI(true);
		}
		// Skill icons can move only during BATTLE; StmBtlMgrExitBattle locks them again.
		if (this.jobEnergyPool != null)
		{
			this.jobEnergyPool.LockSkillIconMove(false);
		}
		// Releases the effects frozen by StopEffect(true) during wave setup.
		this.StopEffect(false);
	}

	// Token: 0x06000C27 RID: 3111
	private void StmBtlMgrUpdateBattle()
	{
		// One frame of fighting: play time advances unless a scenario pause is applied. Then the
		// simulation runs, the win and loss checks run, and PauseControl retries any pending set
		// or clear.
		if (!this.pauseScenario)
		{
			BattleActionManager.playTime.UpdateTime();
		}
		this.GameProc();
		this.CheckBattleFinish();
		this.pauseCtrl.ExecUpdate();
	}

	// Token: 0x06000C28 RID: 3112
	private void StmBtlMgrExitBattle()
	{
		// Locks the skill icons on every exit from BATTLE.
		if (this.jobEnergyPool != null)
		{
			this.jobEnergyPool.LockSkillIconMove(true);
		}
	}

	// Token: 0x06000C29 RID: 3113
	private void StmBtlMgrEntryWaveClearByKillWait()
	{
		// Only updates the pause button; m_demo_state is not reset by this entry.
		this.EntryCheck();
	}

	// Token: 0x06000C2A RID: 3114
	private void StmBtlMgrUpdateWaveClearByKillWait()
	{
		// Nothing happens until a finisher unit has been given through SetFinisher; the state
		// waits here until then.
		if (this.m_finisher == null)
		{
			return;
		}
		// First the finisher is scaled until CheckScale reports done. After that, player units
		// idle, remaining enemies are killed and the simulation keeps running. The finisher
		// becoming idle leads to WAVE_CLEAR_BY_KILL_EFFECT.
		if (!this.m_finisher.CheckScale())
		{
			this.m_finisher.RunScale(true);
		}
		else
		{
			this.unitManager.AllPlayerUnitsIdle(true);
			this.unitManager.KillAllEnemy(false, false);
			this.GameProc();
			if (this.m_finisher.CheckIdle() || this.m_finisher.CheckFinishTime())
			{
				if (this.m_finisher.CheckIdle())
				{
					this.stateMachine.ChangeState(BattleManager.eState.WAVE_CLEAR_BY_KILL_EFFECT, false);
				}
			}
		}
	}

	// Token: 0x06000C2B RID: 3115
	private bool HasBattleEndKizunaSkill()
	{
		// True only for a non-null, non-empty array of dropped skill-weapon pairs.
		return BattleManager.battleData.dropInfo.skill_weapon_ids != null && BattleManager.battleData.dropInfo.skill_weapon_ids.Length > 0;
	}

	// Token: 0x06000C2C RID: 3116
	private void SetUnitButtonBattleEndSkill()
	{
		// Shows the button of each non-core player unit only if some dropped pair matches both its
		// weapon id and its kizunaId, and hides every other non-core button. Core units' buttons
		// are left alone, and non-core units are cast to TelvaTixBase.
		List<GameClass.SkillWeaponID> list = new List<GameClass.SkillWeaponID>();
		if (BattleManager.battleData.dropInfo.skill_weapon_ids != null)
		{
			list.AddRange(BattleManager.battleData.dropInfo.skill_weapon_ids);
		}
		foreach (UnitBase unitBase in this.unitManager.playerUnits)
		{
			if (!unitBase.isCoreUnit)
			{
				TelvaTixBase telvaTixBase = unitBase as TelvaTixBase;
				BattleUnitButton battleUnitButton = this.battleUI.FindUnitButton(unitBase);
				bool flag = false;
				using (List<GameClass.SkillWeaponID>.Enumerator enumerator2 = list.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						GameClass.SkillWeaponID skillWeaponID = enumerator2.Current;
						if (skillWeaponID.weapon_id == telvaTixBase.m_player_data.weapon_id && skillWeaponID.skill_id == telvaTixBase.kizunaId)
						{
							flag = true;
							break;
						}
					}
				}
				battleUnitButton.gameObject.SetActive(flag);
			}
		}
	}

	// Token: 0x06000C2D RID: 3117
	private bool ShowKizunaSkillIcon()
	{
		// For each matching non-core unit, loads the battle-end prefab under its button and sets
		// the icon. The atlas name pads icon_atlas_id to two digits and the sprite name pads
		// skill_id to five, so atlas id 7 and skill 123 give IconKizunaSkill_07 and
		// KizunaIcon_00123. Returns true if any unit matched.
		bool result = false;
		List<GameClass.SkillWeaponID> list = new List<GameClass.SkillWeaponID>();
		if (BattleManager.battleData.dropInfo.skill_weapon_ids != null)
		{
			list.AddRange(BattleManager.battleData.dropInfo.skill_weapon_ids);
		}
		foreach (UnitBase unitBase in this.unitManager.playerUnits)
		{
			if (!unitBase.isCoreUnit)
			{
				TelvaTixBase telvaTixBase = unitBase as TelvaTixBase;
				BattleUnitButton battleUnitButton = this.battleUI.FindUnitButton(unitBase);
				foreach (GameClass.SkillWeaponID skillWeaponID in list)
				{
					if (skillWeaponID.weapon_id == telvaTixBase.m_player_data.weapon_id && skillWeaponID.skill_id == telvaTixBase.kizunaId)
					{
						result = true;
						string text = OKUtility.PATH_BATTLE_END_KIZUNA_SKILL;
						GameObject gameObject = this.preloader.LoadPrefab(text, battleUnitButton.transformex.transform);
						Transform transform = gameObject.transform.Find("Pivot/Icon");
						if (transform)
						{
							UISprite uisprite = transform.GetComponent<UISprite>();
							if (uisprite)
							{
								GameClass.SkillAbilityInfo abilitySkill = ServerCache.GetAbilitySkill(skillWeaponID.skill_id);
								string text2 = "IconKizunaSkill_" + abilitySkill.icon_atlas_id.ToString("D2");
								uisprite.atlas = ResourceManager.LoadToAB<UIAtlas>("IconSkill/NAtlas/KizunaSkill", text2, true);
								uisprite.spriteName = "KizunaIcon_" + skillWeaponID.skill_id.ToString("D5");
							}
						}
					}
				}
			}
		}
		return result;
	}

	// Token: 0x06000C36 RID: 3126
	public void SetFinisher(TelvaTixBase _unit)
	{
		// The post-win states call RunScale and CheckIdle on this unit every frame, so it must be
		// set before they run.
		this.m_finisher = _unit;
	}

	// Token: 0x06000C37 RID: 3127
	private void StmBtlMgrEntryWaveClearByKillEffect()
	{
		// Sets the camera back to default size and clears all shells. m_demo_state is not reset by
		// this entry.
		this.battleCamera.SetCameraSizeDefault();
		this.shellManager.CleaUpAll();
		this.EntryCheck();
	}

	// Token: 0x06000C38 RID: 3128
	private void StmBtlMgrUpdateWaveClearByKillEffect()
	{
		// Spends one update in step 0 and moves to the delight state on the next, killing enemies
		// again. The finisher keeps scaling back every frame.
		switch (this.m_demo_state)
		{
		case 0:
			this.m_demo_state++;
			break;
		case 1:
			this.stateMachine.ChangeState(BattleManager.eState.WAVE_CLEAR_DELIGHT_EFFECT, false);
			this.unitManager.KillAllEnemy(false, false);
			break;
		}
		this.m_finisher.RunScale(false);
	}

	// Token: 0x06000C39 RID: 3129
	private void StmBtlMgrUpdateWaveClearDelightEffect()
	{
		// Delight sequence driven by m_demo_state, which StmBtlMgrEntry resets to 0. The
		// simulation and the finisher's scaling keep running under every step.
		this.GameProc();
		this.m_finisher.RunScale(false);
		switch (this.m_demo_state)
		{
		case 0:
			this.unitManager.AllPlayerUnitsDelight(false);
			this.m_rest_effect_time = 0f;
			this.m_demo_state++;
			break;
		case 1:
			// Step 1 waits until the header is back. With dropped kizuna skills, the footer
			// returns, unit buttons switch to battle-end mode and a 0.5-second pause follows.
			if (!this.battleUI.isHeaderAway)
			{
				if (this.HasBattleEndKizunaSkill())
				{
					this.battleUI.AwayFooterUI(false);
					this.SetUnitButtonBattleEndSkill();
					this.battleUI.SetUnitButtonsBattleEnd();
					this.m_rest_effect_time = 0.5f;
				}
				else
				{
					this.m_rest_effect_time = 0f;
				}
				this.m_demo_state++;
			}
			break;
		// Step 2 shows the kizuna icons after that pause and, if any were shown, keeps them up for
		// 2.5 seconds.
		case 2:
			if (this.m_rest_effect_time > 0f)
			{
				this.m_rest_effect_time -= Time.deltaTime;
			}
			if (this.m_rest_effect_time <= 0f)
			{
				if (this.ShowKizunaSkillIcon())
				{
					this.m_rest_effect_time = 2.5f;
				}
				this.m_demo_state++;
			}
			break;
		// Step 3 waits out the icon time, then hides the footer and gives units up to 2.5 seconds
		// to reach the delight transition.
		case 3:
			if (this.m_rest_effect_time > 0f)
			{
				this.m_rest_effect_time -= Time.deltaTime;
			}
			if (this.m_rest_effect_time <= 0f)
			{
				this.m_rest_effect_time = 2.5f;
				this.battleUI.AwayFooterUI(true);
				this.m_demo_state++;
			}
			break;
		// Step 4 forces the delight animation as soon as every unit permits it or the 2.5 seconds
		// run out, whichever comes first.
		case 4:
			this.m_rest_effect_time -= Time.deltaTime;
			if (this.unitManager.IsAllPlayerUnitsPermitTransDelight() || this.m_rest_effect_time <= 0f)
			{
				this.unitManager.AllPlayerUnitsDelightForce();
				this.m_demo_state++;
			}
			break;
		// Step 5 waits until every enemy has reached its dead end.
		case 5:
			if (this.unitManager.IsDeadEndAllEnemies())
			{
				this.m_demo_state++;
			}
			break;
		// Step 6 waits for any battle talk to finish. m_demo_state is reset here because the
		// RESULT_EFFECT entry callback does not reset it.
		case 6:
			this.m_battle_won = true;
			if (!this.battleTalkManager.IsTalking())
			{
				this.stateMachine.ChangeState(BattleManager.eState.RESULT_EFFECT, false);
				this.m_demo_state = 0;
			}
			break;
		}
	}

	// Token: 0x06000C3A RID: 3130
	private void StmBtlMgrUpdateResultEffect()
	{
		// Step 0 scales the finisher back once, if there is one. Step 1 waits out the one second
		// set on entry, then moves to RESULT_FIX and raises m_demo_state, so this switch does
		// nothing on later frames.
		switch (this.m_demo_state)
		{
		case 0:
			if (this.m_finisher != null)
			{
				this.m_finisher.RunScale(false);
			}
			this.m_demo_state++;
			break;
		case 1:
			this.m_rest_effect_time -= Time.deltaTime;
			if ((double)this.m_rest_effect_time <= 0.0)
			{
				this.stateMachine.ChangeState(BattleManager.eState.RESULT_FIX, false);
				this.m_demo_state++;
			}
			break;
		}
	}

	// Token: 0x06000C3B RID: 3131
	private void StmBtlMgrUpdateResultFix()
	{
	}

	// Token: 0x06000C3C RID: 3132
	public bool IsFinisherActive()
	{
		return this.m_finisher != null;
	}

	// Token: 0x06000C3D RID: 3133
	private void SetupBGM(int _new_id)
	{
		// The id is kept so SetRestartRevival can replay the same track after a continue. The boss
		// track is stopped before it plays, other tracks are played directly, and the two play
		// calls pass different last arguments.
		this.m_battle_bgm_id = _new_id;
		if (this.m_battle_bgm_id == BattleManager.battleData.bgm_boss_id)
		{
			SoundUtil.StopBGM(1f);
			SoundUtil.PlayBGM(this.m_battle_bgm_id, 1f, 0f);
		}
		else
		{
			SoundUtil.PlayBGM(this.m_battle_bgm_id, 1f, 1f);
		}
	}

	// Token: 0x06000C3F RID: 3135
	public void WeakpointReminder()
	{
		// Plays one marker per weakpoint on each wave target. World positions are converted to
		// screen points with the main camera, and the weakpoint index is passed along.
		for (int i = 0; i < this.unitManager.waveTargetEnemies.Count; i++)
		{
			if (this.unitManager.waveTargetEnemies[i].HasWeakpoint())
			{
				List<Vector3> weakPointWorldPosition = this.unitManager.waveTargetEnemies[i].GetWeakPointWorldPosition();
				for (int j = 0; j < weakPointWorldPosition.Count; j++)
				{
					Vector3 worldPosition = this.battleCamera.mainCamera.WorldToScreenPoint(weakPointWorldPosition[j]);
					this.m_battle_ui_effect.Cache.PlayStartWeakpointEffect(worldPosition, this.battleCamera.mainCamera, this.unitManager.waveTargetEnemies[i], j);
				}
			}
		}
	}

	// Token: 0x06000C40 RID: 3136
	public void RemoveWeakpoint()
	{
		// Removes all weakpoint markers at once.
		this.m_battle_ui_effect.Cache.DeleteWeakpointEffect();
	}

	// Token: 0x06000C41 RID: 3137
	public void SetInfiniteStage()
	{
		// Only sets the flag, which isInfiniteStage reports.
		this.m_infinite_stage = true;
	}

	// Token: 0x06000C42 RID: 3138
	public void HideEffect()
	{
		// Acts on the set last cached in m_pss by DestroyEffect or StopEffect(true), so m_pss must
		// have been filled first. StopEffect(false) activates these objects again, and entries
		// already destroyed compare equal to null in Unity and are skipped.
		foreach (ParticleSystem particleSystem in this.m_pss)
		{
			if (!(particleSystem == null))
			{
				particleSystem.gameObject.SetActive(false);
			}
		}
	}

	// Token: 0x06000C43 RID: 3139
	public void DestroyEffect()
	{
		// Refreshes m_pss from every particle system under BattleField. It stops their parent
		// Animators unless an EventReceiverPlayer is above them, and destroys each
		// PlayOnceAndDelete object outside the stage background.
		this.m_pss = this.transformex.transform.Find("BattleField").GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem particleSystem in this.m_pss)
		{
			if (!(particleSystem == null))
			{
				if (particleSystem.GetComponentInParent<Animator>() && particleSystem.GetComponentInParent<EventReceiverPlayer>() == null)
				{
					particleSystem.GetComponentInParent<Animator>().speed = 0f;
				}
				if (particleSystem.GetComponentInParent<StageBackgroundManager>() == null)
				{
					PlayOnceAndDelete componentInParent = particleSystem.GetComponentInParent<PlayOnceAndDelete>();
					if (componentInParent != null)
					{
						UnityEngine.Object.Destroy(componentInParent.gameObject);
					}
				}
			}
		}
	}

	// Token: 0x06000C47 RID: 3143
	protected void StopEffect(bool _isStop)
	{
		if (_isStop)
		{
			// Stopping caches every particle system under BattleField in m_pss, so the resume
			// branch restarts the same set, and turns off isCheck on each PlayOnceAndDelete.
			this.m_pss = this.transformex.transform.Find("BattleField").GetComponentsInChildren<ParticleSystem>();
			PlayOnceAndDelete[] componentsInChildren = this.transformex.transform.Find("BattleField").GetComponentsInChildren<PlayOnceAndDelete>();
			Array.ForEach<PlayOnceAndDelete>(componentsInChildren, delegate(PlayOnceAndDelete pd)
			{
				pd.isCheck = false;
			});
			foreach (ParticleSystem particleSystem in this.m_pss)
			{
				// Background particles and particles under an EventReceiverPlayer keep playing;
				// all others stop. Parent Animators stop unless an EventReceiverPlayer is above.
				if (particleSystem.GetComponentInParent<StageBackgroundManager>() == null && particleSystem.GetComponentInParent<EventReceiverPlayer>() == null)
				{
					particleSystem.playbackSpeed = 0f;
				}
				if (particleSystem.GetComponentInParent<Animator>() && particleSystem.GetComponentInParent<EventReceiverPlayer>() == null)
				{
					particleSystem.GetComponentInParent<Animator>().speed = 0f;
				}
			}
		}
		else
		{
			// There is nothing to resume if no stop has cached a set yet.
			if (this.m_pss == null)
			{
				return;
			}
			// Resuming reactivates each cached system, which also undoes HideEffect, and sets
			// playback speed back to 1 except on background particles.
			foreach (ParticleSystem particleSystem2 in this.m_pss)
			{
				if (!(particleSystem2 == null))
				{
					particleSystem2.gameObject.SetActive(true);
					if (particleSystem2.GetComponentInParent<StageBackgroundManager>() == null)
					{
						particleSystem2.playbackSpeed = 1f;
					}
					if (particleSystem2.GetComponentInParent<Animator>())
					{
						particleSystem2.GetComponentInParent<Animator>().speed = 1f;
					}
				}
			}
			Array.Clear(this.m_pss, 0, 0);
			// isCheck is turned back on for every PlayOnceAndDelete found now, not only for those
			// present when stopping.
			PlayOnceAndDelete[] componentsInChildren2 = this.transformex.transform.Find("BattleField").GetComponentsInChildren<PlayOnceAndDelete>();
			Array.ForEach<PlayOnceAndDelete>(componentsInChildren2, delegate(PlayOnceAndDelete pd)
			{
				pd.isCheck = true;
			});
		}
	}

	// Token: 0x06000C4A RID: 3146
	public virtual void OnNotify(BattleManager.BATTLE_NOTIFICATION evt)
	{
	}

	// Token: 0x06000C4B RID: 3147
	public virtual void OnPressFallback(bool on)
	{
	}

	// Token: 0x06000C4C RID: 3148
	public void SwitchPause()
	{
		// When paused and some other popup is active, the method returns without changing
		// anything. When the active popup is the pause popup, it is closed and sound effects
		// resume. With no popup, the flags below are flipped directly.
		if (this.isPaused)
		{
			PopupController activePopup = PopupListManager.instance.activePopup;
			if (activePopup != null)
			{
				if (!(activePopup is PopupBattlePause))
				{
					return;
				}
				GlobalObject.Instance.soundManager.UnPauseAllSE();
				SoundUtil.PlaySE_NegativeButton();
				activePopup.Close(false, null);
			}
		}
		else
		{
			// Pausing pauses sound effects and opens the pause popup before the flag flips.
			GlobalObject.Instance.soundManager.PauseAllSE();
			SoundUtil.PlaySE_PositiveButton();
			PopupListManager.instance.Open<PopupBattlePause>(null, null);
		}
		// isPaused also sets Time.timeScale, and UI input and the job energy pool follow the new
		// pause state.
		this.isPaused = !this.isPaused;
		this.isPushableUI = !this.isPaused;
		if (this.jobEnergyPool != null)
		{
			this.jobEnergyPool.isPause = this.isPaused;
		}
	}

	// Token: 0x06000C4D RID: 3149
	private void OnApplicationPause(bool pause)
	{
		// Unity calls this when the app is sent to the background or brought back. Only
		// backgrounding during BATTLE, when not already paused and not in a UI tutorial, opens the
		// pause menu.
		if (pause && this.state == BattleManager.eState.BATTLE && !this.isPaused && !UITutorialManager.IsPlaying())
		{
			this.SwitchPause();
		}
	}

	// Token: 0x04000DDA RID: 3546
	private const float REST_EFFECT_TIME_DEFAULT = 1f;

	// Token: 0x04000DDB RID: 3547
	private const float EFFECT_TIME_BATTLE_START = 1.4f;

	// Token: 0x04000DDC RID: 3548
	private const float EFFECT_TIME_KIZUNA = 2.5f;

	// Token: 0x04000DDD RID: 3549
	private const float DELIGHT_WAIT_TIME_MAX = 2.5f;

	// Token: 0x04000DDE RID: 3550
	public const float CAMERA_MOVE_CONF = 300f;

	private const float RESULT_POPUP_EFFECT_TIME = 1f;

	private const float CONTINUE_WAIT_TIME = 1f;

	// Token: 0x04000DDF RID: 3552
	[SerializeField]
	private PopupController m_continue_popup;

	// Token: 0x04000DE0 RID: 3553
	private CacheComponent<Cannon> m_cannon = new CacheComponent<Cannon>("CannonMock", FindType.Find, null);

	// Token: 0x04000DE1 RID: 3553
	private CacheComponent<BattleLoader> m_battle_loader;

	// Token: 0x04000DE2 RID: 3554
	private CacheComponent<BattleUI> m_battle_ui = new CacheComponent<BattleUI>("BattleUI", FindType.WithTag, null);

	// Token: 0x04000DE3 RID: 3555
	private CacheComponent<BattleUIEffect> m_battle_ui_effect = new CacheComponent<BattleUIEffect>("BattleUI", FindType.WithTag, null);

	// Token: 0x04000DE4 RID: 3556
	private CacheComponent<BattleResultManager> m_result_manager;

	// Token: 0x04000DE5 RID: 3557
	private CacheComponent<BattleHeader> m_battle_header = new CacheComponent<BattleHeader>("BattleHeader", FindType.WithTag, null);

	// Token: 0x04000DE6 RID: 3558
	private StateMachine<BattleManager.eState> m_fsm_btlm;

	// Token: 0x04000DE7 RID: 3559
	protected CacheComponent<SMCutinManager> m_sm_cutin_manager;

	// Token: 0x04000DE8 RID: 3560
	private int m_demo_state;

	// Token: 0x04000DE9 RID: 3561
	[SerializeField]
	private float m_rest_effect_time;

	// Token: 0x04000DEA RID: 3562
	public static bool IsResumeBattle = false;

	// Token: 0x04000DEB RID: 3563
	public static bool IsSkipBattle = false;

	// Token: 0x04000DEC RID: 3564
	public static bool CheckRecommendLevel = false;

	// Token: 0x04000DED RID: 3565
	public static int AddValueToUnitLevel = 0;

	// Token: 0x04000DEE RID: 3566
	public static int QuestRecommendLevel = 0;

	// Token: 0x04000DEF RID: 3567
	public static int BattleStartTime = 0;

	// Token: 0x04000DF0 RID: 3568
	private bool m_is_revibal = false;

	// Token: 0x04000DF1 RID: 3569
	private int m_current_wave = OKUtility.START_WAVE_COUNT;

	// Token: 0x04000DF2 RID: 3570
	private int m_wave_max;

	// Token: 0x04000DF3 RID: 3571
	protected int m_field_width;

	// Token: 0x04000DF4 RID: 3572
	private bool m_is_boss_battle;

	// Token: 0x04000DF5 RID: 3573
	private bool m_battle_won = false;

	// Token: 0x04000DF6 RID: 3574
	private bool m_is_boss_damaged = false;

	// Token: 0x04000DF7 RID: 3575
	private bool m_infinite_stage = true;

	// Token: 0x04000DF8 RID: 3576
	private SoulSkillManager m_soul_skill_manager = new SoulSkillManager();

	// Token: 0x04000DF9 RID: 3577
	private BattleManager.ComboInfo m_combo_info;

	// Token: 0x04000DFA RID: 3578
	private bool m_loaded_server = true;

	// Token: 0x04000DFB RID: 3579
	public static GameClass.BattleData m_battle_data = null;

	// Token: 0x04000DFC RID: 3580
	private int m_battle_bgm_id;

	// Token: 0x04000DFD RID: 3581
	public bool m_lsfs_skill_selectable;

	// Token: 0x04000DFE RID: 3582
	private BattleDropItemData m_battle_drop_item_data = new BattleDropItemData();

	// Token: 0x04000DFF RID: 3583
	private GameObject m_obj_battle_call;

	// Token: 0x04000E00 RID: 3584
	private EntryEnemyManager m_entry_enemy_manager;

	// Token: 0x04000E01 RID: 3585
	protected bool m_loaded = false;

	// Token: 0x04000E02 RID: 3586
	private bool m_paused;

	// Token: 0x04000E03 RID: 3587
	private int m_test_screen_index;

	// Token: 0x04000E04 RID: 3588
	protected bool m_battle_flag = false;

	// Token: 0x04000E05 RID: 3589
	private ParticleSystem[] m_pss;

	// Token: 0x04000E06 RID: 3590
	private BattleManager.PauseControl m_pause_ctrl;

	// Token: 0x04000E07 RID: 3591
	private BattleTalkManager m_talk_manager;

	// Token: 0x04000E08 RID: 3592
	private BattleMissionJudgement mission1;

	// Token: 0x04000E09 RID: 3593
	private BattleMissionJudgement mission2;

	// Token: 0x04000E0A RID: 3594
	private BattleMissionJudgement mission3;

	// Token: 0x04000E0B RID: 3595
	private TelvaTixBase m_finisher;

	// Token: 0x04000E0C RID: 3596
	private BattleTutorialManager m_tutorial_manager;

	// Token: 0x04000E0D RID: 3597
	private bool m_has_played_battle_ui_first_in;

	// Token: 0x04000E0E RID: 3598
	private IEnumerator m_routine;

	// Token: 0x04000E0F RID: 3599
	private float wait_time;

	// Token: 0x020001A3 RID: 419
	public enum eState
	{
		// Token: 0x04000E11 RID: 3601
		IDLE,
		// Token: 0x04000E12 RID: 3602
		LOAD,
		// Token: 0x04000E13 RID: 3603
		LOAD_WAIT,
		// Token: 0x04000E14 RID: 3604
		INIT,
		// Token: 0x04000E15 RID: 3605
		SOUL_SKILL_EFFECT,
		// Token: 0x04000E16 RID: 3606
		WAVE_SETUP,
		// Token: 0x04000E17 RID: 3607
		ENTRY_BOSS_EFFECT,
		// Token: 0x04000E18 RID: 3608
		ENTRY_TARGET_EFFECT,
		// Token: 0x04000E19 RID: 3609
		ENTRY_CANNON_EFFECT,
		// Token: 0x04000E1A RID: 3610
		ENTRY_CANNON_EFFECT_WAIT,
		// Token: 0x04000E1B RID: 3611
		ENTRY_CANNON_LIFE_GAUGE,
		// Token: 0x04000E1C RID: 3612
		ENTRY_CALL_CHARA_WAIT,
		// Token: 0x04000E1D RID: 3613
		WAVE_START_EFFECT,
		// Token: 0x04000E1E RID: 3614
		WAVE_NEXT_EFFECT,
		// Token: 0x04000E1F RID: 3615
		BATTLE,
		// Token: 0x04000E20 RID: 3616
		WAVE_CLEAR_BY_KILL_WAIT,
		// Token: 0x04000E21 RID: 3617
		WAVE_CLEAR_BY_KILL_EFFECT,
		// Token: 0x04000E22 RID: 3618
		WAVE_CLEAR_DELIGHT_EFFECT,
		// Token: 0x04000E23 RID: 3619
		RESULT_EFFECT,
		// Token: 0x04000E24 RID: 3620
		RESULT_FIX,
		// Token: 0x04000E25 RID: 3621
		CONTINUE_REVENGE_BGN,
		// Token: 0x04000E26 RID: 3622
		CONTINUE_REVENGE_NOW,
		// Token: 0x04000E27 RID: 3623
		CONTINUE_REVENGE_END
	}

	// Token: 0x020001A4 RID: 420
	private enum eContinueType
	{
		// Token: 0x04000E29 RID: 3625
		UNUSE = -1,
		// Token: 0x04000E2A RID: 3626
		YES,
		// Token: 0x04000E2B RID: 3627
		NO
	}

	// Token: 0x020001A5 RID: 421
	public struct ComboInfo
	{
		// Token: 0x04000E2C RID: 3628
		public int count;

		// Token: 0x04000E2D RID: 3629
		public float continueCountTime;
	}

	// Token: 0x020001A6 RID: 422
	public enum BATTLE_NOTIFICATION
	{
		// Token: 0x04000E2F RID: 3631
		NONE,
		// Token: 0x04000E30 RID: 3632
		ANIM_OVER,
		// Token: 0x04000E31 RID: 3633
		TALK_OVER,
		// Token: 0x04000E32 RID: 3634
		AI_CALLBACK
	}

	// Token: 0x020001A7 RID: 423
	public class PauseControl
	{
		// Token: 0x06000C4E RID: 3150
		public bool IsPausing(BattleManager.PauseControl.ePauseFlag _bits = BattleManager.PauseControl.ePauseFlag.FLAG_MASK)
		{
			// Checks applied flags in m_cur. With the default FLAG_MASK it is true when any flag
			// is applied.
			return (this.m_cur & _bits) != BattleManager.PauseControl.ePauseFlag.FLAG_NONE;
		}

		// Token: 0x06000C4F RID: 3151
		public void Add(BattleManager.PauseControl.ePauseFlag _bit, BattleManager.PauseControl.Context.PauseMethod _set_method, BattleManager.PauseControl.Context.PauseMethod _clr_method)
		{
			// Each flag can be registered only once, since Dictionary.Add throws on a duplicate
			// key.
			this.m_map.Add(_bit, new BattleManager.PauseControl.Context(_set_method, _clr_method));
		}

		// Token: 0x06000C50 RID: 3152
		public void Pause(BattleManager.PauseControl.ePauseFlag _bits)
		{
			// Requests every registered flag in _bits that is not yet requested and calls its set
			// method once. The flag counts as applied only if that returns true, and ExecUpdate
			// retries one that did not. Unregistered bits are ignored.
			foreach (KeyValuePair<BattleManager.PauseControl.ePauseFlag, BattleManager.PauseControl.Context> keyValuePair in this.m_map)
			{
				if ((_bits & keyValuePair.Key) != BattleManager.PauseControl.ePauseFlag.FLAG_NONE)
				{
					if ((this.m_req & keyValuePair.Key) == BattleManager.PauseControl.ePauseFlag.FLAG_NONE)
					{
						this.m_req |= keyValuePair.Key;
						BattleManager.PauseControl.Context value = keyValuePair.Value;
						if (value != null && value.Set())
						{
							this.m_cur |= keyValuePair.Key;
						}
					}
				}
			}
		}

		// Token: 0x06000C52 RID: 3154
		public void Clear(BattleManager.PauseControl.ePauseFlag _bits)
		{
			// Only requested flags are released. If any other flag stays applied, this flag is
			// dropped from m_cur but its clear method is queued in m_con instead of run, and the
			// loop stops there, leaving later flags in _bits to a later call.
			foreach (KeyValuePair<BattleManager.PauseControl.ePauseFlag, BattleManager.PauseControl.Context> keyValuePair in this.m_map)
			{
				if ((_bits & keyValuePair.Key) != BattleManager.PauseControl.ePauseFlag.FLAG_NONE)
				{
					if ((this.m_req & keyValuePair.Key) != BattleManager.PauseControl.ePauseFlag.FLAG_NONE)
					{
						this.m_req = this.m_req & ~keyValuePair.Key;
						BattleManager.PauseControl.Context value = keyValuePair.Value;
						if (value != null)
						{
							if ((this.m_cur & ~keyValuePair.Key) != BattleManager.PauseControl.ePauseFlag.FLAG_NONE)
							{
								this.m_cur &= ~keyValuePair.Key;
								this.m_con.Add(value);
								break;
							}
							// With no other flag applied, the clear method runs now; when it
							// succeeds, queued clear methods run too. Example: releasing ACTV_SKL
							// while SCENARIO is applied defers it, and releasing SCENARIO later
							// runs PauseClrScenario, then PauseClrActvSkl.
							if (value.Clr())
							{
								this.m_cur &= ~keyValuePair.Key;
								if (this.m_con.Count > 0)
								{
									for (int i = 0; i < this.m_con.Count; i++)
									{
										this.m_con[i].Clr();
									}
									this.m_con.Clear();
								}
							}
						}
					}
				}
			}
		}

		// Token: 0x06000C53 RID: 3155
		public void ExecUpdate()
		{
			// Reconciles requests with applied flags in every BATTLE frame. Flags that are
			// requested but not applied retry their set method, and released flags that are still
			// applied follow the same defer-or-clear rule as Clear.
			foreach (KeyValuePair<BattleManager.PauseControl.ePauseFlag, BattleManager.PauseControl.Context> keyValuePair in this.m_map)
			{
				BattleManager.PauseControl.Context value = keyValuePair.Value;
				if (value != null)
				{
					if ((this.m_req & keyValuePair.Key) != BattleManager.PauseControl.ePauseFlag.FLAG_NONE && (this.m_cur & keyValuePair.Key) == BattleManager.PauseControl.ePauseFlag.FLAG_NONE)
					{
						if (value.Set())
						{
							this.m_cur |= keyValuePair.Key;
						}
					}
					else if ((this.m_req & keyValuePair.Key) == BattleManager.PauseControl.ePauseFlag.FLAG_NONE && (this.m_cur & keyValuePair.Key) != BattleManager.PauseControl.ePauseFlag.FLAG_NONE)
					{
						if ((this.m_cur & ~keyValuePair.Key) != BattleManager.PauseControl.ePauseFlag.FLAG_NONE)
						{
							this.m_cur &= ~keyValuePair.Key;
							this.m_con.Add(value);
							break;
						}
						if (value.Clr())
						{
							this.m_cur &= ~keyValuePair.Key;
							for (int i = 0; i < this.m_con.Count; i++)
							{
								this.m_con[i].Clr();
							}
							this.m_con.Clear();
						}
					}
				}
			}
		}

		// Token: 0x04000E33 RID: 3635
		private BattleManager.PauseControl.ePauseFlag m_req;

		// Token: 0x04000E34 RID: 3636
		private BattleManager.PauseControl.ePauseFlag m_cur;

		// Token: 0x04000E35 RID: 3637
		private Dictionary<BattleManager.PauseControl.ePauseFlag, BattleManager.PauseControl.Context> m_map = new Dictionary<BattleManager.PauseControl.ePauseFlag, BattleManager.PauseControl.Context>();

		// Token: 0x04000E36 RID: 3638
		private List<BattleManager.PauseControl.Context> m_con = new List<BattleManager.PauseControl.Context>();

		// Token: 0x020001A8 RID: 424
		[Flags]
		public enum ePauseFlag : ushort
		{
			// Token: 0x04000E39 RID: 3641
			FLAG_NONE = 0,
			// Token: 0x04000E3A RID: 3642
			FLAG_SHIP_AIM = 1,
			// Token: 0x04000E3B RID: 3643
			FLAG_ACTV_SKL = 2,
			// Token: 0x04000E3C RID: 3644
			FLAG_FINISH = 4,
			// Token: 0x04000E3D RID: 3645
			FLAG_SCENARIO = 8,
			// Token: 0x04000E3E RID: 3646
			FLAG_ENEMY_SKL = 16,
			// Token: 0x04000E3F RID: 3647
			FLAG_MASK = 65535
		}

		// Token: 0x020001A9 RID: 425
		public class Context
		{
			// Token: 0x06000C54 RID: 3156
			public Context(BattleManager.PauseControl.Context.PauseMethod _set_method, BattleManager.PauseControl.Context.PauseMethod _clr_method)
			{
				// Holds the two callbacks that Set and Clr invoke.
				this.m_set_method = _set_method;
				this.m_clr_method = _clr_method;
			}

			// Token: 0x06000C55 RID: 3157
			public bool Set()
			{
				// Returns the callback's own success value, which PauseControl uses to decide
				// whether the flag's applied bit changes.
				return this.m_set_method();
			}

			// Token: 0x06000C56 RID: 3158
			public bool Clr()
			{
				return this.m_clr_method();
			}

			// Token: 0x04000E40 RID: 3648
			private BattleManager.PauseControl.Context.PauseMethod m_set_method;

			// Token: 0x04000E41 RID: 3649
			private BattleManager.PauseControl.Context.PauseMethod m_clr_method;

			// Token: 0x020001AA RID: 426
			// (Invoke) Token: 0x06000C58 RID: 3160
			public delegate bool PauseMethod();
		}
	}
}
