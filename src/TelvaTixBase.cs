/*
 * Drives one player-side battle unit from setup to death: Init builds its visuals, voice, effects
 * and parameters from a BattlePlayerUnit, and CreateStateMachine registers one update/enter/exit
 * set per eState. Run ticks the unit's own timers each frame around base.Run, then updates the
 * cannon circle influence, the finisher scaling, the stun after a bounce and the squash after
 * being knocked. Hits arrive in two steps: Damaged decides whether the hit is guarded and stores
 * it, and PostDamage consumes the stored info to apply HP and down damage and pick the next state,
 * so PostDamage has to follow Damaged. While flying after a cannon shot, the unit bounces between
 * enemies and friendly units. m_shot_effect_timer and m_shot_effect_value, fed by the circle
 * influence, decide how strong each bounce is, where BoundReflectCalc aims the next one, and how
 * visible the ShotFlyEffect is.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameClass;

/**
 *  プレイヤーキャラの基底クラス
 */
public class TelvaTixBase : UnitBase, IEventBase, IEventPlayer {

    /// <summary>
    /// Pending special-motion flag. While it is set, IsStateNoDamage reports the unit as
    /// undamageable. StmHeroEnterSMExec clears it once the special motion actually starts inside a
    /// battle.
    /// </summary>
    public bool IsReserveSM {
        get { return m_is_reserve_sm; }
        set { m_is_reserve_sm = value; }
    }

    //-- 定数 -------------------------------------------------------------------
    private const float SHOT_MOVE_X_DELAY_ON_STOP = 0.0f;  // shot中に画面揺れで揺れる甘さ
    /// <summary>
    /// Used as the length of the squash in Run, as the duration handed to the Bounce component in
    /// Damaged, as the flinch length PostDamage passes to ForceFlinch, and as the value of
    /// SHOT_SPEED_LOWDEGREE.
    /// </summary>
    protected const float BOUND_REACTION_TIME = 0.2f;  // バウンド反動時間
    /// <summary>
    /// Combined with GetVoiceObjName's four-digit padding. For example, id 7 becomes "Battle/0007".
    /// </summary>
    private const string m_voice_name_format = "Battle/{0}";  // ボイス名フォーマット
    /// <summary>
    /// SetFinisher loads this into m_finish_time. RunScale counts it down to zero, and
    /// CheckFinishTime turns true once it gets there.
    /// </summary>
    private const float FINISH_SLOW_TIME = 3.0f;  // フィニッシュ演出
    /// <summary>
    /// After MoveProc turns the unit, m_turn_wait is set to this value and Run lowers it by the
    /// frame time. No new turn is allowed until it reaches 0, which stops the unit flipping back
    /// and forth around a target every frame.
    /// </summary>
    private const float TURN_WAIT = 0.5f;  // 向き変えレート制限
    /// <summary>
    /// Used as head_top for DEFENDER jobs in CheckDefensiveMode. A boss whose center collider
    /// bottom, in local units, lies above 200 does not count as reachable.
    /// </summary>
    private const int DEFENDER_MAX_HEIGHT = 200;

    /// <summary>
    /// Base length of the powered state. It always goes through AbilityProc_CannonInfluence before
    /// use, and only drains while the unit is outside the circle.
    /// </summary>
    private const float CIRCLE_INFLUENCE_COOLDOWN_SEC = 8.0f;  // 環境効果の持続時間
    /// <summary>
    /// Seconds a unit must stay inside the circle before CircleChargeFinish runs.
    /// UpdateCircleInfluence and EndCircleInfluence reload m_influence_charge with this value.
    /// </summary>
    private const float CIRCLE_INFLUENCE_CHARGE_SEC = 5.0f;    // 環境効果のチャージ時間
    /// <summary>
    /// Passed to SearchAttackTargetByRange when any target anywhere on the field should count, for
    /// example in the idle state or when looking behind in MOVE_WAIT.
    /// </summary>
    private const float SEARCH_RANGE_INFINITY = 999999.0f;     // 無制限の索敵範囲

    /// <summary>
    /// SetUnitInitialParam multiplies MOVE_SPEED_COEF by (1.4 + 0.2). A launch power vector is
    /// therefore scaled by 1.6 times MOVE_SPEED_COEF to get the initial flight velocity.
    /// </summary>
    private static readonly float SHOT_SPEED_DEFAULT = 1.4f;
    /// <summary>
    /// Reuses BOUND_REACTION_TIME, so this adds 0.2 to the launch speed factor.
    /// </summary>
    private static readonly float SHOT_SPEED_LOWDEGREE = TelvaTixBase.BOUND_REACTION_TIME;

    /// <summary>
    /// After a damage or down voice, further DAMAGE voices are held back for 1 s. Run counts
    /// m_damaged_voice_wait_time down, and CanPlayDamagedVoice allows a voice again below 0.001.
    /// </summary>
    private static readonly float DAMAGED_VOICE_WAIT_TIME = 1.0f;

    /// <summary>
    /// Passed as play_rate to PlayVoice. A voice is skipped when play_rate is smaller than a random
    /// value in [0,1], so attack, damage and down voices are heard about half the time.
    /// </summary>
    protected static readonly float BATTLE_VOICE_PLAY_PROBABILITY = 0.5f;

    // 空中エフェクトの再生時間
    protected static readonly float AERIAL_EFF_TIME_LV3 = 6.0f;
    /// <summary>
    /// Thresholds for CreateAerialJumpEffect. A remaining shot effect timer above 6 picks level 3,
    /// above 3 picks level 2, and anything else picks level 1. For example, a timer of 4.2 gives
    /// Lv2.
    /// </summary>
    protected static readonly float AERIAL_EFF_TIME_LV2 = 3.0f;

    /// <summary>
    /// Applied in StmHeroUpdateIdle when a movement-stopping alteration keeps flight physics
    /// running and the unit reaches the ground. x speed is multiplied by 0 and y by -0.1, so a fall
    /// at -50 turns into a small +5 rebound.
    /// </summary>
    private static readonly Vector2 SHOT_MOVE_DELAY_ON_STOP_BOUND = new Vector2(SHOT_MOVE_X_DELAY_ON_STOP, -0.1f);  // shot中に画面揺れで揺れる甘さ

    // 各状態に対して再生するアニメーション定義
    private static readonly Dictionary<eState, string> m_animation_map = new Dictionary<eState, string>
    {
        { eState.IDLE           , ANIM_NAME_BTL_IDLE    },
        { eState.MOVE_WAIT      , ANIM_NAME_BTL_IDLE    },
        { eState.MOVE_EXEC      , ANIM_NAME_BTL_MOVE    },
        { eState.ATTACK_EXEC    , ANIM_NAME_BTL_ATK_NORMAL    },
        { eState.ATTACK_WAIT    , ANIM_NAME_BTL_IDLE    },
        { eState.DEAD_BGN       , ANIM_NAME_BTL_DEAD    },
        { eState.DEAD_END       , ANIM_NAME_BTL_DEAD    },
        { eState.SM_EXEC        , ANIM_NAME_BTL_ATK_SPM    },
        { eState.SHOT_NORMAL    , ANIM_NAME_BTL_FLY    },
        { eState.PLY_STANDBY    , ANIM_NAME_BTL_IDLE    },
        { eState.PLY_DELIGHT    , ANIM_NAME_BTL_WIN    },
        { eState.FUCKIN_BOUNDS  , ANIM_NAME_BTL_FLY    },
        { eState.PLAYER_DOWN_START    , ANIM_NAME_BTL_DAMAGE    },
        { eState.PLAYER_DOWN_IDLE     , ANIM_NAME_DOWN_IDLE     },
        { eState.PLAYER_DOWN_REVERSE  , ANIM_NAME_DOWN_REVERSE  },
        { eState.PLAYER_DOWN_DAMAGE   , ANIM_NAME_DOWN_DAMAGE   },
        { eState.GUARD_BGN    , ANIM_NAME_BTL_GUARD   },
        { eState.FLINCH_BGN   , ANIM_NAME_BTL_DAMAGE  },
        { eState.FLINCH_EXE   , ANIM_NAME_BTL_DAMAGE  },
        { eState.JUMP         , ANIM_NAME_BTL_JUMP    },
        { eState.READY        , ANIM_NAME_BTL_IDLE    },
        { eState.TALKING      , ANIM_NAME_BTL_WIN     },
    };

    // 各状態に対して設定する表情
    private static readonly Dictionary<eState, eFace> m_expression_map = new Dictionary<eState, eFace>
    {
        { eState.IDLE           , eFace.NORMAL    },
        { eState.MOVE_WAIT      , eFace.NORMAL    },
        { eState.MOVE_EXEC      , eFace.NORMAL    },
        { eState.PLY_DELIGHT           , eFace.JOY    },
        { eState.DEAD_BGN     , eFace.SAD   },
        { eState.DEAD_END     , eFace.SAD   },
        { eState.PLAYER_DOWN_START    , eFace.SAD          },
        { eState.PLAYER_DOWN_IDLE     , eFace.SAD        },
        { eState.PLAYER_DOWN_REVERSE  , eFace.SAD    },
        { eState.PLAYER_DOWN_DAMAGE   , eFace.SAD      },
        { eState.FLINCH_BGN   , eFace.SAD  },
        { eState.FLINCH_EXE   , eFace.SAD  },
        { eState.TALKING      , eFace.NORMAL   },
    };

    /// <summary>
    /// バウンド先探索用のソート（ボスを先頭、コアユニットを末尾へ）
    /// </summary>
    private static System.Comparison<UnitBase> s_boss_first_prior_normal, s_core_last_prior_normal;
    /// <summary>
    /// Comparers built on first use in SearchBoundTarget and cached in these statics for later
    /// calls. The boss-first ones return -1 whenever the left item is a boss. The core-last ones
    /// return 1 whenever the left item is a core unit. Each search-type branch keeps its own pair.
    /// </summary>
    private static System.Comparison<UnitBase> s_boss_first_prior_enemy, s_core_last_prior_enemy;
    private static System.Comparison<UnitBase> s_boss_first_normal, s_core_last_normal;
    private static System.Comparison<UnitBase> s_boss_first_enemy, s_core_last_enemy;

    /// <summary>
    /// DownDmgSet
    /// </summary>
    public static Dictionary<int, int> DOWN_DMG_TABLE = new Dictionary<int, int>
    {
        {2, 1},
        {15, 7},
        {40, 60},
        {100, 100},

    };

    //-- フィールド -------------------------------------------------------------
    // 表情名
    private static readonly Dictionary<eFace, string> m_face_map = new Dictionary<eFace, string> {
        { eFace.NORMAL , "Face"       },
        { eFace.BRAVE  , "FaceBrave"  },
        { eFace.JOY    , "FaceJoy"    },
        { eFace.SAD    , "FaceSad"    },
    };

    //-- プロパティ ----
    private string m_boss_weak_point_type;   // bossタイプの弱点
    /// <summary>
    /// OKUtility.INVALID_VALUE means no weak point. SearchAttackBoundEnemyTarget fills this from
    /// the trailing number of a "WeakPoint" collider name. JumpAttackDamaged turns it into
    /// is_weakpoint and then resets it.
    /// </summary>
    private int m_boss_weak_point_no = OKUtility.INVALID_VALUE;   // bossタイプの弱点番号

    /// <summary>
    /// Created only by AddShotEffect, and only when null. Destroyed and nulled by RemoveShotEffect.
    /// StopAnimation and ResumeAnimation set its playback speed to 0 and 1.
    /// </summary>
    protected ShotFlyEffect m_shot_fly_effect;

    //-- プロパティ ----
    protected StateMachine<eState> stateMachine    { get { return (StateMachine<eState>)stateUnit; } }
    
    /// <summary>
    /// Assigned in InitParam. Init, the attack methods, the voice setup and the shared-option code
    /// all read it afterwards.
    /// </summary>
    public BattlePlayerUnit m_player_data = null;   // プレイヤーのデータ
    /// <summary>
    /// GUARD_BGN resets it. GUARD_EXE adds the frame time until it passes
    /// OKUtility.GUARD_ANIMATION_SEC, then returns to ATTACK_WAIT.
    /// </summary>
    private float m_guard_time = 0.0f;
    /// <summary>
    /// Added and initialised at the end of Init with the weapon id and the unit's voice path.
    /// PlayVoice and the ATTACK voice list read it.
    /// </summary>
    protected VoiceSoundController m_voice_sound_controller;

    /// <summary>
    /// Init takes AnimationOverride.motionPath when the unit has that component, otherwise the
    /// weapon prefab bundle path. Shell file names for thrown and fired attacks start with this
    /// path, and GetABPath returns it.
    /// </summary>
    private string m_shell_path = string.Empty;  // 弾のアセットバンドルパス

    // 表情オブジェクト
    protected Dictionary<string, Transform> m_faces = new Dictionary<string, Transform>();

    // ボイスのパス
    public string m_voice_path = "Sounds/VOICE/Unit/{0}";

    protected List<GL3Sphere> m_before_colliders = new List<GL3Sphere>();

    // ぶっとび用武器スプライトのキャッシュ
    private Dictionary<string, Sprite> m_resources_sprites_table = new Dictionary<string, Sprite>();

    /// <summary>
    /// Remaining flinch time. ForceFlinch loads it, and StmHeroUpdateFlinchExe moves the unit back
    /// while it stays above zero.
    /// </summary>
    protected float m_frinch_time;  // 怯みの時間
    protected bool m_flinch_inverse;  // 怯みが逆方向

    /// <summary>
    /// Countdown behind CanPlayDamagedVoice. PostDamage loads it with DAMAGED_VOICE_WAIT_TIME
    /// whenever it plays a damage or down voice.
    /// </summary>
    private float m_damaged_voice_wait_time;

    /// <summary>
    /// Counts as flying in every state IsStateShot lists, including the JUMP hop after landing.
    /// </summary>
    public override bool isFlying                       { get { return IsStateShot(); } }
    /// <summary>
    /// StartBoundReaction loads this with BOUND_REACTION_TIME. Run counts it down and squashes the
    /// transform's y scale while it is above zero.
    /// </summary>
    protected float  m_bound_reaction_time = 0.0f;  // ノックバックまでの遅延
    
    /// <summary>
    /// Captured in Init from the transform's scale after the prefab is instantiated. The finisher
    /// target scales are built from it.
    /// </summary>
    protected Vector3 m_default_scale = Vector3.one;                  // 通常時のScale
    /// <summary>
    /// Run writes this back to transformex.localScale once the squash ends, so it is the resting
    /// scale of the whole unit.
    /// </summary>
    private Vector3 m_current_scale = Vector3.one;           
    /// <summary>
    /// Target for RunScale. Growth stops once unitImage's x scale reaches this x, and shrinking
    /// stops once it drops to it.
    /// </summary>
    private Vector3 m_target_scale = Vector3.one;          // フィニッシャーの際の拡大率

    /// <summary>
    /// Returned by IsLeader.
    /// </summary>
    private bool m_is_leader = false;                      // 隊長化の判定
    /// <summary>
    /// Set in Init when the player data is a BattleHelperUnit, which also attaches the friend
    /// marker prefab.
    /// </summary>
    private bool m_is_friend;                              // フレンド化の判定

    /// <summary>
    /// Effect shown while the unit is inside the cannon circle and charging. It is instantiated
    /// under UnitImage in Init and starts hidden.
    /// </summary>
    private GameObject m_circle_influence_charge;      // パワーショット準備エフェクト
    /// <summary>
    /// Effect shown while m_circle_influenced is true. CircleChargeFinish, SetUnitInitialParam and
    /// UpdateCircleInfluence turn it on, and EndCircleInfluence turns it off.
    /// </summary>
    private GameObject m_circle_influence;             // パワーショットエフェクト

    // 環境効果値
    private float m_influence_charge = 0;
    /// <summary>
    /// Remaining powered time once charged. While the unit is inside the circle it is refreshed to
    /// the full value every frame, and it only drains outside, where reaching 0 calls
    /// EndCircleInfluence.
    /// </summary>
    private float m_influence_cooldown = 0;
    /// <summary>
    /// Flight power left for the current shot. SetUnitInitialParam and friend bounces set it to the
    /// cooldown, UpdateCircleInfluence drains it, and landing sets it to 0. BoundReflectCalc and
    /// CreateAerialJumpEffect choose their behaviour by its size.
    /// </summary>
    private float m_shot_effect_timer = 0;
    /// <summary>
    /// m_shot_effect_timer divided by the full cooldown, usually clamped to 0..1. It sets the
    /// ShotFlyEffect alpha and scale, and a value near 0 marks a bounce with no power left.
    /// </summary>
    private float m_shot_effect_value;     // パワーショットの度合い（0〜1）

    // 通常攻撃のコントローラー
    protected TelvaTixAttackController m_atk_controller = null;


    /// <summary>
    /// The "Center" child of the event receiver, found in Init and again in SetFinisher.
    /// GetChasePosition returns its world position for the camera.
    /// </summary>
    private Transform m_camera_chase_target = null;     // フィニッシャー演出のカメラ追跡目標

    /// <summary>
    /// Set by SetFinisher and ShrinkFinisher.
    /// </summary>
    public bool m_is_finisher = false;            // フィニッシャー状態の判定
    /// <summary>
    /// Recomputed by CheckDefensiveMode on ticks in the move states. While it is true, the unit
    /// holds near the spot computed by FarFromBestPoint instead of advancing.
    /// </summary>
    public bool m_defensive_mode = false;   // 防衛モード

    /// フィニッシャー演出用タイマー
    private float m_finish_time;

    /// マテリアル
    private Material m_material;

    /// 表情自動変更の抑止
    private bool m_ignore_face_auto_change;

    /// 攻撃カウント
    private int m_attack_count = 0;

    /// 勝利ポーズのタイマー
    private float m_delight_wait_time = 0;

    /// SMのリザーブ
    private bool m_is_reserve_sm = false;

    /// 射程内判定の格納
    private bool m_prev_in_ship_circle;

    // 一時的に保存するダメージ情報（ガード判定のの為）
    protected DamageInfo m_damage_info;                        // ダメージ情報
    /// <summary>
    /// Cleared at the start of every Run. It is set by the guard paths in Damaged and by the
    /// MULTI_GUARD check in PostDamage. Other units read it through isGuarding when they test
    /// whether they stand behind a guarding shield.
    /// </summary>
    private bool m_is_guarding = false;                      // ガード中の判定

    // ジャンプアタック関連
    UnitBase m_jump_target = null;
    /// <summary>
    /// Enemy hit point and hit record saved at each enemy bounce. OnJumpAttack passes them to
    /// JumpAttackDamaged.
    /// </summary>
    Vector3 m_jump_hit_position;
    CollisionHitManager.HitTarget m_jump_hit_target;

    // ダウン演出補正用判定
    protected bool m_down_boost = false;

    /// <summary>
    /// Turn throttle: MoveProc sets it to TURN_WAIT and Run counts it down to 0.
    /// </summary>
    private float m_turn_wait = 0.0f;
    /// <summary>
    /// Holding position computed by FarFromBestPoint. MoveProc(float) walks toward it in defensive
    /// mode.
    /// </summary>
    private float m_best_position = 0.0f;
    /// <summary>
    /// Run calls RunScale(!bounds_scale), so false grows unitImage toward m_target_scale and true
    /// shrinks it.
    /// </summary>
    private bool bounds_scale;   // ぶっとびスケールフラグ
    /// <summary>
    /// Set by BoundReflectCalc when the chosen bounce direction differs from the current facing.
    /// StmHeroUpdateFuckinBounds flips the facing on the first descending frame and clears it.
    /// </summary>
    private bool change_direction = false;  // 方向転換フラグ


    /// <summary>
    /// Allows bounce attacks during FUCKIN_BOUNDS. It is enabled only when a shot starts powered,
    /// and cleared on landing or after a bounce with no power left.
    /// </summary>
    private bool m_can_shot_last_attack;  // パワーショットの攻撃判定の有効フラグ
    /// <summary>
    /// Counted down in Run only outside hitstop and outside FUCKIN_STEP. While above 0 it blocks
    /// bounce attacks in StmHeroUpdateFuckinBounds, and the friend-step state waits for it to run
    /// out.
    /// </summary>
    private float m_bound_stun_timer = 0;  // パワーショットの衝突硬直時間
    /// <summary>
    /// Trail effect made by CreateBoundChargeEffect. StmHeroUpdateFuckinFriendStep moves it and
    /// then drops the reference.
    /// </summary>
    private Transform m_bound_charge_effect;  // パワーショット衝突硬直エフェクト
    /// <summary>
    /// World position the trail started from. The friend-step update eases the trail between the
    /// unit and this point.
    /// </summary>
    private Vector3 m_influe_move_eff_from = Vector3.zero;
    /// <summary>
    /// Bounce landing point in the unit's local space. SearchBoundTarget sets it from the chosen
    /// collider, and BoundReflectCalc overwrites its x when no target is found.
    /// </summary>
    private Vector3 m_bound_target_pos = Vector3.zero;
    /// <summary>
    /// Collider of the last bounce. Every target search skips it so that two consecutive bounces
    /// never use the same collider. SetUnitInitialParam clears it at launch.
    /// </summary>
    private Collider2D m_bound_latest_collider;  // パワーショットで最後にあたったコライダー
    /// <summary>
    /// Set by PostDamage when a CANCEL_AERIAL hit lands during flight. It blocks further bounce
    /// attacks and forced downs until StmHeroUpdateFuckinBounds clears it on landing.
    /// </summary>
    private bool m_shot_canceled;  // 撃墜キャンセル持ち攻撃に当たった


    /// @brief ガード中か
    public bool isGuarding {
        get {
            return m_is_guarding;
        }
    }

    /// <summary>
    /// Other flying units may bounce off this unit only while its circle influence is active.
    /// SearchBoundTarget and both flight updates check this.
    /// </summary>
    public override bool IsBoundable { 
        get { return m_circle_influenced; }
    }

    /// <summary>
    /// True once the wait drops below 0.001. The small margin covers a countdown that stops just
    /// above zero.
    /// </summary>
    private bool CanPlayDamagedVoice { 
        get { return m_damaged_voice_wait_time < 0.001f; }
    }

    /// @brief 属性吸収率
    /// @return 属性吸収率
    public float atkElementRate {
        get {
            // Sums the unit's base element rate and the alteration bonus, then clamps the result
            // into 0..1. For example, 0.7 + 0.5 gives 1.0, and 0.2 - 0.4 gives 0.
            return Mathf.Clamp(m_player_data.atk_element_rate + m_alteration_controller.elementRatio, 0, 1);
        }
    }

    /// @brief ボイス
    /// @return VoiceSoundController
    public VoiceSoundController voiceSoundController {
        get {
            return m_voice_sound_controller;
        }
    }

    /// @brief エネルギー変換技持ち判定
    /// @return trueで持ち
    public override bool HasEnergyConvertArts {
        get {
            // Without special motion info, or when neither alteration id is positive, there is
            // nothing to test. Otherwise the main id is tested first and the sub id second, and
            // either one classed as energy convert or energy drop is enough.
            if (m_player_data.special_motion_info == null || (m_player_data.special_motion_info.main_alteration_id <= 0 && m_player_data.special_motion_info.sub_alteration_id <= 0)) {
                return false;
            }

            // ステータス変化のID変換
            bool main_effect = StaticTextLoader.AlterationSettings.IsEnergyConvertOrEnergyDrop(m_player_data.special_motion_info.main_alteration_id);
            if (main_effect) {
                return true;
            }
            bool sub_effect = StaticTextLoader.AlterationSettings.IsEnergyConvertOrEnergyDrop(m_player_data.special_motion_info.sub_alteration_id);
            if (sub_effect) {
                return true;
            }

            return false;
        }
    }

    //---------------------------------------------------------------------------
    /*! @fn public string GetVoiceObjName 
    * @brief 再生するボイス名取得
    */
    public String GetVoiceObjName(int id){
        // Pads the id to four digits inside m_voice_name_format. CacheVoice uses this to build
        // each clip name it preloads.
        return string.Format( m_voice_name_format,id.ToString("D4") );
    }

    //---------------------------------------------------------------------------
    /*! @fn protected override string GetAnimationNameByStateCur
	 * @brief 現在の状態に対応したアニメーション名取得
	 */
    protected override string GetAnimationNameByStateCur() {
        // ATTACK_EXEC asks the attack controller and SM_EXEC asks the special motion manager,
        // because those animations change within the state. PLY_DELIGHT returns null while the
        // delight wait runs. UpdateAnimation skips a null name, so the previous animation keeps
        // playing until the wait ends.
        string animation_name = null;
        if ( stateMachine.stateCur == eState.ATTACK_EXEC ) { 
            animation_name = m_atk_controller.GetAnimationNameByStateCur();
        } else if (stateMachine.stateCur == eState.SM_EXEC) {
            animation_name = specialMotionMgr.GetAnimationNameByStateCur();
        } else if (stateMachine.stateCur == eState.PLY_DELIGHT) {
            if (m_delight_wait_time <= 0) {
                m_animation_map.TryGetValue( stateMachine.stateCur, out animation_name );
            }
        } else {
            m_animation_map.TryGetValue( stateMachine.stateCur, out animation_name );
        }
        return animation_name;
    }

    //---------------------------------------------------------------------------
    /*! @fn public eFace GetExpressionNameByStateCur
	 * @brief 現在の状態に対応した表情取得
	 */
    protected eFace GetExpressionNameByStateCur() {
        // An alteration face other than NORMAL always wins. Otherwise the state map decides, and
        // any state missing from it gets BRAVE: ATTACK_EXEC shows BRAVE, DEAD_BGN shows SAD.
        eFace ret_face = alterationController.faceId;
        if (ret_face != eFace.NORMAL) {
            return ret_face;
        }

        ret_face = eFace.BRAVE;
        if ( m_expression_map.ContainsKey(stateMachine.stateCur) == true ) {
            ret_face = m_expression_map[stateMachine.stateCur];
        }
        return ret_face;
    }
	
	//---------------------------------------------------------------------------
    /*! @fn public override void Init
    * @brief プレイヤーの初期化
    */
    public override void Init(bool _is_enemy, BattlePlayerUnit _player_data ) {

        // The steps run in this order because later steps depend on earlier ones. The prefab must
        // exist before its scale is read. InitParam sets m_player_data, which the HP bar, the
        // special motion, the shell path, the voice controller and the weapon sprites all use
        // afterwards.
        InitInstantiate( _player_data.weaponPrefabPath, "UnitImage"
					, 1.0f );
	
        // Copies the scale right after instantiation, so both the resting scale and the finisher
        // base match the prefab as placed.
        m_current_scale = m_default_scale = new Vector3( transformex.localScale.x
                , transformex.localScale.y, transformex.localScale.z);

        // 陣形計算
        battleManager.soulSkillManager.SetSoulSkillParam(this, _player_data);

        // パラメータ初期化
        InitParam( _player_data );
        // Same lookup SetFinisher repeats; gives the camera a chase point from the start.
        m_camera_chase_target = eventReceiver.transformex.transform.Find( "Center" ) ;
		
		// SE初期化
        m_sound_controller = m_unit_prefab.GetComponent<BattleSoundController>();
        // Reuses a sound controller already on the prefab and adds one only when none exists, so a
        // unit never carries two.
        if( m_sound_controller == null ) {
            m_sound_controller = m_unit_prefab.AddComponent<BattleSoundController>();
        }

        // ユニット共通初期化
        InitCommon( _is_enemy );

        // プレイキャラならではの初期化
        InitFace();

        // HPバーの生成
        {
            // The HP bar is parented under UnitImage, so it follows the unit image's position and
            // scale. It is set to NORMAL display with an offset of -10.
            GameObject obj_hpbar = GL3UIUtility.LoadPrefab( OKUtility.PATH_HP_BAR_M_PREFAB
                    , transformex.transform.FindChild("UnitImage"));
            m_hpbar_object = obj_hpbar.GetComponent<HpBar>();
            m_hpbar_object.Init( this,HpBar.eDispMode.NORMAL,-10 );
        }

        // SMの設定
        if( _player_data.special_motion_info != null ) {
            // Forces the special motion to motion number 1 before the manager reads the info.
            _player_data.special_motion_info.atk_motion_number = 1;
            specialMotionMgr.Init( this,_player_data.special_motion_info );
        }

        if( _player_data is BattleHelperUnit ) {
            m_is_friend = true;
        }
        // The friend marker prefab goes under UnitImage like the other attached visuals.
        if( m_is_friend ) {
            GameObject obj_friend_mark = GL3UIUtility.LoadPrefab( OKUtility.PATH_FRIEND_MARK
                            , transformex.transform.FindChild("UnitImage") );
            obj_friend_mark.AddComponent<FriendMarker>();
        }

        // 小人強化
        m_circle_influence_charge = preloader.Instantiate( OKUtility.PATH_CANNON_INFLUENCE_CHARGE );
        // The local position is saved before reparenting and restored after. Changing the parent
        // keeps the world position, so without this the prefab's authored offset would be lost
        // relative to UnitImage.
        Vector3 position = m_circle_influence_charge.transform.localPosition;
        m_circle_influence_charge.transform.parent = transformex.transform.FindChild( "UnitImage" );
        m_circle_influence_charge.transform.localPosition = position;
        m_circle_influence_charge.transform.localScale = Vector3.one;
        m_circle_influence_charge.SetActive( false );

        // Same placement pattern for the powered-state effect. Both effects start hidden, and
        // UpdateCircleInfluence decides when they show.
        m_circle_influence = preloader.Instantiate( OKUtility.PATH_CANNON_INFLUENCE );
        position = m_circle_influence.transform.localPosition;
        m_circle_influence.transform.parent = transformex.transform.FindChild( "UnitImage" );
        m_circle_influence.transform.localPosition = position;
        m_circle_influence.transform.localScale = Vector3.one;
        m_circle_influence.SetActive( false );

        // Interval for the base tick. The move states re-check defensive mode and search behind
        // the unit only on frames where tick is set.
        SetTickInterval(1.5f);

        // Every unit begins in PLY_STANDBY facing right. StmHeroEnterStandby moves it off screen
        // until it is launched.
        StateReset();

		// ボイス関連
		m_voice_path = string.Format( m_voice_path, _player_data.unit_id.ToString("D4") );

        // ボイス読み込み処理
        CacheVoice();

        // 弾のパス取得
        AnimationOverride ao_chara = GetComponentInChildren<AnimationOverride>();
        // The shell path starts with an AnimationOverride motion path when the character has one,
        // otherwise with the weapon bundle path.
        if (ao_chara == null) {
            m_shell_path = m_player_data.weaponPrefabABPath; // 武器取得
        } else {
            m_shell_path = ao_chara.motionPath;
        }

        // Keeps the shared material of the first child sprite renderer that has a sprite, for
        // GetMaterial. If none has a sprite, m_material stays null.
        SpriteRenderer[] resource_bodys = unitImage.GetComponentsInChildren<SpriteRenderer>();
        for(int i = 0; i < resource_bodys.Length; i++) {
            if(resource_bodys[i].sprite != null) {
                m_material = resource_bodys[i].sharedMaterial;
                break;
            }
        }

        // The fire point is the Equipment_Cannon node, or its first child when it has any. Each
        // ranged attack falls back to unitImage with a warning when no such node is found.
        m_firepot = eventReceiver.transformex.transform.FindChild("Equipment_Cannon");
        if (m_firepot != null && m_firepot.childCount > 0) {
            m_firepot = m_firepot.GetChild(0);
        }

        m_voice_sound_controller = gameObject.AddComponent<VoiceSoundController>();

        // The check covers a failed AddComponent before the controller is initialised.
        if (m_voice_sound_controller) {
            m_voice_sound_controller.Init(m_player_data.weapon_id ,m_voice_path);
        }

        // Fills the sprite cache GetWeaponSprite reads.
        LoadWeaponSprites();
    }

    /// @brief 初期化パラメータ設定
    protected virtual void InitParam(BattlePlayerUnit _player_data) {

        if( _player_data == null ) {
            Debug.LogWarning("unitData is Null");
        }

        m_player_data = _player_data;

        //-- 初期化 --//
        m_uid = _player_data.user_weapon_id;
        m_unit_id = _player_data.unit_id;
        // Server values are scaled by 1000. For example, attack 2500 becomes 2.5, and hp 120000
        // becomes 120.
        m_attack_power = (float)(((float)_player_data.attack) / 1000.0);            // 攻撃力
        m_defence_power = (float)(((float)_player_data.defence) / 1000.0);            // 防御力
        m_body_size = (eBodySize)(_player_data.body_size);
        m_speed = _player_data.move_speed;                          // 速度
        m_attack_range = _player_data.attack_range;   // 攻撃範囲
        m_body_weight = _player_data.body_weight;                   // 体重
        m_guard_rate = _player_data.guard_rate;                   // ガード率
        m_weapon = (eWeapon)_player_data.weapon_type;
        m_job_type = _player_data.job_type; // 職種
        m_step_type = _player_data.step_type; // StepType
        m_atk_motion_number = _player_data.atk_motion_number;             // 攻撃モーション番号
        m_element_type = _player_data.atk_element_type;        // 属性
        m_search_target_type = _player_data.search_target_type ;    // 範囲種別
        m_enable_atk_height = _player_data.enable_atk_height;     // 有効攻撃高さ
        m_anima_cost = _player_data.anima_cost;                   // aima cost
        m_hpmax = (float)(_player_data.hp / 1000f);     // optionの反映

        // With a maximum of 100 and a recovery of 1 per second in Run, a fully broken down gauge
        // refills in 100 s unless the unit stands up first, which refills it at once in
        // StmUpdateDownPost.
        m_downhp_max = 100.0f;                              // 怯み値の最大値（設定できるようにする）
        m_downhp_recovery  = 1.0f;                          // 怯み値の回復量

        m_bount_count_cur = 0;
        m_ability_id = _player_data.ability_id;       // 称号

        // ユニットのコンビネーションスキルID
        m_kizuna_id = _player_data.kizuna_id;
        m_attack_power_up = (float)(_player_data.attack_up / 1000.0);
        m_defence_power_up = (float)(_player_data.defence_up / 1000.0);
        m_hp_max_power_up = (float)(_player_data.hp_up / 1000.0);

        if ( _player_data.atk_normal_collisions != null ) {
            m_atk_normal_collisions = new List<UnitAttackCollision>(_player_data.atk_normal_collisions);
            for (int i = 0; i < m_atk_normal_collisions.Count; ++i) {
                // Entries with no element inherit the unit's element. Only real elements above
                // NONE get the unit's element rate.
                if (m_atk_normal_collisions[i].atk_element <= eUnitElementType.EMPTY) {
                    m_atk_normal_collisions[i].atk_element = _player_data.atk_element_type;
                }
                if (m_atk_normal_collisions[i].atk_element <= eUnitElementType.NONE) {
                    continue;
                }

                m_atk_normal_collisions[i].atk_element_rate = _player_data.atk_element_rate;
            }
        }

        if (_player_data.atk_bound_collisions != null) {
            // Bound collisions follow the same element rules as the normal collisions above.
            // JumpAttackDamaged picks one of them by bounce count.
            m_atk_bound_collisions = new List<UnitAttackCollision>(_player_data.atk_bound_collisions);
            for (int i = 0; i < m_atk_bound_collisions.Count; ++i) {
                if (m_atk_bound_collisions[i].atk_element <= eUnitElementType.EMPTY) {
                    m_atk_bound_collisions[i].atk_element = _player_data.atk_element_type;
                }
                if (m_atk_bound_collisions[i].atk_element <= eUnitElementType.NONE) {
                    continue;
                }

                m_atk_bound_collisions[i].atk_element_rate = _player_data.atk_element_rate;
            }
        }
        // Every player unit starts with a resist of 0.5 in each of the five listed elements.
        m_element_regist_table[(int)eUnitElementType.FIRE] = 0.5f;
        m_element_regist_table[(int)eUnitElementType.WATER] = 0.5f;
        m_element_regist_table[(int)eUnitElementType.WOOD] = 0.5f;
        m_element_regist_table[(int)eUnitElementType.DARK] = 0.5f;
        m_element_regist_table[(int)eUnitElementType.LIGHT] = 0.5f;

        m_icon_ab_path = _player_data.weaponIconABPath;
        m_icon_ab_name = _player_data.weaponIconABName;

        // The combination skill is always at index 0, with its level applied right away. Each
        // option below is appended after it.
        m_ability_skills.Add(ServerCache.GetAbilitySkill( kizunaId ));
        m_ability_skills[0].Init( _player_data.kizuna_level );

        if (_player_data.options != null) {
            for (int i = 0; i < _player_data.options.Length; i++) {
                OptionData data = _player_data.options[i];
                // Each option is resolved from the server cache, then turned into a
                // SkillAbilityInfo. With USE_PARAM, the threshold comes from the option's param1,
                // otherwise from the effect's fixed comparison value. param2 and param3 become the
                // max and min, scaled by 1000.
                data.Init(ServerCache.GetOption(data.id));

                // ステータス変化のID変換
                Options.OptionEffect effect = StaticTextLoader.OptionSettings.GetOptionEffect(data.effect_type);
                SkillAbilityInfo info = new SkillAbilityInfo();

                info.id = data.id;
                info.effect_type = (int)effect.type;
                info.condition = effect.condition.type;
                info.status_type = effect.status;
                info.effect_type_value = effect.condition.comparison == Options.CONDITION_COMPARE_TYPE.USE_PARAM ? data.param1 : effect.condition.compare;
                info.param_max = data.param2 * 1000;
                info.param_min = data.param3 * 1000;
                info.scope = (SkillManager.eAbilityScope)data.target_type;
                info.scope_param = data.target_param;
                info.Init();

                // Only a positive condition_type adds an extra condition. It also takes its
                // threshold from the option data when its comparison is USE_PARAM.
                if (data.condition_type > 0) {
                    Options.OptionCondition op_condition = StaticTextLoader.OptionSettings.GetOptionCondition(data.condition_type);
                    info.conditions.Add(new SkillAbilityInfo.Condition(op_condition.condition.type, op_condition.condition.comparison == Options.CONDITION_COMPARE_TYPE.USE_PARAM ? data.condition_param : op_condition.condition.compare, op_condition.condition.counter));
                }
                m_ability_skills.Add(info);

                // Options whose scope reaches beyond this unit are copied to matching teammates
                // through AddSharedOption.
                if (info.scope != SkillManager.eAbilityScope.SELF) {
                    AddSharedOption(info);
                }
            }
        }

        // One AbilityValues entry per ability skill, in the same order, so an index into
        // m_ability_skills also indexes its runtime values. StmHeroEnterDeadBgn resets their
        // elapsed times.
        m_ability_values = new List<AbilityValues>();
        for (int i = 0; i < m_ability_skills.Count; i++) {
            m_ability_values.Add(new AbilityValues());
        }
        // Also pulls shared options from teammates that were set up earlier, so sharing works
        // whichever unit initialises first.
        SearchSharedOption();

        m_skill_init = true;

        // 通常攻撃コントローラー
        m_atk_controller = new TelvaTixAttackController();
        m_atk_controller.Init( this,m_step_type,m_atk_motion_number );

        m_dead_end = false;                                 // 死亡アニメーション終了判定

        // Starts at full HP through lifeHpMax rather than m_hpmax directly.
        m_hpcur =  lifeHpMax;                              // 現在のHP
        m_downhp_cur = m_downhp_max;                        // 怯み値
        m_is_enemy = false;

        m_damaged_stop_second = 0.0f;
        m_down_resttime_max = 1.5f;

        // シューターは優先的に上を狙う
        if ( jobType == WeaponParams.eJobType.SHOOTER ) {
            m_target_priority = eTargetPriority.TOP;
        }
    }

    /// <summary>
    /// Preloads only effects this unit can trigger. The generic "StateChange" controller is
    /// skipped. Controllers with "Atk" in their name load only when the name equals the attack
    /// animation plus the two-digit motion number; for motion 3, a name ending in "03".
    /// </summary>
    protected override void PreloadEffects() {
        if (preloader == null) {
            return;
        }

        string atk_motion_name = ANIM_NAME_BTL_ATK_NORMAL + m_player_data.atk_motion_number.ToString("D2");

        // 攻撃　移動　発射 SM のみ
        EffectController[] ecs = GetComponentsInChildren<EffectController>();
        for (int i = 0; i < ecs.Length; ++i) {

            // 汎用
            if (ecs[i].gameObject.name == "StateChange") {
                continue;
            }

            // 攻撃モーションに合致するものだけ読み込む
            if (ecs[i].gameObject.name.Contains("Atk") != false && ecs[i].gameObject.name != atk_motion_name) {
                continue;
            }

            // Every path listed on an accepted controller is preloaded.
            for (int j = 0; j < ecs[i].effectParams.Length; ++j) {
                preloader.PreloadSingleObject(ecs[i].GetPath(ecs[i].effectParams[j]));
            }
        }
    }

    //---------------------------------------------------------------------------
    /*! @fn public  override void Run
	 * @brief 毎フレームの更新処理
	 */
    public override void Run() {

        // Guard state only lasts from Damaged to PostDamage inside one frame. Clearing it here
        // keeps a past guard from protecting later hits.
        m_is_guarding = false;

        m_delta_time = UnityEngine.Time.deltaTime;

        m_turn_wait -= m_delta_time;
        if(m_turn_wait < 0){
            m_turn_wait = 0;
        }

		//  待機中？
		if(m_rest_attack_wait_time > 0){
            // The attack wait drains faster with a higher attack speed. With attackSpeed 2, a 1 s
            // wait ends after 0.5 s. It is then clamped at 0 so ATTACK_WAIT sees a clean zero.
            m_rest_attack_wait_time -= m_delta_time * m_alteration_controller.attackSpeed;
        }
		if(m_rest_attack_wait_time <= 0){
            m_rest_attack_wait_time = 0;
        }

        if (m_damaged_voice_wait_time > 0) {
            m_damaged_voice_wait_time -= m_delta_time;
        }

        // Runs between the unit's own timer updates and its gauge recovery.
        base.Run();

        // 怯み値を回復
        m_downhp_cur += m_downhp_recovery * m_delta_time;
        if(m_downhp_cur > m_downhp_max ) {
            m_downhp_cur = m_downhp_max;
        }

        // Circle influence updates every frame, including the frames spent in flight.
        UpdateCircleInfluence( m_delta_time );
		// 昇天演出のスケールさせ
        RunScale(!bounds_scale);	
		// ボス衝突後停止処理
        if (m_bound_stun_timer > 0 && m_damaged_stop_second <= 0 && stateMachine.stateCur != eState.FUCKIN_STEP) {
            m_bound_stun_timer -= m_delta_time;
            if (m_bound_stun_timer <= 0) {
                m_bound_stun_timer = 0;
                m_hit_manager.FinishHitCollision(CollisionEventListener.eColliderType.CANNON);
                m_hit_manager.StartHitCollision(CollisionEventListener.eColliderType.CANNON);
            }
        }

        // ノックバック演出
        m_bound_reaction_time -= m_delta_time;
        if (  m_bound_reaction_time > 0f ) {
            // 縦に潰れてから元に戻る変形を滑らかに近似
            float h = (Mathf.Abs(m_bound_reaction_time * 2 - BOUND_REACTION_TIME) / BOUND_REACTION_TIME + 3.0f ) / 4.0f;
            transformex.localScale = new Vector3( m_current_scale.x
                    , m_current_scale.y * h , m_current_scale.z);
        } else {
            // Clamped to 0 so the squash never runs with a negative time. The resting scale is
            // written back each frame.
            m_bound_reaction_time = 0f;
            transformex.localScale = m_current_scale;
        }
	
    }

    /// <summary>
    /// スケール変化
    /// </summary>
    public void RunScale(bool _flag = true) {
        // Also counts down the finisher slow-motion timer, because RunScale is called every frame
        // from Run.
        m_finish_time -= m_delta_time;
        if ( m_finish_time <= 0 ) {
            m_finish_time = 0;
        }

        // Steps unitImage's x and y scale by 0.05 per call, not per second, until the target is
        // crossed. A change from 1.0 to 1.5 takes 10 frames.
        if ( _flag == true ) {
            if ( m_target_scale.x > unitImage.localScale.x ) {
                unitImage.localScale += new Vector3(0.05f,0.05f,0);
            }
        } else {
            if ( m_target_scale.x < unitImage.localScale.x ) {
                unitImage.localScale -= new Vector3(0.05f,0.05f,0);
            }
        }
    }

    // 軍配ビーム環境効果
    private void UpdateCircleInfluence( float deltaTime ) {
        // Outside battle and during a paused active skill, both circle effects are hidden and
        // nothing counts down. The influence state resumes unchanged afterwards.
        if( !battleManager.isBattle ) {
            if( m_circle_influence.activeSelf ) {
                m_circle_influence.SetActive( false );
            }

            if( m_circle_influence_charge.activeSelf ) {
                m_circle_influence_charge.SetActive( false );
            }

            return;
        }

        if( battleManager.pauseActvSkill ) {
            if( m_circle_influence.activeSelf ) {
                m_circle_influence.SetActive( false );
            }

            if( m_circle_influence_charge.activeSelf ) {
                m_circle_influence_charge.SetActive( false );
            }

            return;
        }

        // The flight power timer drains in real time whether or not the unit is in the circle.
        m_shot_effect_timer -= deltaTime;
        if( m_shot_effect_timer < 0 ) {
            m_shot_effect_timer = 0;
        }

        // IsInCircleInfluence on the cannon decides whether this unit is inside the circle this
        // frame.
        bool hit = unitManager.cannonUnit.IsInCircleInfluence( this );

        if(hit) {
            // UpdateArtsJobTypeIfNeeded is called once on entering the circle and once on leaving
            // it. The previous-frame flag keeps it from being called every frame.
            if( !m_prev_in_ship_circle ) {
                m_prev_in_ship_circle = true;
                UpdateArtsJobTypeIfNeeded();
            }

    	    if (m_circle_influenced) {
                // Inside the circle, an already powered unit has its cooldown refilled every
                // frame, so the power only starts to wear off after it leaves.
                m_influence_cooldown = AbilityProc_CannonInfluence( CIRCLE_INFLUENCE_COOLDOWN_SEC);

                if( !m_circle_influence.activeSelf ) {
                    m_circle_influence.SetActive(true);
                }

                return;
            }

            // 発射エフェクト発動
            if( !m_circle_influence_charge.activeSelf ) {
                m_circle_influence_charge.SetActive(true);
            }

            // チャージ時間
            m_influence_charge -= deltaTime;
            if(m_influence_charge < 0) {
                CircleChargeFinish();
            }

        } else {
            if( m_prev_in_ship_circle ) {
                m_prev_in_ship_circle = false;
                UpdateArtsJobTypeIfNeeded();
            }

            // 発射エフェクト消去
            if( m_circle_influence_charge.activeSelf ) {
                m_circle_influence_charge.SetActive( false );
            }
            // Leaving the circle before the charge completes throws the partial charge away.
            m_influence_charge = CIRCLE_INFLUENCE_CHARGE_SEC;

            // チャージが完了して調整中に外に行ったとき
            if(m_circle_influenced) {
                // Outside the circle, a powered unit drains its cooldown. It keeps the effect
                // visible until the cooldown reaches zero, then calls EndCircleInfluence.
                if( m_influence_cooldown > 0 ) {
                    m_influence_cooldown -= deltaTime;
                    if( m_influence_cooldown <= 0) {
                        EndCircleInfluence();
                    } else {
                        if( !m_circle_influence.activeSelf ) {
                            m_circle_influence.SetActive( true );
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Powers the unit: swaps the charge effect for the powered one, plays a one-shot start effect
    /// and sets the full cooldown. Flight bounces also use it when powers are handed over.
    /// </summary>
    public void CircleChargeFinish() {
        // 発射エフェクト消去
        if(m_circle_influence_charge.activeSelf) {
            m_circle_influence_charge.SetActive(false);
        }

        // 継続エフェクトセット
        if(!m_circle_influence.activeSelf) {
            m_circle_influence.SetActive(true);
        }

        // START
        GameObject arrow = preloader.Instantiate( OKUtility.PATH_CANNON_INFLUENCE_START );
        Vector3 position = arrow.transform.localPosition;
        arrow.transform.parent = transformex.transform.FindChild("UnitImage");
        arrow.transform.localPosition = position;
        arrow.transform.localScale = Vector3.one;
        arrow.SetActive(true);
        arrow.AddComponent<PlayOnceAndDelete>();

        m_influence_charge = 0;
        m_circle_influenced = true;
        m_influence_cooldown = AbilityProc_CannonInfluence( CIRCLE_INFLUENCE_COOLDOWN_SEC);

        UpdateArtsJobTypeIfNeeded();
    }

    /// <summary>
    /// Clears the powered state and reloads the full charge time, so the unit has to charge again
    /// from the start. Flight code calls this on a friend when it takes over that friend's power.
    /// </summary>
    public void EndCircleInfluence() {
        if (m_circle_influence.activeSelf) {
            m_circle_influence.SetActive(false);
        }
        m_influence_cooldown = 0.0f;
        m_circle_influenced = false;
        m_influence_charge = CIRCLE_INFLUENCE_CHARGE_SEC;

        UpdateArtsJobTypeIfNeeded();
    }
    
    //---------------------------------------------------------------------------
    /*! @fn protected override IStateMachine CreateStateMachine
     * @brief ユニットの状態管理クラス生成
     */
    protected override IStateMachine CreateStateMachine() {

        // Each entry gives an update handler, two slots that are null in every entry here, an
        // enter handler and an exit handler. FUCKIN_ATTACK and FUCKIN_BOUNDS share all three
        // handlers. READY has no enter handler and reuses the standby update.
        StateMachine<eState> stateMachine
            = new StateMachine<eState>( eState.IDLE );

        if (stateMachine != null)
{
        stateMachine.Add( eState.IDLE       , StmHeroUpdateIdle     , null                   , null , StmBaseEnter     , null );
        stateMachine.Add( eState.MOVE_WAIT  , StmHeroUpdateMoveWait , null                   , null , StmHeroEnterMoveWait     , null );
        stateMachine.Add( eState.MOVE_EXEC  , StmHeroUpdateMoveExec , null                   , null , StmBaseEnter     , StmHeroExitMoveExec );
        stateMachine.Add( eState.ATTACK_EXEC, StmHeroUpdateAttackExec , null                 , null , StmHeroEnterAttackExec   , StmHeroExitAttackExec );
        stateMachine.Add( eState.ATTACK_WAIT, StmHeroUpdateAttackWait , null                 , null , StmBaseEnter    , null );
        stateMachine.Add( eState.SM_EXEC    , StmHeroUpdateSMExec     , null                 , null , StmHeroEnterSMExec     , null );
        stateMachine.Add( eState.DEAD_BGN   , StmHeroUpdateDeadBgn  , null                   , null , StmHeroEnterDeadBgn    , null );
        stateMachine.Add( eState.DEAD_END   , StmHeroUpdateDeadEnd  , null                   , null , StmBaseDummy   , null );

        stateMachine.Add( eState.PLY_DELIGHT       , StmHeroUpdatPlyDelight        , null  , null , StmBaseEnter         , null );
        stateMachine.Add( eState.PLY_STANDBY       , StmHeroUpdateStandby          , null  , null , StmHeroEnterStandby         , null );

        // 弾の行動ステート
        stateMachine.Add( eState.SHOT_NORMAL    ,     StmHeroUpdateShotNormal     , null , null, StmHeroEnterShotExec      , null ); // 通常飛行
        stateMachine.Add( eState.FUCKIN_ATTACK  ,     StmHeroUpdateFuckinBounds      , null , null, StmHeroEnterFuckinBounds      , StmHeroExitFuckinBounds ); // 跳ね飛ばし演出
        stateMachine.Add( eState.FUCKIN_BOUNDS  ,     StmHeroUpdateFuckinBounds     , null , null, StmHeroEnterFuckinBounds      , StmHeroExitFuckinBounds ); // 跳ね飛ばし後
        stateMachine.Add( eState.FUCKIN_STEP    ,     StmHeroUpdateFuckinStep     , null , null, StmBaseEnter      , StmHeroExitFuckinBounds ); // 敵と衝突後停止
        stateMachine.Add( eState.FUCKIN_FRIEND_STEP    ,     StmHeroUpdateFuckinFriendStep     , null , null, StmBaseEnter      , StmHeroExitFuckinBounds ); // フレンドキャラと衝突後停止

        // HP 
        stateMachine.Add( eState.PLAYER_DOWN_START   , StmHeroUpdateDownBase  , null , null , StmHeroEnterDownStart    , null );
        stateMachine.Add( eState.PLAYER_DOWN_IDLE    , StmHeroUpdateDownIdle  , null , null , StmBaseEnter           , null );
        stateMachine.Add( eState.PLAYER_DOWN_DAMAGE  , StmHeroUpdateDownBase  , null , null , StmBaseEnter           , null );
        stateMachine.Add( eState.PLAYER_DOWN_REVERSE , StmUpdateDownPost , null , null ,   StmBaseEnter            , null );
        // 怯み
        stateMachine.Add( eState.GUARD_BGN    , StmHeroUpdateGuardBgn  , null , null , StmBaseEnter           , null );
        stateMachine.Add( eState.GUARD_EXE    , StmHeroUpdateGuardExe  , null , null , StmBaseEnter           , null );
        stateMachine.Add( eState.FLINCH_BGN   , StmHeroUpdateFlinchBgn , null , null , StmBaseEnter           , null );
        stateMachine.Add( eState.FLINCH_EXE   , StmHeroUpdateFlinchExe , null , null , StmBaseEnter           , null );

        stateMachine.Add( eState.JUMP         , StmHeroUpdateJump      , null , null , StmHeroEnterJump    , null );

        stateMachine.Add( eState.READY 		  , StmHeroUpdateStandby , null  , null , null    , null );   // ゲーム開始前のステージ
        stateMachine.Add( eState.TALKING 	  , StmHeroUpdateTalking , null  , null , StmBaseEnter    , null );
}

        return stateMachine;
    }

    //---------------------------------------------------------------------------
    /*! @fn protected override void UpdateAnimation
	 * @brief アニメーションの切り替え
	 * @fromTime スタートアニメ再生賞位置
	 */
    protected override void UpdateAnimation(float fromTime = 0f) {

        // A null name leaves the current animation running. Speed and face are refreshed only
        // after a new animation actually starts.
        var animation_name = GetAnimationNameByStateCur();
        if(animation_name != null) {
			m_current_anim_name= animation_name;
            if( unitAnimation != null ) {
                unitAnimation.Play(m_current_anim_name, 0, fromTime);
	            ChangeAnimationSpeed(m_animation_speed);
                UpdateFace();
            }
        }
    }

    /// @brief アニメーション一時停止
    public override void StopAnimation(bool fx = true) {
        // Also freezes the flight effect's animators and particles, which are not part of the
        // unit's own animation.
        ChangeAnimationSpeed( 0f, fx );

        if (m_shot_fly_effect != null) {
            m_shot_fly_effect.SetSpeed(0);
        }
    }

    /// @brief アニメーション再開
    public override void ResumeAnimation() {
        ChangeAnimationSpeed( 1f );
        
        if (m_shot_fly_effect != null) {
            m_shot_fly_effect.SetSpeed(1);
        }
    }

    /// @brief 表情の設定
    public override void UpdateFace() {
        // Suppressed while a custom face set during a special motion must stay.
        // StmHeroUpdateSMExec clears the flag when the motion ends.
        if (m_ignore_face_auto_change == true) {
            return;
        }

        eFace face = GetExpressionNameByStateCur();
        SetFace(face);
    }

    /// @brief ぶっとび用武器キャッシュ読み込み
    private void LoadWeaponSprites() {
        // Caches every sprite in the weapon bundle by name. When two sprites share a name, the
        // first one loaded is kept.
        Sprite[] sprites = ABLoader.LoadWithSubAssets<Sprite>(m_player_data.weaponPrefabABPath
                , m_player_data.weaponPrefabABName);

        if( sprites != null) {
            for (int i = 0, count = sprites.Length; i < count; ++i) {
                Sprite spr = sprites[i];
                if (m_resources_sprites_table.ContainsKey(spr.name) == false) {
                    m_resources_sprites_table.Add(spr.name, spr);
                }
            }
        }
    }

    /// @brief ぶっとび用武器取得
    public Sprite GetWeaponSprite(string name) {
        // Returns null when no sprite of that name was cached.
        if (m_resources_sprites_table.ContainsKey(name) == true) {
            return m_resources_sprites_table[name];
        }

        return null;
    }

    //---------------------------------------------------------------------------
    /*! @fn override protected void StmBaseDummy
	 * @brief ダミー操作
	 */
    override protected void StmBaseDummy()
    {}

	//---------------------------------------------------------------------------
    /*! @fn protected virtual void StmUpdateDownPost
	 * @brief ダウンからの起き上がり
	 */
    protected virtual void StmUpdateDownPost() {
        // Waits until the animator's current state matches this state's animation and has played
        // through once. Checking the name first ignores a frame where the new clip has not started
        // yet.
        if ( unitAnimation.GetCurrentAnimatorStateInfo(0).IsName( GetAnimationNameByStateCur() )) {
            // アニメーションが終わったら
            if ( unitAnimation.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f ) {
                // At a wave-clear celebration, the unit celebrates straight away instead of
                // returning to idle. The down gauge refill below is skipped in that case.
                if (battleManager.state == BattleManager.eState.WAVE_CLEAR_DELIGHT_EFFECT) {
                    stateMachine.ChangeState( eState.PLY_DELIGHT, false );
                    return;
                }

                m_downhp_cur = m_downhp_max;
                stateMachine.ChangeState(eState.IDLE, false );
            }
        }
    }
    
    //---------------------------------------------------------------------------
    /*! @fn protected void StmHeroUpdateGuardBgn
     * @brief ガード開始処理
     */
    private void StmHeroUpdateGuardBgn() {
        // GUARD_BGN lasts a single update, then the timed GUARD_EXE runs.
        m_guard_time = 0.0f;
        stateMachine.ChangeState( eState.GUARD_EXE, false );
    }

    private void StmHeroUpdateGuardExe() {
        m_guard_time += m_delta_time;
        if( m_guard_time > OKUtility.GUARD_ANIMATION_SEC ) {
            stateMachine.ChangeState( eState.ATTACK_WAIT, false );
        }
    }

    //---------------------------------------------------------------------------
    /*! @fn protected void StmHeroUpdateFlinchBgn
     * @brief 怯み開始処理
     */
    protected void StmHeroUpdateFlinchBgn() {
        stateMachine.ChangeState( eState.FLINCH_EXE, false );
    }

    //---------------------------------------------------------------------------
    /*! @fn protected void StmHeroUpdateFlinchExe
     * @brief 怯み演出
     */
    protected virtual void StmHeroUpdateFlinchExe() {
        // 怯んでいる時
        if( m_frinch_time > 0.0f ) {
            // Knockback sign: away from a boss's center, along an ordinary attacker's facing
            // direction, and reversed when the flinch was forced with _reverse.
            float knockback = 1.0f;
            if (flinchInfo != null && flinchInfo.attacker != null) {
                if (flinchInfo.attacker.isBoss) {
                    knockback = (flinchInfo.attacker.checkedColliders[(int)eCollider.CENTER].bounds.center.x < transformex.position.x ? 1.0f: -1.0f);
                } else {
                    knockback = (flinchInfo.attacker.moveDirection == eMoveDirection.RIGHT ? 1.0f : -1.0f);

                }
            }
            if (m_flinch_inverse == true) {
                knockback = -knockback;
            }
            // Moves KNOCKBACK_DISTANCE_IN_ONE_SECOND per second in that direction through
            // RestrictMove.
            RestrictMove(knockback * OKUtility.KNOCKBACK_DISTANCE_IN_ONE_SECOND * m_delta_time, 0);
        } else {
            // The time is lowered after the move, so with a 0.2 s flinch the unit slides for 0.2
            // s. The frame after the time reaches 0 clears the flinch, sets the post-flinch attack
            // wait and goes to ATTACK_WAIT.
            flinchInfo.Clear();
            m_flinch_inverse = false;
            m_rest_attack_wait_time = OKUtility.WAIT_AFTER_FLINCH;
            stateMachine.ChangeState( eState.ATTACK_WAIT, false );
        }
        m_frinch_time -= m_delta_time;
        m_frinch_time = Math.Max(0, m_frinch_time);
    }

    //---------------------------------------------------------------------------
    /*! @fn protected void StmHeroEnterJump
     * @brief 小ジャンプ演出開始
     */
    private void StmHeroEnterJump() {

        // Spawns a break object from the background manager at the landing point. It goes under
        // the effect generator root, keeps the prefab's own scale and has its rotation zeroed.
        GameObject obj = bgManager.CreageBreakObject();
        if( obj != null ) {
            Vector3 scale = obj.transform.localScale;
            obj.transform.parent = effectGenerator.transformex.transform;
            obj.transform.position = transformex.position;
            obj.transform.eulerAngles = Vector3.zero;
            obj.transform.localScale = scale;
        }

        UpdateAnimation();

    }

    //---------------------------------------------------------------------------
    /*! @fn protected void StmHeroUpdateJump
     * @brief 小ジャンプ演出
     */
    private void StmHeroUpdateJump() {

        // Returns to MOVE_WAIT once the jump animation has played through once.
        if ( unitAnimation.GetCurrentAnimatorStateInfo(0).IsName( GetAnimationNameByStateCur() )) {
            // アニメーションが終わったら
            if ( unitAnimation.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f ) {
                stateMachine.ChangeState(eState.MOVE_WAIT, false );
            }
        }
    }

	//---------------------------------------------------------------------------
    /*! @fn public override void Damaged
     * @brief キャラクターへのダメージ受付（ガード判定）
     * 	@_damage_info : ダメージ情報
     */
    public override void Damaged( DamageInfo _damage_info) {

        // Hits are ignored while an active skill pauses the battle, and during flight before the
        // first bounce, since a freshly launched unit has a bounce count of 0.
        if (battleManager.pauseActvSkill) {
            return;
        }

        if ( IsStateShot() && m_bount_count_cur == 0 ) {
            return;
        }

        if ( _damage_info == null ) {
            return;
        }
		// A miss shows its effect and stops here, so nothing is stored for PostDamage.
		if (_damage_info.is_miss == true) {
            CreateMissEffects(_damage_info);
            return;
		}

        if (IsStateDying()) {
            return;
        }
        if (m_dead_end == true)
        {
            return;
        }

        // While an enemy skill pauses the battle, the unit gets a Bounce effect. The existing
        // component is reinitialised instead of stacking a second one.
        if (battleManager.pauseEnemySkill == true) {
            Bounce b = gameObject.GetComponent<Bounce>();
            if (b == null) {
                b = gameObject.AddComponent<Bounce>();
                b.Init(50f, BOUND_REACTION_TIME);
            } else {
                b.Reinit(50f, BOUND_REACTION_TIME);
            }
        }

        // ガード出来るか出来ない
        if (IsEnemyEffectType(_damage_info.attack_collision.hit_effect_type, eEnemyHitEffectType.FORCE_GUARD) == true) {
            if (weaponType == eWeapon.SHIELD) {
                m_is_guarding = true;
                CreateGuardEffect(1.0f);
                stateMachine.ChangeState(eState.GUARD_BGN, false);
            }
        } else if (weaponType == eWeapon.SHIELD && IsEnemyEffectType(_damage_info.attack_collision.hit_effect_type, eEnemyHitEffectType.NO_GUARD) == false) {
            // Other hits can be guarded only by a shield user, never against NO_GUARD, and not
            // while dying, flinched, down, on standby or flying. In other states the guard rate
            // roll decides.
            switch (stateMachine.stateCur) {//ガード不能
                case eState.DEAD_BGN:
                case eState.DEAD_END:
                case eState.FLINCH_BGN:
                case eState.FLINCH_EXE:
                case eState.PLAYER_DOWN_START:
                case eState.PLAYER_DOWN_IDLE:
                case eState.PLAYER_DOWN_DAMAGE:
                case eState.PLAYER_DOWN_REVERSE:
                case eState.PLY_STANDBY:
                case eState.SHOT_NORMAL:
                case eState.FUCKIN_ATTACK:
                case eState.FUCKIN_BOUNDS:
                    break;
                default:
                    m_is_guarding = Guarding();
                    break;
            }
        }
        // A guarded hit is not stored, so PostDamage finds no stored hit and applies nothing for
        // it.
        if (m_is_guarding == true) {
            return;
        }
        m_damage_info = _damage_info;
    }

    /// <summary>
    /// HPを減らしたり、ユニットの状態の更新を行います。
    /// </summary>
    public override void PostDamage() {
        // Takes the stored hit and clears it, so each call to Damaged leads to at most one call's
        // worth of damage.
        var damage_info = m_damage_info;
        m_damage_info = null;
        if (damage_info == null) {
            return;
        }
        if (IsStateDying()) {
            return;
        }
        if (m_dead_end == true) {
            return;
        }
        // Units running a special motion take no damage, so they cannot die while the motion
        // plays.
        if (stateMachine.stateCur == eState.SM_EXEC) {
            return; // 発動中は死なない
        }
        if (IsStateShot() && m_bount_count_cur == 0 ) {
            return;
        }

        // 2枚盾
        if (IsEnemyEffectType(damage_info.attack_collision.hit_effect_type, eEnemyHitEffectType.MULTI_GUARD) == true) {
            // MULTI_GUARD hits are blocked when this unit stands behind another guarding shield
            // user. left holds the greatest right edge x among living, non-standby shields that
            // are guarding, truncated to int.
            if (m_is_guarding == false) {
                int left = -99999;
                for (var i = 0; i < unitManager.playerUnits.Count; ++i) {
                    if (!unitManager.playerUnits[i].Equals(this) && unitManager.playerUnits[i].IsStateLiving() == true && unitManager.playerUnits[i].IsStatePlyStandBy() == false) {
                        if (unitManager.playerUnits[i].weaponType != eWeapon.SHIELD) {
                            continue;
                        }
                        if (!(unitManager.playerUnits[i] as TelvaTixBase).isGuarding) {
                            continue;
                        }
                        float x = unitManager.playerUnits[i].checkedColliders[(int)eCollider.RIGHT].bounds.max.x / transformex.lossyScale.x;

                        if (x > left) {
                            left = (int)x;
                        }
                    }
                }
                // If this unit's right edge is left of that value, the hit counts as guarded, and
                // HP damage still applies below. For example, a shield edge at 420 and this unit's
                // edge at 380 gives a guard.
                float body_right = checkedColliders[(int)eCollider.RIGHT].bounds.max.x / transformex.lossyScale.x;
                if (body_right < left) {
                    m_is_guarding = true;
                    CreateGuardEffect(2.0f);
                }
            }
        }

        // A CANCEL_AERIAL hit during flight cancels bounce attacks. need_down is true when a
        // pending forced down is stored, or when an unguarded, non-cancelling hit carries
        // FORCE_DOWN.
        m_shot_canceled = IsStateShot() && IsEnemyEffectType(damage_info.attack_collision.hit_effect_type, eEnemyHitEffectType.CANCEL_AERIAL);
        bool need_down = m_force_down || (!m_shot_canceled && m_is_guarding == false && IsEnemyEffectType(damage_info.attack_collision.hit_effect_type, eEnemyHitEffectType.FORCE_DOWN));

        // A pending forced down is used up here, and the down it causes flies 1.5 times as far in
        // StmHeroEnterDownStart.
        if (m_force_down == true) {
            m_down_boost = true;
            m_force_down = false;
        }

        // 攻撃者
        UnitBase _attack_unit = damage_info.main_attacker;

        // エフェクト生成
        CreateBattleEffectDamage(damage_info );
        
        // ダメージの反映
        m_hpcur -= (int)damage_info.damage_hp;
        // HP damage above is truncated to an int, so 12.9 costs 12.
        m_hit_cooldown = 7.0f;
        
        // チュートリアル特殊対応
        if ( BattleTutorialManager.activeTutorialController != null) {
            // ダメージの反映
            m_hpcur += (int)(damage_info.damage_hp);
        }

        // Shows the HP bar in normal mode on every hit that gets this far.
        if ( m_hpbar_object != null ) {
            m_hpbar_object.Display( HpBar.eDispMode.NORMAL );
        }

        switch (stateMachine.stateCur) {
        case eState.DEAD_BGN:
        case eState.DEAD_END:
        case eState.PLAYER_DOWN_START:
        case eState.PLAYER_DOWN_IDLE:
        case eState.PLAYER_DOWN_DAMAGE:
        case eState.PLAYER_DOWN_REVERSE:
        case eState.PLY_STANDBY:
        case eState.SHOT_NORMAL:
            // ダウン中にダウン値を減らしません
            break;
        default:
            // Guarded hits scale the down damage by DOWN_HP_DAMAGE_RATE_OF_GUARD. The result is
            // truncated to int before it is subtracted, so down damage below 1 does nothing.
            float down_hp_damage = damage_info.damage_downhp;
            if (m_is_guarding == true) {
                down_hp_damage = OKUtility.DOWN_HP_DAMAGE_RATE_OF_GUARD * down_hp_damage;
            }
            
            m_downhp_cur -= (int)down_hp_damage;
            break;
        }

        // 攻撃者のゲージを加算
        if (_attack_unit != null) {
            // Only enemy attackers gain skill gauge. The gain is scaled by the hitting collision's
            // atk_coef, so a coefficient of 1.5 gives 1.5 times ADD_SKILL_POWER_BY_ATTACK.
            var shooter = _attack_unit as UnitEnemyBase;
            if (shooter != null) {
                float add_gauge = OKUtility.ADD_SKILL_POWER_BY_ATTACK;
                if (damage_info.attack_collision != null) {
                    add_gauge *= damage_info.attack_collision.atk_coef;
                }
                shooter.actionManager.AddGauge(add_gauge);
            }
        }

        // Units that survive the hit may have their arts job type updated and go into hitstop.
        if (lifeHp > 0) {
            UpdateArtsJobTypeIfNeeded();

            EvaluateHitstop(damage_info);

            // ダウン中
            if (stateMachine.stateCur >= eState.PLAYER_DOWN_START && stateMachine.stateCur <= eState.PLAYER_DOWN_REVERSE) {
                // ダウン時にダメージ減算があるので、そのときだけモーションが変わる
                if (stateMachine.stateCur == eState.PLAYER_DOWN_IDLE && m_is_guarding == false) {
                    // The range test above relies on the four PLAYER_DOWN states being consecutive
                    // in eState. Only DOWN_IDLE switches to the down-damage motion, and only for
                    // unguarded hits.
                    stateMachine.ChangeState(eState.PLAYER_DOWN_DAMAGE, false);
                }
            } else {
                // ダウン
                if (m_downhp_cur <= 0 || need_down) {
                    // Being knocked down ends flight: the flight effect is removed, the attacker
                    // is stored for the blow direction, and a down voice may play.
                    RemoveShotEffect();

                    flinchInfo.attacker = damage_info.main_attacker;

                    stateMachine.ChangeState(eState.PLAYER_DOWN_START, false);

                    ResetDownRestTime();

                    m_damaged_voice_wait_time = DAMAGED_VOICE_WAIT_TIME;
                    PlayVoice(SoundInfo.eBattleVoiceGroup.DOWN_DAMAGE, BATTLE_VOICE_PLAY_PROBABILITY);
                } else {
                    if (IsEnemyEffectType(damage_info.attack_collision.hit_effect_type, eEnemyHitEffectType.FORCE_FLINCH) == true) {
                        // 飛行中はダウンへ
                        if (stateMachine.stateCur >= eState.FUCKIN_ATTACK && stateMachine.stateCur <= eState.FUCKIN_FRIEND_STEP) {
                            // The range test relies on FUCKIN_ATTACK through FUCKIN_FRIEND_STEP
                            // being consecutive, so a forced flinch during a bounce becomes a
                            // down. SHOT_NORMAL and JUMP are outside that range.
                            RemoveShotEffect();
                            flinchInfo.attacker = damage_info.main_attacker;
                            stateMachine.ChangeState(eState.PLAYER_DOWN_START, false);
                            ResetDownRestTime();

                            m_damaged_voice_wait_time = DAMAGED_VOICE_WAIT_TIME;
                            PlayVoice(SoundInfo.eBattleVoiceGroup.DOWN_DAMAGE, BATTLE_VOICE_PLAY_PROBABILITY);
                        } else {
                            // Ground units flinch for BOUND_REACTION_TIME (0.2 s), pushed along
                            // the attacker's direction.
                            ForceFlinch(damage_info.main_attacker, BOUND_REACTION_TIME, false);

                            if (CanPlayDamagedVoice) {
                                m_damaged_voice_wait_time = DAMAGED_VOICE_WAIT_TIME;
                                PlayVoice(SoundInfo.eBattleVoiceGroup.DAMAGE, BATTLE_VOICE_PLAY_PROBABILITY);
                            }
                        }
                    } else if (CanPlayDamagedVoice) {
                        m_damaged_voice_wait_time = DAMAGED_VOICE_WAIT_TIME;
                        PlayVoice(SoundInfo.eBattleVoiceGroup.DAMAGE, BATTLE_VOICE_PLAY_PROBABILITY);
                    }
                }
            }
        } else {
            // 死亡
            m_alteration_controller.Clear();
            // Called before the switch below, while the unit still counts as living, because
            // PlayDeadVoice only speaks for a unit that is living and not just out of a dead
            // state.
            PlayDeadVoice();

            if (_attack_unit != null) {
                var shooter = _attack_unit as UnitEnemyBase;
                if (shooter != null) {
                    // A kill adds the kill gauge bonus on top of the per-hit gain above. The
                    // killer is kept so StmHeroEnterDeadBgn can turn the body to face it.
                    shooter.actionManager.AddGauge(OKUtility.ADD_SKILL_POWER_BY_KILL);
                    m_unit_killed_me = _attack_unit;
                }
            }

            // Units on standby, in first flight, or already dying do not change state here. A unit
            // killed during SHOT_NORMAL keeps flying with HP at or below zero.
            switch(stateMachine.stateCur) {
                case eState.FUCKIN_ATTACK:
                case eState.FUCKIN_BOUNDS:
                flinchInfo.attacker = damage_info.main_attacker;
                stateMachine.ChangeState(eState.DEAD_BGN, false );
                break;
                case eState.PLY_STANDBY:
                case eState.SHOT_NORMAL:
                case eState.DEAD_BGN:
                case eState.DEAD_END:
                    break;
                default:
                flinchInfo.attacker = damage_info.main_attacker;
                stateMachine.ChangeState(eState.DEAD_BGN, false );
                break;
            }

		}
	}

	/// @brief 強制的に死亡
	public override void ForceDeath(){
		// Skips the damage checks. Alterations are cleared and the death voice gets its chance
		// before the unit enters DEAD_BGN.
		m_alteration_controller.Clear();

        PlayDeadVoice();

        stateMachine.ChangeState(eState.DEAD_BGN, false);
	}

    //---------------------------------------------------------------------------
    /*! @fn EventUnitAttackCollisionEnd
     * @brief アニメーションイベント 攻撃判定終了 
     */
    public override void EventUnitAttackCollisionEnd() {
        // Animation event at the end of an attack's hit window. It syncs the attack controller's
        // attack info.
        m_atk_controller.SyncAttackInfo();
    }
	
	//---------------------------------------------------------------------------
    /*! @fn EventUnitAttack
     * @brief 攻撃処理(攻撃アニメーションによるイベントコール）
     */
    public override void EventUnitAttack( int _atk_collisions_index ) {

        // Animation event for each hit frame. Ability procs run for every attack, and only
        // ATTACK_EXEC and SM_EXEC act on the event.
        AbilityProc_EveryAttack();

        switch( stateMachine.stateCur ) {
            
            case eState.ATTACK_EXEC:
                // OnStartAttack resets the count, so the attack voice is tried only on the first
                // hit of each attack, with a 50% chance.
                m_attack_count++;
                if (m_attack_count == 1) {
                    PlayVoice(SoundInfo.eBattleVoiceGroup.ATTACK, BATTLE_VOICE_PLAY_PROBABILITY);
                }

                // Chooses how the hit is delivered from the weapon type. STAFF, BOOK and MAKIMONO
                // cast at a spot, ROD fires a magic shell, BOW uses arrows, BALL, THROW, PISTOL
                // and RIFLE throw a simple shell, and the default syncs melee attack info.
                switch (weaponType) {
                case eWeapon.BOW:                //遠距離
                    BowAttack( _atk_collisions_index );
                    break;
                case eWeapon.STAFF:
                    MagicAttack( _atk_collisions_index );
                    break;
                case eWeapon.BOOK:
                    MagicAttack( _atk_collisions_index );
                    break;
                case eWeapon.MAKIMONO:
                    MagicAttack( _atk_collisions_index );
                    break;

                case eWeapon.ROD:
                    MagicAttackShot(this, _atk_collisions_index );
                    break;

                case eWeapon.BALL:
                    SimpleLongAttack(this, _atk_collisions_index );
                    break;

                case eWeapon.THROW:                 //投擲
                    SimpleLongAttack(this, _atk_collisions_index );
                    break;
                case eWeapon.PISTOL:                //拳銃
                    SimpleLongAttack(this,_atk_collisions_index );
                    break;
                case eWeapon.RIFLE:                //ライフル
                    SimpleLongAttack(this,_atk_collisions_index );
                    break;
                default:
                    NormalAttack(_atk_collisions_index);
                    break;
                }
                break;

            case eState.SM_EXEC:
                // During a special motion, the manager syncs its own attack info before it acts on
                // the hit.
                specialMotionMgr.SyncAttackInfo();
                specialMotionMgr.OnEventAttack();
                break;
        }
    }

	/// 追加攻撃判定呼び出し
    public override void EventUnitSubAttack(int _type = 0) {
        specialMotionMgr.OnEventSubAttack(_type);
    }
    // 通常攻撃
    private void NormalAttack(int _atk_collisions_index ) {
        m_atk_controller.SyncAttackInfo();
    }

	// 弾を飛ばす攻撃
	private void SimpleLongAttack( UnitBase _unit, int _atk_collisions_index ) {

        // Finds a target if none is held and faces it before building the shell. If no target and
        // no forefront enemy exist, nothing is fired, though the facing may already have changed.
        if (eventReceiver.transformex.transform == null) {
            return;
        }

        if (!m_attack_target.IsValid()) {
            m_attack_target = SearchAttackTargetByRange(attackRange);
        }

        AttackDirection();

        // 手裏剣のposionをfirepot posに変更
        Vector3 position;
        Quaternion rotation;
        if (m_firepot == null) {
            position = unitImage.position;
            rotation = unitImage.localRotation;
            Debug.LogWarning("Warning: firepot is null.");
        } else {
            position = m_firepot.position;
            rotation = m_firepot.localRotation;
        }

		// The shell path is the shell bundle path, "/Eff/Btl_Atk" and the two-digit motion number,
		// then the arrow name formatted with the attack counter, or 1 when the counter is 0. For
		// example, motion 3 with counter 0 uses folder Btl_Atk03 and shell 1.
		string filename = m_shell_path
			+ "/Eff/Btl_Atk"
				+ m_atk_motion_number.ToString("D2")
					+ "/" + string.Format(OKUtility.PATH_ATTACK_OBJECT_ARROW, (m_atk_counter > 0) ? m_atk_counter : 1 );
		
        // When the attack controller asks for element shells, "_" and the element name are
        // appended, picking that element's variant.
        if ( m_atk_controller.UseShellElement() ) {
            filename = filename + "_" + UnitBase.GetElementName( elementType );
        }

        if (!m_attack_target.IsValid() && unitManager.forefrontEnemy == null) {
            return; //攻撃する敵がいない
        }

        GameObject obj = shellManager.UnitShellFactory<UnitShellBase>( filename );

        if( obj == null ) {
            Debug.Log( "Do not load " + OKUtility.PATH_ATTACK_OBJECT_ARROW );
            return;
        }

        // シェルの動的依存情報リンク
        var animators = obj.GetComponentsInChildren<ABDynamicSprite>();
        for( int i=0; i<animators.Length; i++ ) {
            animators[i].Link( this );
        }
		
		// Clamps the unit's current collision index into the normal collision list.
		int index = Mathf.Clamp( atkCollisionIndex, 0, atkNormalCollisions.Count -1 );
		
        obj.transform.position = position;
		obj.transform.localScale = eventReceiver.transformex.localScale;
		obj.transform.localRotation = rotation;
        // shotscriptを利用する
        UnitShellPlayerBase shell_script = obj.GetComponent<UnitShellPlayerBase>();
        if( shell_script != null) {
            shell_script.Init( atkNormalCollisions[index] ,isNoneAtkEffect);

    		eMoveDirection move_direction = moveDirection;
            float range = AbilityProc_SearchTargetRange( attackRange );

            Vector3 vector;
            // Aims from the fire point at the target's collider center, or at the forefront
            // enemy's center collider when no target is held. z is zeroed so the shell stays in
            // the 2D plane.
            if (m_attack_target.IsValid()) {
                vector = m_attack_target.collider.bounds.center;
                vector.x -= position.x;
                vector.y -= position.y;
            } else {
                vector = unitManager.forefrontEnemy.checkedColliders[(int)eCollider.CENTER].bounds.center;
                vector.x -= position.x;
                vector.y -= position.y;
            }
            vector.z = 0.0f;

            shell_script.SetParentUnit( this );
            shell_script.SetDirection( move_direction );
            shell_script.SetRange( range );
            // Simple shells always fly at a speed of 60, with the range set from ability-adjusted
            // attack range.
            shell_script.SetSpeed( 60.0f );
            shell_script.SetBaseLine( unitImage.localPosition.y );
            shell_script.SetMoveVector( vector );
            
        }
    }

    /// @brief 攻撃範囲更新
    protected override void CalcSurroundedCoef() {
        // Lowers the damage coefficient when several enemies attack this unit at once. Only
        // non-core enemies that are attacking, target this unit, and stand within
        // DAMAGE_SURROUNDED_PLAYER_DISTANCE count.
        m_surrounded_coef = 1.0f;

        int cnt = 0;
        for (var i = 0; i < unitManager.enemyUnits.Count; ++i) {
            if (unitManager.enemyUnits[i] == null) {
                continue;
            }

            if (unitManager.enemyUnits[i].isCoreUnit) {
                continue;
            }

            if (unitManager.enemyUnits[i].IsAttacking() == false) {
                continue;
            }

            if (!Equals(unitManager.enemyUnits[i].GetMainTarget())) {
                continue;
            }

            if (Mathf.Abs(unitManager.enemyUnits[i].globalCenterX - globalCenterX) * transform.lossyScale.x > OKUtility.DAMAGE_SURROUNDED_PLAYER_DISTANCE) {
                continue;
            }

            ++cnt;
            // Each counted attacker from the LIMIT-th one on removes DECREMENT/100. For example,
            // with a limit of 3, a decrement of 10 and 4 attackers, the coefficient is 1 - 0.1 -
            // 0.1 = 0.8. It never goes below 0.
            if ( cnt >= OKUtility.DAMAGE_SURROUNDED_PLAYER_LIMIT ) {
                m_surrounded_coef -= OKUtility.DAMAGE_SURROUNDED_PLAYER_DECREMENT / 100.0f;
            }
        }
        m_surrounded_coef = Mathf.Max( m_surrounded_coef, 0.0f );
    }

    /// @brief 攻撃対象ユニットを取得
    /// @return UnitBase
    public override UnitBase GetMainTarget() {
        // Returns null when no valid target is held.
        if ( m_attack_target.IsValid() ) {
            return m_attack_target.unit;
        }

        return null;
    }

	//遠距離武器の攻撃
    private void BowAttack( int _atk_collisions_index ) {
		// Motion 1 fires three arrows; every other motion fires one.
		switch ( m_atk_motion_number ) {
		case 1:
			BowAttackMultiple( this,_atk_collisions_index,3 );    // トリプル
			break;
		default:
			BowAttackMultiple( this,_atk_collisions_index,1 );    // 単発
			break;
		}
    }

    /// <summary>
    /// Same target and fire point logic as SimpleLongAttack, except the missing target check runs
    /// before any shell is made, and each arrow gets its own speed and angle.
    /// </summary>
    private void BowAttackMultiple(UnitBase _unit, int _atk_collisions_index, int _arrow_count ) {

        if( eventReceiver.transformex.transform == null ) {
            return;
        }

        if (!m_attack_target.IsValid()) {
            m_attack_target = SearchAttackTargetByRange(attackRange);
        }
        AttackDirection();

        // 弓のposionをfirepot posに変更
        Vector3 position;
        Quaternion rotation;
        if (m_firepot == null) {
            position = unitImage.position;
            rotation = unitImage.localRotation;
            Debug.LogWarning("Warning: firepot is null.");
        } else {
            position = m_firepot.position;
            rotation = m_firepot.localRotation;
        }


		// @note スケールに注意！ AttackObjectがあるGameObjectのスケールがそのまま引き継ぐ
		float scale = 1.0f ;
			
		string filename = m_shell_path
			+ "/Eff/Btl_Atk"
				+ m_atk_motion_number.ToString("D2")
					+ "/" + string.Format(OKUtility.PATH_ATTACK_OBJECT_ARROW, (m_atk_counter > 0) ? m_atk_counter : 1 );
		if ( m_atk_controller.UseShellElement() ) {
			filename = filename + "_" + UnitBase.GetElementName( elementType );
		}

        // 対象が存在しているか判定
		eMoveDirection move_direction = moveDirection;
        float range = AbilityProc_SearchTargetRange( attackRange );

        Vector3 vector;

        if (m_attack_target.IsValid()) {
            vector = m_attack_target.collider.bounds.center;
            vector.x -= position.x;
            vector.y -= position.y;
        } else {
            if (unitManager.forefrontEnemy == null) {
                return; //攻撃する敵がいない
            }
            vector = unitManager.forefrontEnemy.checkedColliders[(int)eCollider.CENTER].bounds.center;
            vector.x -= position.x;
            vector.y -= position.y;
        }
        vector.z = 0.0f;
        // Only the signed horizontal distance is used to time the arrows.
        float total_target_distance = vector.x;

        for ( int i=0; i<_arrow_count; i++ ) {

			// 生成
            GameObject obj = shellManager.UnitShellFactory<UnitShellBase>( filename );
            if( obj == null ) {
                Debug.Log( "Do not load " + OKUtility.PATH_ATTACK_OBJECT_ARROW );
                return;
            }
			
            // シェルの動的依存情報リンク
            var animators = obj.GetComponentsInChildren<ABDynamicSprite>();
            for( int j=0; j<animators.Length; j++ ) {
                animators[j].Link( this );
            }

			obj.transform.position = position;
			obj.transform.localScale = new Vector3 (
					eventReceiver.transformex.localScale.x*scale,
					eventReceiver.transformex.localScale.y*scale,
					eventReceiver.transformex.localScale.z	 );
			obj.transform.localRotation = rotation;
            // shotscriptを利用する
            UnitShellPlayerArrow shell_script = obj.GetComponent<UnitShellPlayerArrow>();
            if( shell_script != null) {
                
				// With several arrows, collision entries are handed out in reverse: for 3 arrows,
				// arrow 0 gets entry 2, arrow 1 gets entry 1 and arrow 2 gets entry 0, each
				// clamped into the list.
				int index = _atk_collisions_index;
				if ( _arrow_count > 1 ) {
					index = _arrow_count - 1 - i;
					index = Mathf.Clamp( index, 0, atkNormalCollisions.Count -1 );
				}
                shell_script.Init( atkNormalCollisions[index] ,isNoneAtkEffect);
				
				float speed = OKUtility.BOW_DEFAULT_SPEED;
                Vector3 target = vector;		// ターゲットのScaleに依存するので、ターゲットと自分の距離を現在のスケールに変えて計算
                // Arrow 0 flies straight at BOW_DEFAULT_SPEED. Odd arrows rotate by a random angle
                // in (3*mult-1.2, 3*mult) degrees, and even ones by the mirrored negative range.
                // Arrows 1 and 2 both have mult 1, so they land about 1.8 to 3 degrees either
                // side.
                if ( i != 0 ) {
					bool a_isEvenCount = ( i%2 == 1 );	// 上下か？
					int mult = ( ( a_isEvenCount ) ? i+1 : i ) / 2;
					float mn = ( a_isEvenCount ) ? mult-0.4f : -mult;		// 左右どっちに
					float mx = ( a_isEvenCount ) ? mult : -mult+0.4f ; 
					float random = UnityEngine.Random.Range( mn*3, mx*3 );
					target = Quaternion.Euler( 0f, 0f, random) * vector; 

					// 速度計算
                    float time = total_target_distance / (speed * shell_script.transform.lossyScale.x);
                    // 後ろの奴は先行きを遅らせて広がりを持たせる
                    time += (a_isEvenCount != false ? -1 : 1) * mult * OKUtility.BOW_MULTIPLE_SHOT_DELAY;
                    time = Mathf.Max(time, 1.0f); // 時間オーバー防止

                    // The flight time is the distance over (speed times scale). Odd arrows arrive
                    // mult*BOW_MULTIPLE_SHOT_DELAY earlier and even ones later, with at least 1 s.
                    // For example, 600 units at speed 300 and scale 1 take 2 s, and a delay of 0.2
                    // gives 1.8 s (speed 333) and 2.2 s (speed 273).
                    speed = (total_target_distance / (time * shell_script.transform.lossyScale.x));

                }
                target.z = 0.0f;    // z軸に進ませない

                shell_script.SetParentUnit( this );
                shell_script.SetDirection( move_direction );
                shell_script.SetSpeed( speed );
                shell_script.SetBaseLine( unitImage.localPosition.y );
                shell_script.SetMoveVector( target );
                shell_script.SetRange( range );
            }
        }
	}

	//武器ごとの攻撃モーションの派生
    private void MagicAttack( int _atk_collisions_index ) {

        if( eventReceiver.transformex.transform == null ) {
            return;
        }

        // Reach toward the enemy base is the ability-adjusted attack range times world scale, plus
        // half this unit's width. Inside that reach, a normal target replaces the held one. A core
        // target is only swapped for a non-core target found by the cancel-distance search.
        float magic_attack_cancel_distance = m_player_data.cancel_distance;
        float magic_attack_range = AbilityProc_SearchTargetRange(magic_attack_cancel_distance);
        if (unitManager.enemyBase != null) {
            float core_left = globalMaxX - globalCenterX;
            float my_range = AbilityProc_SearchTargetRange(m_attack_range) * m_world_scale + core_left;
            float core_to_me = Mathf.Abs(unitManager.enemyBase.unitImage.position.x - unitImage.position.x);
            if (core_to_me < my_range) {
                var default_target = SearchAttackTargetByRange(attackRange);
                if (default_target.IsValid()) {
                    if (default_target.unit.isCoreUnit) {
                        var cancel_target = SearchAttackTargetByRange(magic_attack_cancel_distance, false, null, false, true);
                        if (cancel_target.IsValid()) {
                            m_attack_target = cancel_target;
                        }
                    } else {
                        m_attack_target = default_target;
                    }
                }
            }
        }
        if (!m_attack_target.IsValid()) {
            m_attack_target = SearchAttackTargetByRange(attackRange);
        }

		// Unlike the shell attacks, the collision index here comes from the event argument.
		int index = Mathf.Clamp(_atk_collisions_index, 0, atkNormalCollisions.Count - 1);
        var graph_pos = Vector3.zero;
		GameObject attack_object = null;

        {
            // STAFF uses the Staff effects, and every other weapon routed here (BOOK and MAKIMONO)
            // uses the Book effects. The element picks the sub-folder, and the bundle is opened
            // only when it is not open already.
            string weapon=(weaponType==eWeapon.STAFF)?"Staff":"Book";
            string path_prefix = "Eff/Eff_Magic/Magic_Btl_Atk_" + weapon + "/" + OKUtility.PATH_ATK_OBJ_MAGIC_BALL[(int)atkNormalCollisions[index].atk_element];
            if (!ResourceManager.IsOpenAB(path_prefix)) {
                ResourceManager.OpenAB(path_prefix);
            }
            attack_object = ResourceManager.LoadToAB<GameObject>(path_prefix, OKUtility.PATH_ATTACK_OBJECT_MAGIC_BALL);
        }

        // Keeps the prefab's rotation across the reparent, which would otherwise change its local
        // angles.
        var scale = attack_object.transform.localEulerAngles;
        attack_object.transform.parent = effectGenerator.transformex.transform;
        attack_object.transform.localEulerAngles = scale;

        var unit_bang = attack_object.AddComponent<UnitBangPlayerBase>();

        var target = m_attack_target.IsValid() ? m_attack_target.unit : null;
        var offset = unit_bang.GetLeftOffset();
        // With no target, or one beyond range plus the effect's offset, the blast lands at that
        // maximum distance in the facing direction. Otherwise it lands at the target's x. For
        // example, at x=100 with range 300, offset -20 and facing right, it lands at 420. Either
        // way, y is the unit's center height.
        if (target == null) {
            graph_pos = new Vector3(moveDirection == eMoveDirection.LEFT ? transformex.localPositionX - magic_attack_range - Mathf.Abs(offset) : transformex.localPositionX + magic_attack_range + Mathf.Abs(offset), transformex.transform.InverseTransformPoint(checkedColliders[(int)eCollider.CENTER].bounds.center).y, transformex.localPosition.z);
        } else {
            var local_pos = target.transformex.transform.parent.InverseTransformPoint(target.unitImage.position);
            var distance = Mathf.Abs(local_pos.x - transformex.localPositionX);

            if (distance > magic_attack_range + Mathf.Abs(offset)) {
                graph_pos = new Vector3(moveDirection == eMoveDirection.LEFT ? transformex.localPositionX - magic_attack_range - Mathf.Abs(offset) : transformex.localPositionX + magic_attack_range + Mathf.Abs(offset), transformex.transform.InverseTransformPoint(checkedColliders[(int)eCollider.CENTER].bounds.center).y, transformex.localPosition.z);
            } else {
                graph_pos = new Vector3( local_pos.x, transformex.transform.InverseTransformPoint(checkedColliders[(int)eCollider.CENTER].bounds.center).y, transformex.localPosition.z );
            }
        }

        attack_object.transform.localPosition = graph_pos;
        attack_object.transform.localScale = eventReceiver.transformex.localScale;
        unit_bang.Init( this, atkNormalCollisions[index], null, true );
	}

    //武器ごとの攻撃モーションの派生(遠距離)
    private void MagicAttackShot( UnitBase _unit, int _atk_collisions_index ) {

        // Same flow as SimpleLongAttack, but the shell comes from the rod magic folder of the
        // collision's element, and no dynamic sprites are linked.
        if( eventReceiver.transformex.transform == null ) {
            return;
        }

        // 対象が存在して居るか判定
        if (!m_attack_target.IsValid()) {
            m_attack_target = SearchAttackTargetByRange(attackRange);
        }

        AttackDirection();

        int index = Mathf.Clamp( atkCollisionIndex, 0, atkNormalCollisions.Count -1 );

        // 弾ける球のposionをfirepot posに変更
        Vector3 position;
        Quaternion rotation;
        if (m_firepot == null) {
            position = unitImage.position;
            rotation = unitImage.localRotation;
            Debug.LogWarning("Warning: firepot is null.");
        } else {
            position = m_firepot.position;
            rotation = m_firepot.localRotation;
        }

        string filename = "Eff/Eff_Magic/Magic_Btl_Atk_Rod/" + OKUtility.PATH_ATK_OBJ_MAGIC_BALL[(int)atkNormalCollisions[index].atk_element]
            + "/" + string.Format(OKUtility.PATH_ATTACK_OBJECT_ARROW, (m_atk_counter > 0) ? m_atk_counter : 1 );

        if (!m_attack_target.IsValid() && unitManager.forefrontEnemy == null) {
            return; //攻撃する敵がいない
        }

        GameObject obj = shellManager.UnitShellFactory<UnitShellBase>( filename );
        if( obj == null ) {
            return;
        }

        obj.transform.position = position;
        obj.transform.localScale = eventReceiver.transformex.localScale;
        obj.transform.localRotation = rotation;
        // shotscriptを利用する
        UnitShellPlayerBase shell_script = obj.GetComponent<UnitShellPlayerBase>();
        if( shell_script != null) {
            shell_script.Init( atkNormalCollisions[index] ,isNoneAtkEffect);

            eMoveDirection move_direction = moveDirection;
            float range = AbilityProc_SearchTargetRange(attackRange);

            Vector3 vector;
            if (m_attack_target.IsValid()) {
                vector = m_attack_target.collider.bounds.center;
                vector.x -= position.x;
                vector.y -= position.y;
            } else {
                vector = unitManager.forefrontEnemy.checkedColliders[(int)eCollider.CENTER].bounds.center;
                vector.x -= position.x;
                vector.y -= position.y;
            }
            vector.z = 0.0f;

            shell_script.SetParentUnit( this );
            shell_script.SetDirection( move_direction );
            shell_script.SetRange( range );
            shell_script.SetSpeed( 60.0f );
            shell_script.SetBaseLine( unitImage.localPosition.y );
            shell_script.SetMoveVector( vector );
        }
	}

	//---------------------------------------------------------------------------
    /*! @fn private bool Guarding
     * @brief ガード処理 発生時はtrue
     */
	private bool Guarding() {
        // Compares a roll from GetRand(0, 100) with the guard rate after abilities. With a rate of
        // 30, any roll at or below 30 guards, enters GUARD_BGN and shows the guard effect.
        if (OKUtility.GetRand(0, 100) <= AbilityProc_GuardRate(m_guard_rate)) {
            stateMachine.ChangeState( eState.GUARD_BGN, false);
            CreateGuardEffect(1.0f);
            return true;
        }

        return false;
	}

	//---------------------------------------------------------------------------
    /*! @fn private CollisionHitManager.HitTarget SearchAttackBoundEnemyTarget
     * @brief バウンド攻撃の対象となる敵を探す
     */
    private CollisionHitManager.HitTarget SearchAttackBoundEnemyTarget(List<CollisionHitManager.HitTarget> targets) {

        // Returns the first hit that is a living enemy and not the last bounced collider. The weak
        // point fields are reset on every call, so a hit without one leaves them empty.
        var target = new CollisionHitManager.HitTarget();
        m_boss_weak_point_no = OKUtility.INVALID_VALUE;
        m_boss_weak_point_type = null;
        for (int i = 0, count = targets.Count; i < count; ++i) {
            CollisionHitManager.HitTarget hit = targets[i];

            if (hit == null) {
                continue;
            }

            // エネミー以外対象外
            if (hit.unit.isEnemy == false) {
                continue;
            }

            if ( hit.unit.IsStateLiving() == false ) {
                continue;
            }

            if (hit.obj == m_bound_latest_collider) {
                continue;
            }

            target = hit;
            
            if (target.obj.tag == "WeakPoint") {
                // A "WeakPoint" collider name is split on '_'. A numeric last part becomes the
                // weak point number, and the part before it becomes the type, so "Head_Core_2"
                // gives 2 and "Core". A name with no second part leaves the type null through the
                // caught exception.
                string[] hit_info = target.obj.name.Split('_');
                if (hit_info.Length > 0) {
                    int hit_point = OKUtility.INVALID_VALUE;
                    if (int.TryParse(hit_info[hit_info.Length - 1], out hit_point)) {
                        m_boss_weak_point_no = hit_point;
                        // 弱点情報を保存
                        try {
                            m_boss_weak_point_type = hit_info[hit_info.Length - 2];
                        } catch (Exception) { }
                    }
                }
            }

            // Hitting a battle block damages the block by 1 and records the block tag as the type.
            // JumpAttackDamaged then gives the unit behind it no HP damage.
            if (target.obj.tag == OKUtility.TAG_NAME_BATTLE_BLOCK) {

                var block = target.obj.GetComponent<BattleBlock>();
                if (block != null) {
                    block.Damaged(1);
                    m_boss_weak_point_type = OKUtility.TAG_NAME_BATTLE_BLOCK;
                }
            }

            break;
        }


        return target;
	}
    
	//---------------------------------------------------------------------------
    /*! @fn private CollisionHitManager.HitTarget SearchAttackBoundPlayerTarget
     * @brief バウンドの対象となる味方を探す
     */
    private CollisionHitManager.HitTarget SearchAttackBoundPlayerTarget(List<CollisionHitManager.HitTarget> targets) {

        // Friends are picked the same way as enemies, but with no living check. The caller also
        // rejects friends that are flying themselves.
        var target = new CollisionHitManager.HitTarget();
        for (int i = 0, count = targets.Count; i < count; ++i) {
            CollisionHitManager.HitTarget hit = targets[i];

            if (hit == null) {
                continue;
            }

            // 味方以外対象外
            if (hit.unit.isEnemy == true) {
                continue;
            }

            if (hit.obj == m_bound_latest_collider) {
                continue;
            }

            target = hit;

            break;
        }
        return target;
	}

    public override void SetDirection(eMoveDirection _dir, bool _force = false) {
        base.SetDirection(_dir, _force);
    }

	//---------------------------------------------------------------------------
	/*! @fn public virtual void SetUnitInitialParam
     * @brief プレイヤーキャラを初期位置へ
	 * @param　_shot_power 弾のかっとば値
	 * @param　_need_anim アニメーションの再生判定
	 * @param　_skill_shot スキルによる発射の判定
	 */
    public virtual void SetUnitInitialParam(Vector2 _shot_power, bool _need_anim = true, bool _skill_shot = false ) {
        // Starts a cannon shot. The velocity is the launch power times the 1.6x speed factor,
        // gravity is set, and the last-collider and last-friend records are cleared so the first
        // bounce may use anything.
        m_dead_end = false;

        m_shot_speed_coef = UnitBase.MOVE_SPEED_COEF * (SHOT_SPEED_DEFAULT + SHOT_SPEED_LOWDEGREE); 

        m_shot_move_vector = _shot_power * m_shot_speed_coef;

        m_shot_gravity_value = OKUtility.GRAVITY_DEFAULT * m_shot_gravity_coef;
        m_hit_target_unit_backup = null;

        m_bound_latest_collider = null;

        m_can_shot_last_attack = false;

        bool hit = unitManager.cannonUnit.IsInCircleInfluence(this);
        bool is_baller = (jobType == WeaponParams.eJobType.ARIAL);
        // A shot fired from inside the circle, or by an ARIAL job, starts fully powered and able
        // to bounce-attack, whatever the charge.
        if( hit || is_baller) {
            m_influence_charge = 0f;
            m_circle_influenced = true;
            m_influence_cooldown = AbilityProc_CannonInfluence( CIRCLE_INFLUENCE_COOLDOWN_SEC);
            m_circle_influence.SetActive(true);
            m_circle_influence_charge.SetActive(false);

            m_can_shot_last_attack = true;
        }
        SetDirection( eMoveDirection.RIGHT,false );
        
        // Zero power means the unit landed on the cannon and stands idle there instead of flying.
        if( _shot_power == Vector2.zero ) {
            stateMachine.ChangeState( eState.IDLE, false );

            // 大砲に着地したSE
            SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_LAND);
        }
        else
        {
            // Flight power starts at the remaining cooldown. Right after the refresh above, that
            // is the full value and m_shot_effect_value is 1. An unpowered shot keeps whatever
            // cooldown was left.
            m_shot_effect_timer = m_influence_cooldown;
            float maxCooldown = AbilityProc_CannonInfluence( CIRCLE_INFLUENCE_COOLDOWN_SEC);
            m_shot_effect_value = m_shot_effect_timer / maxCooldown;
        
            // 弾の行動に対応したステートに遷移する
            stateMachine.ChangeState( eState.SHOT_NORMAL, false );

            AddShotEffect(eAttackType.ATK_BOUND_ETC);

            // Restarting the CANNON collision at launch lets the first contact of this flight
            // register.
            m_hit_manager.FinishHitCollision(CollisionEventListener.eColliderType.CANNON);
            m_hit_manager.StartHitCollision(CollisionEventListener.eColliderType.CANNON);
            
            // 弾打ち出しSE
            SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_PLAYER_FLY);
        }
    }

    /// <summary>
    /// Steps the flight once per step without frame time: add the y velocity, then subtract the
    /// gravity value, until y reaches BATTLE_FIELD_Y. For example, 10 above the field with velocity
    /// 4 and gravity 3, y goes 14, 15, 13, 8, 0, giving 5.
    /// </summary>
    public override int GetRestOnGroundTime()
    {
        float temp_y = transformex.localPosition.y;
        int rest_time = 0;
        float temp_gravity = m_shot_gravity_value;
        float temp_vector;
        temp_vector = m_shot_move_vector.y;
        while (temp_y > OKUtility.BATTLE_FIELD_Y)
        {
            temp_y += temp_vector;
            temp_vector -= temp_gravity;
            rest_time++;
        }
        
        return rest_time;
    }

    public bool IsActionState(eState _state) {
        if (stateMachine == null) {
            return false;
        }
        return stateMachine.stateCur == _state ? true : false;
    }

	//  ボスを倒した時にプレイヤーを地に落とす
    public void SetForceLandingPosition() {
        // Drops the unit onto the field line and removes the flight effect. Its state is not
        // changed here.
        transformex.localPositionY = OKUtility.BATTLE_FIELD_Y;
        RemoveShotEffect();
    }

	// スキル発動アクション
    public void ExecuteSkill( 
            Vector3 _position,
            Bounds _bounds ,
            List<UnitBase> _main_targets,
            List<UnitBase> _sub_targets
        ) {

        // The special motion's energy cost is taken from the pool first. On failure, an error is
        // logged and the skill does not start. Without a pool, the skill runs with no cost.
        if( jobEnergyPool != null 
                && jobEnergyPool.UseEnergy( jobTypes, m_player_data.special_motion_info.need_energy) == false ) {
            Debug.LogError("jobEnergyが不足していました");
            return;
        }

        specialMotionMgr.SetTargetParam(
                _position,
                _bounds,
                _main_targets,
                _sub_targets
            );

        // pauseActvSkill is set true only after this unit joins the ignore-stop list. While it is
        // true, Damaged ignores hits and the circle influence stays hidden and frozen for every
        // unit.
        battleManager.pauseActvSkill = false;
        unitManager.AddIgnoreStopUnit( this );

        battleManager.pauseActvSkill = true;

        stateMachine.ChangeState( eState.SM_EXEC, false );
    }

    /// <summary>
    /// Creates the flight effect once per flight. It is placed under the unit to take its position
    /// with the prefab's scale and angles, then moved under the effect generator and made to follow
    /// the unit. Its y rotation is zeroed after the direction is set.
    /// </summary>
    private void AddShotEffect(eAttackType _attack_type) {
        if (!eventReceiver) {
            return;
        }

        if (m_shot_fly_effect == null) {
            
            GameObject obj = preloader.Instantiate( OKUtility.PATH_EFFECT_HIT_JUMPATTACK_FLYING);
            Vector3 pos = transformex.position;
            Vector3 scale = obj.transform.localScale;
            Vector3 rotation = obj.transform.localEulerAngles;
            obj.transform.parent = eventReceiver.transformex.transform;
            obj.transform.position = pos;
            obj.transform.localScale = scale;
            obj.transform.localEulerAngles = rotation;
            obj.transform.parent = effectGenerator.transformex.transform;

            Follower follower = obj.AddComponent<Follower>();

            follower.Init(eventReceiver.transformex.transform);

            EffectController.SetDirection(obj, moveDirection,false);

            obj.transform.localEulerAngles = new Vector3( obj.transform.localEulerAngles.x, 0, obj.transform.localEulerAngles.z);
            if ( moveDirection == eMoveDirection.LEFT ) {
                Debug.Log( "P "+ transformex.localPosition + " E " + obj.transform.localPosition);
            }

            m_shot_fly_effect = new ShotFlyEffect( obj );
            UpdateShotFlyEffect();
        }
    }

    /// <summary>
    /// エフェクト生成
    /// </summary>
    private void CreateAerialJumpEffect() {
        // The remaining flight power picks the effect level: above 6 gives Lv3, above 3 gives Lv2,
        // otherwise Lv1. The level fills the effect file name.
        int effect_lv = m_shot_effect_timer > AERIAL_EFF_TIME_LV3 ? 3 : m_shot_effect_timer > AERIAL_EFF_TIME_LV2 ? 2 : 1;
        string base_path = "Eff";
        string file_path = string.Format("Eff_Btl/Eff_Btl_AerialHitEffect_Lv{0}", effect_lv.ToString());
        effectGenerator.Reserve( base_path, file_path, transformex.position, 0f, true );

    }

    /// <summary>
    /// Destroys the flight effect and nulls it, so the next shot's AddShotEffect builds a new one.
    /// </summary>
    protected void RemoveShotEffect() {
        if (!eventReceiver) {
            return;
        }

        if (m_shot_fly_effect != null) {
            m_shot_fly_effect.Destroy();
            m_shot_fly_effect = null;
        }
    }

    private void StopShotEffect() {
        if (!eventReceiver) {
            return;
        }
        if (m_shot_fly_effect != null) {
            // Sets the effect value to 0, which hides sprites and particles at once and shrinks
            // the effect over later updates.
            m_shot_fly_effect.UpdateEffect(0);
        }
    }

    /// <summary>
    /// Expects m_shot_fly_effect to exist, as AddShotEffect runs before SHOT_NORMAL. It applies the
    /// facing and the current power value.
    /// </summary>
    private void UpdateShotFlyEffect() {
        m_shot_fly_effect.SetDirection(moveDirection);
        m_shot_fly_effect.UpdateEffect(m_shot_effect_value);
    }

    public void OnJumpAttack() {
        // Uses the target, hit position and hit record saved by the flight update at its last
        // enemy bounce.
        if (m_jump_target != null) {
            JumpAttackDamaged(m_jump_target, m_jump_hit_position, m_jump_hit_target);
        }
    }

    private bool JumpAttackDamaged(UnitBase _damage_target, Vector3 _hit_position, CollisionHitManager.HitTarget _target) {

        bool is_attack_know = false;

        if ( _damage_target != null
                && _damage_target.IsStateNoDamage() == false ) {

			// BOW and STAFF users deal no bounce damage and return false.
			if( weaponType == eWeapon.BOW ||  weaponType == eWeapon.STAFF) {
				
			}  else {
                
	            bool is_include_bosspoint = false;
	            float damage_rate = 1;
	            // A hit on a battle block sets the rate to 0. Any other recorded weak point type
	            // asks CalcDamageValue to include the boss point.
	            if (m_boss_weak_point_type != null) {
	                if (m_boss_weak_point_type.StartsWith(OKUtility.TAG_NAME_BATTLE_BLOCK)) {
	                    damage_rate = 0.0f;
	                } else {
	                    is_include_bosspoint = true;
	                }
	            }

	            // The bounce count picks the bound collision entry, capped at the last one. With 3
	            // entries, bounce 0 uses entry 0 and bounce 5 uses entry 2.
	            int atk_index = Mathf.Min(m_bount_count_cur, m_atk_bound_collisions.Count - 1);
	            AttackInfo _attack = new AttackInfo( m_atk_bound_collisions, atk_index ,isNoneAtkEffect);
                    
	            DamageInfo damage_info = CalcDamageValue(_attack, _damage_target, is_include_bosspoint );
                damage_info.main_attacker = this;
                damage_info.target = _target;
                // The first bounce is typed ATK_BOUND_1ST and later ones ATK_BOUND_ETC. The HP
                // damage is multiplied by the block rate before the target's own Damaged and
                // PostDamage run.
                damage_info.attacktype = (m_bount_count_cur == 0) ? eAttackType.ATK_BOUND_1ST : eAttackType.ATK_BOUND_ETC;
                damage_info.is_weakpoint = (m_boss_weak_point_no != OKUtility.INVALID_VALUE) ? true : false;
                damage_info.hit_position = _hit_position;
                damage_info.damage_hp = damage_info.damage_hp * damage_rate;
	            _damage_target.Damaged(damage_info);
                _damage_target.PostDamage();

                {
                    // On the last wave, a bounce that kills a boss or core unit records a finish
                    // by bounce.
                    if (battleManager.currentWave == battleManager.waveMax) {
                        if (_damage_target.isBoss || _damage_target.isCoreUnit) {
                            if (_damage_target.lifeHp <= 0) {
                                BattleActionManager.SetImplRecFinishByBound();
                            }
                        }
                    }
                }

                // Weak point data is used once per hit. The bounce count then rises and is
                // registered with the action manager.
                m_boss_weak_point_no = OKUtility.INVALID_VALUE;
                m_boss_weak_point_type = null;

	            m_bount_count_cur++;
	            BattleActionManager.enemyBoundCount.Add(this, m_bount_count_cur);
	            is_attack_know = true;
			}
        }

        return is_attack_know;
    }

    public void EventPlayerDownDamageEnd() {
        // Animation event ending the down-damage motion.
        stateMachine.ChangeState( eState.PLAYER_DOWN_IDLE, false );
    }

    //ラインを地平線へ
    public void EventLineMove(float time) {
        // Moves the unit's depth line toward its target. The aim is the enemy's y minus half a
        // unit row, plus 0.1 row per line index.
        if (m_attack_target.IsValid() && depthAdjuster != null) {
			
			 //敵の基準位置
            float back_center = m_attack_target.unit.unitImage.localPosition.y - OKUtility.UNIT_Y_DISTANCE * 0.5f;
            //ラインごとの位置
            float line_a = m_line_index * OKUtility.UNIT_Y_DISTANCE * 0.1f;
            //結果的な目標位置補正値
            float target_difference = back_center + line_a;
            
            if (unitManager.cannonUnit != null) {
                float diff = Mathf.Abs(unitManager.cannonUnit.transformex.localPosition.x - m_attack_target.unit.transformex.localPosition.x);

                // 微妙に前に補正
                float cannon_margin = 150f;
                if (diff < OKUtility.CANNON_WIDTH + cannon_margin) {
                    // 大砲の近くでは位置を調整
                    float cannon_bottom_line = unitManager.cannonUnit.unitImage.localPosition.y - 1.0f - OKUtility.UNIT_Y_DISTANCE;
                    cannon_bottom_line += (OKUtility.UNIT_Y_DISTANCE * m_line_index * 0.15f);

                    target_difference = Mathf.Min(target_difference, cannon_bottom_line);
                }
            }

            depthAdjuster.SetTargetDifference(target_difference, time);
        }
    }

    public void EventLineBack(float time) {
        // Resets depth over the given time, then re-runs the side depth adjustment.
        depthAdjuster.ResetDepth(time);
        SideDepthAdjust();
    }

    // プレイヤーキャラの左右飛び移動開始
    public void EventStepMoveX(float time) {
        m_atk_controller.StartStepMove(time );
    }

    // 攻撃キャンセルチェック中に一瞬で外せるイベント
    public void EventPlayerCheckCancelAtk() {

        // Animation event during an attack. The target is searched again within the current
        // motion's cancel range, and the attack is cancelled when none is valid. m_attack_target
        // is replaced even when the search finds nothing.
        float cancel_range = m_atk_controller.GetAtkCancelRange(m_last_normal_atk_collision_index);
        m_attack_target = SearchAttackTargetByRange(cancel_range);

        if (IsTargetValid(m_attack_target) == true) {
            return;
        }

        m_atk_controller.CancelAtk();
    }

    public virtual void EventSetFace(string _exp) {
        // Sets a face by name marked as custom, which during a special motion stops automatic face
        // changes.
        SetFace(_exp, true);
    }

    //---------------------------------------------------------------------------

    /// <summary>
    /// ダウン開始
    /// </summary>
    protected virtual void StmHeroEnterDownStart() {
        // Entering a down empties the down gauge and launches the body. A boosted down multiplies
        // all three blow values by 1.5, giving 2.25, 450 and 360 instead of 1.5, 300 and 240.
        // Down-cancelled alterations end.
        StmBaseEnter();
            
        EffectDown();
        m_downhp_cur = 0;   // ブロッキング数値を０に

        float down_rate = 1.0f;
        if( m_down_boost ) {
            down_rate = 1.5f;
            m_down_boost = false;
        }
        SetBlowParam( 1.5f * down_rate, 300f * down_rate, 240f * down_rate ,flinchInfo);

        depthAdjuster.ResetDepth(0);
        
        m_alteration_controller.Cancel( Alteration.ALTERATION_CANCEL_TYPE.DOWN );
    }

    /// <summary>
    /// ダウン更新
    /// </summary>
    protected virtual void StmHeroUpdateDownBase() {

        // Shared by DOWN_START and DOWN_DAMAGE. Once the blow ends, the unit lies down in
        // DOWN_IDLE, or goes straight to getting up during a wave-clear celebration.
        UpdateBlow();

        if (m_is_blow_now == false) {
            if (battleManager.state == BattleManager.eState.WAVE_CLEAR_DELIGHT_EFFECT) {
                stateMachine.ChangeState(eState.PLAYER_DOWN_REVERSE, false);
                return;
            }

            // 地面着弾したSE
            SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_PLAYER_DOWN);
            stateMachine.ChangeState( eState.PLAYER_DOWN_IDLE, false );
            depthAdjuster.Stop();
        }
    }

    /// <summary>
    /// ダウン中待機
    /// </summary>
    protected virtual void StmHeroUpdateDownIdle() {

        // 生きていれば待機時間経過後に起き上がる
        if (m_hpcur > 0) {
            // Only living units count down and get up. A dead unit lying down stays there. A
            // freezing alteration postpones getting up even after the rest time ends.
            if (m_down_resttime_cur > 0) {
                m_down_resttime_cur -= m_delta_time;
            }

            if (m_down_resttime_cur <= 0 && m_alteration_controller.freezing == false ) {
                stateMachine.ChangeState(eState.PLAYER_DOWN_REVERSE, false);
                m_down_resttime_cur = 0;
            }
        }
    }

    /// <summary>
    /// 待機中
    /// </summary>
    protected virtual void StmHeroUpdateIdle() {

        if (battleManager.isBattle) {
            // A movement-stopping alteration keeps flight physics running in idle. On reaching the
            // ground, the bounce constant keeps the unit on the field line with a small rebound.
            if( m_alteration_controller.stopMovingEx ) {
                _OnShotMoveProc();

                if( transformex.localPosition.y <= OKUtility.BATTLE_FIELD_Y ) {
                    m_shot_move_vector.x *= SHOT_MOVE_DELAY_ON_STOP_BOUND.x;
                    m_shot_move_vector.y *= SHOT_MOVE_DELAY_ON_STOP_BOUND.y;
                    transformex.localPositionY = OKUtility.BATTLE_FIELD_Y;
                }
                return;
            }

            // 攻撃者探索
            var ret_target = SearchAttackTargetByRange(SEARCH_RANGE_INFINITY);
            // Any valid target on the field, or any moving enemy still present, starts the walk
            // cycle through MOVE_WAIT.
            if (ret_target.IsValid()) {
                stateMachine.ChangeState(eState.MOVE_WAIT, false);
                return;
            }

            // 動ける敵がまだ出現していたら、歩く
            if (unitManager.enemyUnitAliveCnt > 0) {
                stateMachine.ChangeState(eState.MOVE_WAIT, false);
                return;
            }
        }
    }

    // 移動
    protected virtual void MoveProc(UnitBase _target) {
		
		if( _target != null ) {
            // Turning toward the target is throttled by m_turn_wait, and movement always follows
            // the current facing. During a throttled turn, the unit keeps walking the old way.
            if (m_turn_wait <= 0) {
    			// 自分の向きを判定して回転
    			eMoveDirection move_dir = eMoveDirection.RIGHT;
    			if( _target.checkedColliders[(int)eCollider.CENTER].bounds.center.x < checkedColliders[(int)eCollider.CENTER].bounds.center.x ) {
    				move_dir = eMoveDirection.LEFT;
    			}
    			if( moveDirection != move_dir ) {
    				SetDirection( move_dir,false );  
                    m_turn_wait = TURN_WAIT;
    			}
            }
            
			// 移動 ( 非戦闘状態にすると飛んで行ったように見えちゃうから、入れないように注意 )
	        float move_distance = moveDirection == eMoveDirection.LEFT ? -moveSpeed : moveSpeed;
	        // Speed times MOVE_SPEED_COEF times the frame time, signed by facing.
	        move_distance = move_distance * UnitBase.MOVE_SPEED_COEF * m_delta_time;
	        RestrictMove(move_distance, 0 );
		}
        // Depth is adjusted even when the target is null.
        SideDepthAdjust();
    }

    protected virtual void MoveProc(float targetX) {
        if (m_turn_wait <= 0) {
            eMoveDirection move_dir = eMoveDirection.RIGHT;
            // targetX is in local units, so the unit's world center is divided by its lossy scale
            // before the comparison.
            if (targetX < checkedColliders[(int)eCollider.CENTER].bounds.center.x / transformex.lossyScale.x) {
                move_dir = eMoveDirection.LEFT;
            }
            if (moveDirection != move_dir) {
                SetDirection(move_dir, false);
                m_turn_wait = TURN_WAIT;
            }
        }

        float move_distance = moveDirection == eMoveDirection.LEFT ? -moveSpeed : moveSpeed;
        move_distance = move_distance * UnitBase.MOVE_SPEED_COEF * m_delta_time;
        RestrictMove(move_distance, 0);
        SideDepthAdjust();
    }

	// 生成時の位置
	public void adjLine() {
		unitImage.localPosition = new Vector3( unitImage.localPosition.x, OKUtility.UNIT_Y_DISTANCE*(m_line_index-1)/transformex.localScale.y
											, unitImage.localPosition.z );
		m_previous_depth = unitImage.localPosition.y;
	}

    //---------------------------------------------------------------------------
    /*! @fn StmHeroEnterMoveWait
     * @brief 移動待機状態開始処理
     */
    private void StmHeroEnterMoveWait() {
        StmBaseEnter();
    }

    //---------------------------------------------------------------------------
    /*! @fn StmHeroUpdateMoveWait
     * @brief 移動待機状態更新処理
     */
    protected void StmHeroUpdateMoveWait() {
		// While moving is disabled, MOVE_WAIT does nothing.
		if( !m_enable_move ) {
			return;
		}

        // In defensive mode, only ticks re-check the mode. The unit moves again when the mode ends
        // or it has drifted more than 100 from its holding spot.
        if (m_defensive_mode == true) {
            if (tick) {
                // 元に戻っているかの判定
                m_defensive_mode = CheckDefensiveMode();
                if (m_defensive_mode == false || FarFromBestPoint(100.0f)) {
                    depthAdjuster.ResetDepth(0);
                    stateMachine.ChangeState(eState.MOVE_EXEC, false);
                }
            }
        } else {
            // Past the camera's safe zone, a target in attack range starts ATTACK_WAIT. Otherwise,
            // on ticks, facing is briefly set to LEFT for an unlimited search behind; a hit turns
            // the unit left and walks, and a miss puts the old facing back.
            if (transformex.localPosition.x >= battleCamera.safeZone) {
                // 攻撃者探索
                var ret_target = SearchAttackTargetByRange(m_attack_range);
                if (IsTargetValid(ret_target)) {
                    m_attack_target = ret_target;
                    stateMachine.ChangeState(eState.ATTACK_WAIT, false);
                } else {
                    // 敵のベースキャンプを探す
                    if (tick) {
                        // 向いている方向の戻し
                        var original_dir = moveDirection;
                        m_moveDir = eMoveDirection.LEFT;

                        ret_target = SearchAttackTargetByRange(SEARCH_RANGE_INFINITY);
                        if (ret_target.IsValid()) {
                            SetDirection(eMoveDirection.LEFT, false);
                            depthAdjuster.ResetDepth(0);
                            stateMachine.ChangeState(eState.MOVE_EXEC, false);
                        } else {
                            // 戻す
                            m_moveDir = original_dir;
                        }
                    }
                }
            } else {
                // Units still behind the safe zone keep walking.
                depthAdjuster.ResetDepth(0);
                stateMachine.ChangeState(eState.MOVE_EXEC, false);
            }
        }
        // Clears the added anima cost every frame spent in MOVE_WAIT.
        m_add_anima_cost = 0;
    }

    /// @brief 目的地から離れているかの判定
    /// @return y:目的地から離れている
    private bool FarFromBestPoint(float tolerance) {
        m_best_position = unitManager.cannonUnit.checkedColliders[(int)eCollider.RIGHT].bounds.max.x / unitManager.cannonUnit.transformex.lossyScale.x + (jobType == WeaponParams.eJobType.DEFENDER ? 300 : 220) + OKUtility.UNIT_Y_DISTANCE * (m_line_index - 1);
        float self_x = checkedColliders[(int)eCollider.CENTER].bounds.center.x / transformex.lossyScale.x;
        return System.Math.Abs(m_best_position - self_x) > tolerance;
    }

    private bool IsTargetValid(AttackTarget target) {
        if (target.IsValid() == true) {
            bool isObjectExistence = false;
            // 魔法職だった場合、お城を攻撃できる距離に行かないと攻撃しない様に
            if (jobType == WeaponParams.eJobType.CASTER) {
                if (target.unit.isCoreUnit) {
                    float core_left = globalMaxX - globalCenterX;
                    float my_range = AbilityProc_SearchTargetRange(m_attack_range) * m_world_scale + core_left;

                    float obj_distance = Mathf.Abs(target.unit.unitImage.position.x - unitImage.position.x);

                    if (obj_distance < my_range){
                        isObjectExistence = true;
                    }
                } else {
                    isObjectExistence = true;
                }
            } else {
                isObjectExistence = true;
            }

            if (isObjectExistence) {
                return true;
            }
        }
        return false;
    }

    // 移動実行
    protected void StmHeroUpdateMoveExec() {
        // When moving is disabled, the unit falls back to MOVE_WAIT.
        if (!m_enable_move) {
            stateMachine.ChangeState(eState.MOVE_WAIT, false);
            return;
        }

        if (tick) {
            m_defensive_mode = CheckDefensiveMode();
        }
        // In defensive mode, the unit walks to its holding spot until within 10. Then it faces
        // right, stops depth changes and waits.
        if (m_defensive_mode) {
            // 目的地から大きく離れていたら近づく
            if (FarFromBestPoint(10.0f)) {
                MoveProc( m_best_position );
            } else {
                if (moveDirection != eMoveDirection.RIGHT) {
                    SetDirection(eMoveDirection.RIGHT, false);
                }
                depthAdjuster.Stop();
                stateMachine.ChangeState(eState.MOVE_WAIT, false);
            }
            return;
        } else {
            // 攻撃者探索
            var ret_target = SearchAttackTargetByRange(m_attack_range);
            // A target in range stops the walk and starts ATTACK_WAIT.
            if (IsTargetValid(ret_target)) {
                m_attack_target = ret_target;
                depthAdjuster.Stop();
                stateMachine.ChangeState(eState.ATTACK_WAIT, false);
            } else {

                UnitBase moving_target = null;

                // 攻撃者探索
                ret_target = SearchAttackTargetByRange(SEARCH_RANGE_INFINITY, true, null, true, false);
                // Without any target, the state changes to IDLE, but the code below still runs
                // this frame with a null target, which only adjusts depth.
                if (ret_target.IsValid()) {
                    moving_target = ret_target.unit;
                } else {
                    stateMachine.ChangeState(eState.IDLE, false);
                }

                // 目の前に行って止まる人かどうかを判定：ある位置より前に行こうとしたら、止まる
                if ( transformex.localPosition.x >= battleCamera.safeZone ) {
                    // Past the safe zone, a unit does not walk beyond a target that is still ahead
                    // on its right. It stops on the next tick instead.
                    if (moving_target != null && moving_target.transformex.localPosition.x > transformex.localPosition.x) {
                        if ( tick) {
                            depthAdjuster.Stop();
                            stateMachine.ChangeState(eState.MOVE_WAIT, false);
                            return;
                        }
                    }
                }

                MoveProc(moving_target);

            }
        }
    }

    private void StmHeroExitMoveExec() {
        // Clearing the throttle lets the next walk turn at once.
        m_turn_wait = 0.0f;
    }

    //---------------------------------------------------------------------------
    /*! @fn StmHeroEnterShotExec
     * @brief 発射中開始
     */
    private void StmHeroEnterShotExec() {
        StmBaseEnter();

        // Flight pulls the depth offset to 0 over a time of 30 and clears the added anima cost.
        depthAdjuster.SetTargetDifference(0f,30f);
        m_add_anima_cost = 0;
    }

    public void OnStartAttack() {
        // Runs start-of-attack ability procs and resets the count that limits the attack voice to
        // the first hit.
        AbilityProc_StartAttack();

        m_attack_count = 0;
    }

    //---------------------------------------------------------------------------
    /*! @fn StmHeroEnterAttackExec
     * @brief 攻撃モーション 開始
     */
    protected virtual void StmHeroEnterAttackExec() {
        // Resets the controller and restores normal animation speed before the attack starts.
        m_atk_controller.Reset();
		ChangeAnimationSpeed(1.0f);

        OnStartAttack();
    }

    //---------------------------------------------------------------------------
    /*! @fn private void StmHeroUpdateAttackExec
     * @brief 攻撃モーション
     */
    protected virtual void StmHeroUpdateAttackExec() {
        m_atk_controller.Run();

		// sprite切り替え
        if (IsAngleEnabled() == true) {
            if (m_attack_target.IsValid()) {
                float upside_angle = 0.0f;
                // For angled weapons, the upper body layer weight follows the angle to a target
                // above: the angle between the facing axis and the target, divided by 90. A target
                // 45 degrees up gives 0.5. A target level or below gives 0.
                if (m_attack_target.collider.bounds.center.y > checkedColliders[(int)eCollider.CENTER].bounds.center.y) {
                    upside_angle = Vector2.Angle((moveDirection == eMoveDirection.RIGHT ? Vector2.right : Vector2.left), m_attack_target.collider.bounds.center - checkedColliders[(int)eCollider.CENTER].bounds.center);
                }
                m_anim.SetLayerWeight(1, Mathf.Lerp(0.0f, 1.0f, upside_angle / 90.0f));
            } else {
                m_anim.SetLayerWeight(1, 0);
            }
        }
		
        if( m_atk_controller.IsNeedChangeAnimation() ) {
            // Before the next attack animation, the target is searched again within attack range
            // plus the center collider's radius. Losing it ends the attack through MOVE_WAIT.
            if( m_atk_controller.IsNeedCheckTargetExist() ) {
                float distance = m_attack_range + checkedColliders[(int)eCollider.CENTER].radius;
                m_attack_target = SearchAttackTargetByRange(distance);
                if( !IsTargetValid(m_attack_target)) {
                    stateMachine.ChangeState( eState.MOVE_WAIT, false );
                    return;
                }

                AttackDirection();
            }

            UpdateAnimation();
            m_atk_controller.ResetChangeAnimationFlag();
        }

        // When the attack finishes, it chains only if a target stays within the cancel range.
        // Otherwise the unit goes idle.
        if( m_atk_controller.IsFinishAttack() ) {
            // 次攻撃をするかをチェック
            float cancel_range = m_atk_controller.GetAtkCancelRange(m_last_normal_atk_collision_index);
            m_attack_target = SearchAttackTargetByRange(cancel_range);
            if (!IsTargetValid(m_attack_target)) {
                stateMachine.ChangeState(eState.IDLE, false);
                return;
            }
            AttackDirection();
        }
    }

    protected virtual void StmHeroExitAttackExec() {
		// Leaving the attack resets the animation speed and the aim layer weight.
		ChangeAnimationSpeed(1.0f);

        // 元に戻す
        if (IsAngleEnabled() == true) {
            m_anim.SetLayerWeight(1, 0);
        }
    }

    //---------------------------------------------------------------------------
    /*! @fn private void StmHeroUpdateAttackWait
     * @brief 攻撃待機
     */
    private void StmHeroUpdateAttackWait() {
        // Losing the target sends the unit back to MOVE_WAIT. Otherwise it attacks once the
        // post-attack wait drained in Run reaches 0.
        if ( !m_attack_target.IsValid() ) {
            stateMachine.ChangeState( eState.MOVE_WAIT, false );
        } else if( m_rest_attack_wait_time <= 0 ) {
			AttackDirection();

            stateMachine.ChangeState( eState.ATTACK_EXEC, false );
		}
	}

    protected virtual void StmHeroEnterSMExec() {

        // The special motion only starts in battle: depth stops, the cut-in zoom runs,
        // arts-cancelled alterations end, and the reserve flag and use record are updated.
        if (battleManager.isBattle) {
            depthAdjuster.Stop();  
            // カットシーンズーム
            battleCamera.StartSkillActiveCutinZoomIn( this );
            // SM開始
            specialMotionMgr.ExecMotion();
            // 発動時の特殊効果を止める
            m_alteration_controller.Cancel( Alteration.ALTERATION_CANCEL_TYPE.ARTS );
            m_is_reserve_sm = false;
            BattleActionManager.SetImplRecUseArts();
        }
    }

    protected virtual void StmHeroUpdateSMExec() {

        // Skill用SMの更新
        specialMotionMgr.Run();
        // Each special motion step may ask for a new animation. The flag is reset after
        // UpdateAnimation plays it.
        if( specialMotionMgr.IsNeedChangeAnimation() ) {
            UpdateAnimation();
            specialMotionMgr.ResetChangeAnimationFlag();
        }

        // The special motion ends only when the manager finishes and no cutscene overrides the
        // camera. Then the pause is lifted, the camera and dim are restored, and the unit returns
        // to MOVE_WAIT.
        if( specialMotionMgr.isFinish && !battleCamera.cutSceneOverride ) {
            m_ignore_face_auto_change = false;
            // スキル攻撃ユニット固定
            unitManager.ClearIgnoreStopUnits();

            battleUI.smTotalDamage = 0;

            // ズーム終了
            battleManager.pauseActvSkill = false;
            battleCamera.SetCutSceneController( null ,null, false, 0 );
            battleCamera.OnCutSceneHide( false );
            battleCamera.StartSkillActiveCutinZoomOut();
            stateMachine.ChangeState(eState.MOVE_WAIT, false);
            // 暗転終了
            battleUI.EndDim();
        }
    }

    // ダメージ後の状態表現 - dead end
    protected void StmHeroUpdateDeadBgn() {

        // Death plays in stages. The blow flight ends first, then the death animation plays
        // through once, then the ember frames count down. Only after that does DEAD_END start with
        // the soul effect.
        if (m_is_blow_now) {
            UpdateBlow();
            return;
        }

        depthAdjuster.Stop();

        if (unitAnimation != null) {
            if (unitAnimation.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f) {
                return;
            }
        }

        if( m_dead_ember_frame > 0 ) {
            m_dead_ember_frame--;
            return;
        }

        if (m_dead_end == false) {
            m_dead_end = true;
        }

        stateMachine.ChangeState( eState.DEAD_END, false );

        // 死亡演出開始
        OKUtility.PathAndFile pf = OKUtility.GetPathAndFile( "Eff/Eff_Btl/Eff_Btl_Dead_Unit_Soul" );
        if( pf  == null ) {
            return;
        }

        if ( !ResourceManager.IsOpenAB(pf.path) ) {
            ResourceManager.OpenAB( pf.path );
        }
        
        BattleUnitDeadSoulEffect effect = ResourceManager.LoadToAB<GameObject>( pf.path, pf.file )
                .GetComponent<BattleUnitDeadSoulEffect>();

        // ResetParam runs when the soul effect finishes, putting the unit back on standby with
        // full HP.
        EventDelegate callback = new EventDelegate( ResetParam );
        effect.Init( this, effectGenerator.transformex.transform, battleUI.uiCamera, callback );
    }

    // ダメージ後の状態表現 - dead begin
    protected virtual void StmHeroEnterDeadBgn() {
        // 蘇生時間を設定
        m_add_anima_cost = OKUtility.COST_PENALTY_VALUE;
        // Death adds a cost penalty, which StmHeroUpdateStandby removes one point per
        // COST_PENALTY_COUNT_DOWN_SEC. A penalty of 3 lasts three intervals.
        m_add_anima_cost_count_down_sec = OKUtility.COST_PENALTY_COUNT_DOWN_SEC;

        if(m_unit_killed_me != null) {
            eMoveDirection move_dir;
            // Turns the body to face the killer stored by PostDamage, with a tie facing right,
            // then forgets the killer.
            if(m_unit_killed_me.checkedColliders[(int)eCollider.CENTER].bounds.center.x >= checkedColliders[(int)eCollider.CENTER].bounds.center.x){
                move_dir = eMoveDirection.RIGHT;
            }else{
                move_dir = eMoveDirection.LEFT;
            }
            
            if( m_moveDir != move_dir ) {
                SetDirection( move_dir,false );  
            }

            m_unit_killed_me = null;
        }


        StmBaseEnter();

        // At this point both the current and the previous state may still be a flight state. A
        // unit killed in flight is thrown with 1.5, 300 and 240, and one killed on the ground with
        // 0.8, 400 and 80.
        if(stateMachine.stateCur == eState.SHOT_NORMAL ||
           stateMachine.stateCur == eState.FUCKIN_ATTACK ||
           stateMachine.stateCur == eState.FUCKIN_BOUNDS ||
           stateMachine.stateCur == eState.FUCKIN_STEP || 
           stateMachine.statePrev == eState.SHOT_NORMAL ||
           stateMachine.statePrev == eState.FUCKIN_ATTACK ||
           stateMachine.statePrev == eState.FUCKIN_BOUNDS ||
           stateMachine.statePrev == eState.FUCKIN_STEP) {

            SetBlowParam(1.5f, 300f, 240f, flinchInfo);
        }else{
            SetBlowParam(0.8f,400f,80f, flinchInfo);
        }
        
        m_dead_ember_frame = OKUtility.BATTLE_DEAD_EMBER_FRAME_PLAYER;

        // Death removes the flight effect, resets the elapsed times of every ability value and
        // registers the death with the action manager.
        RemoveShotEffect();
        for (int i = 0; i < m_ability_values.Count; i++) {
            m_ability_values[i].elapsed_time = 0.0f;
        }
        BattleActionManager.playerDeadCount.Add(this);
    }

    protected void StmHeroUpdateDeadEnd() {}

    private void StmHeroUpdatPlyDelight() {
        // Counts the wait down with Time.deltaTime. On the frame it crosses zero, UpdateAnimation
        // finds the win animation and plays it.
        if (m_delight_wait_time > 0) {
            m_delight_wait_time -= Time.deltaTime;
            UpdateAnimation();
        }
    }

    private void StmHeroUpdateTalking() {
        // Returns to idle once the win animation has played past its end.
        AnimatorStateInfo state = m_anim.GetCurrentAnimatorStateInfo(0);
        if (state.IsName(ANIM_NAME_BTL_WIN) == true) {
            if (state.normalizedTime > 1.0f) {
                StateIdle();
            }
        }
    }

    UnitCollision HitTarget2UnitCollision(CollisionHitManager.HitTarget _hit) {

        // Gives null when the hit or either of its objects is missing. The flight updates treat
        // null as no contact.
        if (_hit == null) {
            return null;
        }

        UnitCollision uc = new UnitCollision();
        uc.unit = _hit.unit;
        if (_hit.own_obj != null) {
            uc.own_hit_collision_transform = _hit.trs_own_obj;
        } else {
            return null;
        }

        if (_hit.obj != null) {
            uc.hit_collision_transform = _hit.trs_obj;
        } else {
            return null;
        }

        return uc;
    }

    class UnitCollision {
        public UnitBase unit;
        public Transform hit_collision_transform;
        public Transform own_hit_collision_transform;

        public Vector3 GetHitPosition() {
            // The hit point is halfway between the two colliding transforms.
            return (hit_collision_transform.position + own_hit_collision_transform.position) * 0.5f;
        }
    }

	/// シェルの移動処理
    private void _OnShotMoveProc() {
        // Moves by the current velocity times the frame time, then applies gravity for the frame.
        // With v.y 300, gravity 600 and dt 0.02, the unit rises 6 and v.y becomes 288.
        Vector2 move_dist = m_shot_move_vector * m_delta_time;
        RestrictMove(move_dist.x, move_dist.y );
        m_shot_move_vector.y -= m_shot_gravity_value * m_delta_time;
    }

    /// 弾の移動処理終了時処理
    private void _OnFinishShotMove() {
        // Ends the flight: stops CANNON hits, removes the effect, resets the bounce count and
        // depth, and stops the camera. A bounce count of 0 again makes Damaged ignore hits during
        // the JUMP hop.
        m_hit_manager.FinishHitCollision(CollisionEventListener.eColliderType.CANNON);
        RemoveShotEffect();

        m_bount_count_cur = 0;
        depthAdjuster.ResetDepth(0);

        battleCamera.StateChangeEeee( BattleCamera.eState.MOVE_STOP );
    }

    //---------------------------------------------------------------------------
    /*! @fn StmHeroUpdateShotNormal
     * @brief 通常飛行中
     */
    private void StmHeroUpdateShotNormal() {
        // Flight only advances in battle or during the battle-end effect.
        if (!battleManager.isBattle && !battleManager.isBattleEndEffect) {
            return;
        }

        var targets = m_hit_manager.GetHitTargets();
        CollisionHitManager.HitTarget target = SearchAttackBoundEnemyTarget(targets);
        UnitCollision uc = HitTarget2UnitCollision(target);

        CollisionHitManager.HitTarget friend_target = SearchAttackBoundPlayerTarget(targets);
        UnitCollision friend_uc = HitTarget2UnitCollision(friend_target);

        UnitCollision atk_uc = uc;
        CollisionHitManager.HitTarget atk_target = target;
        // Enemies are preferred. A friend is only used when no enemy is touched and the friend is
        // not flying itself.
        if (atk_uc == null && friend_uc != null &&  friend_uc.unit.IsStateShot() == false) {
            atk_uc = friend_uc;
            atk_target = friend_target;
        }

        UpdateShotFlyEffect();

        // With no boundable contact, the unit keeps falling. On reaching the field line, flight
        // power ends, and the unit hops in battle or stands idle or celebrates otherwise.
        if ( atk_uc == null || atk_uc.unit.IsBoundable == false ) {
			_OnShotMoveProc();

			if( transformex.localPosition.y <= OKUtility.BATTLE_FIELD_Y ) {

                m_can_shot_last_attack = false;
                m_shot_effect_timer = 0f;
                transformex.localPositionY = OKUtility.BATTLE_FIELD_Y;
                if (battleManager.isBattle) {
                    // 落下開始！
					stateMachine.ChangeState( eState.JUMP, false ); 
                } else {
                    if (battleManager.state != BattleManager.eState.WAVE_CLEAR_DELIGHT_EFFECT) {
                        stateMachine.ChangeState(eState.IDLE, false);
                    } else {
                        stateMachine.ChangeState(eState.PLY_DELIGHT, false);
                    }
                }



                // 打上の終わりSE
                SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_BOUND);

                _OnFinishShotMove();
			}
        } else {
            // A boundable contact outside battle does nothing this frame, not even the move.
            if (battleManager.isBattle) {
                //ボスブロックダメージ音
                SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_BRANCH_DAMAGE);

                if (BattleTutorialManager.activeTutorialController != null && atk_uc == friend_uc) {
                    // チュートリアル中はフレンドキャラでバウンドしない
                    return;
                }

                // The new velocity is aimed from this bounce, and the contact is kept so the same
                // collider and friend are not used again.
                m_bound_latest_collider = atk_target.obj;
                m_shot_move_vector = BoundReflectCalc(!(atk_uc == friend_uc));

                m_hit_target_unit_backup = atk_uc.unit;
                m_hit_manager.FinishHitCollision(CollisionEventListener.eColliderType.CANNON);
                m_hit_manager.StartHitCollision(CollisionEventListener.eColliderType.CANNON);

                ChangeShotEffectToNormal();
                // The effect switches to its normal look, and its value is recomputed from the
                // remaining power.
                float maxCooldown = AbilityProc_CannonInfluence( CIRCLE_INFLUENCE_COOLDOWN_SEC);
                m_shot_effect_value = Mathf.Clamp01(m_shot_effect_timer / maxCooldown);

                // An enemy contact stores the hit for OnJumpAttack, plays the bounce attack
                // animation and stops the camera.
                if (atk_uc == uc) {
                    // 初回バウンド攻撃用
                    Vector3 hit_position = atk_uc.GetHitPosition();

                    m_jump_target = atk_uc.unit;
                    m_jump_hit_position = hit_position;
                    m_jump_hit_target = atk_target;
                    // ヒットエフェクト
                    effectGenerator.ReservePreloaded(OKUtility.PATH_EFFECT_HIT_JUMPATTACK_HIT, new Vector3(hit_position.x, hit_position.y, 0));

                    unitAnimation.Play(ANIM_NAME_BTL_ATK_BOUND, 0, 0 );
                    m_current_anim_name = ANIM_NAME_BTL_ATK_BOUND;
                    stateMachine.ChangeState( eState.FUCKIN_ATTACK, false );

                    // カメラ移動停止
                    battleCamera.StateChangeEeee(BattleCamera.eState.MOVE_STOP);

                } else {
                    // フレンドキャラにぶつかったときの演出
                    m_bound_stun_timer = OKUtility.FRIEND_BOUND_STUN_TIME;

                    SetDirection( eMoveDirection.RIGHT, false );
                    // 弾の行動に対応したステートに遷移する
                    stateMachine.ChangeState( eState.FUCKIN_FRIEND_STEP, false );

                    // フレンドキャラエフェクト
                    CreateBoundChargeEffect( friend_uc.unit.unitImage );

                    ((TelvaTixBase)friend_uc.unit).EndCircleInfluence();
                    m_influence_charge = 0f;
                    m_circle_influenced = true;
                    m_influence_cooldown = AbilityProc_CannonInfluence( CIRCLE_INFLUENCE_COOLDOWN_SEC);
                    m_shot_effect_timer = m_influence_cooldown;

                    ((TelvaTixBase)friend_uc.unit).StartBoundReaction();
                }
            }
        }

        // After any contact, the CANNON collision is restarted so the next contacts are collected
        // fresh.
        if (m_hit_manager.hitObjectsCount > 0) {
            m_hit_manager.FinishHitCollision(CollisionEventListener.eColliderType.CANNON);
            m_hit_manager.StartHitCollision(CollisionEventListener.eColliderType.CANNON);
        }
    }

    private void ChangeShotEffectToNormal() {
        if (m_shot_fly_effect != null) {
            m_shot_fly_effect.SetActiveNormal(true);
        }
    }

    //---------------------------------------------------------------------------
    /*! @fn StmHeroEnterFuckinBounds
     * @brief 跳ね飛ばし状態の開始処理
     */
    private void StmHeroEnterFuckinBounds() {
        // Entering a bounce state refreshes the animation and effect, then restarts CANNON hits.
        UpdateAnimation();
        UpdateShotFlyEffect();
        m_hit_manager.FinishHitCollision(CollisionEventListener.eColliderType.CANNON);
        m_hit_manager.StartHitCollision(CollisionEventListener.eColliderType.CANNON);
    }

    //---------------------------------------------------------------------------
    /*! @fn StmHeroUpdateFuckinBounds
     * @brief 跳ね飛ばし状態の更新処理
     */
    private void StmHeroUpdateFuckinBounds() {
        if (!battleManager.isBattle && !battleManager.isBattleEndEffect) {
            return;
        }

        bool is_shot_moving = true;

        UpdateShotFlyEffect();
        // Bounce attacks need an uncancelled, powered flight that is now falling with no stun
        // left. A pending facing flip is applied on the first falling frame of FUCKIN_BOUNDS.
        bool can_attack = !m_shot_canceled && m_can_shot_last_attack && m_shot_move_vector.y < 0 && m_bound_stun_timer <= 0;
        if ( can_attack ) {
            if (change_direction && stateMachine.stateCur == eState.FUCKIN_BOUNDS) {
                change_direction = false;
                SetDirection( moveDirection == eMoveDirection.RIGHT ? eMoveDirection.LEFT : eMoveDirection.RIGHT, false );
            }
			if( m_hit_manager.hitObjectsCount > 0 ) {
			
                var targets = m_hit_manager.GetHitTargets();
                CollisionHitManager.HitTarget target = SearchAttackBoundEnemyTarget(targets);
                UnitCollision uc = HitTarget2UnitCollision(target);

                CollisionHitManager.HitTarget friend_target = SearchAttackBoundPlayerTarget(targets);
                UnitCollision friend_uc = HitTarget2UnitCollision(friend_target);

                UnitCollision atk_uc = uc;
                CollisionHitManager.HitTarget atk_target = target;
                if (atk_uc == null && friend_uc != null && friend_uc.unit.IsStateShot() == false) {
                    atk_uc = friend_uc;
                    atk_target = friend_target;
                }

                if ( atk_uc != null ) {
                    //同じものに当たらない
                    bool is_same = (atk_target.obj == m_bound_latest_collider);
                    //遷移可能
                    bool is_enable = atk_uc.unit.IsBoundable;
                    //戦闘中or戦闘終了演出中
                    bool is_battle = (battleManager.isBattle == true);
                    
                    // Contacts are rejected when they use the same collider as the last bounce,
                    // when the target is not boundable, or outside battle. The friend the unit
                    // last bounced off is also ignored.
                    if (is_same == false && is_enable && is_battle) {

                        // 同じフレンドキャラへの連続ヒットは無視する
                        bool is_same_friend = (atk_uc.unit.isEnemy == false && atk_uc.unit == m_hit_target_unit_backup);
                        if (is_same_friend == false) {
                            m_hit_target_unit_backup = atk_uc.unit;
                            m_bound_latest_collider = atk_target.obj;
                            // ダメージプールへの登録
                            if (atk_uc == uc) {
                                SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_CANNON_DAMAGE);

                                m_jump_target = atk_uc.unit;
                                m_jump_hit_position = atk_uc.GetHitPosition();
                                m_jump_hit_target = atk_target;
                                unitAnimation.Play(ANIM_NAME_BTL_ATK_BOUND, 0, 0 );
                                m_current_anim_name = ANIM_NAME_BTL_ATK_BOUND;
                                stateMachine.ChangeState( eState.FUCKIN_ATTACK, false );

                                // カメラ移動停止
                                battleCamera.StateChangeEeee(BattleCamera.eState.MOVE_STOP);
                            } else {
                                // バウンドさせてスタンさせる
                                SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_BOUND);

                                ((TelvaTixBase)friend_uc.unit).StartBoundReaction();
                                m_bound_stun_timer = OKUtility.FRIEND_BOUND_STUN_TIME;
                                CreateBoundChargeEffect( friend_uc.unit.unitImage );
                                ((TelvaTixBase)friend_uc.unit).EndCircleInfluence();
                                m_influence_charge = 0f;
                                m_circle_influenced = true;
                                m_influence_cooldown = AbilityProc_CannonInfluence( CIRCLE_INFLUENCE_COOLDOWN_SEC);
                                m_shot_effect_timer = m_influence_cooldown;
                                // A friend bounce refills the power to 1 and freezes this unit's
                                // animation until the stun ends. It drops friendly-bounce energy,
                                // faces right and enters FRIEND_STEP.
                                m_shot_effect_value = 1;
                                unitAnimation.speed = 0f;
                                AbilityProc_DropEnergy( SkillManager.eEnergyDropType.FRIENDLY_BOUND );
                                SetDirection( eMoveDirection.RIGHT, false );
                                // 弾の行動に対応したステートに遷移する
                                stateMachine.ChangeState( eState.FUCKIN_FRIEND_STEP, false );
                            }

                            m_shot_move_vector = BoundReflectCalc(!(atk_uc == friend_uc));

                            // スキル効果なし飛び跳ね移動
                            if (m_shot_effect_value < 0.001f) {
                                m_shot_move_vector *= 0.5f;
                                m_shot_effect_value = 0;
                                m_can_shot_last_attack = false;
                            }
                            // A bounce replaces movement for this frame.
                            is_shot_moving = false;
                        }
                    }
                }
            }
        }

        if (m_hit_manager.hitObjectsCount > 0) {
            m_hit_manager.FinishHitCollision(CollisionEventListener.eColliderType.CANNON);
            m_hit_manager.StartHitCollision(CollisionEventListener.eColliderType.CANNON);
        }

        if (is_shot_moving == true) {
            // After hitstop ends, an attacking bounce moves on to FUCKIN_STEP, which waits for the
            // attack animation.
            if (m_damaged_stop_second <= 0 && stateMachine.stateCur == eState.FUCKIN_ATTACK) {
                // この移行がないと参照されることはない
                 stateMachine.ChangeState(eState.FUCKIN_STEP, false );
            }

            // 移動
            _OnShotMoveProc();
            if (transformex.localPosition.y <= OKUtility.BATTLE_FIELD_Y) {

                // Landing works the same way as in StmHeroUpdateShotNormal, and also clears the
                // shot-cancel flag.
                m_can_shot_last_attack = false;
                m_shot_effect_timer = 0f;
                transformex.localPositionY = OKUtility.BATTLE_FIELD_Y;
                if (battleManager.isBattle) {

                    // 落下開始！
                    stateMachine.ChangeState(eState.JUMP, false);  // 待機になるのは ENTER JUMP演出後
                } else {
                    if (battleManager.state == BattleManager.eState.WAVE_CLEAR_DELIGHT_EFFECT) {
                        stateMachine.ChangeState(eState.PLY_DELIGHT, false);
                    } else {
                        stateMachine.ChangeState(eState.IDLE, false);
                    }
                }

                // 打上の終わりSE
                SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_BOUND);

                m_shot_canceled = false;
                _OnFinishShotMove();
                
            }
        }
    }

    private void StmHeroExitFuckinBounds() {

    }

    //---------------------------------------------------------------------------
    /*! @fn StmHeroUpdateFuckinStep
     * @brief 敵への攻撃モーションが終わるまで待機
     */
    private void StmHeroUpdateFuckinStep() {

        // Waits for the bounce attack animation to play through. Then the power value is
        // recomputed, the aerial hit effect shows at the strength left, and the unit flies on.
        AnimatorStateInfo state = m_anim.GetCurrentAnimatorStateInfo(0);
        if (state.IsName(ANIM_NAME_BTL_ATK_BOUND) == true) {
            
            // 終了
            if (state.normalizedTime >= 1.0f) {
                // 再度、効果値を計算
                float maxCooldown = AbilityProc_CannonInfluence( CIRCLE_INFLUENCE_COOLDOWN_SEC);
                m_shot_effect_value = Mathf.Clamp01(m_shot_effect_timer / maxCooldown);
                
                // 撃ち上げ時のヒットエフェクト
                CreateAerialJumpEffect();

                // 弾の行動に対応したステートに遷移する
                stateMachine.ChangeState(eState.FUCKIN_BOUNDS, false);
            }
        }
    }
    
    // フレンドキャラクターカプセル
    private void CreateBoundChargeEffect( Transform target ) {

        // スタート
        GameObject start = preloader.Instantiate( OKUtility.PATH_CANNON_INFLUENCE_MOVE_START );
        Vector3 position = start.transform.localPosition;
        start.transform.parent = effectGenerator.transformex.transform;
        start.transform.position = target.position;
        start.transform.localScale = Vector3.one;
        start.SetActive(true);
        start.AddComponent<PlayOnceAndDelete>();
        position = start.transform.position;
        position.z = -5.0f;
        start.transform.position = position;
        Follower follower = start.AddComponent<Follower>();
        follower.Init( target ); 

        Transform finish = start.transform.Find( "Effect/Particle Ptc01_Ring");

        // 軌跡
        GameObject move_eff = preloader.Instantiate( OKUtility.PATH_CANNON_INFLUENCE_MOVE );
        move_eff.transform.parent = effectGenerator.transformex.transform;
        move_eff.transform.position = start.transform.position;
        if (finish) {
            move_eff.transform.position = finish.position;
        }
        move_eff.transform.localScale = Vector3.one;
        move_eff.SetActive(true);
        move_eff.AddComponent<PlayOnceAndDelete>();
        // The trail's start point is recorded before its z is set to -4. The friend-step update
        // eases toward that recorded point.
        m_influe_move_eff_from = move_eff.transform.position;
        position = move_eff.transform.position;
        position.z = -4.0f;
        move_eff.transform.position = position;
        m_bound_charge_effect = move_eff.transform;

    }

    //---------------------------------------------------------------------------
    /*! @fn StmHeroUpdateFuckinFriendStep
     * @brief フレンドキャラと衝突後停止
     */
    private void StmHeroUpdateFuckinFriendStep() {
        UpdateShotFlyEffect();

        if ( m_bound_charge_effect) {

            // At the full stun time, the weight is 0.25 toward the trail's start point. At half
            // the time it is 0, and Mathf.Lerp clamps the negative values after that, so the trail
            // then sits on this unit.
            float rate = ( m_bound_stun_timer - OKUtility.FRIEND_BOUND_STUN_TIME * 0.5f )/ OKUtility.FRIEND_BOUND_STUN_TIME * 0.5f ;
            Vector3 pos = unitImage.position ;

            pos.x = Mathf.Lerp( pos.x, m_influe_move_eff_from.x , rate );
            pos.y = Mathf.Lerp( pos.y, m_influe_move_eff_from.y , rate );
            m_bound_charge_effect.position = pos;
        }

        // When the stun runs out, the power value is recomputed and animation speed restored.
        // BOUND_STUN_TIME is loaded so Run keeps bounce attacks blocked a while longer.
        if (m_bound_stun_timer < 0.01f) {
            // 再度、効果値を計算
            float maxCooldown = AbilityProc_CannonInfluence( CIRCLE_INFLUENCE_COOLDOWN_SEC);
            m_shot_effect_value = Mathf.Clamp01(m_shot_effect_timer / maxCooldown);
            m_bound_charge_effect = null;
            m_bound_stun_timer = OKUtility.BOUND_STUN_TIME;
            unitAnimation.speed = 1;


            // 撃ち上げ時のヒットエフェクト
            CreateAerialJumpEffect();
            // 弾の行動に対応したステートに遷移する
            stateMachine.ChangeState(eState.FUCKIN_BOUNDS, false);

        }
    }
    
    /// 弾が当たったときに跳ね返る計算を行う
    private Vector2 BoundReflectCalc( bool is_hit_enemy ) {

        // Remaining power picks the behaviour. Below 5.6, the unit aims left and looks for
        // friends. Below 2, it searches only player units. Above 3, it may search opposite its
        // facing. Below 1.5, it heads left, and at 0 opposite searches stop.
        bool is_aire = m_shot_effect_timer < 5.6f;
        bool friend_mode = m_shot_effect_timer < 2.0f;

        var search_target = friend_mode ? BoundTargetSearchType.ONLY_PLAYER : BoundTargetSearchType.NORMAL;
        UnitBase.eMoveDirection move_dir = moveDirection;
        bool allow_move_oppsit_free = m_shot_effect_timer > 3.0f;

        // 飛行時間が残り少ない時は左へ戻す
        if (m_shot_effect_timer < 1.5f) {
            move_dir = UnitBase.eMoveDirection.LEFT;
            if ( m_shot_effect_timer < 0.001f) {
                allow_move_oppsit_free = false; 
            }
        }

        // An enemy hit during the is_aire window aims left to find friends. A friend hit always
        // aims right at enemies only, with the opposite direction allowed.
        if (is_hit_enemy) {
            if (is_aire) {
                // 浮かせている時はフレンドを探すことを優先
                allow_move_oppsit_free = false;
                move_dir = UnitBase.eMoveDirection.LEFT;
            }
        } else {
            // フレンドに当たった
            search_target = BoundTargetSearchType.ONLY_ENEMY;
            allow_move_oppsit_free = true;
            move_dir = UnitBase.eMoveDirection.RIGHT;
        }


        float bound_range = OKUtility.AERIAL_BOUND_MAX_X;
        bound_range = AbilityProc_BoundPower( bound_range);

        eMoveDirection desire_detination = move_dir == eMoveDirection.RIGHT ? eMoveDirection.LEFT : eMoveDirection.RIGHT; // 反対方向

        // Default landing point is the full bound range in the chosen direction, used when no
        // target is found.
        m_bound_target_pos.x = move_dir == eMoveDirection.RIGHT ? bound_range : -bound_range ;
        // During is_aire, the search uses the current facing with prior_enemy off. If nothing is
        // found, a friend hit still goes right and an enemy hit goes left.
        if (is_aire ) {
            move_dir = eMoveDirection.LEFT;
            desire_detination = eMoveDirection.RIGHT;
            if (!SearchBoundTarget( moveDirection, false, bound_range, search_target)) {

                // フレンドキャラクターがいないとき
                if (!is_hit_enemy) {
                    // 一体目のフレンドキャラ
                    move_dir = UnitBase.eMoveDirection.RIGHT;
                    m_bound_target_pos.x = bound_range;
                } else {
                    // 残りのフレンドキャラを探しに行く
                    move_dir = UnitBase.eMoveDirection.LEFT;
                    m_bound_target_pos.x = -bound_range;
                }

            }
        } else  if ( !SearchBoundTarget( move_dir, allow_move_oppsit_free, bound_range, search_target)) {
            if ( !SearchBoundTarget( desire_detination, allow_move_oppsit_free, bound_range, search_target)) {

                if (!is_hit_enemy) {
                    // 一体目のフレンドキャラ
                    move_dir = UnitBase.eMoveDirection.RIGHT;
                    m_bound_target_pos.x = bound_range;
                } else {
                    // 残りのフレンドキャラを探しに行く
                    move_dir = UnitBase.eMoveDirection.LEFT;
                    m_bound_target_pos.x = -bound_range;
                }
            } else {
             move_dir = desire_detination; // 反対方向で見つかった
            }
        }

        // Clamps the horizontal distance to between AERIAL_BOUND_MIN_X and the bound range,
        // keeping its sign.
        float target_x = m_bound_target_pos.x;
        if( target_x < 0 ) {
            target_x = Mathf.Clamp( target_x, -bound_range, -OKUtility.AERIAL_BOUND_MIN_X );
        } else {
            target_x = Mathf.Clamp( target_x, OKUtility.AERIAL_BOUND_MIN_X, bound_range );
        }
        Vector2 new_move_vector = new Vector2( 0, 0);
        float time = OKUtility.AERIAL_BOUND_TIME;       // 放物線がX軸に着弾するのにかかる時間
        float std_v = m_bound_target_pos.y / time;      // x軸から見た速度
        // Launch velocity for a fixed flight time T = AERIAL_BOUND_TIME. vx = target_x / T. vy =
        // target_y / T + g*T/2, using the per-second gravity that _OnShotMoveProc applies.
        float gravity = m_shot_gravity_value * time * 0.5f;
        // For example, with T=1, gravity 600 and a landing 50 below, vy = -50 + 300 = 250. A
        // landing 400 ahead gives vx = 400.
        new_move_vector.y =  std_v + gravity;
        new_move_vector.x = target_x / time;
        // The flip is done later by StmHeroUpdateFuckinBounds, not here.
        if (move_dir != moveDirection) {
            change_direction = true;
        }
        return new_move_vector;
    }

    private bool SearchBoundTarget( 
            UnitBase.eMoveDirection dir,
            bool prior_enemy,
            float bound_range,
            BoundTargetSearchType searchType ) {


        // The search box spans MIN to range ahead in the given direction, scaled by the unit's
        // lossy x scale. With a range of 800 and a MIN of 200, it is centered 500 ahead and 600
        // wide, with a height of 20 and a depth of 400.
        float pos_x = dir == eMoveDirection.RIGHT ? ( bound_range + OKUtility.AERIAL_BOUND_MIN_X ) * 0.5f : - ( bound_range + OKUtility.AERIAL_BOUND_MIN_X ) * 0.5f ;
        // 着地予定地点の周辺を探索範囲とする
        Bounds search_bounds;
        search_bounds = new Bounds( new Vector3( globalCenterX + pos_x * transformex.lossyScale.x
                    , OKUtility.BATTLE_FIELD_Y * transformex.lossyScale.x , 0 ) ,
                new Vector3((bound_range -  OKUtility.AERIAL_BOUND_MIN_X) * transformex.lossyScale.x, 20, 400))  ;

        List<UnitBase> attackTragetList  = new List<UnitBase>();
        // With prior_enemy, enemies are sorted boss-first then core-last, and players follow them.
        // Without it, players come first and the sorted enemies follow. The ONLY_ lists hold just
        // one side.
        if (prior_enemy == true) {
            switch (searchType) {
                case BoundTargetSearchType.NORMAL:
                    attackTragetList.AddRange(unitManager.enemyUnits);
                    {
                        var sort_list = attackTragetList;
                        if (s_boss_first_prior_normal == null) {
                            s_boss_first_prior_normal = delegate (UnitBase a, UnitBase b) {
                                if (a.isBoss == true) {
                                    return -1;
                                }
                                if (b.isBoss == true) {
                                    return 1;
                                }
                                return 0;
                            };
                        }
                        sort_list.Sort(s_boss_first_prior_normal);
                    }
                    {
                        var sort_list = attackTragetList;
                        if (s_core_last_prior_normal == null) {
                            s_core_last_prior_normal = delegate (UnitBase a, UnitBase b) {
                                if (a.isCoreUnit == true) {
                                    return 1;
                                }
                                if (b.isCoreUnit == true) {
                                    return -1;
                                }
                                return 0;
                            };
                        }
                        sort_list.Sort(s_core_last_prior_normal);
                    }
                    attackTragetList.AddRange(unitManager.playerUnits);
                    break;

                case BoundTargetSearchType.ONLY_PLAYER:
                    attackTragetList.AddRange(unitManager.playerUnits);
                    break;

                case BoundTargetSearchType.ONLY_ENEMY:
                    attackTragetList.AddRange( unitManager.enemyUnits);
                    {
                        var sort_list = attackTragetList;
                        if (s_boss_first_prior_enemy == null) {
                            s_boss_first_prior_enemy = delegate (UnitBase a, UnitBase b) {
                                if (a.isBoss == true) {
                                    return -1;
                                }
                                if (b.isBoss == true) {
                                    return 1;
                                }
                                return 0;
                            };
                        }
                        sort_list.Sort(s_boss_first_prior_enemy);
                    }
                    {
                        var sort_list = attackTragetList;
                        if (s_core_last_prior_enemy == null) {
                            s_core_last_prior_enemy = delegate (UnitBase a, UnitBase b) {
                                if (a.isCoreUnit == true) {
                                    return 1;
                                }
                                if (b.isCoreUnit == true) {
                                    return -1;
                                }
                                return 0;
                            };
                        }
                        sort_list.Sort(s_core_last_prior_enemy);
                    }
                    break;
            }
        } else {
            switch (searchType) {
                case BoundTargetSearchType.NORMAL:
                    // 味方の後ろに敵を結合
                    List<UnitBase> enemySorted = new List<UnitBase>();
                    enemySorted.AddRange(unitManager.enemyUnits);
                    {
                        var sort_list = enemySorted;
                        if (s_boss_first_normal == null) {
                            s_boss_first_normal = delegate (UnitBase a, UnitBase b) {
                                if (a.isBoss == true) {
                                    return -1;
                                }
                                if (b.isBoss == true) {
                                    return 1;
                                }
                                return 0;
                            };
                        }
                        sort_list.Sort(s_boss_first_normal);
                    }

                    {
                        var sort_list = enemySorted;
                        if ( s_core_last_normal == null) {
                            s_core_last_normal = delegate (UnitBase a, UnitBase b) {
                                if (a.isCoreUnit == true) {
                                    return 1;
                                }
                                if (b.isCoreUnit == true) {
                                    return -1;
                                }
                                return 0;
                            };
                        }
                        sort_list.Sort( s_core_last_normal );
                    }

                    attackTragetList.AddRange( unitManager.playerUnits);
                    attackTragetList.AddRange(enemySorted);
                    break;

                case BoundTargetSearchType.ONLY_PLAYER:
                    attackTragetList.AddRange(unitManager.playerUnits);
                    break;

                case BoundTargetSearchType.ONLY_ENEMY:
                    attackTragetList.AddRange(unitManager.enemyUnits);
                    {
                        var sort_list = attackTragetList;
                        if (s_boss_first_enemy == null) {
                            s_boss_first_enemy = delegate (UnitBase a, UnitBase b) {
                                if (a.isBoss == true) {
                                    return -1;
                                }
                                if (b.isBoss == true) {
                                    return 1;
                                }
                                return 0;
                            };
                        }
                        sort_list.Sort(s_boss_first_enemy);
                    }
                    {
                        var sort_list = attackTragetList;
                        if ( s_core_last_enemy == null) {
                            s_core_last_enemy = delegate (UnitBase a, UnitBase b) {
                                if (a.isCoreUnit == true) {
                                    return 1;
                                }
                                if (b.isCoreUnit == true) {
                                    return -1;
                                }
                                return 0;
                            };
                        }
                        sort_list.Sort(s_core_last_enemy);
                    }
                    break;
            }
        }

        // Of all colliders meeting the box, the one whose local x distance is closest to the full
        // bound range wins, so farther targets are preferred. For example, with a range of 800, a
        // collider at 700 beats one at 300. List order only decides ties, since the first one
        // found is kept.
        float min_distance = Single.MaxValue;
        Bounds coll_bound;
        UnitBase min_unit = null;
        for (int i = attackTragetList.Count, j = 0; j < i; j++) {
            // Candidates must be other, boundable, living, visible units within the display zone,
            // not on standby and not flying. Friendly core units and the friend last bounced off
            // are also excluded.
            if (attackTragetList[j] == null) {
                continue;
            }
            if ( attackTragetList[j]== this) {
                continue;
            }
            if ( !attackTragetList[j].IsBoundable) {
                continue;
            }
            if (attackTragetList[j].lifeHp <= 0) {
                continue;
            }
            if (attackTragetList[j].isDeadEnd == true) {
                continue;
            }
            if (attackTragetList[j].IsStateLiving() == false) {
                continue;
            }
            if (attackTragetList[j].IsStatePlyStandBy() == true) {
                // 待機ユニット対象外
                continue;
            }
            if (attackTragetList[j].IsHidden()) {
                // 透明は除外
                continue;
            }
            if (attackTragetList[j].transformex.localPosition.x > battleCamera.displayZone ) {
                continue;
            }

            // 味方のコアユニット
            if (attackTragetList[j].isEnemy == false && attackTragetList[j].isCoreUnit == true ) {
                continue;
            }

            if (attackTragetList[j].isEnemy == false && attackTragetList[j] == m_hit_target_unit_backup) {
                continue;
            }

            if ( attackTragetList[j].IsStateShot()) {
                continue;
            }

            // コライダーの座標と対象の座標が射程範囲にいるか判定
            for (int k = attackTragetList[j].sphereColliders.Count, l = 0; l < k; l++) {
                // Inactive colliders, the last bounced collider and colliders whose names mark
                // them as search-skip are never targets.
                if ( !attackTragetList[j].sphereColliders[l].isActiveAndEnabled) {
                    continue;
                }

                //同じものに当たらない
                if (m_bound_latest_collider != null && m_bound_latest_collider.Equals(attackTragetList[j].sphereColliders[l])) {
                    continue;
                }

                // 衝突候補から外す設定になっているものはターゲットに設定し得ない
                if ( IsAerialSearchSkip(attackTragetList[j].sphereColliders[l].name)) {
                    continue;
                }


                coll_bound = attackTragetList[j].sphereColliders[l].bounds;
                if (search_bounds.Intersects(coll_bound) == true) {

                    // Converts the collider center into local space. This position becomes the
                    // bounce target used by BoundReflectCalc.
                    Vector3 lpos = transformex.transform.InverseTransformPoint( coll_bound.center );
                    float distance = Mathf.Abs( Mathf.Abs( lpos.x ) -bound_range);
                    if ( distance < min_distance) {
                        min_distance = distance;
                        min_unit = attackTragetList[j];
                        m_bound_target_pos = lpos;
                    }
                }
            }
        }
        if (min_unit != null) {
            return true;
        }
        return false;
    }

    public bool IsAerialSearchSkip( string name ) {
        // Names no longer than "DmgCannonBullet" are never skipped. Longer ones are skipped when
        // they contain any listed suffix.
        if ( name.Length <= "DmgCannonBullet".Length ) {
            return false;
        }
        for ( int i=0; i<OKUtility.AERIAL_SEARCH_SKIP_SUFFIX.Length; i++ ) {
            if( name.Contains(OKUtility.AERIAL_SEARCH_SKIP_SUFFIX[i]) ) {
                return true;
            }
        }
        return false;
    }

    //---------------------------------------------------------------------------
    /*! @fn StmHeroEnterStandby
     * @brief プレイヤー待機中
     */
    protected void StmHeroEnterStandby() {
        // Units on standby wait off screen at OUT_OF_SCREEN_POSITION_Y.
        transformex.localPositionY = OKUtility.OUT_OF_SCREEN_POSITION_Y;
        UpdateAnimation();
    }

    protected void StmHeroUpdateStandby() {
        // コストのペナルティを時間経過で減らす
        if (m_add_anima_cost <= 0) {
            return;
        }

        m_add_anima_cost_count_down_sec -= m_delta_time;
        if (m_add_anima_cost_count_down_sec <= 0) {
            m_add_anima_cost--;
            m_add_anima_cost_count_down_sec = OKUtility.COST_PENALTY_COUNT_DOWN_SEC;
        }
    }


	//---------------------------------------------------------------------------
    /*! @fn public override void AddEffectsCutSceneHide
     * @brief カットシーンで隠すエフェクトにこのキャラのエフェクトを追加して保存
     */
    public override void AddEffectsCutSceneHide() {

        base.AddEffectsCutSceneHide();

        //エフェクト保存
        if (m_circle_influence_charge != null) {
            BattleEffectGenerator.ActiveEffectInfo info;
            info = effectGenerator.AddCutSceneHide(m_circle_influence_charge.transform, false,true);
            m_saved_list.Add(info);
        }
        if (m_circle_influence != null) {
            BattleEffectGenerator.ActiveEffectInfo info;
            info = effectGenerator.AddCutSceneHide(m_circle_influence.transform, false,true);
            m_saved_list.Add(info);
        }
    }

    public override bool IsStatePlyStandBy() {
        return stateMachine.stateCur == eState.PLY_STANDBY ? true : false;
    }

    public override bool IsStateShotNormal() {
        return ( stateMachine.stateCur == eState.SHOT_NORMAL) ;
    }

    public bool IsStateDelight() {
        // Logs the prefab and state every time it is called.
        Debug.Log(m_unit_prefab.ToString() + "   " + stateMachine.stateCur.ToString());
        return stateMachine.stateCur == eState.PLY_DELIGHT;
    }

    /// <summary>
    /// JUMP counts as a shot state, so the first-flight invulnerability in Damaged and PostDamage
    /// also covers the landing hop.
    /// </summary>
    public override bool IsStateShot() {

        if (stateMachine == null) {
            return false;
        }

        switch (stateMachine.stateCur) {
            case eState.SHOT_NORMAL:
            case eState.FUCKIN_ATTACK:
            case eState.FUCKIN_BOUNDS:
            case eState.FUCKIN_STEP:
            case eState.FUCKIN_FRIEND_STEP:
            case eState.JUMP:
                return true;
        }

        return false;
    }

    public override bool IsStateDown() {
        bool ret = false;

        if (stateMachine == null) {
            return ret;
        }

        switch (stateMachine.stateCur) {
        case eState.PLAYER_DOWN_START:
        case eState.PLAYER_DOWN_IDLE:
        case eState.PLAYER_DOWN_DAMAGE:
        case eState.PLAYER_DOWN_REVERSE:
            ret = true;
            break;
        default :
            break;
        }


        return ret;
    }

    /// <summary>
    /// Only these weapons use the upper-body aim layer in ATTACK_EXEC.
    /// </summary>
    public bool IsAngleEnabled() {
        switch (weaponType) {
        case eWeapon.BOW:
        case eWeapon.RIFLE:
        case eWeapon.PISTOL:
            return true;
        default:
            return false;
        }
    }

    /// <summary>
    /// Only the two dead states count as not living.
    /// </summary>
    public override bool IsStateLiving() {
        eState state = stateMachine.stateCur;
        if (state == eState.DEAD_BGN || state == eState.DEAD_END ) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// States in which a hit shakes the unit.
    /// </summary>
    protected override bool IsStateDamageShake() {
        bool ret = false;

        eState state = stateMachine.stateCur;
        switch (state) {
        case eState.ATTACK_WAIT:
        case eState.IDLE:
        case eState.FLINCH_EXE:
            ret = true;
            break;
        }
        return ret;
    }

    public override bool IsStateAttackExec() {
        // 攻撃判定が出るか
        return stateMachine.stateCur == eState.ATTACK_EXEC
            || stateMachine.stateCur == eState.SM_EXEC;
    }

    public override bool IsAttacking() {
        // 攻撃中の判定
        eState state = stateMachine.stateCur;
        return state == eState.ATTACK_EXEC || state == eState.ATTACK_WAIT; 
    }

    /// <summary>
    /// Skills need alterations to allow arts, and are refused while dying, already in a special
    /// motion, celebrating or hopping.
    /// </summary>
    public override bool IsStateEnableSkill() {

        if (m_alteration_controller.canUseArts == false) {
            return false;
        }

        switch (stateMachine.stateCur) {
            case eState.DEAD_BGN:
            case eState.DEAD_END:
            case eState.SM_EXEC: 
            case eState.PLY_DELIGHT: 
            case eState.JUMP: 
                return false;
        }

        return true;
    }

    public void StateReset() {
        // Immediate change, so the unit enters standby at once.
        SetDirection(eMoveDirection.RIGHT, false);
        stateMachine.ChangeStateImmediate(eState.PLY_STANDBY ); 

    }

    public override void StateIdle() {
        // Units on standby are left alone.
        if (stateMachine.stateCur != eState.PLY_STANDBY) {
            stateMachine.ChangeStateImmediate( eState.IDLE ); 
        }
    }

    /// <summary>
    /// Units on standby or down are left alone. A flying unit loses its horizontal speed and has
    /// its flight ended properly before going idle.
    /// </summary>
    public override void StateIdleStop() {
        if (stateMachine.stateCur != eState.PLY_STANDBY) {

            // ダウン維持
            if (IsStateDown()) {
                return;
            }

            if (IsStateShot()) {
                m_shot_move_vector.x *= 0f;
                _OnFinishShotMove();
            }

            depthAdjuster.Stop();
            stateMachine.ChangeStateImmediate( eState.IDLE ); 
        }
    }

    public void StateDelight(float _waitTime = 0f) {
        depthAdjuster.Stop();
        // The wait delays the win animation, as handled in GetAnimationNameByStateCur.
        m_delight_wait_time = _waitTime;

        stateMachine.ChangeState( eState.PLY_DELIGHT, false );
    }

    public virtual void StateTalking(bool visual = false, bool sound = false) {
        stateMachine.ChangeState(eState.TALKING, false);
    }

    protected override void AttackAnimPlayEnd() {
    }

    protected override bool HasImpactAnimationSpeed() {
		return stateMachine.stateCur == eState.ATTACK_EXEC || stateMachine.stateCur == eState.ATTACK_WAIT;
    }

    /// <summary>
    /// 通常状態にする。
    /// </summary>
    public void ResetParam() {
    
        // Refills HP and down gauge, returns to standby and clears the dead flags.
        m_hpcur = lifeHpMax;
        m_downhp_cur = downHpMax;

        StateReset();
        DeadEndReset();

        UpdateArtsJobTypeIfNeeded();
    }

    /// <summary>
    /// Clears the cost penalty and refills. A living unit resumes in place, keeping its flight or
    /// being set on the ground. A dead unit returns to standby.
    /// </summary>
    public void OnContinue( bool _is_alive ) {

        // 足し算していたコストもリセットします
        m_add_anima_cost = 0;

        // HPを回復する
        m_hpcur = lifeHpMax;
        m_downhp_cur = downHpMax;

        DeadEndReset();

        UpdateArtsJobTypeIfNeeded();

        // 生きていた時はその場で再開、それ以外は待機状態
        if(_is_alive) {

            if ( IsStateShot()) {
                ResumeAnimation();
            } else {
                SetForceLandingPosition();
            }

        } else {
            StateReset();
        }

    }

    // はじき飛ばした時の衝突反動開始
    public void StartBoundReaction() {
        // Starts the 0.2 s squash Run plays.
        m_bound_reaction_time = BOUND_REACTION_TIME;
    }

    //---------------------------------------------------------------------------
    /*! @fn public void SetFinisher
     * @brief ボスを倒した時の演出のための処理
     */
    public void SetFinisher() {

        Debug.Log("SetFinisher Called");
        m_finish_time = FINISH_SLOW_TIME;   // 終了演出のスローモーション用タイマー
        m_is_finisher = true;

        // The target equals the default scale. bounds_scale false makes RunScale grow the image
        // toward it.
        m_target_scale = new Vector3(m_default_scale.x * 1.0f, m_default_scale.y * 1.0f , unitImage.localScale.z); // 拡大目標scale
        m_camera_chase_target = eventReceiver.transformex.transform.Find("Center");
        bounds_scale = false;

    }
    public void ShrinkFinisher() {
        Debug.Log("ShrinkFinisher Called");
        m_is_finisher = true;
        // Sets the same target without touching bounds_scale, so RunScale keeps its current
        // growing or shrinking mode.
        m_target_scale = new Vector3(m_default_scale.x, m_default_scale.y , unitImage.localScale.z); // 縮小目標scale
    }

    public Vector3 GetChasePosition() {
        // フィニッシャー演出に利用
        return m_camera_chase_target.position;
    }
    /// <summary>
    /// True once the image's x scale has reached the target.
    /// </summary>
    public bool CheckScale() {
        // フィニッシャー演出に利用
        return unitImage.localScale.x >= m_target_scale.x;
    }
    /// <summary>
    /// True for idle, walking and standby states.
    /// </summary>
    public bool CheckIdle() {
        // idle系のステートならばtrue
        switch (stateMachine.stateCur) {
        case eState.IDLE:
        case eState.MOVE_WAIT:
        case eState.MOVE_EXEC:
        case eState.PLY_STANDBY:
            return true;
        default:
            return false;
        }
    }
    public bool CheckFinishTime() {
        // タイマーをチェックするため単独の関数に
        if (m_finish_time <= 0) {
            return true;
        }
        return false;

    }
    public bool IsLeader() {
        return m_is_leader;
    }
    public bool IsFriend() {
        return m_is_friend;
    }

    //---------------------------------------------------------------------------
    /*! @fn public void ForceFlinch()
     * @brief 怯みを強制的に発生させる
     */
    public void ForceFlinch(UnitBase _caller, float _power, bool _reverse) {
        // Stores the attacker for knockback direction, then enters the flinch states with _power
        // seconds of slide.
        flinchInfo.attacker = _caller;
        
        m_frinch_time = _power;
        m_flinch_inverse = _reverse;
        stateMachine.ChangeState(eState.FLINCH_BGN, false);
    }
    public bool IsBaller() {
        return m_job_type == WeaponParams.eJobType.ARIAL;
    }
    /// @brief 待機するかの判定を行う
    protected virtual bool CheckDefensiveMode() {
        // Decides whether the unit should hold back. ARIAL and ATTACKER never do. DEFENDER uses
        // DEFENDER_MAX_HEIGHT, while CASTER and SHOOTER use their attack height.
        int cnt = 0;
        float head_top = 0;

        switch (jobType) {
            case WeaponParams.eJobType.ARIAL:
            case WeaponParams.eJobType.ATTACKER:
                return false;
            case WeaponParams.eJobType.DEFENDER:
                head_top = DEFENDER_MAX_HEIGHT;
                for (var i = 0; i < unitManager.enemyUnits.Count; ++i) {
                    // Enemies are counted after the search type filter, which always lets bosses
                    // through. A boss only counts when its collider bottom is at or under
                    // head_top. For example, a shooter reaching 300 facing only a boss whose
                    // bottom is at 350 holds back.
                    if (m_search_target_type == UnitBase.eFindTargetType.FLY_ONLY && !unitManager.enemyUnits[i].isFlying && !unitManager.enemyUnits[i].isBoss) {
                        continue;
                    }
                    if (m_search_target_type == UnitBase.eFindTargetType.GROUND_ONLY && unitManager.enemyUnits[i].isFlying && !unitManager.enemyUnits[i].isBoss) {
                        continue;
                    }
                    if (unitManager.enemyUnits[i].isBoss) {
                        if (unitManager.enemyUnits[i].checkedColliders[(int)eCollider.CENTER].bounds.min.y / unitManager.enemyUnits[i].transformex.lossyScale.y > head_top) {
                            continue;
                        }
                    }
                    ++cnt;
                }
                return (cnt == 0) ? true : false;
            case WeaponParams.eJobType.CASTER:
            case WeaponParams.eJobType.SHOOTER:
            // attackableHeightよりも高い敵しか居なかったら
                head_top = m_enable_atk_height;
                for (var i = 0; i < unitManager.enemyUnits.Count; ++i) {
                    if (m_search_target_type == UnitBase.eFindTargetType.FLY_ONLY && !unitManager.enemyUnits[i].isFlying && !unitManager.enemyUnits[i].isBoss) {
                        continue;
                    }
                    if (m_search_target_type == UnitBase.eFindTargetType.GROUND_ONLY && unitManager.enemyUnits[i].isFlying && !unitManager.enemyUnits[i].isBoss) {
                        continue;
                    }
                    if (unitManager.enemyUnits[i].isBoss) {
                        if (unitManager.enemyUnits[i].checkedColliders[(int)eCollider.CENTER].bounds.min.y / unitManager.enemyUnits[i].transformex.lossyScale.y > head_top) {
                            continue;
                        }
                    }
                    ++cnt;
                }
                return (cnt == 0) ? true : false;
            default:
                return false;
        }
    }

    public void SetReady() {
        stateMachine.ChangeState( eState.READY, false ); 
    }

    public bool IsStateReadyNext() {
        return stateMachine.stateNext == eState.READY;
    }

    public bool IsStateReady() {
        return stateMachine.stateCur == eState.READY; 
    }

    public bool IsStateDeadPrev() {
        return stateMachine.statePrev == eState.DEAD_END || stateMachine.statePrev == eState.DEAD_BGN;
    }

    /// <summary>
    /// A pending special motion, non-combat states, death and special motions block damage.
    /// SHOT_NORMAL blocks it only before the first bounce.
    /// </summary>
    public override bool IsStateNoDamage() {
        if (m_is_reserve_sm) {
            return true;
        }

        switch (stateMachine.stateCur) {
            case eState.PLAYER_DOWN_REVERSE:
            case eState.PLY_DELIGHT:
            case eState.PLY_STANDBY: 
            case eState.READY: 
            case eState.TALKING: 
            case eState.DEAD_BGN: 
            case eState.DEAD_END: 
            case eState.SM_EXEC: 
            return true;
            case eState.SHOT_NORMAL: 
            if (m_bount_count_cur == 0) {
                return true;
            }
            break;
            default:
            break;
        }

        return false;
    }
    public override bool IsStateCanDodge() {
        bool is_OK = false;
        // Dodging needs free movement and an ordinary standing, attacking, guarding, hopping or
        // ready state.
        if ( !m_alteration_controller.stopMoving )
        {
            switch (stateMachine.stateCur)
            {
                case eState.IDLE:
                case eState.MOVE_WAIT:
                case eState.MOVE_EXEC:
                case eState.ATTACK_EXEC:
                case eState.ATTACK_WAIT:
                case eState.GUARD_BGN:
                case eState.GUARD_EXE:
                case eState.JUMP:
                case eState.READY:
                    is_OK = true;
                    break;
            }
        }
        return is_OK;
    }

    //---------------------------------------------------------------------------
    /*! @fn public void InitFace()
	 * @brief 開始時の表情設定
	 */
    private void InitFace() {
        // Finds the first transform named "Head" among all descendants, including inactive ones.
        // Its direct children with "Face" in their name are stored by name.
        m_faces.Clear();
        
        Transform head = null;
        Transform[] trss = eventReceiver.GetComponentsInChildren<Transform>(true);
        foreach (Transform trs in trss) {
            if (trs.name == "Head") {
                head = trs;
                break;
            }
        }
        if (head) {
            foreach (Transform trs in head) {
                if (trs.name.Contains("Face")) {
                    if( m_faces.ContainsKey( trs.name ) == false ) {
                        // A duplicate face name keeps the first one and logs the full path of the
                        // duplicate.
                        m_faces.Add( trs.name, trs );
                    } else {

                        // テクスチャ名重複

                        string msg = "キャラの表情名に重複があります:" + trs.name;

                        // パスを表示する
                        string path = trs.name;
                        Transform parent = trs.parent;
                        while (parent != null) {
                            path = parent.name + "/" + path;
                            parent = parent.parent;
                        }
                        msg += "\n" + path; 

                        Debug.LogError( msg );
                    }
                }
            }
        }
    }

    //---------------------------------------------------------------------------
    /*! @fn public void SetFace
	 * @brief 表情設定
	 */
	public void SetFace( eFace expr ) {
        // Faces missing from the map, such as CUSTOM, change nothing.
        if( m_face_map.ContainsKey( expr ) ) {
            string name = m_face_map[expr];
            SetFace( name );
        }
    }

    /// @brief 表情名で表情を設定
    public void SetFace(string _face_name, bool isCustom = false) {
        bool exist = m_faces.ContainsKey(_face_name);
        // A known name shows only that face. A null or empty name hides every face. An unknown
        // name changes nothing.
        if (exist || string.IsNullOrEmpty(_face_name)) {
            // A custom face set during a special motion sticks until the motion ends.
            if (isCustom == true && stateMachine.stateCur == eState.SM_EXEC) {
                m_ignore_face_auto_change = true;
            }

            // すでにある表情を隠す
            foreach (Transform trs in m_faces.Values) {
                trs.gameObject.SetActive(false);
            }

            if (exist) {
                m_faces[_face_name].gameObject.SetActive(true);
            }
        }
    }

    // シェルの所属するアセットバンドルパス取得
    public override string GetABPath() {
        return m_shell_path;
    }

	/// @brief アーツ素材の格納されているbundlepathを返します
	public virtual string GetArtsPath() {
		// Takes five characters starting at index 4 of the weapon prefab name. For example,
		// "abcdefghij" gives "efghi". Names shorter than nine characters throw.
		return "Unit/Arts/" + m_player_data.weaponPrefabABName.Substring(4
				, 5); 
	}

    public Material GetMaterial() {
        return m_material;
    }

    public void CacheVoice() {
        // Preloads voice ids 2 through 18 except 14, 16 clips in all.
        for (int i = 2; i <= 18; ++i ) {
            if (i == 14) {
                continue;
            }
            //id番目のファイル名取得
			String ogg_sheet_name = GetVoiceObjName(i);

            //ボイスをキャッシュロード
			GlobalObject.Instance.soundManager.AddClipCache( m_voice_path, ogg_sheet_name, true);
		}
    }

	/// <summary>
	/// バトルボイス再生
	/// </summary>
	/// <param name="_voiceId">Voice identifier.</param>
	/// <param name="play_rate">Play rate.</param>
	public virtual VoiceSoundController.VoiceId PlayVoice( SoundInfo.eBattleVoiceGroup _voiceId, float play_rate = 1.0f ) {

		// Picks a voice for the group, then rolls play_rate. At 1.0 the roll always passes, since
		// the random value never exceeds 1.
		VoiceSoundController.VoiceId play_voice_id = VoiceSoundController.VoiceId.NONE;

		switch( _voiceId ){
			case SoundInfo.eBattleVoiceGroup.ARTS:
				play_voice_id = VoiceSoundController.battleArtsVoiceIDList[ UnityEngine.Random.Range(0, VoiceSoundController.battleArtsVoiceIDList.Count) ];
				break;
			case SoundInfo.eBattleVoiceGroup.START:
				play_voice_id = VoiceSoundController.battleStartVoiceIDList[ UnityEngine.Random.Range(0, VoiceSoundController.battleStartVoiceIDList.Count) ];
				break;

            case SoundInfo.eBattleVoiceGroup.ATTACK:
                // Attack voices come from the unit's own controller. An empty list returns NONE
                // before the roll.
                var attacks = m_voice_sound_controller.GetBattleAttackVoiceList();
                if (attacks.Count == 0) {
                    return VoiceSoundController.VoiceId.NONE;
                }
                play_voice_id = attacks[ UnityEngine.Random.Range(0,attacks.Count)];
			break;

			case SoundInfo.eBattleVoiceGroup.DAMAGE:
				// Damage picks from every entry except the last, since the integer Random.Range
				// excludes its upper bound. DOWN_DAMAGE always uses that last entry.
				play_voice_id = VoiceSoundController.battleDamageVoiceIDList[ UnityEngine.Random.Range(0, VoiceSoundController.battleDamageVoiceIDList.Count-1) ];
				break;

			case SoundInfo.eBattleVoiceGroup.DOWN_DAMAGE:
				play_voice_id = VoiceSoundController.battleDamageVoiceIDList[ VoiceSoundController.battleDamageVoiceIDList.Count-1 ];
				break;

			case SoundInfo.eBattleVoiceGroup.DEAD:
				play_voice_id = VoiceSoundController.VoiceId.BATTLE_DEAD;
				break;

			case SoundInfo.eBattleVoiceGroup.BUFF:
				play_voice_id = VoiceSoundController.VoiceId.BATTLE_BUFF;
				break;

			case SoundInfo.eBattleVoiceGroup.DEBUFF:
				play_voice_id = VoiceSoundController.VoiceId.BATTLE_DEBUFF;
				break;

			case SoundInfo.eBattleVoiceGroup.WIN:
				play_voice_id = VoiceSoundController.VoiceId.BATTLE_LAST_ATTACK_WIN;
				break;

			case SoundInfo.eBattleVoiceGroup.LOSE:
				play_voice_id = VoiceSoundController.VoiceId.BATTLE_LAST_DEAD_LOSE;
				break;
		}

        //再生判定確率判定
        float rand=UnityEngine.Random.Range(0f, 1f);
        if ( play_rate < rand)
        {
            return VoiceSoundController.VoiceId.NONE;
        }

		// 再生
		if( play_voice_id != VoiceSoundController.VoiceId.NONE && m_voice_sound_controller != null ) {
			m_voice_sound_controller.PlayVoice( play_voice_id,false );
			return play_voice_id;
		}
		return VoiceSoundController.VoiceId.NONE;
	}

	/// 範囲指定で再生するボイスIDを取得
	public int GetBattleVoiceId( int start, int end ) {
		// Both ends are included. For example, (3, 5) returns 3, 4 or 5.
		return UnityEngine.Random.Range( start, end + 1);
	}

	/// @brief 遠距離職かの判定
	/// @return 魔法職・射撃職ならtrue
    public override bool IsRanged() {
		if (jobType == WeaponParams.eJobType.CASTER || jobType == WeaponParams.eJobType.SHOOTER) {
			return true;
		}
		return false;		
    }

    /// @brief 個別攻撃の時の方向計算 ターゲットを向く処理
    protected void AttackDirection() {
        // Faces the target's collider, and faces right when the x values are equal.
        if (m_attack_target == null || m_attack_target.collider == null) {
            return;
        }
        var attackDirection = unitImage.position.x <= m_attack_target.collider.transform.position.x ? eMoveDirection.RIGHT : eMoveDirection.LEFT;
        if (moveDirection != attackDirection) {
            SetDirection(attackDirection, false);
        }
    }

    public override void PlayVoiceBuff( bool isBuff ){
		// ボイス再生中なら鳴らさない
		if( GlobalObject.Instance.soundManager.IsVoicePlaying( m_voice_path ) ) {
			return;
		}

		if( isBuff ) {
			PlayVoice( SoundInfo.eBattleVoiceGroup.BUFF );
		} else {
			PlayVoice( SoundInfo.eBattleVoiceGroup.DEBUFF );
		}
    }

	// 死亡ボイス再生
    private void PlayDeadVoice() {
        // Speaks only for a living unit that has not just left a dead state.
        if (IsStateDeadPrev()==false && IsStateLiving() == true) {
            PlayVoice(SoundInfo.eBattleVoiceGroup.DEAD);
        }
    }

    public override float GetAnimationSpeed() {
        // Animation stopping alterations win. Walking states use the move speed, attack states use
        // the attack speed, and every other state plays at 1.
        if ( m_alteration_controller.stopAnimaion ) {
            return 0f;
        }

        eState state = stateMachine.stateCur;
        switch (state) {
            case eState.IDLE:
            case eState.MOVE_WAIT:
            case eState.MOVE_EXEC:
            return m_alteration_controller.moveAnmSpeed * AbilityProc_MoveSpeed();
            case eState.ATTACK_EXEC:
            case eState.ATTACK_WAIT:
            return m_alteration_controller.attackAnmSpeed * AbilityProc_AttackSpeed();
            default:
            return 1.0f;
        }
    }

    public override void AddSharedOption(SkillAbilityInfo _skill) {
        // Shares a copy of the option linked to this unit's id, given to every other non-core
        // player unit matching the scope. Scopes other than these three reach them all.
        SkillAbilityInfo copy_info = _skill.Clone();
        copy_info.conditions.Add(new SkillAbilityInfo.Condition(SkillManager.eConditionType.LINKED_UNIT, m_player_data.unit_id, 1));

        for (int i = 0; i < unitManager.playerUnits.Count; i++) {
            if (unitManager.playerUnits[i].isCoreUnit || unitManager.playerUnits[i].Equals(this)) {
                continue;
            }

            switch (_skill.scope) {
                case SkillManager.eAbilityScope.JOBTYPE:
                    if ((int)unitManager.playerUnits[i].jobType != _skill.scope_param) {
                        continue;
                    }
                    break;
                case SkillManager.eAbilityScope.GENDER:
                    if (((TelvaTixBase)unitManager.playerUnits[i]).m_player_data.gender != _skill.scope_param) {
                        continue;
                    }
                    break;
                case SkillManager.eAbilityScope.TYPE:
                    if (((TelvaTixBase)unitManager.playerUnits[i]).m_player_data.category != _skill.scope_param) {
                        continue;
                    }
                    break;
            }

            unitManager.playerUnits[i].AddOption(copy_info);
        }
    }

    /// <summary>
    /// The other half of sharing: copies a teammate's shared option when this unit matches its
    /// scope, linked to that teammate's id.
    /// </summary>
    public override void SearchSharedOption() {
        for (int i = 0; i < unitManager.playerUnits.Count; i++) {
            if (unitManager.playerUnits[i].isCoreUnit || unitManager.playerUnits[i].Equals(this)) {
                continue;
            }

            SkillAbilityInfo skill_info= unitManager.playerUnits[i].GetSharedOption();
            if (skill_info == null) {
                continue;
            }

            switch (skill_info.scope) {
                case SkillManager.eAbilityScope.JOBTYPE:
                    if ((int)jobType != skill_info.scope_param) {
                        continue;
                    }
                    break;
                case SkillManager.eAbilityScope.GENDER:
                    if (m_player_data.gender != skill_info.scope_param) {
                        continue;
                    }
                    break;
                case SkillManager.eAbilityScope.TYPE:
                    if (m_player_data.category != skill_info.scope_param) {
                        continue;
                    }
                    break;
            }

            SkillAbilityInfo copy_info = skill_info.Clone();
            copy_info.conditions.Add(new SkillAbilityInfo.Condition(SkillManager.eConditionType.LINKED_UNIT, ((TelvaTixBase)unitManager.playerUnits[i]).m_player_data.unit_id, 1));
	        AddOption(copy_info);
	    }
	}

	/// @brief 技の職種を更新
    public override void UpdateJobTypes() {
        base.UpdateJobTypes();

        // Units without a special motion keep the base job types. Others add their own job and any
        // extra job from abilities.
        if (m_player_data.special_motion_info == null) {
            return;
        }

        // 職種と追加の職種を技の属性として持つ
        m_job_types.Add(jobType);
        WeaponParams.eJobType extend_job = AbilityProc_AddJobType();
        if (extend_job != WeaponParams.eJobType.NONE) {
            m_job_types.Add(extend_job);
        }
    }

    /// <summary>
    /// 飛行中エフェクト
    /// </summary>
    protected class ShotFlyEffect {
        /// <summary>
        /// The root object holds every sprite renderer, particle system and animator found when the
        /// effect was created. first and normal are its "FirstAttack" and "NormalAttack" children.
        /// </summary>
        private GameObject root;
        private GameObject first;
        private GameObject normal;
        private Transform trsRoot;
        private SpriteInfo[] spriteInfoArray;
        private ParticleInfo[] particleInfoArray;
        private Animator[] animatorArray;
        private ParticleSystem[] particleArray;
        private float effValue;

        /// <summary>
        /// Caches each renderer and particle system with its starting alpha, so later fading scales
        /// from the authored alpha.
        /// </summary>
        public ShotFlyEffect(GameObject obj) {
            root = obj;
            trsRoot = obj.transform;

            SpriteRenderer[] renderers = obj.GetComponentsInChildren<SpriteRenderer>(true);
            List<SpriteInfo> sprite_infos = new List<SpriteInfo>();
            foreach (SpriteRenderer sprite_renderer in renderers) {
                sprite_infos.Add(new SpriteInfo(sprite_renderer));
            }
            spriteInfoArray = sprite_infos.ToArray();

            ParticleSystem[] particles = obj.GetComponentsInChildren<ParticleSystem>(true);
            List<ParticleInfo> particle_infos = new List<ParticleInfo>();
            foreach (ParticleSystem particle in particles) {
                particle_infos.Add(new ParticleInfo(particle));
            }
            particleInfoArray = particle_infos.ToArray();

            particleArray = obj.GetComponentsInChildren<ParticleSystem>(true);
            animatorArray = obj.GetComponentsInChildren<Animator>(true);

            Transform child = trsRoot.Find("FirstAttack");
            if (child) {
                first = child.gameObject;
            }
            child = trsRoot.Find("NormalAttack");
            if (child) {
                normal = child.gameObject;
            }
        }

        public GameObject Root {
            get {
                return root;
            }
        }

        public void SetActive(bool active) {
            root.SetActive(active);
        }

        /// 初回攻撃用と通常攻撃用の切り替え
        public void SetActiveNormal(bool active) {
            // Needs both children. It shows either the first-attack look or the normal look.
            if (first == null || normal == null) {
                return;
            }
            first.SetActive(!active);
            normal.SetActive(active);
        }

        /// 効果の度合いを反映
        public void UpdateEffect(float value) {
            // Alpha follows the new value at once, but scale eases halfway each call. From 0
            // toward 1, the scale goes 0.5, 0.75, 0.875.
            effValue = Mathf.Lerp(effValue, value, 0.5f);
            foreach (SpriteInfo sprite_info in spriteInfoArray) {
                sprite_info.SetAlpha(value);
            }
            foreach (ParticleInfo particle_info in particleInfoArray) {
                particle_info.SetAlpha(value);
            }
            float scale = Mathf.Clamp01(effValue);
            trsRoot.localScale = Vector3.one * scale;
        }

        public void SetDirection(UnitBase.eMoveDirection dir) {
            // Zeroes y rotation after the direction is set, as AddShotEffect does.
            EffectController.SetDirection(root, dir, false);
            trsRoot.localEulerAngles = new Vector3(trsRoot.localEulerAngles.x, 0f, trsRoot.localEulerAngles.z);
        }

        public void Destroy() {
            // Destroys the root and drops the cached arrays.
            UnityEngine.Object.Destroy(root);
            root = null;
            spriteInfoArray = null;
            particleInfoArray = null;
        }

        public void SetSpeed(float speed) {
            // Sets speed on every cached animator and particle system, freezing or resuming the
            // effect with the unit.
            if (animatorArray != null) {
                foreach (Animator animator in animatorArray) {
                    animator.speed = speed;
                }
            }
            if (particleArray != null) {
                foreach (ParticleSystem particle in particleArray) {
                    particle.playbackSpeed = speed;
                }
            }
        }

        private class SpriteInfo {
            private SpriteRenderer renderer;
            private float defaultAlpha;

            public SpriteInfo(SpriteRenderer _renderer) {
                renderer = _renderer;
                defaultAlpha = renderer.color.a;
            }

            public void SetAlpha(float value) {
                Color color = renderer.color;
                // Scales the starting alpha. A default of 0.8 at value 0.5 gives 0.4.
                color.a = Mathf.Lerp(0f, defaultAlpha, value);
                renderer.color = color;
            }
        }

        private class ParticleInfo {
            private GameObject root;
            private ParticleSystem particle;
            private float defaultAlpha;

            public ParticleInfo(ParticleSystem _particle) {
                root = _particle.gameObject;
                particle = _particle;
                defaultAlpha = particle.startColor.a;
            }

            public void SetAlpha(float value) {
                Color color = particle.startColor;
                color.a = Mathf.Lerp(0f, defaultAlpha, value);
                particle.startColor = color;
                // Particles below 0.1 are switched off entirely, and switched back on at higher
                // values.
                if (value < 0.1f) {
                    if (root.activeSelf) {
                        root.SetActive(false);
                    }
                } else if (!root.activeSelf) {
                    root.SetActive(true);
                }
            }
        }
    }

    /// バウンド先の探索種別
    private enum BoundTargetSearchType {
        /// <summary>
        /// NORMAL mixes players and enemies, and the ONLY_ values restrict the search to one side.
        /// </summary>
        NORMAL,
        ONLY_PLAYER,
        ONLY_ENEMY,
    }

    /// 表情
    public enum eFace {
        /// <summary>
        /// CUSTOM and MAX have no entry in the face name map.
        /// </summary>
        NORMAL,
        BRAVE,
        JOY,
        SAD,
        CUSTOM,
        MAX,
    }

    /// 状態
    public enum eState {
        /// <summary>
        /// Order matters: PostDamage tests PLAYER_DOWN_START to PLAYER_DOWN_REVERSE and
        /// FUCKIN_ATTACK to FUCKIN_FRIEND_STEP as ranges, so states inside those runs must stay
        /// consecutive.
        /// </summary>
        IDLE,
        MOVE_WAIT,
        MOVE_EXEC,
        ATTACK_EXEC,
        ATTACK_WAIT,
        DEAD_BGN,
        DEAD_END,
        SM_EXEC,
        GUARD_BGN,
        GUARD_EXE,
        FLINCH_BGN,
        FLINCH_EXE,
        PLAYER_DOWN_START,
        PLAYER_DOWN_IDLE,
        PLAYER_DOWN_DAMAGE,
        PLAYER_DOWN_REVERSE,
        PLY_DELIGHT,
        PLY_STANDBY,
        SHOT_NORMAL,
        FUCKIN_ATTACK,
        FUCKIN_BOUNDS,
        FUCKIN_STEP,
        FUCKIN_FRIEND_STEP,
        JUMP,
        READY,
        TALKING,
    }

}
