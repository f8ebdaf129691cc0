/*
 * Plays a scripted flashback battle. On Start a scenario-result request is sent; after it
 * succeeds, Update walks a per-frame state machine (CONNECT, CONNECT_WAIT, LOAD, LOAD_WAIT, INIT,
 * BATTLE) that fetches battle data, loads the stage, seven player units, four enemies and a
 * hand-built boss, and places them. A coroutine then steps through the story phases. Phases are
 * gated by m_locked: _waitForNextPhase spins until OnNotify clears the lock, then records the next
 * phase and locks again. State changes are deferred: ChangeState only sets m_next_state, and
 * UpdateState applies it after the frame's handler has run. When the sequence finishes it stops
 * the BGM, restores time scale and sleep settings, and switches to the world map scene.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class FlashbackManager : BattleManager
{
	/// <summary>
	/// Passed only to bgManager.Init; the field width is set separately to 5000 in _loadAsync.
	/// </summary>
	const int FLASHBACK_STAGE_WIDTH = 2000;
	/// <summary>
	/// These indices address FLASHBACK_POSITION and unitManager.playerUnits, so units must be
	/// created in this order, as the load loop does.
	/// </summary>
	const int FLASHBACK_UNIT_GADEL   = 0;
	const int FLASHBACK_UNIT_FOREN   = 1;
	const int FLASHBACK_UNIT_ATLAS   = 2;
	const int FLASHBACK_UNIT_LOLA    = 3;
	const int FLASHBACK_UNIT_THERDAM = 4;
	const int FLASHBACK_UNIT_VENTURE = 5;
	const int FLASHBACK_UNIT_RISTY   = 6;
	const string ENDING_ANIMATION    = "Animations/Flashback/Ending";

	/// <summary>
	/// The numeric value of m_current_phase is what units receive through OnCallback (OPENING is 1,
	/// ENEMY_DEAD is 4, FINAL_ATTACK is 16), so reordering members changes what the AI scripts are
	/// sent.
	/// </summary>
	public enum FLASHBACK_PHASE
	{
		NONE = 0,
		OPENING,
		FIRST_TALK,
		GADEL_ATTACK,
		ENEMY_DEAD,
		WALK,
		SECOND_TALK,
		BOSS_INTRO,
		THIRD_TALK,
		BOSS_BATTLE,
		ARTS,
		BOSS_REVENGE,
		FOURTH_TALK,
		FIFTH_TALK,
		AFTER_ATTACK,
		LAST_TALK,
		FINAL_ATTACK
	}

	/// <summary>
	/// Only its length (7) is read here; it bounds the load loop, which reads
	/// m_battle_data.playerUnits[i], so the server data must hold at least seven player units.
	/// </summary>
	readonly int[] FLASHBACK_UNITS = new int[] { 46200, 47200, 48200, 49200, 50200, 51200, 52200 };
	readonly Vector3[] FLASHBACK_POSITION = new Vector3[]
	{
		new Vector3(-615f, 6f, 0f),
		new Vector3(-574f, 2f, 0f),
		new Vector3(-800f, 4f, 0f),
		new Vector3(-876f, 1f, 0f),
		new Vector3(-928f, 7f, 0f),
		new Vector3(-1165f, 2f, 0f),
		new Vector3(-1091f, 5f, 0f)
	};
	/// <summary>
	/// Index i also selects the AI script "Ai/flashback_ene_" + i, and index 0 is the only enemy
	/// given an explicit hp of 1500.
	/// </summary>
	readonly string[] FLASHBACK_ENEMIES = new string[]
	{
		"Ene/Ene0017_Msize/Ene0017_Msize",
		"Ene/Ene0018/Ene0018",
		"Ene/Ene0017/Ene0017",
		"Ene/Ene0018/Ene0018"
	};
	readonly Vector3[] FLASHBACK_ENEMY_POSITION = new Vector3[]
	{
		new Vector3(-200f, 4f, 0f),
		new Vector3(-1000f, 12f, 0f),
		new Vector3(-1600f, -1f, 0f),
		new Vector3(-400f, -5f, 0f),
		new Vector3(700f, 4f, 0f)
	};

	/// <summary>
	/// Drives this class's own load-and-run flow in Update, separate from the BattleManager.eState
	/// machine built in CreateStateMachineBtlMgr.
	/// </summary>
	enum eState {
		NONE,
		CONNECT,
		CONNECT_WAIT,
		LOAD,
		LOAD_WAIT,
		INIT,
		BATTLE
	}

	/// <summary>
	/// m_current_state is what Update dispatches on; m_next_state holds a pending change until
	/// UpdateState copies it at the end of the frame.
	/// </summary>
	eState m_current_state;
	eState m_next_state;

	public Animator animHandle;
	UnitBase boss;

	bool m_ended;
	/// <summary>
	/// Phase gate for the sequence. It starts locked, only OnNotify clears it, and
	/// _waitForNextPhase and the sequence set it again.
	/// </summary>
	bool m_locked = true;
	bool m_allow_skip = true;
	/// <summary>
	/// When true, entering and leaving an arts pause stops and resumes unit animation and effects.
	/// It is cleared before Atlas' arts so units keep moving during it.
	/// </summary>
	bool stopUnitDuringArts = true;

	FLASHBACK_PHASE m_current_phase;
	bool m_accelerate;

	/// <summary>
	/// Update stays in NONE until LoadWaitCoroutine succeeds and requests CONNECT, so nothing loads
	/// before the scenario result is accepted.
	/// </summary>
	protected override void Start()
	{
		gameObject.AddComponent<BattleActionManager>();

		this.m_sm_cutin_manager = new CacheComponent<SMCutinManager>( "SMCutinArea", FindType.Find );
		StartCoroutine(LoadWaitCoroutine());
	}

	/// <summary>
	/// Runs the handler for the current state, then applies any change requested during this frame.
	/// </summary>
	protected override void Update()
	{
		switch (m_current_state)
		{
			case eState.NONE: break;
			case eState.CONNECT: Connect(); break;
			case eState.CONNECT_WAIT: ConnectWait(); break;
			case eState.LOAD: Load(); break;
			case eState.LOAD_WAIT: LoadWait(); break;
			case eState.INIT: Init(); break;
			case eState.BATTLE: GameProc(); break;
		}

		UpdateState();
	}

	/// <summary>
	/// Camera control is only allowed while the battle runs and before the ending sets m_ended.
	/// </summary>
	public override bool CanExecuteCamera() { return m_current_state == eState.BATTLE && !m_ended; }

	//送信
	void Connect()
	{
		// Sent once; CONNECT_WAIT then polls for the reply on later frames.
		ServerManager.FlashbackBattleStart.instance.Request(GlobalObject.Instance.user_guid);
		ChangeState( eState.CONNECT_WAIT );
	}

	//返信
	void ConnectWait()
	{
		// Polls every frame. If the result is null an error dialog is shown and retry sends the request again.
		if ( ServerManager.FlashbackBattleStart.instance.IsFinished() )
		{
			m_battle_data = ServerManager.FlashbackBattleStart.instance.GetResult();
			if ( m_battle_data != null )
			{
				ChangeState( eState.LOAD );
			}
			else
			{
				// NONE stops the polling while the error dialog is open; retry goes back to
				// CONNECT, which sends the request again.
				ChangeState( eState.NONE );
				ServerErrorManager.Setup(ServerManager.FlashbackBattleStart.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY,
					() =>
					{
						ChangeState( eState.CONNECT );
					});
			}
		}
	}

	void Load()
	{
		// Loading spreads over several frames; LOAD_WAIT polls m_loaded, which the coroutine sets
		// at its end.
		StartCoroutine(_loadAsync());
		ChangeState(eState.LOAD_WAIT);
	}

	IEnumerator _loadAsync()
	{
		m_field_width = 5000;

		bgManager.LoadStage(m_battle_data.stage_prefab_name);
		bgManager.Init( FLASHBACK_STAGE_WIDTH );

		// BattleTalk
		if (battleData.battleTalks == null)
		{
			// Falls back to built-in talk data 0 when battleData has no talks.
			battleTalkManager.Init(BattleTalkTextLoader.GetBattleTalkData(0));
		}
		else
		{
			battleTalkManager.Init(m_battle_data.battleTalks);
		}

		// Registers body size 1 for keys 0 to 7, eight entries in all, in the enemy position
		// manager.
		Dictionary<int, int> body_size_list = new Dictionary<int, int>();
		{
			for( int index=0;index<8;index++ )
			{
				body_size_list.Add( index, 1 );
			}
		}
		unitManager.enemyPositionManager.Init( body_size_list );

		// Yields between steps so loading is split across frames.
		yield return null;

		unitManager.LoadUnitBasePrefab();

		//アルジャーノンロード
		this.unitManager.cannonUnit.InitUnitImage();

		//味方配置
		for (int i = 0; i < FLASHBACK_UNITS.Length; i++)
		{
			// Overrides the server stats: component 99998, hp 10,000,000, ability cleared, and
			// attack 400000 for Gadel or 800000 for the others.
			GameClass.BattlePlayerUnit data = m_battle_data.playerUnits[i];
			data.component_id = 99998;
			
			if (i == FLASHBACK_UNIT_GADEL) data.weapon_atk = 400000;
			else data.weapon_atk = 800000;

			data.special_motion_info.sub_target_condition_type = GameClass.SpecialMotionInfo.eBuffTargetConditions.NONE;
			data.special_motion_info.sub_alteration_id = 0;
			data.weapon_hp = 10000000;
			data.ability_id = 0;

			// Assumes the new unit lands at playerUnits[i], then casts it to TelvaTixScripted and
			// loads the AI named after its unit_id.
			unitManager.CreatePlayerUnit(data, false);
			(unitManager.playerUnits[i] as TelvaTixScripted).InitAI("Ai/flashback_pc_" + data.unit_id);

			yield return null;
		}

		while (!unitManager.IsUnitsLoadEnd) yield return null;

		//エンディングのモーション上書き
		AnimationClip clip = ResourceManager.LoadToLocal<AnimationClip>(ENDING_ANIMATION);
		// Runs after all units finish loading, because the eventReceiver components must exist. It
		// replaces Atlas' "N_DualSword_Btl_Sp01_Loop" clip with the ending animation and sets his
		// first special motion to a fixed step-in of 120 with no X offset.
		AnimationOverride ao = unitManager.playerUnits[FLASHBACK_UNIT_ATLAS].eventReceiver.GetComponent<AnimationOverride>();
		ao.OverrideClip("N_DualSword_Btl_Sp01_Loop", clip);
		UnitSpecialMotionSetting smSettings = unitManager.playerUnits[FLASHBACK_UNIT_ATLAS].eventReceiver.GetComponent<UnitSpecialMotionSetting>();
		smSettings.smSettingParams[0].smStepinValue = 120f;
		smSettings.smSettingParams[0].smUseStepinOffsetX = false;

		//敵配置
		for (int i = 0; i < FLASHBACK_ENEMIES.Length; i++)
		{
			GameClass.BattleEnemyUnit data = new GameClass.BattleEnemyUnit();
			data.data_name = data.prefab_path = FLASHBACK_ENEMIES[i];
			data.component_id = 99999;
			// Enemy 0 gets 1500 hp and the others are passed -1 unchanged.
			data.hp = (i == 0) ? 1500 : -1;

			unitManager.CreateEnemyUnit(data, false, GameClass.EnemyGroup.eAiType.ASSAULT);
			// As with players, enemyUnits[i] is taken to be the unit just created.
			UnitScriptedBase unit = unitManager.enemyUnits[i] as UnitScriptedBase;
			unit.InitAI("Ai/flashback_ene_" + i);
			unit.CanBeDestroyed = true;

			yield return null;
		}

		//敵ラスボス配置
		GameClass.BattleEnemyUnit boss_data = new GameClass.BattleEnemyUnit();
		// The boss is built by hand: 1,000,000 hp, attack 50, and one action with two collisions,
		// coefficient 5 with no hit effect and coefficient 100 with HAND_TOUCH_0, each allowing up
		// to 10 hits.
		boss_data.data_name = boss_data.prefab_path = "Ene/Ene9999/Ene9999";
		boss_data.component_id = 99999;
		boss_data.hp = 1000000;
		boss_data.attack = 50;
		boss_data.element_regist_fire = 1f;
		boss_data.actions = new GameClass.CommonAction[1];
		GameClass.CommonAction act = new GameClass.CommonAction();
		act.collisions = new GameClass.UnitAttackCollision[2];
		GameClass.UnitAttackCollision col = new GameClass.UnitAttackCollision();
		col.atk_coef = 5f;
		col.hit_max = 10;
		col.hit_type = UnitBase.eHitType.NORMAL;
		col.dmg_disp_count = 1;
		col.hit_effect_type = UnitBase.eHitEffectType.NONE;
		act.collisions[0] = col;
		act.name = string.Empty;
		boss_data.actions[0] = act;
		GameClass.UnitAttackCollision col2 = new GameClass.UnitAttackCollision();
		col2.atk_coef = 100f;
		col2.hit_max = 10;
		col2.hit_type = UnitBase.eHitType.NORMAL;
		col2.dmg_disp_count = 1;
		col2.hit_effect_type = UnitBase.eHitEffectType.HAND_TOUCH_0;
		act.collisions[1] = col2;
		// Created with true as the second argument, unlike the other enemies. Being created last
		// puts it at the end of enemyUnits, which Init relies on to find the boss.
		UnitScriptedBase unitx = unitManager.CreateEnemyUnit(boss_data, true, GameClass.EnemyGroup.eAiType.ASSAULT) as UnitScriptedBase;
		unitx.InitAI("Ai/flashback_boss");
		yield return null;

		// When a preloader exists, loading waits until it reports preloaded.
		if (preloader != null)
		{
			preloader.Preload();
			while (!preloader.preloaded) yield return null;
		}

		yield return null;
		// Set before the load messages are sent; LoadWait sees it on a later frame and moves to
		// INIT.
		m_loaded = true;
		SendMessage("OnAnnounceLoaded");
		SendMessage("OnSceneLoaded");
	}

	void LoadWait()
	{
		if (!m_loaded) return;

		ChangeState( eState.INIT );
	}

	//初期化
	void Init()
	{
		// Keeps the screen awake for the battle; the ending restores the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		//ui
		battleUI.Init();

		//camera
		battleCamera.Init( -600f, fieldWidth - CAMERA_MOVE_CONF, bgManager.GetComponentsInChildren<StageLayerScroll>( true ) );
		// Turns off transparency and zeroes three auto-camera margins, leaving only a top margin
		// of 0.5 and a very high maximum Y.
		battleCamera.useTransparence = false;
		battleCamera.AUTO_CAM_LEFT_MARGIN = 0f;
		battleCamera.AUTO_CAM_RIGHT_MARGIN = 0f;
		battleCamera.AUTO_CAM_BOTTOM_MARGIN = 0f;
		battleCamera.AUTO_CAM_TOP_MARGIN = 0.5f;
		battleCamera.AUTO_CAMERA_MAX_Y = 10000f;

		// Only queues BATTLE; the rest of Init still runs this frame, and GameProc starts on the
		// next Update.
		ChangeState( eState.BATTLE );

		//味方位置移動
		unitManager.cannonUnit.m_influence_active = false;
		for (int i = 0; i < unitManager.playerUnits.Count; i++)
		{
			unitManager.playerUnits[i].transform.localPosition = new Vector3(FLASHBACK_POSITION[i].x, OKUtility.BATTLE_FIELD_Y, 0f);
			(unitManager.playerUnits[i] as TelvaTixBase).SetUnitInitialParam(Vector2.zero, true);
			// The default depth is read from the unit image's local y before adjLine moves the
			// unit to its line.
			unitManager.playerUnits[i].defaultDepth = unitManager.playerUnits[i].unitImage.transform.localPosition.y;
			unitManager.playerUnits[i].depthAdjuster.SetStartDepth(0);
			unitManager.playerUnits[i].lineIndex = (int)FLASHBACK_POSITION[i].y;
			(unitManager.playerUnits[i] as TelvaTixBase).adjLine();
			unitManager.playerUnits[i].depthAdjuster.InitDepth();
			battleCamera.AddTargetUnit(unitManager.playerUnits[i]);
		}
		(unitManager.playerUnits[0] as TelvaTixScripted).serif.Add(8);
		(unitManager.playerUnits[0] as TelvaTixScripted).serif.Add(4);
		(unitManager.playerUnits[2] as TelvaTixScripted).serif.Add(23);
		(unitManager.playerUnits[5] as TelvaTixScripted).serif.Add(5);
		(unitManager.playerUnits[2] as TelvaTixScripted).serif.Add(13);
		(unitManager.playerUnits[6] as TelvaTixScripted).serif.Add(11);
		(unitManager.playerUnits[2] as TelvaTixScripted).forceArtsSounds = VoiceSoundController.VoiceId.BATTLE_ARTS_03;

		//敵位置移動
		for (int i = 0; i < unitManager.enemyUnits.Count; i++)
		{
			unitManager.enemyUnits[i].transform.localPosition = new Vector3(FLASHBACK_ENEMY_POSITION[i].x, OKUtility.BATTLE_FIELD_Y, 0f);
			unitManager.enemyUnits[i].lineIndex = (int)FLASHBACK_ENEMY_POSITION[i].y;
			(unitManager.enemyUnits[i] as UnitScriptedBase).adjLine();
		}

		//ボス位置移動
		boss = unitManager.enemyUnits[unitManager.enemyUnits.Count - 1];
		// Keeps the boss out of camera targets and hidden, with its aura effect already playing,
		// until the BOSS_INTRO step shows it and adds it back.
		battleCamera.RemoveTargetUnit(boss);
		boss.PlayEffect("DarkAura", 0, EffectController.EffectFlag.NONE);
		boss.unitImage.gameObject.SetActive(false);

		battleCamera.useMargin = false;
		// Switches the camera to automatic follow of the target units.
		battleCamera.StateChangeEeee(BattleCamera.eState.AUTO);

		m_battle_flag = true;

		// BGM再生
		GlobalObject.Instance.soundManager.PlayBGM((int)SoundManager.CueId.BGM_QE004, 0.5f, 1f);

		// Started last, after every unit is placed and registered with the camera.
		StartCoroutine(_flashbackSequence());
	}

	IEnumerator _flashbackSequence()
	{
		// Waits one frame so the queued BATTLE state is active before the first phase.
		yield return null;

		//0:オープニング
		m_locked = true;
		(battleUI as FlashbackUI).SetMaskLayer(FlashbackUI.FLASHBACK_MASK_LAYER.FRONT);
		// OPENING is set directly, and the wait below holds until a notification clears m_locked.
		// Trace: locked, then OnNotify with a non-TALK_OVER event unlocks, then the phase becomes
		// FIRST_TALK and it locks again.
		m_current_phase = FLASHBACK_PHASE.OPENING;
		animHandle.SetTrigger("start");
		yield return StartCoroutine(_waitForNextPhase(FLASHBACK_PHASE.FIRST_TALK));

		//1:前提会話
		yield return new WaitForSeconds(1f);
		// Talk 0's TALK_OVER releases the lock because FIRST_TALK is one of the phases OnNotify
		// accepts it in.
		battleTalkManager.StartTalk(0, true);
		yield return StartCoroutine(_waitForNextPhase(FLASHBACK_PHASE.GADEL_ATTACK));

		//2:ガデル攻撃
		(battleUI as FlashbackUI).ShowChoice();
		while ((battleUI as FlashbackUI).choiceLock) yield return null;
		// After the choice closes, the camera follows Gadel alone while he receives GADEL_ATTACK
		// (3).
		yield return new WaitForSeconds(0.5f);
		for (int i = 0; i < unitManager.playerUnits.Count; i++)
		{
			if (i == FLASHBACK_UNIT_GADEL) continue;
			battleCamera.RemoveTargetUnit(unitManager.playerUnits[i]);
		}
		unitManager.playerUnits[FLASHBACK_UNIT_GADEL].OnCallback((int)m_current_phase, -1);
		
		//3:敵撃破
		yield return StartCoroutine(_waitForNextPhase(FLASHBACK_PHASE.ENEMY_DEAD));

		yield return new WaitForSeconds(0.9f);
		// Sends Gadel the integer 5, the same value as WALK.
		int stop_cb = 5;
		unitManager.playerUnits[FLASHBACK_UNIT_GADEL].OnCallback(stop_cb, -1);
		for (int i = 0; i < unitManager.playerUnits.Count; i++)
		{
			if (i == FLASHBACK_UNIT_GADEL) continue;
			battleCamera.AddTargetUnit(unitManager.playerUnits[i]);
		}

		// Five seconds later enemies receive ENEMY_DEAD (4), and the players receive it one second
		// after that.
		yield return new WaitForSeconds(5f);
		for (int i = 0; i < unitManager.enemyUnits.Count; i++)
		{
			unitManager.enemyUnits[i].OnCallback((int)m_current_phase, -1);
		}
		yield return new WaitForSeconds(1f);
		for (int i = 0; i < unitManager.playerUnits.Count; i++)
		{
			unitManager.playerUnits[i].OnCallback((int)m_current_phase, -1);
		}

		//4:ルドンに向けて歩き始める
		m_current_phase = FLASHBACK_PHASE.WALK;
		// WALK is set without changing the lock; players receive 5 three seconds later.
		yield return new WaitForSeconds(3f);
		for (int i = 0; i < unitManager.playerUnits.Count; i++)
		{
			unitManager.playerUnits[i].OnCallback((int)m_current_phase, -1);
		}
		animHandle.SetTrigger("preintro");

		//5:ルドン登場前の会話
		yield return new WaitForSeconds(1f);
		// SECOND_TALK is set directly while m_locked is still set from the previous wait, so talk
		// 1's TALK_OVER is what lets BOSS_INTRO begin.
		m_current_phase = FLASHBACK_PHASE.SECOND_TALK;
		battleTalkManager.StartTalk(1);
		yield return StartCoroutine(_waitForNextPhase(FLASHBACK_PHASE.BOSS_INTRO));

		//6:ルドン登場
		battleCamera.useMerge = false;
		// The boss is revealed, told BOSS_INTRO (7) and added back as a camera target.
		battleUI.SetMaskColor(new Color(0f, 0f, 0f, 0f));
		(battleUI as FlashbackUI).SetMaskLayer(FlashbackUI.FLASHBACK_MASK_LAYER.BACK);
		boss.unitImage.gameObject.SetActive(true);
		boss.OnCallback((int)m_current_phase, -1);
		battleCamera.AddTargetUnit(boss);
		yield return StartCoroutine(_waitForNextPhase(FLASHBACK_PHASE.THIRD_TALK));

		//7:ルドンとの会話
		battleTalkManager.StartTalk(2, true);
		// The talk's end unlocks THIRD_TALK, but BOSS_BATTLE is only entered after this
		// five-second delay.
		yield return new WaitForSeconds(5f);

		//8:ルドンへの攻撃
		yield return StartCoroutine(_waitForNextPhase(FLASHBACK_PHASE.BOSS_BATTLE));
		// Every player except Therdam gets BOSS_BATTLE (9) at once, Therdam two seconds later and
		// the boss three seconds after him.
		for (int i = 0; i < unitManager.playerUnits.Count; i++)
		{
			if (i == FLASHBACK_UNIT_THERDAM) continue;
			unitManager.playerUnits[i].OnCallback((int)m_current_phase, -1);
		}
		yield return new WaitForSeconds(2f);
		unitManager.playerUnits[FLASHBACK_UNIT_THERDAM].OnCallback((int)m_current_phase, -1);
		yield return new WaitForSeconds(3f);
		boss.OnCallback((int)m_current_phase, -1);

		//9:セルダムアーツ
		yield return StartCoroutine(_waitForNextPhase(FLASHBACK_PHASE.ARTS));
		// These targets and the pos below are reused for Atlas' arts in the LAST_TALK step.
		List<UnitBase> tgts = new List<UnitBase>() { boss };
		// Midpoint between Therdam and the minimum corner of the boss's first collider; for
		// example x -900 and 500 give x -200.
		Vector3 pos = (unitManager.playerUnits[FLASHBACK_UNIT_THERDAM].transform.position + boss.checkedColliders[0].bounds.min) / 2f;
		(battleUI as FlashbackUI).SetMaskLayer(FlashbackUI.FLASHBACK_MASK_LAYER.CENTER);
		battleUI.BeginDim();
		battleUI.SetMaskColor(new Color(0f, 0f, 0f, 0f));
		battleCamera.useTransparence = true;
		battleUI.smUnit = unitManager.playerUnits[FLASHBACK_UNIT_THERDAM] as TelvaTixBase;
		(unitManager.playerUnits[FLASHBACK_UNIT_THERDAM] as TelvaTixBase).ExecuteSkill(pos, new Bounds(), tgts, new List<UnitBase>());
		// Both units are moved to the same depth of -18000 while the arts pause lasts, and their
		// saved depths are restored afterwards.
		float therdam_depth = unitManager.playerUnits[FLASHBACK_UNIT_THERDAM].transformex.localPositionZ;
		float boss_depth = boss.transformex.localPositionZ;
		unitManager.playerUnits[FLASHBACK_UNIT_THERDAM].transformex.localPositionZ = -18000;
		boss.transformex.localPositionZ = -18000;
		while (pauseActvSkill) yield return null;
		unitManager.playerUnits[FLASHBACK_UNIT_THERDAM].transformex.localPositionZ = therdam_depth;
		boss.transformex.localPositionZ = boss_depth;
		(unitManager.playerUnits[FLASHBACK_UNIT_ATLAS] as TelvaTixScripted).downRange = 250f;
		(unitManager.playerUnits[FLASHBACK_UNIT_VENTURE] as TelvaTixScripted).downRange = CAMERA_MOVE_CONF;
		(unitManager.playerUnits[FLASHBACK_UNIT_FOREN] as TelvaTixScripted).downRange = 400f;

		//10:ルドン反撃
		m_current_phase = FLASHBACK_PHASE.BOSS_REVENGE;
		// The boss gets BOSS_REVENGE (11) with the mask back behind the units.
		battleCamera.useMerge = true;
		battleUI.SetMaskColor(new Color(0f, 0f, 0f, 0f));
		(battleUI as FlashbackUI).SetMaskLayer(FlashbackUI.FLASHBACK_MASK_LAYER.BACK);
		boss.OnCallback((int)m_current_phase, -1);
		yield return StartCoroutine(_waitForNextPhase(FLASHBACK_PHASE.FOURTH_TALK));

		//11:ルドンとの会話
		battleTalkManager.StartTalk(3, true);
		(unitManager.playerUnits[FLASHBACK_UNIT_FOREN] as TelvaTixScripted).StateIdle();

		//12:脱出成功
		yield return StartCoroutine(_waitForNextPhase(FLASHBACK_PHASE.FIFTH_TALK));
		// TALK_OVER counts in FIFTH_TALK and again in AFTER_ATTACK, so talks 4 and 5 each release
		// their own wait.
		battleTalkManager.StartTalk(4);
		yield return StartCoroutine(_waitForNextPhase(FLASHBACK_PHASE.AFTER_ATTACK));
		yield return new WaitForSeconds(0.8f);

		//15:オーブロードマジック
		(unitManager.playerUnits[FLASHBACK_UNIT_ATLAS] as TelvaTixScripted).standUpReady = true;
		// Atlas is told to stand up at normal animation speed and receives AFTER_ATTACK (14).
		unitManager.playerUnits[FLASHBACK_UNIT_ATLAS].ChangeAnimationSpeed(1f);
		unitManager.playerUnits[FLASHBACK_UNIT_ATLAS].OnCallback((int)m_current_phase, -1);
		yield return new WaitForSeconds(1.5f);

		//16:弟子を助ける会話
		m_allow_skip = false;
		// Skipping is disabled before this talk.
		battleTalkManager.StartTalk(5);
		yield return StartCoroutine(_waitForNextPhase(FLASHBACK_PHASE.LAST_TALK));

		//17:アトラスアーツ
		stopUnitDuringArts = false;
		// With stopUnitDuringArts false, this arts pause leaves unit animation and effects
		// running. Atlas and the boss are moved to -20000 and are not moved back. The loop below
		// waits for any notification.
		battleUI.BeginDim();
		(battleUI as FlashbackUI).useCutIn = false;
		battleCamera.useMerge = true;
		(unitManager.playerUnits[FLASHBACK_UNIT_ATLAS] as TelvaTixBase).ExecuteSkill(pos, new Bounds(), tgts, new List<UnitBase>());
		battleUI.SetMaskColor(new Color(0f, 0f, 0f, 0f));
		(battleUI as FlashbackUI).SetMaskLayer(FlashbackUI.FLASHBACK_MASK_LAYER.CENTER);
		unitManager.playerUnits[FLASHBACK_UNIT_ATLAS].transformex.localPositionZ = -20000;
		boss.transformex.localPositionZ = -20000;
		while (m_locked) yield return null;

		// 最終ターン前バトル進行停止
		m_locked = true;

		//18:最後の会話
		(boss as UnitScriptedBase).Trigger("ending");
		// The boss's "ending" trigger is fired first; FINAL_ATTACK is reached only after the next
		// notification.
		yield return StartCoroutine(_waitForNextPhase(FLASHBACK_PHASE.FINAL_ATTACK));

		// SE/BGM停止
		GlobalObject.Instance.soundManager.StopBGM(1f);

		// Stops camera control through CanExecuteCamera before the scene change.
		m_ended = true;
        // Resets time scale to 1 before the scene change.
        Time.timeScale = 1f;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		SceneManager scene_manager = GameObject.FindWithTag( "SceneManager" ).GetComponent<SceneManager>();

		scene_manager.ChangeSceneWithAnimation( "WorldMap", BlinderPanel.eBlindType.BLIND );
	}

	/// <summary>
	/// Returns once m_locked is clear, records the given phase and locks again, so each call
	/// consumes exactly one release.
	/// </summary>
	IEnumerator _waitForNextPhase(FLASHBACK_PHASE phase)
	{
		while (m_locked) yield return null;

		m_current_phase = phase;
		m_locked = true;
	}

	void GameProc()
	{
		// Advances the random source, then steps units, UI, talk, shells, cut-ins and effects once
		// per battle frame.
		Randomizer.Update();
		unitManager.Run();
		battleUI.Run();
		battleTalkManager.Run();
		shellManager.Run();
		m_sm_cutin_manager.Cache.Run();
		effectGenerator.Run();
	}

    /// <summary>
    /// Only queues the change; UpdateState applies it at the end of Update.
    /// </summary>
    void ChangeState(eState _new_state) { m_next_state = _new_state; }

    void UpdateState()
    {
        if (m_current_state == m_next_state) return;

        m_current_state = m_next_state;
    }
	protected override StateMachine<BattleManager.eState> CreateStateMachineBtlMgr()
	{
		// Starts in IDLE and maps each listed base state to empty update and entry handlers, so
		// the base state machine does nothing for this battle.
		var machine = new StateMachine<BattleManager.eState>( BattleManager.eState.IDLE );

		machine.Add( BattleManager.eState.IDLE, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null );
		machine.Add( BattleManager.eState.LOAD, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null );
		machine.Add( BattleManager.eState.LOAD_WAIT, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null );
		machine.Add( BattleManager.eState.INIT, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null );
		machine.Add( BattleManager.eState.ENTRY_CANNON_EFFECT, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null );
		machine.Add( BattleManager.eState.ENTRY_CANNON_EFFECT_WAIT, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null );
		machine.Add( BattleManager.eState.WAVE_START_EFFECT, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null );
		machine.Add( BattleManager.eState.BATTLE, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null );
		machine.Add( BattleManager.eState.WAVE_CLEAR_BY_KILL_EFFECT, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null );
		machine.Add( BattleManager.eState.WAVE_CLEAR_DELIGHT_EFFECT, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null );
		machine.Add( BattleManager.eState.RESULT_EFFECT, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null );
		machine.Add( BattleManager.eState.RESULT_FIX, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null );
		machine.Add(BattleManager.eState.CONTINUE_REVENGE_BGN, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null);
		machine.Add(BattleManager.eState.CONTINUE_REVENGE_NOW, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null);
		machine.Add(BattleManager.eState.CONTINUE_REVENGE_END, StmBtlMgrUpdate, null, null, StmBtlMgrEntry, null);

		return machine;
	}

	void StmBtlMgrUpdate() {
	}
	void StmBtlMgrEntry() {
	}

	public override bool IsInIntro() { return false; }

	public override void OnNotify(BATTLE_NOTIFICATION evt)
	{
		// TALK_OVER unlocks only in FIRST_TALK, SECOND_TALK, THIRD_TALK, FIFTH_TALK or
		// AFTER_ATTACK; any other notification unlocks in every phase. For example, a talk ending
		// in FOURTH_TALK leaves the sequence waiting.
		switch (evt)
		{
			case BATTLE_NOTIFICATION.TALK_OVER:
				if (m_current_phase == FLASHBACK_PHASE.FIRST_TALK || m_current_phase == FLASHBACK_PHASE.SECOND_TALK || m_current_phase == FLASHBACK_PHASE.THIRD_TALK || m_current_phase == FLASHBACK_PHASE.FIFTH_TALK || m_current_phase == FLASHBACK_PHASE.AFTER_ATTACK)
				{
					m_locked = false;
				}
				break;
			default:
				m_locked = false;
				break;
		}
	}

	protected override bool PauseSetActvSkl()
	{
		// Disables UI pushes while an arts pause is active; PauseClrActvSkl re-enables them.
		isPushableUI = false;
		if (stopUnitDuringArts)
		{
			unitManager.StopUnitsAnimation();
			StopEffect(true);
		}
		return true;
	}

	protected override bool PauseClrActvSkl()
	{
		isPushableUI = true;

		// Resumes only what PauseSetActvSkl stopped, under the same flag.
		if (stopUnitDuringArts)
		{
			unitManager.ResumeUnitsAnimation();
			StopEffect(false);
		}


		return true;
	}

    /// <summary>
    /// Returns true without doing anything.
    /// </summary>
    public override bool OnPushBackButtonBattle()
    {
        return true;
    }

    IEnumerator LoadWaitCoroutine(bool _is_retry_flag = false)
    {
        ServerManager.WorldMapScenarioResult.instance.AnimationType = ConnectingPanel.eType.OUT_SIDE;
        // Requests the scenario result with this fixed scenario id and the current skip flag; a
        // retry passes true.
        ServerManager.WorldMapScenarioResult.instance.Request(GlobalObject.Instance.user_guid, 12001, GlobalObject.Instance.scenarioEventManager.IsSkip(), _is_retry_flag);
        var wait = new WaitForEndOfFrame();
        // Polls once per end of frame until the request finishes.
        while (!ServerManager.WorldMapScenarioResult.instance.IsFinished())
            yield return wait;
        if (ServerManager.WorldMapScenarioResult.instance.isSuccess)
        {
            // On success the tutorial state is applied, the end flag is reset and CONNECT is
            // queued. On failure the retry button restarts this coroutine with the retry flag set.
            ServerManager.WorldMapScenarioResult.instance.TutorialReflection();
            GlobalObject.Instance.scenarioEventManager.ResetEndFlag();
            ChangeState(eState.CONNECT);
        }
        else
        {
            ServerErrorManager.Setup(ServerManager.WorldMapScenarioResult.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY,
                () =>
                {
                    StartCoroutine(LoadWaitCoroutine(true));
                });
        }

    }
}
