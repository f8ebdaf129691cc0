/*
 * Base receiver for animation events on a unit's animated child object. Each handler decodes the
 * event's int, float and string fields and forwards them to the unit behind eventBase, or to that
 * unit's camera, battle manager or UI. eventBase is looked up on the grandparent transform on
 * first use, and OnChangeParent can point it at the battle UI's smUnit instead. OnStartCutScene
 * and OnEndCutScene bracket a cut scene by recording and clearing the active channel, which is how
 * IsActiveCutin and EndCutSceneForce know whether an end is still pending.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EventReceiverUnit : GMonoBehaviour
{
	/// <summary>
	/// Marks that no cut scene is running. A clip that starts with channel -1 therefore leaves
	/// IsActiveCutin false, and its OnEndCutScene does nothing.
	/// </summary>
	private const int INVALID_CUTIN_CHANNEL = -1;

    // 呼び出し先
    public enum EVENT_PARENT_TYPE
    {
        /// <summary>
        /// OnChangeParent casts its int argument to this enum, so the value 0 selects ARTS_UNIT.
        /// </summary>
        ARTS_UNIT,
    };

    private IEventBase m_event_base;
    protected IEventBase eventBase
    {
        set { m_event_base = value; }
        get
        {
            if (m_event_base == null)
            {
                // The receiver sits two levels below the unit. A failed lookup stays null and is
                // retried on the next access, and the handlers that null-check return quietly
                // meanwhile.
                m_event_base = transform.parent.parent.GetComponent<IEventBase>();
            }
            return m_event_base;
        }
    }
    // シネマチックシーン管理
    private CutSceneController m_cut_scene_controller;
    public CutSceneController cutSceneController { get { return m_cut_scene_controller; } }
    
    [SerializeField]
	public bool m_is_reverse_enemy = true;              // 方向を考慮しない

	/// <summary>
	/// Holds the channel from OnStartCutScene until OnEndCutScene resets it to the sentinel.
	/// </summary>
	private int m_cur_cutin_channel = INVALID_CUTIN_CHANNEL;

    //----------------------------------------------------------------------------------

	private void Start()
    {
        // GetComponentInChildren also checks this object itself. The field stays null if nothing
        // is found, and OnSetBodyColorize and the arts-target handlers test for that before use.
        m_cut_scene_controller = GetComponentInChildren<CutSceneController>();
    }

    // アニメーションの終了処理(無視フラグがONになり通常の処理が動くようになります)
	public void OnIdleEnd(){
		if (eventBase == null) return;
		eventBase.EventBaseIdeEnd ();
	}


    public void OnChangeParent(int type)
    {
        // Any value other than ARTS_UNIT matches no case and leaves eventBase unchanged. For
        // ARTS_UNIT, BattleUI is found by tag at call time, and the assignment replaces the
        // grandparent lookup for all later handlers.
        switch ((EVENT_PARENT_TYPE)type)
        {
            case EVENT_PARENT_TYPE.ARTS_UNIT:
                BattleUI comp = GameObject.FindGameObjectWithTag("BattleUI").GetComponent<BattleUI>();
                eventBase = comp.smUnit;
                break;
        }
    }

	// 当たり判定
	public virtual void OnNormalAttackColliderEnable(AnimationEvent _anim_event){
		if (eventBase == null) return;
		// Passes intParameter and the truncated float unchanged. The NoneEffect variant below
		// differs only in passing true as the last argument.
		eventBase.EventBaseColliderAtkEnable (_anim_event.intParameter, (int)_anim_event.floatParameter, false);
	}

    public void OnNormalAttackColliderEnableNoneEffect(AnimationEvent _anim_event)
    {
        if (eventBase == null) return;
        eventBase.EventBaseColliderAtkEnable(_anim_event.intParameter, (int)_anim_event.floatParameter, true);
    }

    // サブ攻撃
    public void OnSubAttack(int _type = 0)
	{
		if (eventBase == null) return;
		eventBase.GetUnit().EventUnitSubAttack(_type);
	}
    // SE
    public virtual void OnPlaySE(string _sound_name)
    {
    }
    // 移動SE
    public virtual void OnPlaySEMove()
    {
    }
    

	// エフェクト生成
	public void OnPlayEffect(int effect_id)
	{
		if (eventBase == null) return;
        eventBase.EventBasePlayEffect(effect_id);
	}
	// エフェクト生成(移動可能タイプ)
	public void OnPlayEffectEx(AnimationEvent _anim_event)
	{
		if (eventBase == null) return;
        eventBase.EventBasePlayEffect( _anim_event.stringParameter, _anim_event.intParameter, (int)_anim_event.floatParameter);
	}
	// カメラ振動
	public void OnCameraShake(int _frame){
		if (eventBase == null) return;
		eventBase.EventBaseCameraShake(_frame);
	}
	// カメラ振動(指定可能)
	public void OnCameraShakeEx(AnimationEvent _anim_event)
	{
		if (eventBase == null) return;
        // An empty string defaults to BOTTOM. Any other string must be a SHAKE_DIRECTION member
        // name, because Enum.Parse throws on unknown names.
        eventBase.EventBaseCameraShakeEx(_anim_event.intParameter,
                                         _anim_event.floatParameter,
                                         _anim_event.stringParameter == string.Empty ? BattleCamera.SHAKE_DIRECTION.BOTTOM : (BattleCamera.SHAKE_DIRECTION)System.Enum.Parse(typeof(BattleCamera.SHAKE_DIRECTION), _anim_event.stringParameter));
	}
    
    // AnimationEventだと引数の制限が大きいので1引き数に絞る
	// アニメーションの終了(特殊効果用)
    public void OnAnimOver(int id)
    {
		// An event value of 1 reaches the unit as 0, and 3 as 2.
		UnitBase unit = eventBase.GetUnit();
		if (unit != null) {
            unit.OnAnimOver(id - 1);   //加算されているので戻す
		}
    }

    // AnimationEventだと引数の制限が大きいので1引き数に絞る
    // アニメーションの終了(特殊効果用)
    public void OnCallback(AnimationEvent _anim_event)
    {
		// Only the float is shifted down by one; the int is passed through as is.
		UnitBase unit = eventBase.GetUnit();
		if (unit != null) {
            unit.OnCallback(_anim_event.intParameter, (int)_anim_event.floatParameter - 1);   //加算されているので戻す
		}
    }

    public void SetLock(int l)
    {
		UnitBase unit = eventBase.GetUnit ();
		// 1 locks; any other value, including 0 or 2, unlocks.
		unit.SetLock (l == 1);
    }

    public void StopAnim()
    {
        Animator animator = GetComponent<Animator>();
        // Freezes the animator on the current frame. Nothing in this class restores its speed.
        animator.speed = 0.0f;
    }

    // リングの移動
    public void SetMove(AnimationEvent _anim_event)
    {
        // Tries UnitEnemyBase first and then Cannon, with identical arguments; any other unit type
        // ignores the event. An empty string means LINEAR easing, and any other string is parsed
        // by Enum.Parse as an EASING_TYPE name.
        UnitEnemyBase unit = eventBase.GetUnit() as UnitEnemyBase;
        if (unit != null)
        {
            unit.SetMove(_anim_event.intParameter,
                            _anim_event.floatParameter,
                            _anim_event.stringParameter == string.Empty ? Easing.EASING_TYPE.LINEAR : (Easing.EASING_TYPE)System.Enum.Parse(typeof(Easing.EASING_TYPE), _anim_event.stringParameter));
        }
        else
        {
            Cannon unit_cnnan = eventBase.GetUnit() as Cannon;
            if (unit_cnnan != null)
            {
                unit_cnnan.SetMove(_anim_event.intParameter,
                                _anim_event.floatParameter,
                                _anim_event.stringParameter == string.Empty ? Easing.EASING_TYPE.LINEAR : (Easing.EASING_TYPE)System.Enum.Parse(typeof(Easing.EASING_TYPE), _anim_event.stringParameter));
            }
        }
    }

    // モーション中の指定オブジェクトの表示Flgを解除(自分の子で探す)
    public void HideObject(AnimationEvent _anim_event)
    {
        // The string is a child path relative to this transform, and a missing child is ignored.
        // intParameter 0 activates the child and any other value hides it, so 1 hides.
        Transform child = transformex.transform.Find(_anim_event.stringParameter);
        if (child != null)
        {
            child.gameObject.SetActive((_anim_event.intParameter == 0));
        }
    }

    // カットシーン用の中央に寄せる処理
    public void OnCutSceneCenter(AnimationEvent _anim_event)
    {
        UnitBase unit = eventBase.GetUnit();
        // Existing centers are cleared first, so each event replaces the previous framing rather
        // than adding to it.
        unit.battleCamera.OnCutSceneCenterClear();

        if (_anim_event.stringParameter != string.Empty)
        {
            unit.battleCamera.OnCutSceneCenter(transformex.transform.Find(_anim_event.stringParameter));
        }

        // A nonzero int adds targets. An enemy frames its main target; any other unit is cast to
        // TelvaTixBase and frames the special-motion targets that the int selects.
        if (_anim_event.intParameter != 0)
        {
            if (unit is UnitEnemyBase)
            {
                UnitEnemyBase enemy_unit = unit as UnitEnemyBase;
                enemy_unit.battleCamera.OnCutSceneCenter(enemy_unit.GetMainTarget());
            }
            else
            {
                TelvaTixBase player_unit = unit as TelvaTixBase;
                List<UnitBase> unit_list = player_unit.specialMotionMgr.GetTargets(_anim_event.intParameter);
                player_unit.battleCamera.OnCutSceneCenter(unit_list);
            }
        }

        // -2 both picks targets above and turns SetIgnoreCutSceneCameraTarget on; any other value
        // turns it off.
        bool is_auto_camera = _anim_event.intParameter == -2;
        unit.battleCamera.SetIgnoreCutSceneCameraTarget(is_auto_camera);

        
        unit.battleCamera.OnCutSceneCenterStart(_anim_event.floatParameter);
    }

    public void OnCutSceneCenterOnTarget(AnimationEvent _anim_event)
    {
        // Follows the same sequence as OnCutSceneCenter, but always frames the player's
        // special-motion targets and never a named child.
        TelvaTixBase player = eventBase.GetUnit() as TelvaTixBase;
        player.battleCamera.OnCutSceneCenterClear();

        List<UnitBase> unit_list = player.specialMotionMgr.GetTargets(_anim_event.intParameter);
        player.battleCamera.OnCutSceneCenter(unit_list);

        bool is_auto_camera = _anim_event.intParameter == -2;
        player.battleCamera.SetIgnoreCutSceneCameraTarget(is_auto_camera);

        player.battleCamera.OnCutSceneCenterStart(_anim_event.floatParameter);
    }
    public void OnCutSceneOffset(AnimationEvent _anim_event)
    {
		// Reads the backing field rather than the property, so it needs an earlier handler to have
		// resolved eventBase already.
		UnitBase unit = m_event_base.GetUnit ();
		unit.battleCamera.OnCutSceneOffset (_anim_event.intParameter, _anim_event.floatParameter);
    }
    // カットシーンの開始
    // ※チャネルを引数に加えました(IntParameter)
	public void OnStartCutScene(int channel)
    {
		// Recorded first so that EndCutSceneForce and IsActiveCutin see it.
		m_cur_cutin_channel = channel;
		UnitBase unit = eventBase.GetUnit ();
		// ボスかどうかで処理を切り替える
		if (unit.isBoss) {
			unit.battleCamera.SetCutSceneController (m_cut_scene_controller, unit, false, channel);
            // pauseEnemySkill is cleared while this unit joins the ignore-stop list and then set
            // again, so it ends true for the cut scene. OnEndCutScene clears both.
            unit.battleManager.pauseEnemySkill = false;
            unit.unitManager.AddIgnoreStopUnit(unit);
            unit.battleManager.pauseEnemySkill = true;
            bool is_intro = unit.battleManager.isBossIntro;
			unit.battleUI.BeginDim(0, is_intro, 0f);

			// The depth list holds only this unit, and OnEndCutScene resets the same one-unit
			// list.
			List<UnitBase> units = new List<UnitBase>();
			units.Add(unit);
			unit.battleUI.SetCutSceneUnitsDepth(unit, units);
		} else {
			// Non-boss units hand over only the controller and channel, without the dim, pause or
			// depth changes.
			unit.battleCamera.SetCutSceneController (m_cut_scene_controller, channel);
		}
	}
    // カットシーンの終了
    // ※チャネルを引数に加えました(IntParameter)
	public void OnEndCutScene(int channel)
    {
		// With no active channel the call does nothing, so a second end, or an end without a
		// start, changes nothing.
		if (m_cur_cutin_channel == INVALID_CUTIN_CHANNEL) {
			return;
		}

		// Camera teardown runs only when the camera's override channel equals the argument, which
		// is the event's channel and not the recorded one.
		UnitBase unit = eventBase.GetUnit ();
        // 使ったチャネルのOverride状態を解除する
        if (unit.battleCamera.cutSceneOverrideChannel == channel)
        {
            unit.battleCamera.OnCutSceneStopEffect();
            unit.battleCamera.OnCutSceneStop();

            if (unit.battleCamera.cutSceneOverride)
            {
                unit.battleCamera.SetCutSceneController(null, channel);
            }
        }
        

		// Undoes the boss setup from OnStartCutScene and returns the camera to AUTO.
		if (unit.isBoss) {
            unit.unitManager.ClearIgnoreStopUnits();
            unit.battleManager.pauseEnemySkill = false;
			unit.battleCamera.StateChangeEeee (BattleCamera.eState.AUTO, null);
			unit.battleCamera.SetCutSceneController (null, null, false, 0);

			List<UnitBase> units = new List<UnitBase>();
			units.Add(unit);
			unit.battleUI.ResetCutSceneUnitDepth(units);
		}

		if (m_cut_scene_controller && m_cut_scene_controller.HasArtsMoveTargetUnit) {
			m_cut_scene_controller.SetArtsMoveTargets (null, null, 0f);	// ターゲットの移動を戻す
		}

		m_cur_cutin_channel = INVALID_CUTIN_CHANNEL;
	}

	public bool IsActiveCutin()
	{
		return m_cur_cutin_channel != INVALID_CUTIN_CHANNEL;
	}
	/// <summary>
	/// Uses the recorded channel, so callers can end the cut scene without knowing which channel
	/// started it.
	/// </summary>
	public void EndCutSceneForce()
	{
		if (m_cur_cutin_channel != INVALID_CUTIN_CHANNEL) {
			OnEndCutScene (m_cur_cutin_channel);
		}
	}

    // ボディのカラライズを暗くするか元に戻すか
    public void OnSetBodyColorize(int active)
    {
        if (m_cut_scene_controller)
        {
            // Only 1 passes true; any other value passes false.
            m_cut_scene_controller.SetBodyColorize(active == 1);
        }
    }
    // メインターゲットのみ対象
    public void OnArtsTargetsMoveStart(AnimationEvent _anim_event)
    {
        if (m_cut_scene_controller)
        {
            TelvaTixBase player = eventBase.GetUnit() as TelvaTixBase;
            int param = _anim_event.intParameter == 0 ? 100 : _anim_event.intParameter;	// 0だとターゲットモードを切るため(汎用性無し)
            List<UnitBase> targets = player.specialMotionMgr.GetTargets(param);
            // Targets are moved relative to the player, with the float passed through;
            // OnArtsTargetsMoveEnd and OnEndCutScene undo this with null targets.
            m_cut_scene_controller.SetArtsMoveTargets(targets, player, _anim_event.floatParameter);
        }
    }
    // ターゲットの移動を戻す
    public void OnArtsTargetsMoveEnd()
    {
        if (m_cut_scene_controller)
        {
            m_cut_scene_controller.SetArtsMoveTargets(null, null, 0f);
        }
    }
    // 効果線、揺れなどの停止
	public void OnStopCutSceneEffect()
	{
		UnitBase unit = eventBase.GetUnit ();
        unit.battleCamera.OnCutSceneStopEffect();
    }
    public void OnCutSceneFreeze(AnimationEvent _anim_event)
    {
        UnitBase unit = eventBase.GetUnit();
        // intParameter 1 passes true and any other value false; the float is passed through as is.
        unit.battleCamera.OnCutSceneFreeze(_anim_event.intParameter == 1, _anim_event.floatParameter);
    }
    // カットイン
    public void OnPlayCutIn()
    {
        UnitBase unit = eventBase.GetUnit();
        unit.battleUI.StartCutIn();
    }

    // スピード変更
    public void OnModifySpeed(float modifier)
    {
        UnitBase unit = eventBase.GetUnit();
        unit.SetSpeedModifier(modifier);
    }

    //　点滅
    public void OnColorize(AnimationEvent _anim_event)
    {
        UnitBase unit = eventBase.GetUnit();
        // Units that are not UnitScriptedBase ignore the event. Any non-empty string passes true.
        if (unit is UnitScriptedBase)
        {
            (unit as UnitScriptedBase).Colorize(_anim_event.floatParameter, _anim_event.intParameter, _anim_event.stringParameter != string.Empty);
        }
    }

    // 通知
    public void OnNotify(BattleManager.BATTLE_NOTIFICATION i)
    {
        UnitBase unit = eventBase.GetUnit();
        unit.battleManager.OnNotify(i);
    }

    // カットイン(ボス用)
    public void OnBossPlayCutIn()
    {
        UnitBase unit = eventBase.GetUnit();
        Animator anim = GetComponent<Animator>();
        // The animator is handed to the UI before it is frozen, so the clip halts on this event's
        // frame.
        unit.battleUI.StartBossCutIn(anim);
        anim.speed = 0.0f;
    }       
}
