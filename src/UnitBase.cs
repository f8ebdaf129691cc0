/*
 * UnitBase is the shared battle-unit base for both sides. It holds stats, HP and down gauge, body
 * colliders, animators, effects and an ordered list of ability skills, while derived classes
 * supply the state machine, the state queries and the real damage reaction. InitCommon runs after
 * the prefab is loaded; it asks CreateStateMachine for a machine and, only if one comes back,
 * gathers animators and body colliders, picks the extreme colliders and sets up facing, shadow,
 * hit manager and alteration controller. Run is the per-frame update. It refreshes collider
 * extremes and cached X bounds, counts down the hit cooldown, tick and hit stop (returning early
 * while stopped), then steps abilities, alterations, depth, the state machine, shake, shadow and
 * queued heal numbers. Animation events reach EventBaseColliderAtkEnable, attacks resolve in
 * AttackProc through CalcDamageValue, and the AbilityProc_ methods, gated by m_skill_init and
 * CheckConditions, scale stats and damage along that path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using DamageValue = System.Single;

/// <summary>
/// The virtual Init overloads, CreateStateMachine, GetAnimationNameByStateCur, Damaged, PostDamage,
/// EventUnitAttack and EventUnitAttackCollisionEnd only log an error here, so a usable unit must be
/// a derived class that overrides them.
/// </summary>
public class UnitBase :
		IUnitBase,
		IEventBase
{

	public const float HIT_COOLDOWN_TIME = 7f;

	// Animation settings.
	public const string ANIM_NAME_BTL_ATK_NORMAL = "Btl_Atk";
	public const string ANIM_NAME_BTL_ATK_SPM = "Btl_Sp";
	public const string ANIM_NAME_BTL_LEADER_SKILL = "Btl_LS";
	public const string ANIM_NAME_BTL_ATK_BOUND = "Btl_Atk_Bound";
	public const string ANIM_NAME_BTL_DAMAGE = "Btl_Dmg";
	public const string ANIM_NAME_BTL_DEAD = "Btl_Dead";
	public const string ANIM_NAME_BTL_FLY = "Btl_Fly";
	public const string ANIM_NAME_BTL_IDLE = "Btl_Idle";
	public const string ANIM_NAME_BTL_MOVE = "Btl_Move";
	public const string ANIM_NAME_BTL_SKL_ACTIVE = "Btl_Skl_A01";
	public const string ANIM_NAME_BTL_SKL_ATK_STRONG = "Btl_Skl_P01";
	public const string ANIM_NAME_BTL_WIN = "Btl_Win";
	public const string ANIM_NAME_BTL_GUARD = "Btl_Guard";
	public const string ANIM_NAME_BTL_JUMP = "Btl_Jump";
	public const string ANIM_NAME_BTL_ASSAULT_MOVE = "Btl_AssaultMove";
	public const string ANIM_NAME_BTL_ASSAULT_ATTACK = "Btl_AssaultAttack";
	public const string ANIM_NAME_BTL_SHIELD_BREAK = "Btl_ShieldBreak";

	public const string ANIM_NAME_DOWN_START = "Down";
	public const string ANIM_NAME_DOWN_IDLE = "Down_Idle";
	public const string ANIM_NAME_DOWN_REVERSE = "Down_Reverse";
	public const string ANIM_NAME_DOWN_DAMAGE = "Down_Damage";
	
	/// <summary>
	/// PlayEffect compares the current animation against ANIM_NAME_BTL_DEAD to decide whether the
	/// dead-ember seed is used.
	/// </summary>
	public const string ANIM_NAME_BTL_BIRTH = "Birth";

	public const string SM_CUTIN_EFFECT_PREFAB_PATH = "Eff/Eff_Btl_Skl_CutIn/SMCutin/Prefab";
	public const string SM_CUTIN_EFFECT_PREFAB_NAME = "SpecialMotionCutin";

	public const string BOSS_CUTIN_EFFECT_PREFAB_NAME = "BossCutin";
	/// <summary>
	/// Values are grouped by thousands. The second ground and fly group reuses 20000 to 20008 from
	/// the first group, so for example ENEMY_GROUND_GROUND_TOP equals ENEMY_BASE_S and a switch
	/// cannot list both names as separate cases.
	/// </summary>
	public enum eComponentId
	{
		PLAYER_BASE = 10000,					// 10000番台 : プレイヤー汎用
		
		// 20000番台 : 雑魚キャラ
		ENEMY_BASE_S	= 20000,
		ENEMY_SHIELD	= 20001,
		ENEMY_CANNON	= 20002,
		ENEMY_ARCHER	= 20003,
		ENEMY_FLY_S		= 20004,
		ENEMY_MAGICIAN	= 20005,
		ENEMY_HERO		= 20006,
		ENEMY_FLY		= 20007,
		ENEMY_KAMIKAZE	= 20008,

		ENEMY_GROUND_GROUND_TOP	= 20000,
		ENEMY_GROUND_ALL_TOP	= 20001,
		ENEMY_GROUND_ALL_GROUND	= 20002,
		ENEMY_GROUND_ALL_FLY	= 20003,
		ENEMY_FLY_GROUND_TOP	= 20004,
		ENEMY_FLY_ALL_TOP		= 20005,
		ENEMY_FLY_ALL_GROUND	= 20006,
		ENEMY_FLY_ALL_FLY		= 20007,
		ENEMY_GROUND_CORE		= 20008,
		ENEMY_FLY_CORE			= 20009,
		
		// 30000番台 : ボス
		ENEMY_BOSS_BASE_M		= 30000,
		ENEMY_BOSS_FLY_M		= 30001,
		ENEMY_BOSS_SHELL_M		= 30002,
		ENEMY_BOSS_REV_M		= 30003,
		ENEMY_BOSS_WYB_M		= 30004,
		ENEMY_BOSS_ROCK_M		= 30005,
		ENEMY_BOSS_BUG_M		= 30006,
		ENEMY_BOSS_PAPET_M		= 30007,
		ENEMY_BOSS_HVY_M		= 30008,
		ENEMY_BOSS_MACHINE_M	= 30009,

		/// <summary>
		/// The 35000 group repeats the last digits of the 30000 group, so the two boss families
		/// pair up by value minus 5000.
		/// </summary>
		ENEMY_BOSS_BASE			= 35000,
		ENEMY_BOSS_FLY			= 35001,
		ENEMY_BOSS_SHELL		= 35002,
		ENEMY_BOSS_REV			= 35003,
		ENEMY_BOSS_WYB			= 35004,
		ENEMY_BOSS_ROCK			= 35005,
		ENEMY_BOSS_BUG			= 35006,
		ENEMY_BOSS_PAPET		= 35007,
		ENEMY_BOSS_HVY			= 35008,
		ENEMY_BOSS_MACHINE		= 35009,
		// 枝城
		ENEMY_BRANCH			= 40001,
		ENEMY_BRANCH_50			= 40002,
		ENEMY_BRANCH_60			= 40003,
		ENEMY_BRANCH_70			= 40004,
		ENEMY_BRANCH_80			= 40005,
		ENEMY_BRANCH_90			= 40006,
		/// <summary>
		/// ENEMY_BRANCH_LAST and ENEMY_HEADQUARTER_LAST mark the top of their blocks, so a range
		/// test from the first value up to the _LAST value covers every kind in the block.
		/// </summary>
		ENEMY_BRANCH_LAST		= 49999,

		// 本拠地
		ENEMY_HEADQUARTER		= 50001,
		ENEMY_HEADQUARTER_80_50_10 = 50002,
		ENEMY_HEADQUARTER_LAST	= 59999,

		// 敵の味方 (EnemyPositionManager places them on line 5)
		ENEMY_FRIEND_S			= 60001,
		ENEMY_FRIEND_E			= 69999,

		PLAYER_SCRIPTED			= 99998,
		ENEMY_SCRIPTED			= 99999,
	}
#region public enum
	public enum SPRITE_LAYER
	{
		DEFAULT,
		EFFECT,
	}

	// ターゲット優先度（アビリティ用ビット）
	public enum TargetPriority
	{
		/// <summary>
		/// Each value is a single bit so several can be ORed into the uint built by
		/// AbilytyProc_SearchTargetPriority; Distant plus Ground gives 5, and
		/// SearchAttackTargetByRange tests each bit separately.
		/// </summary>
		Distant = 1,
		Flying = 2,
		Ground = 4,
	}
	
	public enum eTargetPriority
	{
		/// <summary>
		/// Stored in m_target_priority; SearchAttackTargetByRange consults FLY or GROUND only after
		/// the ability bits, and only when the opposite ability bit is not set. TOP adds no
		/// preference there.
		/// </summary>
		TOP,
		GROUND,
		FLY,
	};

	// ターゲット検索対象
	public enum eFindTargetType
	{
		/// <summary>
		/// Bosses are exempt from this filter in SearchAttackTargetByRange and from the collision's
		/// FLY_ONLY and GROUND_ONLY rules in AttackProc.
		/// </summary>
		ALL,							// 全て				
		GROUND_ONLY,					// 陸地のみ
		FLY_ONLY,						// 空のみ
		CORE_ONLY,						// コアのみ
	}

	public enum eStepType
	{
		NONE,
		STEP_IN_ONLY,
		STEP_IN_OUT,
		STEP_IN_SETUP_ATK,
		LOOP_ONLY,
		LOOP_STEP_IN_OUT,
		STEP_IN_LOOP_OUT,
		STEP_IN_SETUP_LOOP,
	}

	// 攻撃種別
	[System.Flags]
	public enum eAttackType :int
	{
		/// <summary>
		/// Bit 0 is never used, so the single flags are 2, 4 and 8. ATK_MASK is 65535, covering the
		/// low 16 bits tested by isValid, and ATK_BOUND_MSK is 6, both bound flags together.
		/// </summary>
		ATK_NONE			= (0 << 0),
		ATK_BOUND_1ST		= (1 << 1),
		ATK_BOUND_ETC		= (1 << 2),
		ATK_WEAKPOINT		= (1 << 3),						// 弱点にあたる攻撃
		ATK_MASK			= (1 << 16) -1,
		ATK_BOUND_MSK		= (ATK_BOUND_1ST)
							| (ATK_BOUND_ETC),
	}

	// ヒットの種類
	public enum eHitType
	{
		NONE		=	0,			// ヒット不可
		NORMAL		=	1,			// 通常のヒット
		PENETRATE	=	2,			// 貫通ヒット
	}

	public enum eHpBarType
	{
		SMALL,
		MEDIUM,
		LARGE,
	}

	public enum eMoveDirection
	{
		LEFT,
		RIGHT
	}

	public enum eUnitElementType
	{
		/// <summary>
		/// The numeric values 0 to 6 index m_element_regist_table, which has exactly 7 slots, and
		/// MAX is 7.
		/// </summary>
		EMPTY = 0,		// 指定無し
		NONE,			// 無
		FIRE,			// 火
		WATER,			// 水
		WOOD,			// 風
		LIGHT,			// 光
		DARK,			// 闇
		
		/// <summary>
		/// MAX is a count, not an element; GetElementName maps it, EMPTY and NONE to "Non".
		/// </summary>
		MAX
	}

	public enum eBodySize
	{
		/// <summary>
		/// Every value here has an entry in ARTS_MOVE_RATIO, which ArtsTargetMove looks up without
		/// a fallback.
		/// </summary>
		LIGHT,
		SMALL,
		MEDIUM,
		LARGE,
		INFINITY,
	}

	// コライダの位置種別
	public enum eCollider
	{
		/// <summary>
		/// These values index the array built by ColliderCheck; MAX, which is 5, is its length.
		/// </summary>
		LEFT,
		RIGHT,
		BOTTOM,
		TOP,
		CENTER,
		MAX,
	}
	
	public enum eWeapon
	{
		NONE = 0,			// 未設定
		DUAL,				// ダガー二刀流
		KNUCKLE,			// 格闘
		SWORD,				// 剣
		SHIELD,				// 盾
		HAMMER,				// ハンマー
		STAFF,				// 杖
		BOW,				// 弓
		BOOK,				// 本
		
		LANCE,				// 槍
		THROW,				// 投刃
		RIFLE,				// ライフル
		KATANA,				// 刀
		WESTERN_SWORD,		// 洋剣
		NINJA_SWORD,		// 忍刀
		PISTOL,				// 拳銃
		MAKIMONO,			// 巻物
		BALL,				// 玉
		FIGTHER,			// 空手

		ROD,				// ロッド
				
		/// <summary>
		/// NUM ends at 20, and FRAIL_ENEMY below is also set to 20, so NUM and FRAIL_ENEMY compare
		/// equal.
		/// </summary>
		NUM,				// 武器種類数
		
		// 武器専用マスタ用
		FRAIL_ENEMY = 20,
		ALL = 21,			// 全部
	}

	public enum eHitEffectType
	{
		/// <summary>
		/// The numeric value is formatted into the hit effect path by EffectDamageHit, and
		/// IsEnemyEffectType reads the same value as a bit field.
		/// </summary>
		NONE = 0,			// 無し
		FAILED,				// ガード
		SLASH,				// 斬り
		BLOW,				// 突き
		PEACE,				// 打撃
		HAND_TOUCH_0,		// 手で触れる (FlashbackManager's last boss)
	}

	public enum eEnemyHitEffectType
	{
		FORCE_DOWN = 0,		// 強制ダウン
		CANCEL_AERIAL,		// 空中キャンセル
		FORCE_GUARD,		// 強制ガード
		MULTI_GUARD,		// 複数回の防御が必要
		NO_GUARD,			// ガード不能
		FORCE_FLINCH,		// 大仰け反り
		CANNON_KNOCKBACK,	// キャノン範囲外推し出し
		
	};
#endregion

#region パブリック定数
	/// <summary>
	/// Exposed read-only through moveSpeedCoef.
	/// </summary>
	protected static readonly float MOVE_SPEED_COEF = 60f;							// スピード設定のゲーム補正値
	
	// アーツ移動定数
	static readonly Dictionary<eBodySize, float> ARTS_MOVE_RATIO = new Dictionary<eBodySize, float>()
	    {
	    	{ eBodySize.LIGHT,		 1f},
	    	{ eBodySize.SMALL,		 0.8f},
	    	{ eBodySize.MEDIUM,		 0.5f},
	    	{ eBodySize.LARGE,		 0.1f},
			{ eBodySize.INFINITY,	 0f}
		};
#endregion

#region ユニット基本パラメータ
	/// <summary>
	/// The unit's base parameters. m_hp_max_power_up, m_attack_power_up and m_defence_power_up are
	/// not added to the base; they replace m_hpmax, m_attack_power and m_defence_power whenever an
	/// ability entry with effect_type 37 passes its conditions.
	/// </summary>
	protected int m_uid;							///< DB内で一意となるID
	protected int m_unit_id;						///< ユニットID
	[SerializeField] protected float m_attack_power;				///< 攻撃力
	[SerializeField] protected float m_defence_power;				///< 防御力
	protected eUnitElementType m_element_type;		///< 属性
	protected float m_hp_max_power_up;				///< アビリティ:戦力値
	protected float m_attack_power_up;				///< アビリティ:攻撃値
	protected float m_defence_power_up;			///< アビリティ:防御値
	/// <summary>
	/// Base arts cost; animaCost adds m_add_anima_cost and lets effect_type 29 abilities adjust the
	/// sum.
	/// </summary>
	protected int m_anima_cost;					///< ArtsCost
	protected eWeapon m_weapon;					///< 武器
	protected eBodySize m_body_size;				///< 大きさ
	protected int m_hp_bar_size;					///< HPバーの表示サイズ
	protected int m_bount_count_max;				///< 最大バウンド回数
	protected GameClass.WeaponParams.eJobType m_job_type;	///< 職種
	protected int m_arcana_type;					///< 装備タイプ
	protected int m_ability_type;					/// ユニットの性格
	protected eStepType m_step_type;				/// ステップ種別
	protected int m_atk_motion_number;				///< 攻撃モーション番号
	protected eFindTargetType m_search_target_type;///< 攻撃ターゲットの検索対象
	protected eTargetPriority m_target_priority;	///< ターゲティングプライオリティ
	protected int m_enable_atk_height;				/// 攻撃可能な高さ
	[SerializeField] protected float m_speed;						/// スピード
	protected float m_attack_range;				/// 攻撃範囲
	protected float m_attack_waittime;				/// ノーマル攻撃待ち時間
	protected float m_body_weight;					/// ユニットの体重
	protected float m_guard_rate;					/// ガード率
	protected string m_icon_ab_path;				/// アイコンのアセットバンドルパス
	protected string m_icon_ab_name;				/// アイコンのファイル名
	protected bool m_is_enemy;						///< 敵側ユニットか？
	protected bool m_is_boss;						///< ボスユニットか？
	protected float m_down_resttime_cur;			/// ダウン時間の設定
	protected float m_down_resttime_max;			/// ダウン時間の設定
	protected bool m_is_killall;					/// 全体攻撃ダメージを受けると全滅攻撃
	/// <summary>
	/// Run lowers it by the frame time and clamps it at 0; HasBeenHit reports whether it is still
	/// positive.
	/// </summary>
	protected float m_hit_cooldown = 0f;				/// An internal, per-unit cooldown for hit events.
	/// <summary>
	/// PlayEffect gives element 0 of this list to shells it creates, so a unit that fires shells
	/// needs at least one normal collision here.
	/// </summary>
	[SerializeField] protected List<GameClass.UnitAttackCollision> m_atk_normal_collisions;		/// ノーマル攻撃コリジョン・エフェクト設定
	protected List<GameClass.UnitAttackCollision> m_atk_bound_collisions;			/// バウンド攻撃コリジョン・エフェクト設定
	public GameClass.UnitAttackCollision m_atk_collision;

	/// <summary>
	/// CalcDamageValue sets this on an enemy receiver at the first hit during a special skill
	/// pause, so only that hit carries the skill's down damage and later hits in the same pause get
	/// none.
	/// </summary>
	public bool m_special_motion_down_limit = false;	// 必殺技中、敵のダウンゲージが減らないように

	[SerializeField] protected eMoveDirection m_moveDir = eMoveDirection.LEFT;							// 向き

	[SerializeField] protected float m_hpcur;							// 戦力値 現在
	[SerializeField] protected float m_hpmax;							// 戦力値 最大値（初期戦力値）
	/// <summary>
	/// Down gauge values; CalcDamageValue fills DamageInfo.damage_downhp, and the derived Damaged
	/// is where the gauge would be lowered.
	/// </summary>
	[SerializeField] protected float m_downhp_cur = 0;					// ダウンポイント残値
	[SerializeField] protected float m_downhp_max = 0;					// ダウンポイント最大値
	[SerializeField] protected float m_downhp_recovery = 0;			// ダウンポイント回復倍率

	/// <summary>
	/// Each unit owns its own SpecialMotionManager; EventBaseColliderAtkEnable reads its
	/// isFirstAnimation flag.
	/// </summary>
	public SpecialMotionManager m_special_motion_mgr = new SpecialMotionManager();

	/// <summary>
	/// Created by InitStateMachine and stepped once per Run after abilities, alterations and depth;
	/// when it is null, InitCommon skips most of its setup.
	/// </summary>
	IStateMachine m_fsm_unit;								///< ステートマシン
	FlinchInfo m_flinch_info = new FlinchInfo();			///< 仰け反りの判定管理クラス
	#endregion

	SoulSkillParam m_soul_skill_param = new SoulSkillParam();

#region プロテクト変数
	// ユニット基礎情報
	protected GL3Direction m_gl3_direction;					///< テクスチャの表示方向管理クラス
	protected UnitDepthAdjuster m_depth_adjuster;

	/// <summary>
	/// m_attack_target and m_attack_targets are separate from the scratch attack_target that
	/// SearchAttackTargetByRange fills and returns.
	/// </summary>
	protected AttackTarget m_attack_target = new AttackTarget();						///< ターゲット情報(単数）
	protected List<UnitBase> m_attack_targets = new List<UnitBase>();	///< ターゲット情報（全て）

	/// <summary>
	/// Counted down by PrepareDeadCheck; when it runs out m_dead_end is forced true, so a unit
	/// whose state machine never reaches death is still treated as dead.
	/// </summary>
	protected float m_dead_end_security = OKUtility.DEAD_END_SECURITY_TIMER;		///< 状態遷移フリーズなどで死んでくれない問題に対策する
	protected bool m_dead_end = false;							///< 死亡遷移指示
	protected int m_line_index;									///< 通常攻撃ライン位置監視キー
	protected int m_line_order;									///< 通常攻撃ライン順番
	protected int m_bount_count_cur;							///< 現在のバウンド回数
	protected float m_rest_attack_wait_time;					///< 通常攻撃待ち残り時間
	protected float m_damageShakeTime = 0f;						///< 被ダメージ時の揺れる時間
	protected float m_dead_blow_time;							///< 死んだときのふっとび時間

	Transform m_eff_buff_debuff;								///< バフデバフのエフェクト位置情報

	protected int m_ability_id;
	protected List<GameClass.SkillAbilityInfo> m_ability_skills = new List<GameClass.SkillAbilityInfo>();	///< スキルのデータ
	protected List<AbilityValues> m_ability_values = new List<AbilityValues>();	///< スキルの変動値

	protected int m_kizuna_id;										/// 所属する絆
	protected bool m_skill_init = false;							///< スキル初期化済みか

	float m_default_depth;							/// デフォルトの奥行き

	protected DamagePart[] m_parts;								///< ダメージ部位
	protected int m_dead_ember_frame;							/// 死亡時の火の粉エフェクトのフレーム番号
	protected GameObject m_unit_prefab;

	protected UnitBase m_hit_target_unit_backup;

	// ショットの設定
	protected float m_shot_speed_coef = 1f;						/// shotをはなした時の初速度のスパン倍率
	protected float m_shot_gravity_coef = 12000;					/// 重力の強さを調整する

	protected Vector2 m_shot_move_vector = Vector2.zero;		///< ショットの移動量（スピードによる補正値込み）
	protected float m_shot_gravity_value;						/// ショットの重力パワー

	/// hpbar オブジェクト
	protected HpBar m_hpbar_object;

	protected WeakpointInfo m_weakpoint_info;
	
	/// <summary>
	/// Added to the base cost in animaCost unless an effect_type 29 ability with paramValue 0 drops
	/// it.
	/// </summary>
	protected int m_add_anima_cost = 0;
	protected float m_add_anima_cost_count_down_sec = 0;

	/// <summary>
	/// World-space X of the leftmost and rightmost body collider edges and their midpoint,
	/// refreshed by CacheBounds on every Run; targeting, distance conditions and boss limits all
	/// read these.
	/// </summary>
	public float globalMinX;
	public float globalMaxX;
	public float globalCenterX;

	/// <summary>
	/// Snapshot of lifeHpMax taken at the start of Run. The HP condition in CheckCondition reads
	/// this snapshot because lifeHpMax itself evaluates ability conditions, and reading it from
	/// inside a condition would recurse.
	/// </summary>
	float m_life_hp_max_final;
	#endregion

#region プロテクト変数
	protected float				m_delta_time;				/// 前のフレームからの経過時間
	/// <summary>
	/// Lossy X scale of the unit root, used to turn design-unit ranges and heights into world
	/// units, as in the reach and height tests of SearchAttackTargetByRange.
	/// </summary>
	protected float				m_world_scale;				/// ワールドスケール(値)
	protected Animator			m_anim;						/// アニメ(Unity)
	protected List<Animator>	m_anim_subs = new List<Animator>();				// サブアニメーター
	/// <summary>
	/// m_tick is true for one Run after each m_tick_interval seconds and false otherwise;
	/// SetTickInterval starts the cycle.
	/// </summary>
	bool				m_tick;						/// 汎用的なフラグ
	float				m_tick_interval;			/// duration between ticks. Unit requires UpdateTick().
	float				m_tick_timer;
	/// <summary>
	/// When true, CalcDamageValue multiplies outgoing damage by 1.5 and the CIRCLE_INFLUENCE
	/// condition compares against it.
	/// </summary>
	protected bool				m_circle_influenced = false;/// キャノンの範囲内にいるか
	protected BoxCollider2D		m_display_frame;			/// 表示枠
	protected bool				m_on_cannon;				/// キャノンの上にいるか
	protected AlterationController m_alteration_controller;	/// 状態異常管理
	/// <summary>
	/// Multiplies defencePower unless AbilityProc_AntiSurround passes; the base CalcSurroundedCoef
	/// resets it to 1 on each living Run.
	/// </summary>
	public float				m_surrounded_coef = 1f;		/// 囲まれ補正
	protected Transform			m_firepot;
	CutSceneCameraTarget		m_cut_scene_camera_target;
	/// <summary>
	/// RecoverHp appends each heal, and ProcRecoverDisplay sums and clears the list at the end of
	/// Run, so several heals in one frame appear as one number.
	/// </summary>
	List<int>					m_recover_value_list = new List<int>();	/// 回復値表示待ちリスト
	protected UnitBase			m_unit_killed_me;
	/// <summary>
	/// target_units and attack_target are scratch state for SearchAttackTargetByRange. The returned
	/// AttackTarget is this same object every call, so a caller must copy what it needs before the
	/// next search.
	/// </summary>
	List<UnitBase>				target_units = new List<UnitBase>();
	AttackTarget				attack_target = new AttackTarget();
	protected bool				m_is_flying;
	protected bool				m_is_floating;
	protected bool				m_is_block;

	protected Transform m_transform_unit_image;				/// ユニットのオブジェクト
	protected int m_atk_collision_index;					/// 通常攻撃コリジョンのインデックス
	protected int m_atk_counter;
	
	protected bool m_is_none_atk_effect;
	protected int m_last_normal_atk_collision_index;		/// 通常攻撃（ノーマル）

	/// <summary>
	/// Degrees per second of the blow arc; SetBlowParam replaces the 180 default with 180 divided
	/// by the blow time.
	/// </summary>
	protected float m_blow_move_speed_y = 360 / 2.0f;			///< 吹き飛ぶときに上部に移動する速度
	protected float m_blow_move_angle = 0.0f;					///< 吹き飛んでいるときの軌道用
	protected float m_blow_begin_pos_y = 0.0f;					///< 吹き飛ぶのが始まったときの最初の高さポジション
	protected float m_blow_move_speed_x = 0.0f;
	protected float m_blow_move_y_coef = 1.0f;
	protected float m_blow_minus_speed_y_max = 0.0f;
	
	/// <summary>
	/// Set by SetBlowParam and cleared by UpdateBlow when the unit lands on the field line.
	/// </summary>
	protected bool m_is_blow_now = false;

	protected bool m_is_Msize = false;							///< サイズがMediumだった時判定

	/// <summary>
	/// Body colliders only; InitCommon leaves out battle-block colliders and any collider whose
	/// name starts with "Atk".
	/// </summary>
	protected List<CircleCollider2D> m_sphere_colliders = new List<CircleCollider2D>();		///< Sphereコライダ
	/// <summary>
	/// Filled by ColliderCheck and indexed by eCollider; a slot can repeat the same collider, and
	/// with a single body collider every slot holds it.
	/// </summary>
	protected CircleCollider2D[] m_checked_colliders;			///< Sphereのチェックデータ保持(0:左端、1：右端、2：下端、3：上端、4：中心)
	protected CollisionHitManager m_hit_manager;					///< 当たり判定チェック管理クラス
	/// <summary>
	/// Remaining hit-stop seconds; while positive, Run keeps animation stopped and returns before
	/// any other per-frame work.
	/// </summary>
	protected float m_damaged_stop_second = 0.0f;				///< ヒットストップ時間

	protected int m_formation_sort_value;						///< 編成での並び順
	protected Shadow m_shadow = null;

	UnitSkillTarget m_unit_skill_target = new UnitSkillTarget();
	/// <summary>
	/// Per-element damage coefficient on the receiving side, indexed by the numeric value of
	/// eUnitElementType, 0 to 6.
	/// </summary>
	protected float[] m_element_regist_table = new float[7];					///< 属性耐性
	#endregion

	#region プロパティ
	public bool isDeleted { get { return m_is_deleted; } set { m_is_deleted = value; } }
	/// <summary>
	/// The setter writes the value into the Z of unitImage's local position, so unitImage must
	/// already be found by InitCommon.
	/// </summary>
	public float depth {
        get { return m_depth; }
        set {
            m_depth = value;
            this.unitImage.localPosition = new Vector3(
                this.unitImage.localPosition.x,
                this.unitImage.localPosition.y,
                value);
        }
    }
    bool	m_is_deleted = false;
    bool	m_is_core_unit = false;						///< コアユニットか(キャノンなど)
    float	m_depth;									///< 現在の奥行き
    #endregion

#region プロテクト変数
	protected bool m_enable_move = true;					///< 移動可能な命令か？
	/// <summary>
	/// Selects which "Effects/&lt;name&gt;" child and which EffectController PlayEffect uses;
	/// UpdateAnimation and the string PlayEffect overload both overwrite it.
	/// </summary>
	protected string m_current_anim_name;					///< SendMessageで飛んできて再生したアニメーション名を記録しておくことで、特殊なエフェクト識別

	Animator m_unit_animation; ///< The animator component of our prefab
	/// <summary>
	/// Cached once on first use, including inactive children, so animators added to the prefab
	/// afterwards do not get speed changes.
	/// </summary>
	Animator[] m_unit_animations; // 子階層の全Animator
	
	EventReceiverUnit m_event_receiver;
	/// <summary>
	/// Set by RefreshSpeed and consumed by the next Run, which reapplies m_animation_speed to the
	/// animators without touching effect speeds.
	/// </summary>
	bool m_request_change_speed = false;					///< 速度変更
	protected float m_previous_depth;
	/// <summary>
	/// Scratch bounds reused by GetDisplayFrame; Bounds is a struct, so callers receive a copy.
	/// </summary>
	Bounds aabb;
	/// <summary>
	/// Built lazily by effectControllers and keyed by game object name; two controllers with the
	/// same name would make Dictionary.Add throw while it is being built.
	/// </summary>
	Dictionary<string, EffectController> m_effect_controllers;
	/// <summary>
	/// Resting local X and Y of the event receiver, captured on its first lookup; DamagedShakeBody
	/// adds its random offset to this and writes it back every frame.
	/// </summary>
	Vector2 m_shaked_transformex = new Vector2(0f, 0f);
	#endregion

	protected bool tick { get { return m_tick; } }
	public bool onCannon { get { return m_on_cannon; } }
	public BattleSoundController soundController { get { return m_sound_controller; } }
	public AlterationController alterationController { get { return m_alteration_controller; } }
	public virtual bool IsLoadEnd { get { return true; } }

	/// 影からの高さ
	public float height {
		get {
			// The unary test uses Unity's object check, so a destroyed shadow counts as absent and
			// the height becomes 0.
			if (m_shadow)
			{
				// Height is unitImage's local Y minus the shadow's local Y, both read in their own
				// parents' space.
				return unitImage.localPosition.y - m_shadow.transformex.localPositionY;
			}
			return 0f;
		}
	}

	public virtual bool IsBoundable { get { return true; } }

	public CutSceneCameraTarget cutSceneCamTarget {
		get {
			if (m_cut_scene_camera_target == null)
			{
				// The true argument includes inactive children; the result is cached after the
				// first non-null find.
				m_cut_scene_camera_target = GetComponentInChildren<CutSceneCameraTarget>(true);
			}
			return m_cut_scene_camera_target;
		}
	}

	/// 通常攻撃の攻撃力
	public float attackPower {
		get {
			// Base attack, possibly replaced by an effect_type 37 ability, times the ATTACK_UP
			// multiplier, times the alteration rate. For example 100 × 1.2 (one ATTACK_UP of 20) ×
			// 1.5 gives 180.
			return AbilityProc_CalcAttack () * AbilityProc_CalcAttackPower() * m_alteration_controller.attackRate;
		}
	}
	/// 通常攻撃の防御力
	public float defencePower {
		get {
			// The surround coefficient is skipped when AbilityProc_AntiSurround passes. For
			// example 80 × 1.1 × 1.0 × 0.8 gives 70.4, or 88 with the anti-surround ability.
			return AbilityProc_CalcDefense() * AbilityProc_CalcDefensePower() * m_alteration_controller.defenseRate * (AbilityProc_AntiSurround() ? 1 : m_surrounded_coef);
		}
	}
	/// 移動スピード
	public float moveSpeed {
		get {
			// For example speed 2 with MOVE_SPEED_UP abilities of 10 and 15 and an alteration
			// factor of 0.5 gives 2 × 1.25 × 0.5 = 1.25.
			return m_speed * AbilityProc_MoveSpeed() * m_alteration_controller.moveSpeed;
		}
	}

#region 初期化
	/// <summary>
	/// Derived classes override both Init overloads; the base versions only log and then run
	/// InitCommon.
	/// </summary>
	public virtual void Init(bool _is_enemy, GameClass.BattlePlayerUnit _unit_data)
	{
		Debug.LogError("プレイヤーユニットの初期化処理は継承先で実装をお願いします yamada");
		InitCommon(_is_enemy);
	}

	public virtual void Init(bool _is_enemy, GameClass.BattleEnemyUnit _unit_data, bool _is_boss, GameClass.EnemyGroup.eAiType _ai_type)
	{
		Debug.LogError("敵ユニットの初期化処理は継承先で実装をお願いします yamada");
		InitCommon(_is_enemy);
	}

	/// <summary>
	/// m_unit_prefab must already be set, for example by InitInstantiate, because the Animator, the
	/// sound controller and later animation lookups all come from it.
	/// </summary>
	public virtual void InitCommon(bool _is_enemy)
	{
		// m_anim is fetched separately from the lazily cached unitAnimation, though both come from
		// the same prefab root.
		m_anim = m_unit_prefab.GetComponent<Animator>();
		// All collider, animator, direction, shadow, hit-manager and alteration setup depends on a
		// state machine existing. PreloadEffects and InitSprites still run without one.
		if (InitStateMachine())
		{
			var anims = transformex.transform.GetComponentsInChildren<Animator>(true);
			m_anim_subs.Clear();
			foreach (var anim in anims)
			{
				// Unity appends "(Clone)" to instantiated objects, so animators on spawned copies
				// under the unit are left out of m_anim_subs.
				if (anim.name.EndsWith("(Clone)"))
					continue;
				m_anim_subs.Add(anim);
			}

			// The lossy X scale is taken once here, so later rescaling of the unit is not
			// reflected in range and height conversions.
			m_world_scale = transformex.lossyScale.x;
			m_display_frame = GetComponentInChildren<BoxCollider2D>();

			var colliders = transformex.transform.GetComponentsInChildren<CircleCollider2D>(true);
			m_sphere_colliders.Clear();
			foreach (var col in colliders)
			{
				// Battle-block colliders and attack hitboxes named "Atk..." are excluded so that
				// the list holds only the body shapes used for targeting and bounds.
				if (col.tag == OKUtility.TAG_NAME_BATTLE_BLOCK)
					continue;
				if (col.name.StartsWith("Atk"))
					continue;
				m_sphere_colliders.Add(col);
			}

			m_transform_unit_image = transformex.transform.FindChild("UnitImage");
			if (m_sphere_colliders == null || m_sphere_colliders.Count < 1)
			{
				Debug.LogError(string.Format("Error: m_sphere_colliders sis null({0}", name));
			}
			else
			{
				// With no body collider, m_checked_colliders stays null, yet CacheBounds in every
				// Run and each effect placed at the CENTER collider need it.
				m_checked_colliders = ColliderCheck();
			}

			if (m_transform_unit_image == null)
			{
				Debug.LogError(string.Format("Error: m_transform_unit_image sis null({0}", name));
			}

			// 枝城・本拠地は向きを持たない
			if (!(this is EnemyBranchBase) && !(this is EnemyHeadquarterBase))
			{
				// Facing needs a GL3Direction built on unitImage; enemies start facing LEFT and
				// players RIGHT.
				m_gl3_direction = new GL3Direction(unitImage);
				SetDirection(_is_enemy ? eMoveDirection.LEFT : eMoveDirection.RIGHT, false);
			}

			// The shadow, skill target, hit manager and alteration controller must exist before
			// the first Run and before the attackPower and defencePower getters, which read
			// m_alteration_controller.
			BornEffectShadow();
			unitSkillTarget.Init(this, battleCamera);
			m_hit_manager = new CollisionHitManager(this);
			m_alteration_controller = new AlterationController(this);

			// A sound controller assigned earlier is kept; otherwise one is taken from the prefab
			// root, and Init runs on whichever is present.
			if (m_sound_controller == null)
			{
				m_sound_controller = m_unit_prefab.GetComponent<BattleSoundController>();
			}
			if (m_sound_controller != null)
			{
				m_sound_controller.Init(this);
			}
		}

		// PreloadEffects and InitSprites run even when the state machine failed, so effects and
		// sprite sorting work regardless.
		PreloadEffects();
		InitSprites();
	}

	/// <summary>
	/// Asks the preloader to cache every effect path listed in this unit's EffectControllers so the
	/// first PlayEffect does not load synchronously; nothing happens without a preloader.
	/// </summary>
	protected virtual void PreloadEffects()
	{
		if (preloader == null)
			return;

		// Without the true argument, only active controllers are scanned.
		EffectController[] ecs = GetComponentsInChildren<EffectController>();
		for (int i = 0; i < ecs.Length; ++i)
		{
			// Controllers on an object named "StateChange" are skipped.
			if (ecs[i].gameObject.name == "StateChange")
				continue;

			for (int j = 0; j < ecs[i].effectParams.Length; ++j)
			{
				preloader.PreloadSingleObject(ecs[i].GetPath(ecs[i].effectParams[j]));
			}
		}
	}

	protected virtual IStateMachine CreateStateMachine()
	{
		Debug.LogError("Error: StateMachine is nothing.");
		return null;
	}

	/// <summary>
	/// Splits the path into asset bundle and file, opens the bundle on demand, loads the prefab and
	/// hangs it under the named child. It returns false when the path cannot be split or the load
	/// gives null.
	/// </summary>
	protected virtual bool InitInstantiate(string _prefab_path, string _parent_gameobject, float _scale = 1f)
	{
		OKUtility.PathAndFile path_file = OKUtility.GetPathAndFile(_prefab_path);
		if (path_file == null)
			return false;

		if (!ResourceManager.IsOpenAB(path_file.path))
		{
			ResourceManager.OpenAB(path_file.path);
		}

		m_unit_prefab = ResourceManager.LoadToAB<GameObject>(path_file.path, path_file.file, true);
		if (m_unit_prefab == null)
			return false;

		// Unity keeps world position when a parent changes, so the local position, scale (times
		// _scale) and rotation are saved first and written back afterwards to keep the prefab's
		// authored local layout.
		Vector3 pos = m_unit_prefab.transform.localPosition;
		Vector3 scale = m_unit_prefab.transform.localScale * _scale;
		Vector3 angles = m_unit_prefab.transform.localEulerAngles;
		m_unit_prefab.transform.parent = transformex.transform.FindChild(_parent_gameobject);
		m_unit_prefab.transform.localPosition = pos;
		m_unit_prefab.transform.localScale = scale;
		m_unit_prefab.transform.localEulerAngles = angles;
		return true;
	}

	/// <summary>
	/// Returns whether CreateStateMachine produced a machine; a warning is logged otherwise.
	/// </summary>
	protected virtual bool InitStateMachine()
	{
		m_fsm_unit = CreateStateMachine();
		if (m_fsm_unit == null)
		{
			Debug.LogWarning("m_fsm_unit is Null");
		}
		return m_fsm_unit != null;
	}
#endregion

#region ヒットストップ
	/// <summary>
	/// An immediate stop is taken only when no stop is running, so a new request never extends or
	/// shortens one already in progress. For example, with 0.05 s left a new 0.3 s request is
	/// ignored.
	/// </summary>
	public virtual void SetDamageStop(float _second, float _delay = 0f)
	{
		if (_delay == 0f)
		{
			if (m_damaged_stop_second <= 0f)
			{
				m_damaged_stop_second = _second;
			}
		}
		else
		{
			// With a delay, the request is re-issued after that many seconds through the same
			// no-delay path, so the same rule applies at that moment.
			StartCoroutine(_setDamageStop(_second, _delay));
		}
	}

	private IEnumerator _setDamageStop(float _second, float _delay)
	{
		yield return new WaitForSeconds(_delay);
		SetDamageStop(_second, 0f);
	}

	/// <summary>
	/// Only zeroes the timer. Run resumes animation only when a positive timer runs out, so a
	/// caller that clears an active stop has to resume the animation itself.
	/// </summary>
	public void ClrDamageStop()
	{
		m_damaged_stop_second = 0f;
	}
#endregion

#region unitbase移動処理
	//=============================================================================
	/**
	 * 吹き飛び中の移動
	 */
	protected void UpdateBlow()
	{
		// Moves along a half sine. The angle advances at m_blow_move_speed_y degrees per second up
		// to 180, and the target height is the start height plus sin(angle) × coef. With a 0.5 s
		// blow the speed is 360°/s, and after 0.25 s the unit is coef above its start. A zero
		// frame time skips movement but still applies the ground clamp and depth.
		if(m_delta_time != 0f)
		{
			m_blow_move_angle += m_blow_move_speed_y * m_delta_time;
			if(m_blow_move_angle >= 180f)
			{
				m_blow_move_angle = 180f;
			}
			float blow_move_angle = m_blow_move_angle * Mathf.Deg2Rad;
			float next_blow_y = Mathf.Sin( blow_move_angle ) * m_blow_move_y_coef;
			
			// Movement is issued as a difference from the current height so that RestrictMove can
			// apply its own limits.
			float next_diff_y = (m_blow_begin_pos_y + next_blow_y) - transformex.localPosition.y;
			float move_speed_y = next_diff_y / m_delta_time;
			
			// Keeps the most negative vertical speed seen so far, the fastest fall on the way
			// down.
			if(m_blow_minus_speed_y_max >= move_speed_y)
			{
				m_blow_minus_speed_y_max	= move_speed_y;
			}

			// Once the arc is finished the unit keeps falling at that fastest speed instead of
			// stopping in mid-air, until the ground check below ends the blow.
			if(m_blow_move_angle >= 180.0f)
			{
				next_diff_y = m_blow_minus_speed_y_max * m_delta_time;
			}

			RestrictMove(m_blow_move_speed_x * m_delta_time, next_diff_y);
		}

		// Landing on or below the field line snaps the unit to it and ends the blow.
		if(transformex.localPositionY <= OKUtility.BATTLE_FIELD_Y)
		{
			transformex.localPositionY = OKUtility.BATTLE_FIELD_Y;
			m_is_blow_now = false;
		}

		SideDepthAdjust();
	}

	/**
	 * 吹き飛びパラメータのセット
	 */
	protected void SetBlowParam(float _time, float _range, float _move_y_coef, FlinchInfo _flinch_info)
	{
		m_is_blow_now = true;
		m_blow_move_angle = 0f;
		// _time must be non-zero because both speeds divide by it.
		m_blow_move_speed_y = 180f / _time;
		m_blow_move_y_coef = _move_y_coef;
		m_blow_begin_pos_y = transformex.localPosition.y;
		m_blow_minus_speed_y_max = 0f;

		float dir = 1f;
		if (_flinch_info != null && _flinch_info.attacker != null)
		{
			// The unit is pushed away from the attacker: an attacker to the right gives -1, a
			// leftward push. Without flinch info the push goes right.
			dir = _flinch_info.attacker.globalCenterX > globalCenterX ? -1f : 1f;
		}
		// For example a range of 300 over 0.5 s gives 600 units per second horizontally.
		m_blow_move_speed_x = dir * (_range / _time);
	}
	

	/**
	 * ユニットの向きセット
	 * @param _new_dir	eMoveDirection型
	 */
	public virtual void SetDirection(eMoveDirection _new_dir, bool _force = false)
	{ 
		m_moveDir = _new_dir;

		// A forced call records the direction only; the sprite and the buff effect are not turned.
		if(_force)
		{
			return;
		}

		// Branch and headquarters units never get a GL3Direction, so only the recorded direction
		// changes for them.
		if (m_gl3_direction == null)
			return;

		m_gl3_direction.Change (_new_dir);

		if (effBuffDebuff)
		{
			// The buff and debuff anchor is rotated 180° around Y when facing left so its effects
			// mirror with the unit.
			effBuffDebuff.localEulerAngles = new Vector3(0f, m_moveDir == eMoveDirection.RIGHT ? 0f : 180f, 0f);
		}
	}

	/**
	 * 移動
	 */
	protected virtual void RestrictMove(float _x = 0f, float _y = 0f)
	{
		// Adds the offset to the local position and keeps Y at most 0.01 below the field line;
		// UpdateBlow then snaps a landed unit exactly onto the line.
		var pos = transformex.localPosition;
		pos.x += _x;
		pos.y += _y;
		pos.y = Mathf.Max(pos.y, OKUtility.BATTLE_FIELD_Y - 0.01f);
		transformex.localPosition = pos;

		// ボスの扱いは特別
		if (!isBoss || !m_is_enemy)
			return;

		// Only enemy bosses are horizontally limited, through RestrictX.
		RestrictX();
	}

	// アーツ移動制限(補正)
	public virtual void ArtsTargetMove(Vector3 startPos, Vector3 offset)
	{
		// コアユニットは移動しない
		if(isCoreUnit) return;

		// The offset is scaled by body size before being added to startPos: LIGHT keeps it, SMALL
		// 0.8, MEDIUM 0.5, LARGE 0.1 and INFINITY 0. For example a MEDIUM unit given (100, 40, 0)
		// moves to startPos plus (50, 20, 0). Core units return before this.
		var ratio = ARTS_MOVE_RATIO[m_body_size];
		offset *= ratio;
		Vector3 pos = startPos;
		pos.x += offset.x;
		pos.y += offset.y;
		pos.z += offset.z;
	
		// The result replaces the position outright rather than adding to the current one.
		transformex.localPosition = pos;

		if (!isBoss || !m_is_enemy)
			return;

		RestrictX();
	}
	
	// 位置制限（ボス用）
	void RestrictX()
	{
		// Without a cannon unit there is no left limit to enforce.
		if (unitManager.cannonUnit == null)
			return;

		Vector3 currentPos = transformex.position;
		Vector3 pos = currentPos;

		float leftLimit = float.MinValue;
		float rightLimit = battleManager.fieldWidth + 500;

		// The left limit applies to grounded units, and to flying or floating units only when
		// isBlock is set.
		if (!isFlying || (isFlying && isBlock))
		{
			if (!isFloating || (isFloating && isBlock))
			{
				// Adds the distance from this unit's pivot to its left edge to the cannon's right
				// edge, so the unit's left edge, not its pivot, stops at the cannon. Two units
				// scaled by the lossy scale of overlap are then allowed.
				leftLimit = unitManager.cannonUnit.globalMaxX + (transformex.positionX - globalMinX);
				leftLimit -= 2.0f * transformex.lossyScale.x;
			}
		}

		// The clamp uses world X, and the right limit is fieldWidth plus 500.
		pos.x = Mathf.Clamp(currentPos.x, leftLimit, rightLimit);
		
		// slide while moving
		pos.x = Mathf.Lerp(currentPos.x, pos.x, 0.01f);

		// Before this write, the position only moves 1% of the way toward the clamped value per
		// call, so a boss past the limit slides back over several frames instead of snapping. For
		// example from 10.5 toward 10.98 it moves to 10.5048.
		transformex.position = pos;
	}
	#endregion
	/**
	 * フレーム単位でのアニメーションチェック
	 */
	public virtual void UpdateFace()
	{
		
	}

#region エフェクト
	//=============================================================================
	/**
	 * エフェクト再生対象の取得
	 */
	protected Transform GetPlayEffectTarget()
	{
		// Returns null when there is no event receiver or no current animation name; otherwise it
		// returns the "Effects/<animation name>" child, which may itself be missing.
		Transform target = null;
		if(eventReceiver && ! string.IsNullOrEmpty(m_current_anim_name) )
		{
			target = eventReceiver.transformex.transform.Find("Effects/" + m_current_anim_name);
		}
		return target;
	}
	//----------------------------------------------------------


	/**
	 * プレイエフェクト（アニメーション名指定版 c/f:EffectController.EffectFlag
	 * @param obj        アニメーション名
	 * @param id         番号
	 * @param flag       フラグ
	 * @return           エフェクトオブジェクト
	 */
	public GameObject PlayEffect(string obj, int id, EffectController.EffectFlag flag)
	{
		// The name is stored first because the ID overload reads m_current_anim_name to pick both
		// the effect child and the controller.
		m_current_anim_name = obj;
		// A non-null result means the controller key exists, so the effectControllers lookups
		// below do not miss.
		GameObject[] effects = PlayEffect(id, flag);
		if (effects == null || effects.Length == 0)
			return null;

		if (flag == EffectController.EffectFlag.SEND_TO_CUTSCENE)
		{
			foreach (var effect in effects)
			{
				if (effect != null)
				{
					battleCamera.SetCutSceneEffect(effect);
				}
			}
		}
		else if (flag == EffectController.EffectFlag.USE_AS_SHELL)
		{
			foreach (var effect in effects)
			{
				if (effect != null)
				{
					// A shell spawned while the unit is down is destroyed at once and not
					// registered.
					if (IsStateDown())
					{
						Destroy(effect);
						continue;
					}

					// The shell is kept for GetProjectileObject and initialised with the first
					// normal attack collision.
					m_shell = effect.GetComponent<UnitShellBase>();
					if (m_shell != null)
					{
						m_shell.SetParent(this);
						m_shell.Init(m_atk_normal_collisions[0], isNoneAtkEffect, null);
					}
					
					// When the effect parameter names a target transform, it becomes the shell
					// source that GetProjectileSource returns.
					if (effectControllers[m_current_anim_name].effectParams[id].m_target_transform != null)
					{
						m_shell_cannon = effectControllers[m_current_anim_name].effectParams[id].m_target_transform;
					}
				}
			}
		}
		else if (flag == EffectController.EffectFlag.USE_TARGET_AS_CANNON)
		{
			foreach (var effect in effects)
			{
				if (effect != null)
				{
					if (effectControllers[m_current_anim_name].effectParams[id].m_target_transform != null)
					{
						m_shell_cannon = effectControllers[m_current_anim_name].effectParams[id].m_target_transform;
					}
				}
			}
		}
		else if (flag == EffectController.EffectFlag.CENTER_ON_SCREEN)
		{
			foreach (var effect in effects)
			{
				if (effect != null)
				{
					// Viewport point (0.5, 0.5) at the camera's Z distance gives the screen centre
					// on the plane at Z = 0 for a camera looking along Z; the effect keeps its own
					// Z.
					Vector3 world_pos = battleCamera.mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, Mathf.Abs(battleCamera.mainCamera.transform.position.z)));
					float org_pos = effect.transform.position.z;
					effect.transform.position =
						new Vector3(world_pos.x,
						            world_pos.y,
						            org_pos);
				}
			}
		}
		
		// Only the first effect is returned, even when the controller spawned several.
		return effects[0];
	}
	
	/**
	 * プレイエフェクト（ID指定版
	 * @param id  ID
	 * @param flag フラグ
	 * @return エフェクトインスタンス
	 */ 
	public GameObject[] PlayEffect(int id, EffectController.EffectFlag flag = EffectController.EffectFlag.NONE)
	{
		Transform pTaregt = GetPlayEffectTarget();
		if (pTaregt)
		{
			// The seed stays 0 except for the death animation when
			// OKUtility.BATTLE_DEAD_EMBER_FRAME_ADD_RANDVALUE is set, where deadEmberFrame is
			// used.
			int seed = 0;
			if (OKUtility.BATTLE_DEAD_EMBER_FRAME_ADD_RANDVALUE)
			{
				if (m_current_anim_name == UnitBase.ANIM_NAME_BTL_DEAD)
				{
					seed = this.deadEmberFrame;
				}
			}

			if(effectControllers.ContainsKey(m_current_anim_name))
			{
				// The controller receives the facing so the effect can be mirrored to match the
				// unit.
				return effectControllers[m_current_anim_name].Play(id, seed, this.moveDirection, flag);
			}
		}
		
		return null;
	}
	#endregion

	/**
	 * 被弾時のシェイク
	 */
	protected void DamagedShakeBody()
	{
		// Lowers the shake time each frame; while it is still positive and the derived state
		// allows shaking, a random offset between -8 and 8 is added to the resting position.
		// Otherwise the resting position is written back.
		if(m_damageShakeTime > 0f)
		{
			m_damageShakeTime -= Time.deltaTime;
			float x = 0f;
			float y = 0f;
			if(m_damageShakeTime < 0f)
			{
				m_damageShakeTime = 0f;
			}else if(IsStateDamageShake())
			{
				x = OKUtility.GetRand(-8,8);
				y = OKUtility.GetRand(-8,8);
			}
			// The event receiver's local X and Y are rewritten every frame, shaking or not, so any
			// other code that moves them is overridden here.
			eventReceiver.transformex.localPositionX = m_shaked_transformex.x + x;
			eventReceiver.transformex.localPositionY = m_shaked_transformex.y + y;
		}else{
			eventReceiver.transformex.localPositionX = m_shaked_transformex.x;
			eventReceiver.transformex.localPositionY = m_shaked_transformex.y;
		}

	}

	/// <summary>
	/// The base returns false, so only derived classes that override it actually jitter.
	/// </summary>
	protected virtual bool IsStateDamageShake()
	{
		return false;
	}

	//=============================================================================
	/**
	 * 全体に対するアップデート
	 */
	public override void Run()
	{
		// Everything in this Run uses this one frame time.
		m_delta_time = Time.deltaTime;
		// Caching here gives CheckCondition a max HP it can read without recursion; before the
		// first Run the snapshot is still 0.
		m_life_hp_max_final = lifeHpMax;

		if(IsStateLiving())
		{
			// A unit with a single body collider keeps the array built in InitCommon, since its
			// extremes cannot change.
			if(this.sphereColliders.Count > 1){
				m_checked_colliders = ColliderCheck();
			}
			CalcSurroundedCoef();
		}

		// Bounds are cached even for dying units, so targeting and placement still see current
		// positions.
		CacheBounds();

		if (m_hit_cooldown > 0f)
		{
			m_hit_cooldown -= m_delta_time;
			if (m_hit_cooldown < 0f)
				m_hit_cooldown = 0f;
		}

		// With an interval of 0 or less the block is skipped and m_tick keeps its last value.
		// Otherwise it is cleared at the start of each Run and set for one Run when the timer runs
		// out; an interval of 0.5 s at 60 fps gives roughly every 30th frame.
		if (m_tick_interval > 0f)
		{
			if (m_tick)
				m_tick = false;

			m_tick_timer -= m_delta_time;
			if (m_tick_timer <= 0f)
			{
				m_tick_timer = m_tick_interval;
				m_tick = true;
			}
		}

		// During hit stop, animation is stopped every frame and Run returns before abilities,
		// alterations, the state machine, shake, shadow and heal numbers. On the frame the stop
		// ends, animation resumes and the rest of Run continues.
		if(m_damaged_stop_second > 0.0f)
		{
			m_damaged_stop_second -= m_delta_time;
			if(m_damaged_stop_second <= 0.0f)
			{
				// 停止終了
				m_damaged_stop_second = 0.0f;
				ResumeAnimation();
			}else{
				StopAnimation(OKUtility.HITSTOP_EFFECT);
				return;
			}
		}

		// Abilities advance before the state machine so that timers and regeneration are current
		// when states read them.
		AbilityProc_EveryFrame();

		m_alteration_controller.Run();

		depthAdjuster.Run();

		if (m_request_change_speed)
		{
			m_request_change_speed = false;
			// The false argument leaves effect speeds as they are.
			ChangeAnimationSpeed (m_animation_speed, false);
		}

		// ステートマシンが登録されていたらアップデートさせます
		if (m_fsm_unit != null)
			m_fsm_unit.ExecUpdate ();

		DamagedShakeBody();

		// The shadow follows the cut-scene controller's character-shadow flag whenever an event
		// receiver and controller exist.
		if (m_shadow != null)
		{
			m_shadow.Run ();
			if (eventReceiver != null && eventReceiver.cutSceneController != null)
				m_shadow.SetActive (eventReceiver.cutSceneController.IsActiveCharacterShadow);
		}

		// Heal numbers queued during this Run, including regeneration, are shown at the end of the
		// same frame.
		ProcRecoverDisplay ();
	}
	/// <summary>
	/// The unit's own speed factor; ChangeAnimationSpeed multiplies it by GetAnimationSpeed before
	/// applying it.
	/// </summary>
	protected float m_animation_speed = 1f;

	/// アニメーションを再生する前にやっておきたい処理
	protected virtual void RequestDropItem()
	{
	}
	
	/// 現在の状態からアニメーション名を取得
	protected virtual string GetAnimationNameByStateCur()
	{
		// UpdateAnimation treats only null as no animation, so the empty string returned here is
		// passed on to Animator.Play.
		Debug.LogError("Error: 派生クラスで実装したまえ");
		return string.Empty;
	}
	
	//=====================================================================
	/**
	 * アニメーションを現在のステート状態から再生する
	 */
	protected void UpdateAnimation()
	{
		// Plays the state's animation from its start.
		UpdateAnimation(0f);
	}
	
	protected virtual void UpdateAnimation(float fromTime)
	{
		// The derived class maps the current state to an animator state name.
		string animName = GetAnimationNameByStateCur();
		if(animName != null)
		{
			m_current_anim_name = animName;
			
			if(unitAnimation != null)
			{
				// Plays on layer 0 from the given normalized time; fromTime 0.5 starts halfway
				// through.
				unitAnimation.Play(m_current_anim_name, 0, fromTime);
				
				// Core units keep whatever speed their animators already have.
				if(!isCoreUnit)
					ChangeAnimationSpeed(m_animation_speed);
			}
		}else
		{
			Debug.Log( "Animation none " + m_current_anim_name );
		}
	}

	protected virtual void AttackAnimPlayEnd()
	{
		Debug.LogError("Error");
	}

	/// <summary>
	/// True when any of the low 16 bits is set. ATK_BOUND_1ST (2) passes, ATK_NONE (0) fails, and a
	/// value with only bit 16 set (65536) also fails.
	/// </summary>
	protected bool isValid(eAttackType _attack_type)
	{
		return (_attack_type & eAttackType.ATK_MASK) != 0;
	}

	/// <summary>
	/// Asks every EffectController of this unit to clear what it is playing.
	/// </summary>
	public void ClearEffects()
	{
		foreach(EffectController ec in effectControllers.Values)
		{
			ec.Clear();
		}
	}

	/// <summary>
	/// Speed 0 freezes the animators, and with fx also the effects.
	/// </summary>
	public virtual void StopAnimation(bool fx = true)
	{
		ChangeAnimationSpeed (0f, fx);
	}

	public virtual void ResumeAnimation()
	{
		// Sets the unit factor to 1 rather than restoring the earlier m_animation_speed, so a
		// slowed unit returns to normal speed after a hit stop.
		ChangeAnimationSpeed (1f, true);
	}
	
	public virtual void ChangeAnimationSpeed(float _value, bool fx = true)
	{
		var animSpeedGlobal = GetAnimationSpeed ();
		// When the global speed is 0, effects are left running rather than being set to 0 as well.
		if (animSpeedGlobal == 0f && fx)
			fx = false;
			
		// Without a prefab animator nothing changes, not even m_animation_speed.
		if (unitAnimation)
		{
			m_animation_speed = _value;

			// For example a unit factor of 0.5 with a global speed of 2 gives 1.0 on every
			// animator.
			var animSpeed = m_animation_speed * animSpeedGlobal;
			
			// Every animator under the prefab, including inactive ones, gets the same speed.
			foreach (Animator anim in unitAnimations)
				anim.speed = animSpeed;
			
			if (fx)
			{
				foreach (EffectController ec in effectControllers.Values)
				{
					ec.ChangeAnimationSpeed (animSpeed);
				}
			}
		}
	}

	/// <summary>
	/// The base global factor is 1; derived classes can return 0 to freeze animation and keep
	/// effects untouched.
	/// </summary>
	public virtual float GetAnimationSpeed()
	{
		return 1f;
	}

	public virtual bool IsStateAttackExec()
	{
		return false;
	}

	public virtual bool IsStateMove()
	{
		return false;
	}
	public virtual bool IsAttacking()
	{
		return false;
	}
	public virtual bool IsStatePlyStandBy()
	{
		return false;
	}
	
	public virtual bool IsHidden()
	{
		return false;
	}
	

	public virtual bool IsStateShotNormal()
	{
		return false;
	}

	public virtual bool IsStateShot()
	{
		return false;
	}

	/// <summary>
	/// The base returns false, which makes IsAlive false and makes Run skip collider refresh and
	/// the surround coefficient until a derived class overrides it.
	/// </summary>
	public virtual bool IsStateLiving()
	{
		return false;
	}

	/// <summary>
	/// Defined as the opposite of IsStateLiving, so any state a derived class does not report as
	/// living counts as dying.
	/// </summary>
	public bool IsStateDying()
	{
		return !IsStateLiving();
	}

	/// <summary>
	/// PlayEffect destroys shells spawned while this returns true.
	/// </summary>
	public virtual bool IsStateDown()
	{
		return false;
	}
	
	public virtual bool IsStateEnableSkill()
	{
		return false;
	}
	
	/// <summary>
	/// Used both by AttackProc, which skips receivers in this state, and by IsApplicableAlteration,
	/// which calls it on the attacking unit.
	/// </summary>
	public virtual bool IsStateNoDamage()
	{
		return false;
	}
	
	/// <summary>
	/// CalcDamageValue sets the receiver's dodge rate to 0 while this is false.
	/// </summary>
	public virtual bool IsStateCanDodge()
	{
		return false;
	}
	
	// サイドビューにおける奥行き位置の調整
	protected void SideDepthAdjust()
	{
		// Player flying units keep their depth; everything else is layered by distance to the
		// cannon, headquarters or base.
		if (unitManager == null || depthAdjuster == null || (isFlying && !isEnemy))
			return;

		// The default target depth comes from the cannon.
		var adjust = depthAdjuster.CalcTargetObjectDepth(unitManager.cannonUnit, OKUtility.CANNON_WIDTH, OKUtility.SIDE_DEPTH_MOVE_START_DISTANCE, true);

		// When an enemy base exists, its headquarters or the base itself replaces the cannon, and
		// the result is raised to at least the depth the enemy position manager gives this unit
		// ID.
		if (unitManager.enemyBase != null)
		{
			if (unitManager.enemyQuarter != null)
			{
				adjust = depthAdjuster.CalcTargetObjectDepth(unitManager.enemyQuarter, OKUtility.HQ_WIDTH, OKUtility.SIDE_DEPTH_MOVE_START_DISTANCE, false);
			}
			else
			{
				adjust = depthAdjuster.CalcTargetObjectDepth(unitManager.enemyBase, OKUtility.MQ_WIDTH, OKUtility.SIDE_DEPTH_MOVE_START_DISTANCE, false);
			}
			float maxDepth = unitManager.enemyPositionManager.GetMaxDepth(this.unitId);
			adjust = Mathf.Max(adjust, maxDepth);
		}
		// A target different from the default starts a move toward it with 0.5 as the transition
		// value; otherwise the adjuster returns to the default depth.
		if(adjust != this.defaultDepth)
		{
			depthAdjuster.Stop();
			depthAdjuster.SetTargetDifference(adjust, 0.5f);
		}else{
			depthAdjuster.ResetDepth(0f);
		}

	}
	/// <summary>
	/// Called by EventBaseColliderAtkEnable with the zero-based collision index each time an attack
	/// collision opens.
	/// </summary>
	public virtual void EventUnitAttack(int _atk_collisions_index)
	{
		Debug.LogError("UnitBase:EventUnitAttack => 派生クラスに処理を追加するように山田に伝えたげて");
	}

	/// <summary>
	/// Called by EventBaseColliderAtkEnable when an event with index 0 closes the attack collision.
	/// </summary>
	public virtual void EventUnitAttackCollisionEnd()
	{
		Debug.LogError("UnitBase:EventUnitAttackCollisionEnd => 派生クラスに処理を追加するように山田に伝えたげて");
	}

	/// <summary>
	/// Optional hook with an empty base body.
	/// </summary>
	public virtual void EventUnitSubAttack(int _type = 0)
	{
	}
	
	protected virtual bool HasImpactAnimationSpeed()
	{
		return false;
	}

	#region 当たり判定

	/**
	 * 被ダメージ
	 * @param _damage_info ダメージ情報
	 */
	public virtual void Damaged(DamageInfo _damage_info)
	{
		// AttackProc and the COUNTER ability call Damaged and then PostDamage on the receiving
		// unit; derived classes apply the DamageInfo here.
		Debug.LogError("Error: 派生クラスで記述してください");
	}

	public virtual void PostDamage()
	{
		Debug.LogError ("Error: 派生クラスで記述してください");
	}

	/// <summary>
	/// Returns null when no HP bar has been assigned; ForceDisplayHpBar, HideHpBar and SetArtsMode
	/// are no-ops in that case.
	/// </summary>
	public HpBar GetHpBar()
	{
		if (m_hpbar_object != null)
			return m_hpbar_object;
		return null;
	}

	public void ForceDisplayHpBar(bool disp)
	{
		if (m_hpbar_object == null)
			return;
		m_hpbar_object.ForceDisplayHpBar(disp);
	}

	public void HideHpBar(float time = 0f)
	{
		if (m_hpbar_object == null)
			return;
		m_hpbar_object.Hide(time);
	}

	public void SetArtsMode(bool _is_arts)
	{
		if (m_hpbar_object == null)
			return;
		m_hpbar_object.SetArtsMode(_is_arts);
	}

	/**
	 * 生存しているか（ターゲット対象になれるか）
	 */
	public bool IsAlive()
	{
		// Checks run in order; any of zero HP, a death request, a non-living state, standby or
		// hidden makes the unit untargetable.
		if (lifeHp <= 0f)
			return false;
		if (isDeadEnd)
			return false;
		if (!IsStateLiving())
			return false;
		if (IsStatePlyStandBy())
			return false;
		if (IsHidden())
			return false;
		return true;
	}

	/**
	 * HP回復
	 */
	public void RecoverHp(int _value, bool _is_disp_effect = false, bool _buff_effect = true)
	{
		// The HP bar is shown only when the unit is below max. Unlike the other HP bar helpers
		// there is no null check here, so the bar must exist.
		if (lifeHp < lifeHpMax)
		{
			m_hpbar_object.SetVisible(true);
		}

		// Healing ends any alteration registered as cancelled by heals.
		m_alteration_controller.Cancel(Alteration.ALTERATION_CANCEL_TYPE.HEAL);

		int value = _value;
		// The amount is scaled by the soul-skill heal coefficient and truncated. For example 100
		// at 1.25 becomes 125.
		value = (int)(value * soulSkillParam.GetHpRecoveryCoef());
		// Current HP is capped at lifeHpMax, but the full scaled amount is still queued for
		// display; 950 of 1000 healed by 125 ends at 1000 yet shows 125.
		m_hpcur = Mathf.Min(m_hpcur + value, lifeHpMax);
		// Recomputes job types after an HP change when the unit has an energy-diversion ability.
		UpdateArtsJobTypeIfNeeded();

		// チュートリアル中の敵は表示しない
		if (BattleTutorialManager.activeTutorialController == null || !isEnemy)
		{
			// Heal numbers and the heal effect are suppressed only for enemies while a tutorial
			// controller is active.
			m_recover_value_list.Add(value);
			if (_buff_effect)
			{
				GameObject go = preloader.Instantiate("Eff/Eff_Buff/Eff_Buff_Heal_Start");
				go.transform.parent = effectGenerator.transformex.transform;
				Vector3 pos = effBuffDebuff.position;
				// The effect is placed at the buff anchor's position with its Z replaced by the
				// battle effect depth.
				pos.z = OKUtility.BATTLE_EFFECT_DISTANCE_Z;
				go.transform.position = pos;
				go.transform.localScale = Vector3.one;
			}
		}
	}

	/**
	 * 攻撃範囲内のターゲット検索
	 */
	public virtual AttackTarget SearchAttackTargetByRange(float _range, bool _skip_behind_target = false, List<UnitBase> _target_units = null, bool _ignore_height = false, bool _force_prior_distant = false)
	{
		// Clears the scratch result and the cannon flag first, so both describe only this search.
		attack_target.Clear();
		m_on_cannon = false;

		// Range is in design units and can be extended by abilities before being scaled.
		_range = AbilityProc_SearchTargetRange(_range);
		float center_x = (globalMaxX + globalMinX) * 0.5f;
		// Reach is this unit's half width plus the scaled range. For a unit spanning 0 to 2 with
		// range 100 at scale 0.01, the centre is 1 and reach is 1 + 1 = 2.
		float reach = globalMaxX - center_x + _range * m_world_scale;

		// A caller-supplied list replaces the field by reference; otherwise the opposing side's
		// list from the unit manager is used.
		if (_target_units != null)
		{
			target_units = _target_units;
		}
		else
		{
			target_units = isEnemy ? unitManager.playerUnits : unitManager.enemyUnits;
		}

		// Ability priorities come as bits; _force_prior_distant adds the distant preference on
		// top.
		uint priority = AbilytyProc_SearchTargetPriority();
		bool prior_distant = (priority & (uint)TargetPriority.Distant) != 0 || _force_prior_distant;
		bool prior_flying = (priority & (uint)TargetPriority.Flying) != 0;
		bool prior_ground = (priority & (uint)TargetPriority.Ground) != 0;

		UnitBase target = null;
		for (int count = target_units.Count, i = 0; i < count; ++i)
		{
			if (target_units[i] == null)
				continue;

			target = target_units[i];
			if (!target.IsAlive())
				continue;

			// The find-type filter applies only to non-boss targets, so bosses are always
			// candidates.
			if (!target.isBoss)
			{
				switch (m_search_target_type)
				{
				case eFindTargetType.FLY_ONLY:
					if (!target.isFlying)
						continue;
					break;
				case eFindTargetType.GROUND_ONLY:
					if (target.isFlying)
						continue;
					break;
				case eFindTargetType.CORE_ONLY:
					if (!target.isCoreUnit)
						continue;
					break;
				}
			}

			// Coarse test on unit spans before checking colliders. Continuing the example, a
			// target spanning 4 to 6 has centre 5 and half width 1, giving a target reach of 3
			// against a distance of 4, so it is skipped.
			float target_center_x = (target.globalMaxX + target.globalMinX) * 0.5f;
			float target_reach = target.globalMaxX - target_center_x + reach;
			float center_distance = Mathf.Abs(target_center_x - center_x);
			if (target_reach < center_distance)
				continue;

			// Each body collider is a separate candidate, so one unit can replace the current best
			// several times.
			for (int col_count = target.sphereColliders.Count, j = 0; j < col_count; ++j)
			{
				CircleCollider2D col = target.sphereColliders[j];

				// Unless height is ignored, colliders whose bottom is above the field line plus
				// enableAtkHeight, in world units, are out of reach.
				if (!_ignore_height && (OKUtility.BATTLE_FIELD_Y + enableAtkHeight) * m_world_scale < col.bounds.min.y)
					continue;

				// Distance runs from this unit's centre to the collider centre, and reach is
				// widened by the collider's half width.
				float distance = Mathf.Abs(col.bounds.center.x - center_x);
				float col_reach = reach + col.bounds.extents.x;
				if (col_reach < distance)
					continue;

				// For ground-only searches, colliders whose name contains "NoGround" on a grounded
				// target are skipped.
				if (m_search_target_type == eFindTargetType.GROUND_ONLY && !target.isFlying && col.gameObject.name.Contains("NoGround"))
					continue;

				// Replacement rules in order: the first candidate is taken; a normal unit replaces
				// a core unit and never the reverse; ability flying or ground preference wins;
				// then the unit's own FLY or GROUND preference; then, for players on the same
				// unit, damage-part priority; then the farther or the nearer collider.
				if (!attack_target.IsValid())
				{
					attack_target.SetParam(target, col, distance);
				}
				else if (attack_target.unit.isCoreUnit && !target.isCoreUnit)
				{
					// コアユニットより通常ユニットを優先
					attack_target.SetParam(target, col, distance);
				}
				else
				{
					// Once a normal unit is held, core units are never considered again.
					if (!attack_target.unit.isCoreUnit && target.isCoreUnit)
						continue;

					// Ability preferences only ever promote a flying target over a grounded one or
					// a grounded one over a flying one; two units of the same kind fall through to
					// later rules.
					if (prior_flying && target.isFlying && !attack_target.unit.isFlying)
					{
						attack_target.SetParam(target, col, distance);
					}
					else if (prior_ground && !target.isFlying && attack_target.unit.isFlying)
					{
						attack_target.SetParam(target, col, distance);
					}
					else if (!prior_ground && m_target_priority == eTargetPriority.FLY && target.isFlying && !attack_target.unit.isFlying)
					{
						// The unit's own FLY preference is used only when no ground ability bit is
						// set; GROUND likewise requires no flying ability bit.
						attack_target.SetParam(target, col, distance);
					}
					else if (!prior_flying && m_target_priority == eTargetPriority.GROUND && !target.isFlying && attack_target.unit.isFlying)
					{
						attack_target.SetParam(target, col, distance);
					}
					else if (!isEnemy && target == attack_target.unit)
					{
						// 同一ユニット内は部位の優先度で選ぶ
						int current_priority = 0;
						// For player units comparing colliders of the same target, each side's
						// priority is that of the last damage part overlapping its collider, 0 if
						// none overlaps.
						for (int k = 0; k < attack_target.unit.damageParts.Length; ++k)
						{
							if (!attack_target.unit.damageParts[k].IsColliding(attack_target.collider))
								continue;
							current_priority = attack_target.unit.damageParts[k].targetingPriority;
						}

						int new_priority = 0;
						for (int k = 0; k < target.damageParts.Length; ++k)
						{
							if (!target.damageParts[k].IsColliding(col))
								continue;
							new_priority = target.damageParts[k].targetingPriority;
						}

						if (current_priority < new_priority)
						{
							attack_target.SetParam(target, col, distance);
						}
						else if (current_priority == new_priority && attack_target.collider.bounds.min.y > col.bounds.min.y)
						{
							// On equal part priority the lower collider wins, comparing the bottom
							// edges.
							attack_target.SetParam(target, col, distance);
						}
					}
					else if (prior_distant)
					{
						// 遠い方を優先
						if (attack_target.distance < distance)
						{
							// With the distant preference the farthest collider in reach wins;
							// with none, the nearest.
							attack_target.SetParam(target, col, distance);
						}
					}
					else if (attack_target.distance > distance)
					{
						attack_target.SetParam(target, col, distance);
					}
				}
			}

			// The flag is set when this enemy's centre lies strictly inside any living core
			// target's span, even if another target was chosen.
			bool on_target = globalCenterX > target.globalMinX && globalCenterX < target.globalMaxX;
			if (on_target && isEnemy && target.isCoreUnit)
			{
				m_on_cannon = true;
			}
		}

		// The returned object is the shared scratch instance, overwritten by the next search.
		return attack_target;
	}

	/**
	 * ダメージ表示エフェクト生成
	 */
	protected virtual void CreateBattleEffectDamage(DamageInfo _damage_info)
	{
		// Damage is truncated to an integer, and nothing is shown for totals below 1.
		int damage = (int)_damage_info.damage_hp;
		if (damage <= 0)
			return;

		string prefab_name;
		// Player units show the damage-cut popup when an ability coefficient between 0 and 1
		// applied; everyone else shows the gold popup when it is above 1.
		if (this is TelvaTixBase)
		{
			prefab_name = _damage_info.ability_coef > 0f && _damage_info.ability_coef < 1f ? OKUtility.PATH_BATTLE_EFFECT_DAMAGE_CUT : OKUtility.PATH_BATTLE_EFFECT_PLAYER;
		}
		else
		{
			prefab_name = _damage_info.ability_coef > 1f ? OKUtility.PATH_BATTLE_EFFECT_DAMAGE_GOLD : OKUtility.PATH_BATTLE_EFFECT_DAMAGE;
		}

		// A missing or non-positive UI scale falls back to 1; this writes into the caller's
		// DamageInfo.
		if (_damage_info.ui_scale <= 0f)
		{
			_damage_info.ui_scale = 1f;
		}

		// The collision can split one hit into several popups; values below 1 count as 1.
		int dmg_disp_count = 1;
		if (_damage_info.attack_collision != null)
		{
			dmg_disp_count = Mathf.Max(1, _damage_info.attack_collision.dmg_disp_count);
		}

		// No popups when the unit is its own main attacker.
		if (!this.Equals(_damage_info.main_attacker))
		{
			for (int i = 0; i < dmg_disp_count; ++i)
			{
				// Popup i waits i × hitstop_power seconds. With 300 damage, 3 popups and 0.05 s,
				// numbers of 100 appear at 0, 0.05 and 0.1 s.
				StartCoroutine(_createBattleEffectDamage(damage, _damage_info, dmg_disp_count, prefab_name, i * _damage_info.hitstop_power));
			}
		}
	}

	private IEnumerator _createBattleEffectDamage(int _damage, DamageInfo _damage_info, int dmg_disp_count, string prefab_name, float _delay)
	{
		// The first popup, with zero delay, runs in the same frame.
		if (_delay > 0f)
		{
			yield return new WaitForSeconds(_delay);
		}

		// Each popup gets its own copy holding an equal share of physical and element damage, so
		// the shared DamageInfo is never modified.
		DamageInfo dmg_info = new DamageInfo();
		dmg_info.main_attacker = _damage_info.main_attacker;
		// Shares are fractional; the popup and the running total decide their own rounding.
		dmg_info.damage_hp_detail.physics = _damage_info.damage_hp_detail.physics / dmg_disp_count;
		dmg_info.damage_hp_detail.element = _damage_info.damage_hp_detail.element / dmg_disp_count;
		dmg_info.is_weakpoint = _damage_info.is_weakpoint;
		dmg_info.damage_hp_detail.coef = _damage_info.damage_hp_detail.coef;
		dmg_info.ability_coef = _damage_info.ability_coef;
		dmg_info.is_crytical = _damage_info.is_crytical;
		dmg_info.is_killer = _damage_info.is_killer;
		dmg_info.attack_collision = _damage_info.attack_collision;
		dmg_info.ui_scale = _damage_info.ui_scale;

		GameObject effect = preloader.LoadPrefab(prefab_name, effectGenerator.transformex.transform);
		Vector3 world_pos = Vector3.zero;
		// A zero hit position means no position was recorded, so the centre body collider is used;
		// a real hit exactly at the origin takes the same fallback.
		if (_damage_info.hit_position != Vector3.zero)
		{
			world_pos = new Vector3(_damage_info.hit_position.x, _damage_info.hit_position.y, OKUtility.BATTLE_EFFECT_Z);
		}
		else
		{
			Vector3 lpos = checkedColliders[(int)eCollider.CENTER].bounds.center;
			world_pos = new Vector3(lpos.x, lpos.y, OKUtility.BATTLE_EFFECT_Z);
		}
		effect.transform.position = world_pos;

		// 必殺技中は総ダメージを集計
		if (battleManager.pauseActvSkill)
		{
			// During a special skill pause, each popup's truncated share is added to the skill's
			// running total and reported as a possible maximum.
			battleUI.smTotalDamage += (int)dmg_info.damage_hp_detail.physics + (int)dmg_info.damage_hp_detail.element;
			BattleActionManager.SetMaxDamage(battleUI.smTotalDamage);
		}

		BattleEffectDamage battle_damage = effect.GetComponent<BattleEffectDamage>();
		if (battle_damage != null)
		{
			// Only an attack type equal to ATK_BOUND_1ST alone gets tween group 2; any other
			// value, including combined flags, gets group 1.
			int tween_group = _damage_info.attacktype != eAttackType.ATK_BOUND_1ST ? 1 : 2;
			// The type names the attacking side: damage shown on an enemy was dealt by the player.
			BattleEffectPoints.eType effect_type = this is UnitEnemyBase ? BattleEffectPoints.eType.ATTACKER_PLAYER : BattleEffectPoints.eType.ATTACKER_ENEMY;
			battle_damage.Init(0f, tween_group, effect_type, dmg_info.ui_scale);
			battle_damage.SetDamageValue(dmg_info, lifeHpMax, moveDirection);
		}

		// Hit sparks are spawned once per popup unless the hit asked for none.
		if (!_damage_info.is_none_effect)
		{
			EffectDamageHit(_damage_info);
		}
	}

	/// <summary>
	/// Miss popups are spaced like damage popups, one per display count, each followed by a wait of
	/// hitstop_power.
	/// </summary>
	protected void CreateMissEffects(DamageInfo _damage_info)
	{
		StartCoroutine(_createMissEffect(_damage_info));
	}

	private IEnumerator _createMissEffect(DamageInfo _damage_info)
	{
		int disp_count = 1;
		if (_damage_info.attack_collision != null)
		{
			disp_count = Mathf.Max(1, _damage_info.attack_collision.dmg_disp_count);
		}

		float _wait_time = _damage_info.hitstop_power;
		for (int i = 0; i < disp_count; ++i)
		{
			CreateMissEffect(_damage_info);
			yield return new WaitForSeconds(_wait_time);
		}
	}

	private void CreateMissEffect(DamageInfo _damage_info)
	{
		GameObject go = GL3UIUtility.LoadPrefab(OKUtility.PATH_BATTLE_EFFECT_MISS, effectGenerator.transformex.transform, null);

		// Units facing right pass -1 to the miss effect.
		float dir = 1f;
		if (moveDirection == eMoveDirection.RIGHT)
		{
			dir = -1f;
		}

		BattleEffectMiss miss = go.GetComponent<BattleEffectMiss>();
		miss.Init(dir);

		// The prefab must contain all three children, since FindChild is used without null checks.
		// Player units show either the enemy-miss or the player-dodge child, depending on
		// is_dodge; enemies show only the player-miss child.
		if (!m_is_enemy)
		{
			bool is_dodge = _damage_info.is_dodge;
			go.transform.FindChild(OKUtility.PATH_BATTLE_EFFECT_MISS_ENEMY).gameObject.SetActive(!is_dodge);
			go.transform.FindChild(OKUtility.PATH_BATTLE_EFFECT_DODGE_PLAYER).gameObject.SetActive(is_dodge);
			go.transform.FindChild(OKUtility.PATH_BATTLE_EFFECT_MISS_PLAYER).gameObject.SetActive(false);
		}
		else
		{
			go.transform.FindChild(OKUtility.PATH_BATTLE_EFFECT_MISS_PLAYER).gameObject.SetActive(true);
			go.transform.FindChild(OKUtility.PATH_BATTLE_EFFECT_MISS_ENEMY).gameObject.SetActive(false);
			go.transform.FindChild(OKUtility.PATH_BATTLE_EFFECT_DODGE_PLAYER).gameObject.SetActive(false);
		}

		Vector3 pos;
		// Uses the same zero-means-unset rule as the damage popups.
		if (_damage_info.hit_position != Vector3.zero)
		{
			pos = new Vector3(_damage_info.hit_position.x, _damage_info.hit_position.y, OKUtility.BATTLE_EFFECT_Z);
		}
		else
		{
			Vector3 center = checkedColliders[(int)eCollider.CENTER].bounds.center;
			pos = new Vector3(center.x, center.y, OKUtility.BATTLE_EFFECT_Z);
		}
		go.transform.position = new Vector3(pos.x, pos.y, OKUtility.BATTLE_EFFECT_Z);
	}

	// 囲まれ補正の計算
	protected virtual void CalcSurroundedCoef()
	{
		// The base leaves the surround coefficient at 1, so defence is unaffected unless a derived
		// class computes something else.
		m_surrounded_coef = 1f;
	}

	public void CreateGuardEffect(float scale = 1f)
	{
		GameObject go = preloader.LoadPrefab (OKUtility.PATH_BATTLE_EFFECT_GUARD, effectGenerator.transformex.transform);
		// InverseTransformVector converts the collider centre as a direction, with scale and
		// rotation but no translation, before it is used as a local position under the effect
		// generator.
		var pos = transformex.transform.InverseTransformVector (checkedColliders [(int)eCollider.CENTER].bounds.center);
		// The Z offset is divided by the effect's own lossy Z scale so the depth lands at the
		// intended world distance.
		go.transform.localPosition = new Vector3 (pos.x, pos.y, OKUtility.BATTLE_EFFECT_Z / go.transform.lossyScale.z);
		go.transform.localScale *= scale;
	}

	/**
	 * ダメージ計算
	 * @param _atk_info 攻撃情報
	 * @param _damager 受けた側
	 * @param _weak 弱点攻撃か
	 * @return ダメージ情報
	 */
	public virtual DamageInfo CalcDamageValue(AttackInfo _atk_info, UnitBase _damager, bool _weak = false)
	{
		// This unit is the attacker and _damager the receiver. Either missing returns null.
		if(_atk_info == null || _damager == null)
		{
			return null;
		}
		DamageInfo dinfo            = new DamageInfo();
		dinfo.is_none_effect = _atk_info.isNoneEffect;
		// Hit stop is stored in seconds; the collision gives milliseconds, so 80 becomes 0.08.
		dinfo.hitstop_power = _atk_info.collision.hitstop_duration * 1f / 1000f;
		
		// コアユニットは特殊処理
		if(_damager.isCoreUnit) {
			// Core receivers take fixed siege damage with no defence, criticals, abilities or
			// alterations. For example siege 100 on a weak point inside the circle gives 100 × 3 ×
			// 1.5 = 450.
			dinfo.damage_hp_detail.physics = _atk_info.collision.siege_dmg;
			dinfo.damage_hp_detail.element = 0;
			dinfo.damage_hp_detail.coef = 0.5f;
			
			if(_weak)
			{
				dinfo.damage_hp_detail.physics *= 3f;
			}
			if(m_circle_influenced)
			{
				dinfo.damage_hp_detail.physics *= 1.5f;
			}

			dinfo.damage_hp = dinfo.damage_hp_detail.physics + dinfo.damage_hp_detail.element;
            dinfo.attack_collision = _atk_info.collision;
			dinfo.is_crytical = false;
		} else {
			// ミス判定
			if( m_alteration_controller.missProbability > 0.0f && _atk_info.collision.atk_element_rate < 1.0f && Random.Range(0.0f, 100.0f) < m_alteration_controller.missProbability)
			{
				// The alteration miss roll applies only to attacks whose element rate is below 1;
				// a miss returns with no damage and only the collision and attacker filled in.
				dinfo.is_miss = true;
				dinfo.attack_collision = _atk_info.collision;
				dinfo.main_attacker = this;
				return dinfo;
			}

			// Ability miss belongs to the attacker and dodge to the receiver, both in percent,
			// rolled independently; either success produces a miss, with is_dodge marking which.
			float MissRate = AbilityProc_MissRate ();
			float DodgeRate = _damager.AbilityProc_DodgeRate();

			// ガード中は回避対象外
			if(!_damager.IsStateCanDodge())
			{
				DodgeRate = 0f;
			}

			// Both rolls happen only when at least one rate is positive, so units without these
			// abilities use no random numbers here.
			if(MissRate > 0 || DodgeRate > 0)
			{
				bool bMissRate = Random.Range (0.0f, 100.0f) < MissRate;
				bool bDodgeRate = Random.Range (0.0f, 100.0f) < DodgeRate;
				
				if(bMissRate || bDodgeRate)
				{
					dinfo.is_miss = true;
					dinfo.is_dodge = bDodgeRate;
					dinfo.attack_collision = _atk_info.collision;
					dinfo.main_attacker = this;
					return dinfo;
				}
			}

			// Attack and defence here already include abilities, alterations and the surround
			// coefficient.
			float atk_value = attackPower;
			float def_value = _damager.defencePower;
			float atk_coef = _atk_info.collision.atk_coef;
			// The element portion uses the collision's element rate plus the alteration bonus,
			// clamped to 0 to 1, times the alteration's element attack rate. For example attack
			// 200 at rate 0.2 gives 40.
			float element_value = atk_value * Mathf.Clamp(_atk_info.collision.atk_element_rate + m_alteration_controller.elementRatio, 0f, 1f) * m_alteration_controller.elementAttackRate;
			// The receiver's resistance entry plus any weakness alteration gives the element
			// coefficient, floored at 0 below.
			float element_coef = _damager.elementRegistTable[(int)_atk_info.collision.atk_element] + _damager.alterationController.weakness(_atk_info.collision.atk_element);
			float critical_rate = 0f;
			float shield_coef = 1f;

			if (element_coef < 0f)
			{
				element_coef = 0f;
			}

			if (this is UnitEnemyBase && _damager is TelvaTixBase)
			{
				// 同属性の盾は属性ダメージを軽減
				float guard_rate = ((TelvaTixBase)_damager).m_player_data.atk_element_rate;
				// A player holding a shield of the same element as the attack reduces element
				// damage by the fraction stored in the player's atk_element_rate.
				if (_damager.weaponType == eWeapon.SHIELD && _damager.elementType == _atk_info.collision.atk_element)
				{
					shield_coef *= 1f - guard_rate;
				}
				// Hit stop is scaled by size ratio: entry 0 when an enemy hits a player, the
				// enemy's size entry when a player hits an enemy.
				dinfo.hitstop_power *= OKUtility.HITSTOP_SIZE_RATIO[0];
			}
			else if (this is TelvaTixBase && _damager is UnitEnemyBase)
			{
				dinfo.hitstop_power *= OKUtility.HITSTOP_SIZE_RATIO[(_damager as UnitEnemyBase).m_enemy_data.size];
			}

			dinfo.is_crytical = false;
			// The attacker's effect_type 8 abilities lower the receiver's defence, each
			// subtracting its paramValue percent.
			def_value *= AbilityProc_CalcDefence();
			// Critical chance in percent is the attacker's ability rate plus its alteration rate.
			critical_rate += AbilityProc_CalcCriticalRate(_damager);
			critical_rate += m_alteration_controller.criticalRate;

			// クリティカル判定
			float critical_magic_rate = 1f;
			// A critical scales defence by a size-dependent ratio and element damage by
			// CRITICAL_MAGICAL_RATE.
			if (critical_rate >= Random.Range(0f, 100f))
			{
				def_value *= _damager.isEnemy ? OKUtility.CRITICAL_DEFENSE_RATIO[(_damager as UnitEnemyBase).m_enemy_data.size] : OKUtility.CRITICAL_DEFENSE_RATIO[0];
				critical_magic_rate = OKUtility.CRITICAL_MAGICAL_RATE;
				dinfo.is_crytical = true;
			}

			dinfo.attack_collision = _atk_info.collision;
			dinfo.main_attacker = this;
			dinfo.damage_hp_detail.coef = element_coef;

			// Physical damage is (attack × (1 + (element coefficient - 0.5) × element rate) -
			// defence) × (1 - element rate). With attack 200, defence 50, rate 0.2 and coefficient
			// 1: 200 × 1.1 = 220, minus 50 is 170, times 0.8 is 136.
			float physics_value = (atk_value * (1f + (element_coef - 0.5f) * _atk_info.collision.atk_element_rate) - def_value) * (1f - _atk_info.collision.atk_element_rate);
			// Then multiplied by the collision's attack coefficient and floored at 0; with
			// atk_coef 1.5 the example gives 204.
			dinfo.damage_hp_detail.physics = Mathf.Max(0f, physics_value * atk_coef);
			// Element damage exists only for real elements. In the example, 40 × 1 × 1.5 gives 60,
			// for 264 in total before the later multipliers.
			if (_atk_info.collision.atk_element != eUnitElementType.EMPTY && _atk_info.collision.atk_element != eUnitElementType.NONE)
			{
				dinfo.damage_hp_detail.element = element_value * element_coef * atk_coef;
				dinfo.damage_hp_detail.element *= critical_magic_rate;
			}

			// 種族特攻
			if (this is TelvaTixBase && _damager is UnitEnemyBase && _atk_info.species_killer != null)
			{
				// Species bonuses apply only when a player hits an enemy and the attack carries
				// killer rates.
				var enemy_data = ((UnitEnemyBase)_damager).m_enemy_data;
				float killer_rate = 1f;
				switch (enemy_data.species_1)
				{
				case GameClass.BattleEnemyUnit.eSpecies.BEAST:		killer_rate = _atk_info.species_killer.animal_killer_rate; break;
				case GameClass.BattleEnemyUnit.eSpecies.PLANT:		killer_rate = _atk_info.species_killer.plant_killer_rate; break;
				case GameClass.BattleEnemyUnit.eSpecies.DEMI:		killer_rate = _atk_info.species_killer.machine_killer_rate; break;
				case GameClass.BattleEnemyUnit.eSpecies.DEVIL:		killer_rate = _atk_info.species_killer.ghost_killer_rate; break;
				case GameClass.BattleEnemyUnit.eSpecies.GOLEM:		killer_rate = _atk_info.species_killer.golem_killer_rate; break;
				case GameClass.BattleEnemyUnit.eSpecies.DRAGON:		killer_rate = _atk_info.species_killer.float_killer_rate; break;
				case GameClass.BattleEnemyUnit.eSpecies.AQUA:		killer_rate = _atk_info.species_killer.aqua_killer_rate; break;
				case GameClass.BattleEnemyUnit.eSpecies.SERPENT:	killer_rate = _atk_info.species_killer.god_killer_rate; break;
				case GameClass.BattleEnemyUnit.eSpecies.INSECT:		killer_rate = _atk_info.species_killer.insect_killer_rate; break;
				case GameClass.BattleEnemyUnit.eSpecies.BIGDRAGON:	killer_rate = _atk_info.species_killer.zombie_killer_rate; break;
				}

				// 第一種族で特攻が無ければ第二種族を見る
				if (enemy_data.species_2 != GameClass.BattleEnemyUnit.eSpecies.NONE && killer_rate == 1f)
				{
					// The second species is consulted only when the first yielded exactly 1, so a
					// first-species bonus is never combined with a second.
					switch (enemy_data.species_2)
					{
					case GameClass.BattleEnemyUnit.eSpecies.BEAST:		killer_rate = _atk_info.species_killer.animal_killer_rate; break;
					case GameClass.BattleEnemyUnit.eSpecies.PLANT:		killer_rate = _atk_info.species_killer.plant_killer_rate; break;
					case GameClass.BattleEnemyUnit.eSpecies.DEMI:		killer_rate = _atk_info.species_killer.machine_killer_rate; break;
					case GameClass.BattleEnemyUnit.eSpecies.DEVIL:		killer_rate = _atk_info.species_killer.ghost_killer_rate; break;
					case GameClass.BattleEnemyUnit.eSpecies.GOLEM:		killer_rate = _atk_info.species_killer.golem_killer_rate; break;
					case GameClass.BattleEnemyUnit.eSpecies.DRAGON:		killer_rate = _atk_info.species_killer.float_killer_rate; break;
					case GameClass.BattleEnemyUnit.eSpecies.AQUA:		killer_rate = _atk_info.species_killer.aqua_killer_rate; break;
					case GameClass.BattleEnemyUnit.eSpecies.SERPENT:	killer_rate = _atk_info.species_killer.god_killer_rate; break;
					case GameClass.BattleEnemyUnit.eSpecies.INSECT:		killer_rate = _atk_info.species_killer.insect_killer_rate; break;
					case GameClass.BattleEnemyUnit.eSpecies.BIGDRAGON:	killer_rate = _atk_info.species_killer.zombie_killer_rate; break;
					}
				}

				// Both parts are multiplied by the chosen rate and floored at 0.
				float killer_physics = Mathf.Max(0f, dinfo.damage_hp_detail.physics * killer_rate);
				float killer_element = Mathf.Max(0f, dinfo.damage_hp_detail.element * killer_rate);
				dinfo.damage_hp_detail.physics = killer_physics;
				dinfo.damage_hp_detail.element = killer_element;
			}

			// damageCoef is a bonus on top of 1, so 0.25 means × 1.25.
			float damage_rate = (1 + _atk_info.damageCoef);
			dinfo.damage_hp_detail.physics *= damage_rate;
			dinfo.damage_hp_detail.element *= damage_rate;

			// Multipliers from here apply in a fixed order: attacker abilities, soul skill, shield
			// cut, weak point × 2, circle × 1.5, receiver alteration cuts, receiver soul skill,
			// receiver abilities, minimum damage, then the attacker's low-HP bonus.
			dinfo = AbilityProc_ToDamage(_damager, dinfo, _atk_info.collision.atk_element);

			// A player attacker's receiver is cast to UnitEnemyBase here, so this path expects the
			// receiver to be an enemy.
			if (!isEnemy)
			{
				dinfo.damage_hp_detail.physics *= soulSkillParam.GetDamageGivenCoef((UnitEnemyBase)_damager);
				dinfo.damage_hp_detail.element *= soulSkillParam.GetDamageGivenCoef((UnitEnemyBase)_damager);
			}

			// The shield reduction touches only the element part.
			dinfo.damage_hp_detail.element *= shield_coef;

			if (_weak)
			{
				dinfo.damage_hp_detail.physics *= 2f;
				dinfo.damage_hp_detail.element *= 2f;
			}

			if(m_circle_influenced)
			{
				dinfo.damage_hp_detail.physics *= 1.5f;
				dinfo.damage_hp_detail.element *= 1.5f;
			}

			// The receiver's alteration cuts are multipliers, so 0.8 removes 20 percent.
			dinfo.damage_hp_detail.physics *= _damager.m_alteration_controller.physicAttackCut;
			dinfo.damage_hp_detail.element *= _damager.m_alteration_controller.elementAttackCut;

			if (isEnemy)
			{
				dinfo.damage_hp_detail.physics *= _damager.soulSkillParam.GetDamageReceivedCoef((UnitEnemyBase)this);
				dinfo.damage_hp_detail.element *= _damager.soulSkillParam.GetDamageReceivedCoef((UnitEnemyBase)this);
			}
			dinfo = _damager.AbilityProc_FromDamage (this, dinfo, _atk_info.collision.atk_element);
			// The receiver decides the minimum, which drops to 0 while its guts ability is active
			// or when it has a minimum-damage limiter.
			float min_damage = _damager.AbilityProc_CalcFromDamageMin ();
			dinfo = AbilityProc_ToDamageLast(_damager, dinfo, _atk_info.collision.atk_element);

			dinfo.damage_hp = dinfo.damage_hp_detail.physics + dinfo.damage_hp_detail.element;
			// A total at or below the minimum is raised to exactly the minimum and assigned to the
			// element part when one exists, otherwise to the physical part.
			if(dinfo.damage_hp <= min_damage)
			{
				if(dinfo.damage_hp_detail.element > 0)
				{
					dinfo.damage_hp_detail.element = min_damage;
					dinfo.damage_hp_detail.physics = 0;
				}else{
					dinfo.damage_hp_detail.element = 0f;
					dinfo.damage_hp_detail.physics = min_damage;
				}
				
				dinfo.damage_hp = min_damage;
			}

			// Damage as a percent of the receiver's max HP, rounded up; 120 of 1000 gives 12.
			int damage_scale = (int)Mathf.Ceil(dinfo.damage_hp / _damager.lifeHpMax * 100.0f);
			if(_damager.isEnemy)
			{
				// 敵側で受ける場合
				if(battleManager.pauseActvSkill)
				{
					// During a special skill pause, only the first hit on each enemy carries the
					// skill's down damage; later hits in the same pause leave it at 0.
					if(!_damager.m_special_motion_down_limit)
					{
						_damager.m_special_motion_down_limit = true;
						dinfo.damage_downhp = (int)_atk_info.downDamage;
					}
				}else{
					dinfo.damage_downhp = _atk_info.collision.down_dmg;
				}
			}
			else
			{
				// プレイヤー側で受ける場合
				foreach(int key in TelvaTixBase.DOWN_DMG_TABLE.Keys)
				{
					// For player receivers, the first table key in enumeration order that is at
					// least the percent gives the down damage, so the keys need to enumerate from
					// the smallest up. A percent above every key leaves it at 0.
					if(damage_scale <= key)
					{
						dinfo.damage_downhp = TelvaTixBase.DOWN_DMG_TABLE[key];
						break;
					}
				}
			}

			// Weak points triple down damage, after the HP damage was only doubled.
			if (_weak == true) {
				dinfo.damage_downhp *= 3.0f;
			}
			
			// Down damage then passes the attacker's DOWN_UP multipliers, the receiver's DOWN_CUT
			// reductions, a doubling while the receiver is stopped, and the receiver's alteration
			// rate.
			dinfo = AbilityProc_DownDamageUp(_damager, dinfo, _atk_info.collision.atk_element);
			dinfo = _damager.AbilityProc_DownDamageCut (this, dinfo, _atk_info.collision.atk_element);
			
			if(_damager.m_alteration_controller.stopMoving == true)
			{
				dinfo.damage_downhp *= 2f;
			}

			dinfo.damage_downhp *= _damager.m_alteration_controller.downDamageRate;
			
			// Any hit, even one left at zero damage, ends the receiver's damage-cancelled
			// alterations; water and fire cancellations need a positive element part of that
			// element.
			_damager.m_alteration_controller.Cancel(Alteration.ALTERATION_CANCEL_TYPE.DAMAGE);
			if(dinfo.damage_hp_detail.element > 0)
			{
				if(_atk_info.collision.atk_element == eUnitElementType.WATER)
				{
					_damager.m_alteration_controller.Cancel(Alteration.ALTERATION_CANCEL_TYPE.WATER_DAMAGE);
				}else if(_atk_info.collision.atk_element == eUnitElementType.FIRE)
				{
					_damager.m_alteration_controller.Cancel(Alteration.ALTERATION_CANCEL_TYPE.FIRE_DAMAGE);
				}
			}

			
			// 追加効果
			for(int i = 0; i < _atk_info.AlterationBuffs.Count; ++i)
			{
				// A rate of 0 means the buff is always tried; otherwise it is skipped when a 0 to
				// 100 roll exceeds the rate.
				if(_atk_info.AlterationBuffs[i].rate != 0)
				{
					if(Random.Range(0.0f, 100.0f) > _atk_info.AlterationBuffs[i].rate) continue;
				}

				if(false == IsApplicableAlteration(_atk_info.AlterationBuffs[i].id, dinfo, _damager)) continue;

				_damager.m_alteration_controller.Apply(_atk_info.AlterationBuffs[i].id, this, dinfo, _atk_info.AlterationBuffs[i].value, _atk_info.AlterationBuffs[i].duration, 1f);
			}
			

			// 古い処理用
			int		_back_id		= _atk_info.collision.alteration_id;
			// The collision object is shared by every hit of the attack, so its alteration fields
			// are saved here, possibly overwritten by ability alterations, and restored at the end
			// of the branch.
			int		_back_rate		= _atk_info.collision.alteration_rate;
			int		_back_value		= _atk_info.collision.alteration_value;
			int		_back_duration	= _atk_info.collision.alteration_duration;
			

			// Ability alterations are used only when the collision defines none of its own.
			if(_back_id <= 0)
			{
				_atk_info = AbilityProc_Alteration (_atk_info);
			}
			
			if(_atk_info.collision.alteration_id > 0)
			{
				// A rate of 0 here also means the alteration always applies.
				if(_atk_info.collision.alteration_rate == 0 || Random.Range(0.0f, 100.0f) <= _atk_info.collision.alteration_rate)
				{
					if(IsApplicableAlteration(_atk_info.collision.alteration_id, dinfo, _damager))
					{
						_damager.m_alteration_controller.Apply(_atk_info.collision.alteration_id, this, dinfo, _atk_info.collision.alteration_value, _atk_info.collision.alteration_duration, 1f);
					}
				}
			}
			
			// Restoring keeps an ability-supplied alteration from sticking to the shared collision
			// on later hits.
			_atk_info.collision.alteration_id		= _back_id;
			_atk_info.collision.alteration_rate		= _back_rate;
			_atk_info.collision.alteration_value	= _back_value;
			_atk_info.collision.alteration_duration	= _back_duration;
		}

		return dinfo;
	}

	private bool IsApplicableAlteration(int _altId, DamageInfo _damage_info, UnitBase _damager)
	{
		// One-shot alterations always apply; the rest apply only when the hit leaves the receiver
		// alive and the unit running this check is not in a no-damage state.
		if(StaticTextLoader.AlterationSettings.IsOneShot(_altId))
		{
			return true;
		}
		else if(_damage_info.damage_hp < _damager.m_hpcur && false == IsStateNoDamage())
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Clears the death request set by ForceKill or the security timer.
	/// </summary>
	public void DeadEndReset()
	{
		m_dead_end = false;
	}

	//=============================================================================
	/**
	 * ダメージチェック
	 * @param _atk_info 攻撃情報
	 * @return ヒットしたターゲットのリスト
	 */
	public virtual List<UnitBase> AttackProc(AttackInfo _atk_info)
	{
		// Returns null, not an empty list, when the unit is not in its attack-exec state or the
		// hit budget is 0 or less, so callers must handle both.
		List<UnitBase> hit_target = null;

		if(IsStateAttackExec() == false)
		{
			return hit_target;
		}

		// The budget is the collision's hit_max plus ability bonus hits; m_hit_manager keeps the
		// running count, so the budget spans every call made while the same collision stays open.
		int hit_count = _atk_info.collision.hit_max + AbilityProc_HitCount();
		if(hit_count <= 0)
		{
			return hit_target;
		}

		hit_target = new List<UnitBase>();
		// Candidates come from the hit manager's record of attack colliders touching body
		// colliders.
		List<CollisionHitManager.HitTarget>	target_objects = m_hit_manager.GetHitTargets();

		bool isEscape		= false;
		bool isGroundOnly	= false;

		int count = target_objects.Count;
		for(int i=0; i<count; ++i)
		{
			UnitBase hit_unit = target_objects[i].unit;

			// Units in a no-damage state or already marked for death are skipped without using up
			// the budget.
			if(hit_unit.IsStateNoDamage() == true)
			{
				continue;
			}
			
			if(hit_unit.isDeadEnd)
			{
				continue;
			}

			// コリジョンの飛行制限チェック
			isEscape = _atk_info.collision.hit_conditions == eFindTargetType.FLY_ONLY && !hit_unit.isFlying && !hit_unit.isBoss;
			// FLY_ONLY collisions ignore grounded non-bosses and GROUND_ONLY ones ignore flying
			// non-bosses; bosses are hit by either.
			if(isEscape)
			{
				continue;
			}

			// コリジョンの地上制限チェック
			isGroundOnly = _atk_info.collision.hit_conditions == eFindTargetType.GROUND_ONLY && hit_unit.isFlying && !hit_unit.isBoss;
			if(isGroundOnly)
			{
				continue;
			}

			// ヒット数を超えたら終了
			if(m_hit_manager.hitCount >= hit_count)
			{
				// Reaching the budget stops the whole pass, not just this candidate.
				break;
			}
			
			// コリジョン名からインデックスを設定する
			if(m_hit_manager.indexFromCollision)
			{
				
				// With indexFromCollision, the number after the last underscore in the attacking
				// collider's name is a one-based index. "Atk_3" sets collision_index to 2, and
				// this changes _atk_info for the remaining targets too.
				string[]  seg = ((UnityEngine.Object)target_objects[i].own_obj).name.Split(new char[]{'_'});
				
				if(seg != null && seg.Length > 0)
				{
					try{
						int atk_idx = int.Parse(seg[seg.Length-1]);
						
						// インデックスを再設定する
						_atk_info.collision_index = atk_idx -1;
					}catch
					{
						// A name that does not end in a number logs a warning and keeps the
						// previous index.
						Debug.LogWarning( "Collision name is malformed. " + target_objects[i].obj.name);
					}
				}
			}

			//**************************************
			// 被ダメージ指示
			//--------------------------------------
			// 攻撃情報セット
			DamageInfo dinfo		= CalcDamageValue(_atk_info, hit_unit);
			// CalcDamageValue sets the attacker itself, but this marks it explicitly and clears
			// any sub-attacker.
			dinfo.main_attacker		= this;
			dinfo.sub_attacker		= null;
			dinfo.target			= target_objects[i];
			
			// 両方のColliderが接触しているポイントをエフェクトの位置にして
			Vector3 offset0			= (Vector3)target_objects[i].own_obj.offset;
			// Collider offsets are mirrored in X when their owner faces left, because the sprites
			// are flipped while the offsets are authored for one facing.
			Vector3 offset1			= (Vector3)target_objects[i].obj.offset;
			
			if(moveDirection == eMoveDirection.LEFT)
				offset0.x = -offset0.x;

			if(hit_unit.moveDirection == eMoveDirection.LEFT)
				offset1.x = -offset1.x;
				
			// Each offset is scaled by its transform's lossy X scale and added to its world
			// position, giving both collider centres in world space.
			offset0 = target_objects[i].trs_own_obj.position + offset0 * target_objects[i].trs_own_obj.lossyScale.x;
			offset1 = target_objects[i].trs_obj.position + offset1 * target_objects[i].trs_obj.lossyScale.x;
			
			// The hit point starts halfway between the two collider centres.
			dinfo.hit_position		= (offset0 + offset1) * 0.5f;

			float length_offset1_hit		= ((Vector2)dinfo.hit_position - (Vector2)offset1).magnitude / target_objects[i].trs_obj.lossyScale.x;
			float scale_offset1_hit			= length_offset1_hit / ((UnityEngine.Object)target_objects[i].obj as CircleCollider2D).radius;
			
			if(scale_offset1_hit > 1f)
			{
				// A midpoint outside the receiver's circle is pulled back to 90% of its radius
				// along the same line. With radius 50 and distance 80 the ratio is 1.6 and the
				// point lands 45 from the centre.
				dinfo.hit_position	= offset1 + (dinfo.hit_position - offset1) * (1f / scale_offset1_hit) * 0.9f;
			}

			// この呼び出しの結果hit_unitがoffになることがある
			hit_unit.Damaged(dinfo);
			// The shake time is set on the receiver after Damaged returns.
			hit_unit.m_damageShakeTime = OKUtility.DAMAGE_QUAKE_SECOND;

			// ヒット数計算
			hit_target.Add (hit_unit);
			// Each damaged unit uses one hit of the budget.
			m_hit_manager.IncHitCount(1);
		}

		count = hit_target.Count;
		for(int i=0; i<count; ++i)
		{
			// PostDamage runs only after every Damaged call of this pass, so all receivers have
			// taken their hit before any of them reacts.
			hit_target[i].PostDamage();
		}

		return hit_target;
	}

	// 回復値の表示
	private void ProcRecoverDisplay()
	{
		// All queued heals are summed into one number per frame. It is placed at the unit's X
		// centre, halfway up between the centre collider's middle and its top.
		if (m_recover_value_list.Count > 0)
		{
			int total = 0;
			for (int i = 0; i < m_recover_value_list.Count; ++i)
			{
				total += m_recover_value_list[i];
			}
			// The list is cleared before the popup is built, so a failure in the popup does not
			// show the same heals again.
			m_recover_value_list.Clear();

			GameObject go = preloader.LoadPrefab(OKUtility.PATH_BATTLE_EFFECT_RECOVERY, effectGenerator.transformex.transform);
			var center_bounds = checkedColliders[(int)eCollider.CENTER].bounds;
			go.transform.position = new Vector3(globalCenterX, (center_bounds.center.y + center_bounds.max.y) / 2f, OKUtility.BATTLE_EFFECT_Z);

			BattleEffectDamage battle_damage = go.GetComponent<BattleEffectDamage>();
			if (battle_damage != null)
			{
				battle_damage.Init(0f, 0, BattleEffectPoints.eType.RECOVERY, 1f);
				battle_damage.SetDamageValue(total);
			}
		}
	}
#endregion

#region アニメーションイベント
	/// <summary>
	/// Animation-event entry points; the integer flag is cast to EffectController.EffectFlag
	/// because animation events cannot pass that enum type.
	/// </summary>
	public void EventBasePlayEffect(int _effect_no)
	{
		PlayEffect(_effect_no, EffectController.EffectFlag.NONE);
	}

	public void EventBasePlayEffect(string _effect_object, int _effect_no, int _flag)
	{
		PlayEffect(_effect_object, _effect_no, (EffectController.EffectFlag)_flag);
	}

	/// <summary>
	/// Receives an animation event and does nothing.
	/// </summary>
	public void EventBaseIdeEnd()
	{
	}

	/// <summary>
	/// Animation-event handler for attack colliders. Index 0 closes the collider, -1 opens one with
	/// the flag passed to StartHitCollision, and n greater than 0 opens collision n - 1.
	/// </summary>
	public virtual void EventBaseColliderAtkEnable(int _atk_collisions_index, int _atk_counter, bool _is_none_effect = false)
	{
		// 0は攻撃コリジョン終了
		if (_atk_collisions_index == 0)
		{
			m_hit_manager.FinishHitCollision(CollisionEventListener.eColliderType.ATTACK);
			// After closing, the stored index is the invalid marker and hit effects are suppressed
			// until the next open.
			m_atk_collision_index = OKUtility.INVALID_VALUE;
			m_is_none_atk_effect = true;
			EventUnitAttackCollisionEnd();
			return;
		}

		AnimatorStateInfo state = m_anim.GetCurrentAnimatorStateInfo(0);
		// During the first animation of a special motion, events fired at or before normalized
		// time 0 are ignored.
		if (specialMotionMgr.isFirstAnimation && state.normalizedTime <= 0f)
			return;

		// Alterations are told an attack started before the hit collider opens.
		m_alteration_controller.Attack();
		m_hit_manager.StartHitCollision(CollisionEventListener.eColliderType.ATTACK, _atk_collisions_index == -1);
		// Converts the event's one-based index: 3 becomes 2, and -1 becomes 0.
		m_atk_collision_index = Mathf.Max(0, _atk_collisions_index - 1);
		m_atk_counter = _atk_counter;
		m_is_none_atk_effect = _is_none_effect;
		EventUnitAttack(m_atk_collision_index);
		// The raw event index, before conversion, is kept.
		m_last_normal_atk_collision_index = _atk_collisions_index;
	}

	public void EventBaseCameraShake(int _frame)
	{
		battleCamera.Shake(_frame);
	}

	public void EventBaseCameraShakeEx(int _strength, float _duration, BattleCamera.SHAKE_DIRECTION _dir)
	{
		battleCamera.ShakeEx(_strength, _duration, _dir);
	}

	protected virtual void StmBaseDummy()
	{
	}

	protected void StmBaseEnter()
	{
		// Entering a state plays that state's animation from its start.
		UpdateAnimation();
	}
#endregion

#region エフェクト生成
	// ヒットエフェクト
	protected virtual void EffectDamageHit(DamageInfo _damage_info)
	{
		Vector3 hit_pos = Vector3.zero;
		// Effect depth is the unit image's Z plus the battle effect offset scaled to world units.
		float z = unitImage.position.z + OKUtility.BATTLE_EFFECT_Z * transformex.lossyScale.z;
		if (_damage_info.hit_position != Vector3.zero)
		{
			hit_pos = new Vector3(_damage_info.hit_position.x, _damage_info.hit_position.y, z);
			// When the hit collider is known, the point is nudged toward its centre by at most 40
			// scaled units or half the gap, whichever is smaller.
			if (_damage_info.target != null && _damage_info.target.obj != null)
			{
				// 被弾側の中心に少し寄せる
				Vector3 center = _damage_info.target.obj.bounds.center;
				center.z = z;
				Vector3 diff = center - hit_pos;
				hit_pos += diff.normalized * Mathf.Min(40f * transformex.lossyScale.x, diff.magnitude / 2f);
			}
		}
		else
		{
			Vector3 center = checkedColliders[(int)eCollider.CENTER].bounds.center;
			hit_pos = new Vector3(center.x, center.y, z);
		}

		eHitEffectType hit_effect_type = eHitEffectType.NONE;
		if (_damage_info.attack_collision != null)
		{
			hit_effect_type = _damage_info.attack_collision.hit_effect_type;
		}

		// Base hit sparks appear only on enemy receivers, and only when the collision names a hit
		// effect type; the path uses that type's number and "Base".
		if (isEnemy && hit_effect_type > eHitEffectType.NONE)
		{
			string type_path = string.Format(OKUtility.PATH_EFFECT_HIT_NORMALATTACK_HITXX, (int)hit_effect_type, "Base");
			effectGenerator.ReservePreloaded(type_path, hit_pos);
		}

		// 属性相性によるエフェクトの強さ
		int hit_level = 2;
		// Element spark strength follows the element coefficient: 0.3 or less gives level 1, 0.7
		// or more gives level 3, otherwise 2. A coefficient of 0.5 with fire uses level 2 and
		// "Fire".
		if (_damage_info.damage_hp_detail.coef <= 0.3f)
		{
			hit_level = 1;
		}
		else if (_damage_info.damage_hp_detail.coef >= 0.7f)
		{
			hit_level = 3;
		}

		// Attacks without an element always use level 1 with the "Non" name.
		if (_damage_info.attackElementType == eUnitElementType.NONE)
		{
			hit_level = 1;
		}

		string element_path = string.Format(OKUtility.PATH_EFFECT_HIT_NORMALATTACK_HITXX, hit_level, GetElementName(_damage_info.attackElementType));
		effectGenerator.ReservePreloaded(element_path, hit_pos);
	}

	protected void EffectDown()
	{
	}

	// 影の生成
	protected virtual void BornEffectShadow()
	{
		// The shadow comes from the preloader when possible, otherwise straight from the "Eff"
		// asset bundle, which is opened first if needed.
		GameObject go = null;
		if (preloader != null)
		{
			go = preloader.Instantiate("Eff/Eff_Shadow01");
		}

		if (go == null)
		{
			OKUtility.PathAndFile path_file = new OKUtility.PathAndFile("Eff", "Eff_Shadow01");
			if (!ResourceManager.IsOpenAB(path_file.path))
			{
				ResourceManager.OpenAB(path_file.path);
			}
			go = ResourceManager.LoadToAB<GameObject>(path_file.path, path_file.file, true);
		}

		// The shadow sits at the unit root's local origin and keeps its own authored scale and
		// rotation, which are saved because reparenting keeps world values.
		Vector3 pos = Vector3.zero;
		Vector3 scale = go.transform.localScale;
		Vector3 angles = go.transform.localEulerAngles;
		go.transform.parent = transformex.transform;
		go.transform.localPosition = pos;
		go.transform.localScale = scale;
		go.transform.localEulerAngles = angles;

		m_shadow = go.AddComponent<Shadow>();
		m_shadow.Initialize();
		m_shadow.SetParent(this);
		// Running once here places the shadow before the first frame.
		m_shadow.Run();
	}

	/// <summary>
	/// Requires BornEffectShadow to have run, since m_shadow is used without a null check.
	/// </summary>
	public void ResetShadow()
	{
		m_shadow.Run();
	}
#endregion

	/// <summary>
	/// Only raises the death request; the derived state machine acts on it.
	/// </summary>
	public void ForceKill()
	{
		m_dead_end = true;
	}

	public virtual void PlayVoiceBuff(bool isBuff)
	{
	}

	public virtual string CheckGround()
	{
		return string.Empty;
	}

	// エネミー、プレイヤーの関係なしに全てに呼ばれる
	public void PrepareDeadCheck()
	{
		// Counts the security timer down only while no death is requested; once it drops below 0
		// the death request is forced.
		if(!m_dead_end)
		{
			m_dead_end_security -= Time.deltaTime;
			if(m_dead_end_security < 0)
			{
				m_dead_end = true;
			}
		}
	}

#region 攻撃・攻撃情報キャッシュ
	public virtual int GetRestOnGroundTime()
	{
		return 0;
	}
#endregion

	/// <summary>
	/// True while the cooldown from Run is still above 0.
	/// </summary>
	public bool HasBeenHit() {
		return m_hit_cooldown > 0f;
	}

#region プレイヤーユーザーイベント
	public virtual void OnAnimOver(int childIndex)
	{
		
	}

	public virtual void OnCallback(int cb, int childIndex)
	{

	}

	public virtual void SetLock(bool on)
	{
		
	}

	public virtual void ExecBindVoice()
	{
	}

	public virtual void DisplayUI()
	{
	}
#endregion
	
	#region ショット設定
	
	/// <summary>
	/// Set by PlayEffect when it spawns a shell, together with the launch transform in
	/// m_shell_cannon.
	/// </summary>
	protected UnitShellBase m_shell;				///< 球が発射された時だけhaveする
	protected Transform m_shell_cannon;
	protected float m_motion_speed_modifier = 1f;

	protected BattleSoundController m_sound_controller;

	public virtual UnitBase GetProjectileTarget()
	{
		return null;
	}

	public virtual Vector3 GetProjectileTargetPosition()
	{
		return Vector3.zero;
	}

	/// <summary>
	/// Returns the launch transform last recorded by PlayEffect, or null if none was recorded.
	/// </summary>
	public virtual Transform GetProjectileSource()
	{
		return m_shell_cannon;
	}

	public virtual UnitShellBase GetProjectileObject()
	{
		return m_shell;
	}

	public virtual void SetSpeedModifier(float m)
	{
		m_motion_speed_modifier = m;
	}
	
	#endregion

	public void SetTickInterval(float i)
	{
		// Resets the timer as well, so the first tick comes a full interval after this call.
		m_tick_interval = m_tick_timer = i;
	}

	// 表示枠の取得（無ければコライダから算出）
	public virtual Bounds GetDisplayFrame()
	{
		// Without a display-frame box, the union of all non-null checked colliders is used; a slot
		// holding the same collider twice does not change the result.
		if (m_display_frame == null)
		{
			bool initialized = false;
			for (int i = 0; i < checkedColliders.Length; ++i)
			{
				if (checkedColliders[i] == null)
					continue;

				if (!initialized)
				{
					aabb = checkedColliders[i].bounds;
					initialized = true;
				}
				else
				{
					aabb.Encapsulate(checkedColliders[i].bounds);
				}
			}
			return aabb;
		}
		// A display-frame box, when present, always takes precedence.
		return m_display_frame.bounds;
	}

	public void Activate(bool on)
	{
		// Disabled colliders are ignored by ColliderCheck when it picks extremes, though slot 0
		// still defaults to the first collider.
		for (int i = 0; i < m_sphere_colliders.Count; ++i)
		{
			m_sphere_colliders[i].enabled = on;
		}
	}

	public UnitBase GetUnit()
	{
		return this;
	}

	public virtual string GetABPath()
	{
		return string.Empty;
	}

	public virtual UnitBase GetMainTarget()
	{
		return null;
	}

	public void SetEnableMove(bool _enable_move)
	{
		m_enable_move = _enable_move;
	}

	#region アニメーション変化設定
	public void DelayEffect(float delay, GameObject obj)
	{
		StartCoroutine(_delayEffect(delay, obj));
	}

	private IEnumerator _delayEffect(float delay, GameObject obj)
	{
		// A delay of 0 leaves the object's active state unchanged.
		if (delay == 0f)
			yield break;

		// The object is hidden at once and shown again after the delay.
		obj.SetActive(false);
		yield return new WaitForSeconds(delay);
		obj.SetActive(true);
	}
	#endregion

	#region アビリティ

	bool LotAddBuffSuccessByFailRate(float _fail_rate)
	{
		// _fail_rate is a fraction; 0.25 becomes 250 per mille, and a roll from GetRand(1, 1000)
		// at or below that fails.
		int buff_lot = OKUtility.GetRand(1, 1000);
		int fail_lot = (int)(_fail_rate * 1000);
		if(buff_lot <= fail_lot)
		{
			return false;
		}
		return true;
	}

	bool LotAddBuffSuccessByHitRate(float _hit_rate)
	{
		int buff_lot = OKUtility.GetRand(1, 1000);
		// _hit_rate is a percent; 30 becomes 300 per mille, and a roll at or below that succeeds.
		int hit_lot = (int)(_hit_rate * 10);
		if(buff_lot <= hit_lot)
		{
			return true;
		}
		return false;
	}

	#endregion

	// 状態異常付与
	public virtual void ApplyAlteration(int _id, UnitBase _attacker)
	{
		// Applies with no value and no duration.
		m_alteration_controller.Apply(_id, _attacker, null, 0f, 0f, 1f);
	}

	// 範囲状態異常付与
	// _spread : プラスだったら自分にも付与、マイナスだと自分以外のみ
	public void ApplyAlteration(int _id, UnitBase _attacker, int _value, int _spread)
	{
		// A spread of 0 or more includes this unit, and 0 means this unit alone; a negative spread
		// leaves this unit out and uses the absolute value as radius.
		if(_spread >= 0)
		{
			m_alteration_controller.Apply(_id, _attacker, null, _value, 0f, 1f);
		}

		if(_spread < 0)
		{
			_spread = -_spread;
		}

		if(_spread > 0)
		{
			// Only the enemy list is scanned, whichever side this unit is on; living units other
			// than this one are affected.
			for(var i = 0; i < unitManager.enemyUnits.Count; ++i)
			{
				if(unitManager.enemyUnits[i].IsStateLiving() && unitManager.enemyUnits[i] != this)
				{
					// The radius is |spread| divided by this unit's lossy X scale, compared with
					// the gap between each unit's centre and the attacker's.
					if( Mathf.Abs( unitManager.enemyUnits[i].globalCenterX - _attacker.globalCenterX) <= (_spread / this.transform.lossyScale.x) )
					{
						unitManager.enemyUnits[i].alterationController.Apply(_id, _attacker, null, _value, 0f, 1f);
					}
				}
			}
		}
	}

	public void ClearAlteration(int _id, UnitBase _attacker, int _spread)
	{
		// Mirrors ApplyAlteration: the same sign rule for including this unit, and the same radius
		// test around the attacker.
		if(_spread >= 0)
		{
			m_alteration_controller.Clear(_id);
		}
		
		if(_spread < 0)
		{
			_spread = -_spread;
		}
		
		if(_spread > 0)
		{
			for(var i = 0; i < unitManager.enemyUnits.Count; ++i)
			{
				if(unitManager.enemyUnits[i].IsStateLiving() && unitManager.enemyUnits[i] != this)
				{
					if( Mathf.Abs( unitManager.enemyUnits[i].globalCenterX - _attacker.globalCenterX) <= (_spread / this.transform.lossyScale.x) )
					{
						unitManager.enemyUnits[i].alterationController.Clear(_id);
					}
				}
			}
		}
	}

	public void RefreshSpeed()
	{
		// Applied at the next Run, not immediately.
		m_request_change_speed = true;
	}

	public virtual void StateIdle()
	{
	}
	
	public virtual void StateIdleStop()
	{
		
	}

	protected bool m_force_down = false;

	/**
	 * 強制ダウン
	 */
	public virtual void ForceDown()
	{
		// Only raises the flag; derived states act on m_force_down.
		m_force_down = true;
	}
	
	
	#region 共有化パラメータ
	public bool IsOptionActivated(int _idx)
	{
		// Both option lookups start at index 1, so the first ability entry is never matched here.
		// The first entry with a matching id decides the result.
		for(int i = 1; i < m_ability_skills.Count; ++i)
		{
			if(m_ability_skills[i].id == _idx)
			{
				return CheckConditions(i, null, eUnitElementType.EMPTY);
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns the raw paramValue of the first matching option after index 0, without checking its
	/// conditions, and 0 when none matches.
	/// </summary>
	public float GetOptionParam(int _idx)
	{
		for(int i = 1; i < m_ability_skills.Count; ++i)
		{
			if(m_ability_skills[i].id == _idx)
			{
				return m_ability_skills[i].paramValue;
			}
		}
		return 0;
	}

	public virtual void AddSharedOption(GameClass.SkillAbilityInfo _skill)
	{
	}
	
	public virtual void SearchSharedOption()
	{
	}

	public void AddOption(GameClass.SkillAbilityInfo _skill)
	{
		// m_ability_skills and m_ability_values are parallel lists. Every ability loop indexes
		// both with the same i, so entries must be added only through this method.
		m_ability_skills.Add(_skill);
		
		m_ability_values.Add(new AbilityValues());
	}

	protected bool m_has_energy_diversion = false;

	protected List<GameClass.WeaponParams.eJobType> m_job_types;
    public List<GameClass.WeaponParams.eJobType> jobTypes {
		get {
			// Built on first read by UpdateJobTypes, which derived classes override; the base
			// version yields an empty list.
			if (m_job_types == null)
				UpdateJobTypes ();

			return m_job_types;
		}
	}

	public virtual void UpdateJobTypes()
	{
		m_job_types = new List<GameClass.WeaponParams.eJobType> ();
	}

	protected void UpdateArtsJobTypeIfNeeded()
	{
		// Only units that own an energy-diversion ability rebuild job types and refresh the energy
		// pool's arts job types.
		if (m_has_energy_diversion)
		{
			UpdateJobTypes ();
			jobEnergyPool.UpdateArtsJobTypes ();
		}
	}

	public GameClass.SkillAbilityInfo GetSharedOption()
	{
		for(int i = 0 ; i< m_ability_skills.Count; ++i)
		{
			// Returns the first entry with a positive scope, or null.
			if(m_ability_skills[i].scope > 0 )
			{
				return m_ability_skills[i];
			}
		}
		return null;
	}
	#endregion

	public virtual void ForceDeath()
	{
	}

	public void ResetDownRestTime()
	{
		m_down_resttime_cur = m_down_resttime_max;
	}

	public void ResetAlterationController()
	{
		// Replaces the controller, discarding every active alteration and its state.
		m_alteration_controller = new AlterationController(this);
	}

	#region アビリティ処理
	// 毎フレームのアビリティ処理
	private void AbilityProc_EveryFrame()
	{
		// Advances ability timers each frame; skipped entirely until skills are initialised and,
		// through Run, during hit stop.
		if (!m_skill_init)
			return;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			var skill = m_ability_skills[i];
			switch ((SkillManager.eAbilityType)skill.effect_type)
			{
			// While its conditions hold, REGENERATE heals every paramMin seconds for paramMax
			// percent of max HP. For example 5 percent of 2000 gives 100.
			case SkillManager.eAbilityType.REGENERATE:
				if (CheckConditions(i, null, eUnitElementType.EMPTY))
				{
					m_ability_values[i].elapsed_time += Time.deltaTime;
					if (m_ability_values[i].elapsed_time >= skill.paramMin)
					{
						m_ability_values[i].elapsed_time = 0f;
						if (skill.effect_type_value <= 0)
						{
							// With no range value only this unit heals; otherwise every player
							// unit within that X distance of this unit, in local positions, heals
							// by its own max HP.
							int value = (int)(skill.paramMax * lifeHpMax / 100f);
							RecoverHp(value, true, true);
						}
						else
						{
							// 範囲内の味方を回復
							unitManager.playerUnits
								.FindAll(pu => Mathf.Abs(pu.transformex.localPosition.x - transformex.localPosition.x) <= skill.effect_type_value)
								.ForEach(pu => pu.RecoverHp((int)(skill.paramMax * pu.lifeHpMax / 100f), true, true));
						}
					}
				}
				break;
			case SkillManager.eAbilityType.GUTS:
				// After guts triggers it stays active for paramValue seconds, then resets, so the
				// next lethal hit can trigger it again.
				if (m_ability_values[i].is_proc)
				{
					m_ability_values[i].elapsed_time += Time.deltaTime;
					if (m_ability_values[i].elapsed_time >= skill.paramValue)
					{
						m_ability_values[i].elapsed_time = 0f;
						m_ability_values[i].is_proc = false;
					}
				}
				break;
			case SkillManager.eAbilityType.CONDITIONAL_STATUS:
				// Time-limited and delayed status abilities count time since the last reset of
				// their timer, and the TIME_LIMITED and DELAYED conditions compare against it.
				if (skill.condition == SkillManager.eConditionType.TIME_LIMITED || skill.condition == SkillManager.eConditionType.DELAYED)
				{
					m_ability_values[i].elapsed_time += Time.deltaTime;
				}
				break;
			}

			// A separate timed regeneration, once has_regene is set, heals every paramMin seconds
			// and stops after effect_type_value seconds in total.
			if (m_ability_values[i].has_regene)
			{
				m_ability_values[i].regene_elapsed_time += Time.deltaTime;
				m_ability_values[i].regene_total_time += Time.deltaTime;
				if (m_ability_values[i].regene_elapsed_time >= skill.paramMin)
				{
					m_ability_values[i].regene_elapsed_time = 0f;
					int value = (int)(skill.paramMax * lifeHpMax / 100f);
					RecoverHp(value, true, true);
				}
				if (m_ability_values[i].regene_total_time >= skill.effect_type_value)
				{
					m_ability_values[i].regene_elapsed_time = 0f;
					m_ability_values[i].regene_total_time = 0f;
					m_ability_values[i].has_regene = false;
				}
			}
		}
	}

	protected void AbilityProc_EveryAttack()
	{
		if (!m_skill_init)
			return;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			for (int j = 0; j < m_ability_skills[i].conditions.Count; ++j)
			{
				if (m_ability_skills[i].conditions[j].condition == SkillManager.eConditionType.FREQUENCY)
				{
					// Counts attacks for FREQUENCY and FIRST_ATTACK. With effect_type_value 3 the
					// count goes 1, 2, 3 and resets to 0 on the fourth attack. A skill with two
					// such conditions counts twice per attack.
					m_ability_values[i].elapsed_time++;
					if (m_ability_values[i].elapsed_time > m_ability_skills[i].effect_type_value)
					{
						m_ability_values[i].elapsed_time = 0f;
					}
				}
				else if (m_ability_skills[i].conditions[j].condition == SkillManager.eConditionType.FIRST_ATTACK)
				{
					m_ability_values[i].elapsed_time++;
				}
			}
		}
	}

	protected void AbilityProc_StartAttack()
	{
		if (!m_skill_init)
			return;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			for (int j = 0; j < m_ability_skills[i].conditions.Count; ++j)
			{
				if (m_ability_skills[i].conditions[j].condition == SkillManager.eConditionType.FIRST_ATTACK)
				{
					// Starting an attack resets FIRST_ATTACK counters, so after the first
					// AbilityProc_EveryAttack the count is exactly 1 and the condition holds.
					m_ability_values[i].elapsed_time = 0f;
				}
			}
		}
	}

	protected float AbilityProc_MoveSpeed()
	{
		float total = 0f;
		if (!m_skill_init)
			return 1f;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			// Only MOVE_SPEED_UP entries with effect_type 1 count; their percents add up, so 10
			// and 15 give 1.25.
			if (m_ability_skills[i].status_type == SkillManager.eStatusType.MOVE_SPEED_UP && m_ability_skills[i].effect_type == 1 && CheckConditions(i, null, eUnitElementType.EMPTY))
			{
				total += m_ability_skills[i].paramValue;
			}
		}
		return 1f + total / 100f;
	}

	protected float AbilityProc_AttackSpeed()
	{
		float total = 0f;
		if (!m_skill_init)
			return 1f;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			// Only conditional-status ATTACK_SPEED_UP entries add to the multiplier.
			if ((SkillManager.eAbilityType)m_ability_skills[i].effect_type != SkillManager.eAbilityType.CONDITIONAL_STATUS)
				continue;

			if (CheckConditions(i, null, eUnitElementType.EMPTY) && m_ability_skills[i].status_type == SkillManager.eStatusType.ATTACK_SPEED_UP)
			{
				total += m_ability_skills[i].paramValue;
			}
		}
		return 1f + total / 100f;
	}

	// 与ダメージへのアビリティ効果
	protected DamageInfo AbilityProc_ToDamage(UnitBase _damager, DamageInfo _d_info, eUnitElementType _e_type)
	{
		// Applies the attacker's abilities to outgoing damage; entries run in list order and each
		// one sees the changes made by earlier ones.
		if (!m_skill_init)
			return _d_info;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (!CheckConditions(i, _damager, _e_type))
				continue;

			var skill = m_ability_skills[i];
			switch ((SkillManager.eAbilityType)skill.effect_type)
			{
			case SkillManager.eAbilityType.CONDITIONAL_STATUS:
				{
					// DAMAGE_UP does not apply when the receiver carries an anti-killer ability
					// matching this skill's species or size condition.
					bool is_species_killer = false;
					if (skill.status_type == SkillManager.eStatusType.DAMAGE_UP)
					{
						// 特攻無効を持つ相手には効かない
						if (skill.HasConditionValue(SkillManager.eConditionType.SPECIES, _damager.AbilityProc_AntiSpeciesKiller()))
							break;
						if (skill.HasConditionValue(SkillManager.eConditionType.SIZE, _damager.AbilityProc_AntiSizeKiller()))
							break;
						if (skill.HasCondition(SkillManager.eConditionType.SPECIES))
							is_species_killer = true;
					}

					// paramValue is a full multiplier in percent, so 120 means × 1.2.
					// Species-killer skills use paramMin instead on difficulties at or above
					// HIGH_RANK_LEVEL.
					float coef = (is_species_killer && BattleManager.battleData.difficulty >= OKUtility.HIGH_RANK_LEVEL ? skill.paramMin : skill.paramValue) / 100f;
					if (skill.status_type == SkillManager.eStatusType.DAMAGE_UP || skill.status_type == SkillManager.eStatusType.PHYSICAL_UP)
					{
						_d_info.damage_hp_detail.physics = _d_info.damage_hp_detail.physics * coef;
						// For player units, entries after index 0 record their coefficient and
						// mark killer hits for the damage popup.
						if (isPlayer && i > 0)
						{
							_d_info.ability_coef = coef;
							if (is_species_killer || skill.HasCondition(SkillManager.eConditionType.SIZE))
								_d_info.is_killer = true;
						}
					}
					if (skill.status_type == SkillManager.eStatusType.DAMAGE_UP || skill.status_type == SkillManager.eStatusType.ELEMENT_UP)
					{
						_d_info.damage_hp_detail.element = _d_info.damage_hp_detail.element * coef;
						// The element branch records the coefficient for every unit, not only
						// players past index 0.
						_d_info.ability_coef = coef;
						if (isPlayer && i > 0)
						{
							_d_info.ability_coef = coef;
							if (is_species_killer || skill.HasCondition(SkillManager.eConditionType.SIZE))
								_d_info.is_killer = true;
						}
					}
				}
				break;
			case SkillManager.eAbilityType.ALONE:
				// Units with no other active ally multiply damage by paramMax percent.
				if (skill.paramMax > 0f && IsAloneUnit(this))
				{
					float coef = skill.paramMax / 100f;
					_d_info.damage_hp_detail.physics = _d_info.damage_hp_detail.physics * coef;
					_d_info.damage_hp_detail.element = _d_info.damage_hp_detail.element * coef;
					if (isPlayer && i > 0)
						_d_info.ability_coef = coef;
				}
				break;
			case SkillManager.eAbilityType.HEALER:
				{
					// HEALER scales outgoing damage by paramMin percent.
					float coef = skill.paramMin / 100f;
					_d_info.damage_hp_detail.physics = _d_info.damage_hp_detail.physics * coef;
					_d_info.damage_hp_detail.element = _d_info.damage_hp_detail.element * coef;
				}
				break;
			case SkillManager.eAbilityType.DRAIN:
				{
					// DRAIN heals the attacker by paramValue percent of the damage as it stands at
					// this point, before later multipliers. 400 at 10 heals 40.
					float total = _d_info.damage_hp_detail.physics + _d_info.damage_hp_detail.element;
					RecoverHp((int)(total * skill.paramValue / 100f), true, true);
				}
				break;
			}
		}
		return _d_info;
	}

	// HPが減るほど与ダメージが上がる
	protected DamageInfo AbilityProc_ToDamageLast(UnitBase _damager, DamageInfo _d_info, eUnitElementType _e_type)
	{
		if (!m_skill_init)
			return _d_info;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (!CheckConditions(i, _damager, _e_type))
				continue;

			if ((SkillManager.eAbilityType)m_ability_skills[i].effect_type != SkillManager.eAbilityType.IMPERIAL_WRATH)
				continue;

			// The lost fraction is 0 at full HP and 1 at 1 HP. With paramValue 200 and HP 501 of
			// 1001, lost is 0.5 and the coefficient is (0.5 × 100 + 100) / 100 = 1.5.
			float lost_rate = 1f - (lifeHp - 1f) / (lifeHpMax - 1f);
			float add_rate = m_ability_skills[i].paramValue - 100f;
			float coef = (lost_rate * add_rate + 100f) / 100f;
			_d_info.damage_hp_detail.physics = _d_info.damage_hp_detail.physics * coef;
			_d_info.damage_hp_detail.element = _d_info.damage_hp_detail.element * coef;
			if (isPlayer && i > 0)
				_d_info.ability_coef = coef;
		}
		return _d_info;
	}

	protected DamageInfo AbilityProc_DownDamageUp(UnitBase _damager, DamageInfo _d_info, eUnitElementType _e_type)
	{
		if (!m_skill_init)
			return _d_info;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			// Conditions are checked only for DOWN_UP entries, and only effect_type 1 entries act;
			// paramValue is a percent multiplier, so 150 gives × 1.5.
			if (m_ability_skills[i].status_type == SkillManager.eStatusType.DOWN_UP)
			{
				if (!CheckConditions(i, _damager, _e_type))
					continue;

				if (m_ability_skills[i].effect_type == 1)
				{
					float coef = m_ability_skills[i].paramValue / 100f;
					_d_info.damage_downhp = _d_info.damage_downhp * coef;
				}
			}
		}
		return _d_info;
	}

	protected float AbilityProc_CalcDefence()
	{
		float coef = 1f;
		if (!m_skill_init)
			return coef;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			// Entries with effect_type 8 each subtract their paramValue percent, without any
			// condition check. 20 and 10 give 0.7.
			if (m_ability_skills[i].effect_type == 8)
			{
				coef -= m_ability_skills[i].paramValue / 100f;
			}
		}
		return coef;
	}

	public int AbilityProc_HitCount()
	{
		int count = 0;
		if (!m_skill_init)
			return count;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			switch ((SkillManager.eAbilityType)m_ability_skills[i].effect_type)
			{
			// Range-spreading and penetration abilities add paramValue, truncated, extra hits to
			// AttackProc's budget.
			case SkillManager.eAbilityType.SPREAD_RANGE_UP:
			case SkillManager.eAbilityType.RANGE_PENETRATION:
				if (CheckConditions(i, null, eUnitElementType.EMPTY))
				{
					count += (int)m_ability_skills[i].paramValue;
				}
				break;
			}
		}
		return count;
	}

	public AttackInfo AbilityProc_Alteration(AttackInfo _atk_info)
	{
		if (!m_skill_init)
			return _atk_info;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			// Writes into the shared collision; the last matching entry wins, and CalcDamageValue
			// restores the original fields afterwards.
			if (m_ability_skills[i].effect_type == 3 && CheckConditions(i, null, eUnitElementType.EMPTY))
			{
				_atk_info.collision.alteration_id = m_ability_skills[i].effect_type_value;
				_atk_info.collision.alteration_value = (int)m_ability_skills[i].paramValue;
				// For debuffs paramMin is the chance in percent; for buffs it is the duration, and
				// the chance is fixed at 100.
				if (!StaticTextLoader.AlterationSettings.IsBuff(m_ability_skills[i].effect_type_value))
				{
					_atk_info.collision.alteration_rate = (int)m_ability_skills[i].paramMin;
				}
				else
				{
					_atk_info.collision.alteration_duration = (int)m_ability_skills[i].paramMin;
					_atk_info.collision.alteration_rate = 100;
				}
			}
		}
		return _atk_info;
	}

	// 被ダメージへのアビリティ効果
	protected DamageInfo AbilityProc_FromDamage(UnitBase _damager, DamageInfo _d_info, eUnitElementType _e_type)
	{
		// Runs on the receiving unit. Cuts here subtract a percent, so 30 leaves 70 percent,
		// unlike the full multipliers in AbilityProc_ToDamage.
		if (!m_skill_init)
			return _d_info;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (!CheckConditions(i, _damager, _e_type))
				continue;

			var skill = m_ability_skills[i];
			switch ((SkillManager.eAbilityType)skill.effect_type)
			{
			case SkillManager.eAbilityType.CONDITIONAL_STATUS:
				{
					float coef = skill.paramValue / 100f;
					switch (skill.status_type)
					{
					case SkillManager.eStatusType.DAMAGE_CUT:
						_d_info.damage_hp_detail.physics -= _d_info.damage_hp_detail.physics * coef;
						_d_info.damage_hp_detail.element -= _d_info.damage_hp_detail.element * coef;
						if (isPlayer && i > 0)
							_d_info.ability_coef = coef;
						break;
					case SkillManager.eStatusType.PHYSICAL_CUT:
						_d_info.damage_hp_detail.physics -= _d_info.damage_hp_detail.physics * coef;
						if (isPlayer && i > 0)
							_d_info.ability_coef = coef;
						break;
					case SkillManager.eStatusType.ELEMENT_CUT:
						_d_info.damage_hp_detail.element -= _d_info.damage_hp_detail.element * coef;
						if (isPlayer && i > 0)
							_d_info.ability_coef = coef;
						break;
					}
				}
				break;
			case SkillManager.eAbilityType.GUTS:
				// While guts is active, the hit is nulled entirely.
				if (m_ability_values[i].is_proc)
				{
					// 発動中はダメージ無効
					_d_info.damage_hp_detail.physics = 0f;
					_d_info.damage_hp_detail.element = 0f;
					if (isPlayer && i > 0)
						_d_info.ability_coef = 0.5f;
				}
				else if (lifeHp > 1f)
				{
					// A hit counts as at least DAMAGE_MIN when judging lethality.
					float damage = _d_info.damage_hp_detail.physics + _d_info.damage_hp_detail.element;
					damage = Mathf.Max(damage, OKUtility.DAMAGE_MIN);
					if (lifeHp - damage < 1f)
					{
						// A chance of 0 always triggers guts; otherwise an integer roll of 0 to 99
						// below paramMin does.
						if (skill.paramMin == 0f || Random.Range(0, 100) < skill.paramMin)
						{
							// HP1で踏みとどまる
							float over = damage - (lifeHp - 1f);
							// The overflow is removed so that HP ends at exactly 1. With 100 HP,
							// physical 150 and element 50, the overflow is 101; with a ratio of 3,
							// floor(101 / 4 × 3) = 75 comes off physical and 26 off element,
							// leaving 99.
							if (_d_info.damage_hp_detail.physics == 0f)
							{
								_d_info.damage_hp_detail.element -= over;
							}
							else if (_d_info.damage_hp_detail.element == 0f)
							{
								_d_info.damage_hp_detail.physics -= over;
							}
							else
							{
								float ratio = _d_info.damage_hp_detail.physics / _d_info.damage_hp_detail.element;
								int over_physics = (int)Mathf.Floor(over / (1f + ratio) * ratio);
								float over_element = over - over_physics;
								_d_info.damage_hp_detail.physics -= over_physics;
								_d_info.damage_hp_detail.element -= over_element;
							}
							// Marks guts active, which also drops the minimum damage to 0 and
							// starts its timer in AbilityProc_EveryFrame.
							m_ability_values[i].is_proc = true;
							if (isPlayer && i > 0)
								_d_info.ability_coef = 0.5f;
						}
					}
				}
				break;
			case SkillManager.eAbilityType.ALONE:
				// Units with no other active ally cut incoming damage by paramMin percent.
				if (skill.paramMin > 0f && IsAloneUnit(this))
				{
					float coef = skill.paramMin / 100f;
					_d_info.damage_hp_detail.physics -= _d_info.damage_hp_detail.physics * coef;
					_d_info.damage_hp_detail.element -= _d_info.damage_hp_detail.element * coef;
					if (isPlayer && i > 0)
						_d_info.ability_coef = coef;
				}
				break;
			case SkillManager.eAbilityType.COUNTER:
				{
					// 受けたダメージの一部を攻撃者に返す
					float total = _d_info.damage_hp_detail.physics + _d_info.damage_hp_detail.element;
					DamageInfo counter = new DamageInfo();
					counter.main_attacker = _damager;
					// COUNTER sends paramValue percent of the damage as it stands after earlier
					// entries back to the attacker, as physical damage only.
					counter.damage_hp_detail.physics = total * (skill.paramValue / 100f);
					counter.damage_hp_detail.element = 0f;
					counter.damage_hp_detail.coef = 1f;
					counter.damage_hp = counter.damage_hp_detail.physics + counter.damage_hp_detail.element;
					// The counter hit lands on the attacker immediately, before the original hit
					// has been applied to this unit.
					_damager.Damaged(counter);
					_damager.PostDamage();
				}
				break;
			}
		}
		return _d_info;
	}

	protected DamageInfo AbilityProc_DownDamageCut(UnitBase _damager, DamageInfo _d_info, eUnitElementType _e_type)
	{
		if (!m_skill_init)
			return _d_info;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (m_ability_skills[i].status_type == SkillManager.eStatusType.DOWN_CUT)
			{
				if (!CheckConditions(i, _damager, _e_type))
					continue;

				if (m_ability_skills[i].effect_type == 1)
				{
					float coef = m_ability_skills[i].paramValue / 100f;
					// DOWN_CUT entries with effect_type 1 subtract their paramValue percent of
					// down damage.
					_d_info.damage_downhp -= _d_info.damage_downhp * coef;
				}
			}
		}
		return _d_info;
	}

	public float AbilityProc_CalcCriticalRate(UnitBase _damager)
	{
		float rate = 0f;
		if (!m_skill_init)
			return rate;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			switch ((SkillManager.eAbilityType)m_ability_skills[i].effect_type)
			{
			case SkillManager.eAbilityType.CONDITIONAL_STATUS:
				// Conditional critical rates are checked against the receiver and the receiver's
				// own element, not the attack's element.
				if (CheckConditions(i, _damager, _damager.elementType) && m_ability_skills[i].status_type == SkillManager.eStatusType.CRITICAL_RATE)
				{
					rate += m_ability_skills[i].paramValue;
				}
				break;
			case SkillManager.eAbilityType.ALONE:
				// Units with no other active ally add effect_type_value percent.
				if (m_ability_skills[i].effect_type_value > 0 && IsAloneUnit(this))
				{
					rate += m_ability_skills[i].effect_type_value;
				}
				break;
			}
		}
		return rate;
	}

	/// <summary>
	/// Sums, in percent, the effect_type 1 MISS_RATE entries whose conditions hold;
	/// AbilityProc_DodgeRate does the same for DODGE_RATE.
	/// </summary>
	public float AbilityProc_MissRate()
	{
		float rate = 0f;
		if (!m_skill_init)
			return rate;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (m_ability_skills[i].effect_type == 1)
			{
				if (CheckConditions(i, null, eUnitElementType.EMPTY) && m_ability_skills[i].status_type == SkillManager.eStatusType.MISS_RATE)
				{
					rate += m_ability_skills[i].paramValue;
				}
			}
		}
		return rate;
	}

	public float AbilityProc_DodgeRate()
	{
		float rate = 0f;
		if (!m_skill_init)
			return rate;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (m_ability_skills[i].effect_type == 1)
			{
				if (CheckConditions(i, null, eUnitElementType.EMPTY) && m_ability_skills[i].status_type == SkillManager.eStatusType.DODGE_RATE)
				{
					rate += m_ability_skills[i].paramValue;
				}
			}
		}
		return rate;
	}

	public float AbilityProc_CalcFromDamageMin()
	{
		// Not gated by m_skill_init. The minimum becomes 0 when guts is active or when any
		// MIN_DAMAGE_LIMITER entry exists, with no condition check.
		float min_damage = OKUtility.DAMAGE_MIN;
		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			switch ((SkillManager.eAbilityType)m_ability_skills[i].effect_type)
			{
			case SkillManager.eAbilityType.GUTS:
				if (m_ability_values[i].is_proc)
					min_damage = 0f;
				break;
			case SkillManager.eAbilityType.MIN_DAMAGE_LIMITER:
				min_damage = 0f;
				break;
			}
		}
		return min_damage;
	}

	public float AbilityProc_SearchTargetRange(float _range)
	{
		if (!m_skill_init)
			return _range;

		for (int count = m_ability_skills.Count, i = 0; i < count; ++i)
		{
			// RANGE_UP entries add range only when their conditions hold, while effect_type 7
			// entries add it unconditionally.
			if (m_ability_skills[i].effect_type == 1)
			{
				if (CheckConditions(i, null, eUnitElementType.EMPTY) && m_ability_skills[i].status_type == SkillManager.eStatusType.RANGE_UP)
				{
					_range += m_ability_skills[i].paramValue;
				}
			}
			else if (m_ability_skills[i].effect_type == 7)
			{
				_range += m_ability_skills[i].paramValue;
			}
		}
		return _range;
	}

	protected uint AbilytyProc_SearchTargetPriority()
	{
		uint priority = 0u;
		if (!m_skill_init)
			return priority;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			// Entries with effect_type 32 set a bit from effect_type_value: 0 sets Distant, 1
			// Flying, 2 Ground; other values are ignored.
			if (m_ability_skills[i].effect_type == 32)
			{
				switch (m_ability_skills[i].effect_type_value)
				{
				case 0:
					priority |= (uint)TargetPriority.Distant;
					break;
				case 1:
					priority |= (uint)TargetPriority.Flying;
					break;
				case 2:
					priority |= (uint)TargetPriority.Ground;
					break;
				}
			}
		}
		return priority;
	}

	private int AbilityProc_CalcAnimaCost(int _cost, int _add_cost)
	{
		if (!m_skill_init)
			return _cost + _add_cost;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			// A passing effect_type 29 entry with paramValue 0 drops the additional cost; any
			// other value is added to the base. Base 30 plus 10, with one entry of 0 and one of
			// -5, gives 25.
			if (m_ability_skills[i].effect_type == 29 && CheckConditions(i, null, eUnitElementType.EMPTY))
			{
				if (m_ability_skills[i].paramValue == 0f)
				{
					_add_cost = 0;
				}
				else
				{
					_cost += (int)m_ability_skills[i].paramValue;
				}
			}
		}
		return _cost + _add_cost;
	}

	protected GameClass.WeaponParams.eJobType AbilityProc_AddJobType()
	{
		GameClass.WeaponParams.eJobType job_type = GameClass.WeaponParams.eJobType.NONE;
		if (!m_skill_init)
			return job_type;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (m_ability_skills[i].effect_type == 14)
			{
				// Owning an effect_type 14 entry marks energy diversion even when its conditions
				// fail; the last passing entry sets the job type.
				m_has_energy_diversion = true;
				if (CheckConditions(i, null, eUnitElementType.EMPTY))
				{
					job_type = (GameClass.WeaponParams.eJobType)m_ability_skills[i].effect_type_value;
				}
			}
		}
		return job_type;
	}

	public GameClass.SkillAbilityInfo GetDiversionAbility()
	{
		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (m_ability_skills[i].effect_type == 14)
			{
				return m_ability_skills[i];
			}
		}
		// Returns a new empty info rather than null when there is none.
		return new GameClass.SkillAbilityInfo();
	}

	public void AbilityProc_DropEnergy(SkillManager.eEnergyDropType _type)
	{
		if (!m_skill_init || !jobEnergyPool.IsGeneratable())
			return;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			// Each effect_type 23 entry matching the drop type rolls its own paramValue percent
			// chance, so several entries can add several energies.
			if (m_ability_skills[i].effect_type == 23 && m_ability_skills[i].effect_type_value == (int)_type && Random.Range(0f, 100f) < m_ability_skills[i].paramValue)
			{
				int id = m_ability_skills[i].id;
				jobEnergyPool.AddNewEnergy(id, this);
			}
		}
	}

	public void AbilityProc_HealBuff(UnitBase target)
	{
		if (!m_skill_init)
			return;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (m_ability_skills[i].effect_type == 11 && CheckConditions(i, null, eUnitElementType.EMPTY))
			{
				// Each passing effect_type 11 entry applies alteration 2018 to the target, with
				// paramValue as value and paramMin as duration.
				target.alterationController.Apply(2018, this, null, m_ability_skills[i].paramValue, m_ability_skills[i].paramMin, 1f);
			}
		}
	}

	public int AbilityProc_HealProc(float _recovery_value)
	{
		if (!m_skill_init)
			return (int)_recovery_value;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (!CheckConditions(i, null, eUnitElementType.EMPTY))
				continue;

			// HEAL_UP and effect_type 33 entries multiply the amount by their percent, so 200 at
			// 150 becomes 300; the result is truncated.
			if (m_ability_skills[i].effect_type == 1)
			{
				if (m_ability_skills[i].status_type == SkillManager.eStatusType.HEAL_UP)
				{
					_recovery_value *= m_ability_skills[i].paramValue / 100f;
				}
			}
			else if (m_ability_skills[i].effect_type == 33)
			{
				_recovery_value *= m_ability_skills[i].paramValue / 100f;
			}
		}
		return (int)_recovery_value;
	}

	/// <summary>
	/// True when any passing entry has effect_type 6; AbilityProc_AntiSurround,
	/// AbilityProc_CreateBangDuplicate and AbilityProc_NoStepOut follow the same pattern for their
	/// own effect types.
	/// </summary>
	public bool AbilityProc_HitShellIsPenetrate()
	{
		if (!m_skill_init)
			return false;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (CheckConditions(i, null, eUnitElementType.EMPTY) && m_ability_skills[i].effect_type == 6)
				return true;
		}
		return false;
	}

	public bool AbilityProc_AntiSurround()
	{
		if (!m_skill_init)
			return false;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (CheckConditions(i, null, eUnitElementType.EMPTY) && m_ability_skills[i].effect_type == 34)
				return true;
		}
		return false;
	}

	public bool AbilityProc_AntiDrain()
	{
		if (!m_skill_init)
			return false;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			// The first effect_type 35 entry decides on its own conditions, and later ones are not
			// consulted.
			if (m_ability_skills[i].effect_type == 35)
				return CheckConditions(i, null, eUnitElementType.EMPTY);
		}
		return false;
	}

	public bool AbilityProc_CreateBangDuplicate()
	{
		if (!m_skill_init)
			return false;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (!CheckConditions(i, null, eUnitElementType.EMPTY))
				continue;

			if (m_ability_skills[i].effect_type == 5)
				return true;
		}
		return false;
	}

	public bool AbilityProc_NoStepOut()
	{
		if (!m_skill_init)
			return false;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			// Any effect_type 20 entry counts, with no condition check.
			if (m_ability_skills[i].effect_type == 20)
				return true;
		}
		return false;
	}

	public float AbilityProc_CalcHPMax()
	{
		float value = m_hpmax;
		if (!m_skill_init)
			return value;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			// A passing effect_type 37 entry replaces base max HP with m_hp_max_power_up; attack
			// and defence below follow the same replacement rule.
			if (m_ability_skills[i].effect_type == 37 && CheckConditions(i, null, eUnitElementType.EMPTY))
			{
				value = m_hp_max_power_up;
			}
		}
		return value;
	}

	public float AbilityProc_CalcAttack()
	{
		float value = m_attack_power;
		if (!m_skill_init)
			return value;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (m_ability_skills[i].effect_type == 37 && CheckConditions(i, null, eUnitElementType.EMPTY))
			{
				value = m_attack_power_up;
			}
		}
		return value;
	}

	public float AbilityProc_CalcDefense()
	{
		float value = m_defence_power;
		if (!m_skill_init)
			return value;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (m_ability_skills[i].effect_type == 37 && CheckConditions(i, null, eUnitElementType.EMPTY))
			{
				value = m_defence_power_up;
			}
		}
		return value;
	}

	/// <summary>
	/// Sums the HP_MAX_UP percents of conditional-status entries into 1 + total / 100; attack and
	/// defence power follow the same pattern.
	/// </summary>
	public float AbilityProc_CalcMaxHpPower()
	{
		float total = 0f;
		if (!m_skill_init)
			return 1f;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if ((SkillManager.eAbilityType)m_ability_skills[i].effect_type != SkillManager.eAbilityType.CONDITIONAL_STATUS)
				continue;

			if (m_ability_skills[i].status_type == SkillManager.eStatusType.HP_MAX_UP && CheckConditions(i, null, eUnitElementType.EMPTY))
			{
				total += m_ability_skills[i].paramValue;
			}
		}
		return 1f + total / 100f;
	}

	public float AbilityProc_CalcAttackPower()
	{
		float total = 0f;
		if (!m_skill_init)
			return 1f;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if ((SkillManager.eAbilityType)m_ability_skills[i].effect_type != SkillManager.eAbilityType.CONDITIONAL_STATUS)
				continue;

			if (CheckConditions(i, null, eUnitElementType.EMPTY) && m_ability_skills[i].status_type == SkillManager.eStatusType.ATTACK_UP)
			{
				total += m_ability_skills[i].paramValue;
			}
		}
		return 1f + total / 100f;
	}

	public float AbilityProc_CalcDefensePower()
	{
		float total = 0f;
		if (!m_skill_init)
			return 1f;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if ((SkillManager.eAbilityType)m_ability_skills[i].effect_type != SkillManager.eAbilityType.CONDITIONAL_STATUS)
				continue;

			if (CheckConditions(i, null, eUnitElementType.EMPTY) && m_ability_skills[i].status_type == SkillManager.eStatusType.DEFENSE_UP)
			{
				total += m_ability_skills[i].paramValue;
			}
		}
		return 1f + total / 100f;
	}

	public float AbilityProc_GuardRate(float guard_rate)
	{
		if (!m_skill_init)
			return guard_rate;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			// Every effect_type 22 entry adds its paramValue, with no condition check.
			if (m_ability_skills[i].effect_type == 22)
			{
				guard_rate += m_ability_skills[i].paramValue;
			}
		}
		return guard_rate;
	}

	public float AbilityProc_CannonInfluence(float _time)
	{
		if (!m_skill_init)
			return _time;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (!CheckConditions(i, null, eUnitElementType.EMPTY))
				continue;

			if (m_ability_skills[i].effect_type == 27)
			{
				// Passing effect_type 27 entries scale the cannon influence time by their percent,
				// and effect_type 36 entries scale bound power in AbilityProc_BoundPower below.
				_time *= m_ability_skills[i].paramValue / 100f;
			}
		}
		return _time;
	}

	public float AbilityProc_BoundPower(float _power)
	{
		if (!m_skill_init)
			return _power;

		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (!CheckConditions(i, null, eUnitElementType.EMPTY))
				continue;

			if (m_ability_skills[i].effect_type == 36)
			{
				_power *= m_ability_skills[i].paramValue / 100f;
			}
		}
		return _power;
	}

	/// <summary>
	/// Returns the effect_type_value of the last passing effect_type 30 entry, or -1;
	/// AbilityProc_AntiSizeKiller does the same with effect_type 31.
	/// </summary>
	public int AbilityProc_AntiSpeciesKiller()
	{
		if (!m_skill_init)
			return -1;

		int species = -1;
		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (m_ability_skills[i].effect_type == 30 && CheckConditions(i, null, eUnitElementType.EMPTY))
			{
				species = m_ability_skills[i].effect_type_value;
			}
		}
		return species;
	}

	public int AbilityProc_AntiSizeKiller()
	{
		if (!m_skill_init)
			return -1;

		int size = -1;
		for (int i = 0; i < m_ability_skills.Count; ++i)
		{
			if (m_ability_skills[i].effect_type == 31 && CheckConditions(i, null, eUnitElementType.EMPTY))
			{
				size = m_ability_skills[i].effect_type_value;
			}
		}
		return size;
	}

	// 味方が自分以外にいないか
	private bool IsAloneUnit(UnitBase _target)
	{
		// Allies are the list of the target's own side.
		List<UnitBase> units;
		if (!_target.isEnemy)
		{
			units = unitManager.playerUnits;
		}
		else
		{
			units = unitManager.enemyUnits;
		}
		// The unit is alone when no other non-core, non-standby unit is listed; the filter does
		// not test whether those units are alive.
		return units.FindAll(u => !u.isCoreUnit && !u.Equals(_target) && !u.IsStatePlyStandBy()).Count == 0;
	}

	private bool CheckConditions(int i, UnitBase _damager = null, eUnitElementType _e_type = eUnitElementType.EMPTY)
	{
		// Every condition must hold, so a skill with no conditions always passes.
		for (int j = 0; j < m_ability_skills[i].conditions.Count; ++j)
		{
			if (!CheckCondition(i, j, _damager, _e_type))
				return false;
		}
		return true;
	}

	// 相手に依存する条件
	private bool CheckCondition(int i, int j, UnitBase _damager, eUnitElementType _e_type)
	{
		// Conditions that depend on the receiver. Without a receiver, species, flying, size and
		// distance are false, and the element test compares against the given element. Other kinds
		// fall through to the two-argument overload.
		bool result = false;
		bool handled = false;
		var cond = m_ability_skills[i].conditions[j];

		switch (cond.condition)
		{
		case SkillManager.eConditionType.ELEMENT:
			handled = true;
			if ((int)_e_type == cond.compare)
				result = true;
			break;
		case SkillManager.eConditionType.SPECIES:
			handled = true;
			if (_damager != null && _damager is UnitEnemyBase)
			{
				var enemy_data = ((UnitEnemyBase)_damager).m_enemy_data;
				if ((int)enemy_data.species_1 == cond.compare || (int)enemy_data.species_2 == cond.compare)
					result = true;
			}
			break;
		case SkillManager.eConditionType.TARGET_FLYING:
			handled = true;
			if (_damager != null)
			{
				if (_damager.isFlying == (cond.compare == 1))
					result = true;
			}
			break;
		case SkillManager.eConditionType.SIZE:
			handled = true;
			if (_damager != null && _damager is UnitEnemyBase)
			{
				if (((UnitEnemyBase)_damager).m_enemy_data.size == cond.compare)
					result = true;
			}
			break;
		case SkillManager.eConditionType.DISTANCE:
			handled = true;
			if (_damager != null)
			{
				// Distance runs from this unit's front edge to the receiver's far edge, converted
				// to design units. A compare of -150 with a 1.2 world gap at scale 0.01 reads 120
				// and passes as within range.
				float distance = moveDirection == eMoveDirection.RIGHT ? Mathf.Abs(globalMaxX - _damager.globalMinX) : Mathf.Abs(globalMinX - _damager.globalMaxX);
				distance /= transformex.lossyScale.x;
				// プラスは以上、マイナスは以内
				if (cond.compare > 0 && cond.compare <= distance)
				{
					result = true;
				}
				else if (cond.compare < 0 && -cond.compare >= distance)
				{
					result = true;
				}
			}
			break;
		}

		if (!handled)
		{
			result = CheckCondition(i, j);
		}
		return result;
	}

	// 自身や編成に依存する条件
	private bool CheckCondition(int i, int j)
	{
		// Conditions that depend on this unit or its party; unknown kinds are false.
		bool result = false;
		bool include_standby = false;
		int count = 0;
		var cond = m_ability_skills[i].conditions[j];

		switch (cond.condition)
		{
		case SkillManager.eConditionType.ALWAYS:
			result = true;
			break;
		case SkillManager.eConditionType.FREQUENCY:
			if (m_ability_values[i].elapsed_time >= cond.compare)
				result = true;
			break;
		case SkillManager.eConditionType.PROBABILITY:
			// The roll is repeated on every check, so the same skill can pass in one damage step
			// and fail in the next.
			if (Random.Range(0f, 100f) < cond.compare)
				result = true;
			break;
		case SkillManager.eConditionType.HP:
			{
				// HP percent uses the max HP snapshot from Run. A positive compare passes at or
				// below that percent (30 passes at 25); a negative one passes at or above its
				// absolute value (-80 passes at 90).
				float hp_rate = lifeHp * 1f / m_life_hp_max_final * 100f;
				if ((cond.compare > 0 && cond.compare >= hp_rate) || (cond.compare < 0 && -cond.compare <= hp_rate))
					result = true;
			}
			break;
		case SkillManager.eConditionType.TIME_LIMITED:
			if (m_ability_values[i].elapsed_time < cond.compare)
				result = true;
			break;
		case SkillManager.eConditionType.DELAYED:
			if (m_ability_values[i].elapsed_time > cond.compare)
				result = true;
			break;
		case SkillManager.eConditionType.PLAYER_FLYING:
			if (IsStateShot() == (cond.compare == 1))
				result = true;
			break;
		case SkillManager.eConditionType.FIRST_SHOT:
			if (IsStateShot() && m_bount_count_cur == 0)
				result = true;
			break;
		case SkillManager.eConditionType.LINKED_ELEMENT:
		case SkillManager.eConditionType.PARTY_ELEMENT:
			// LINKED counts exclude standby units while PARTY counts include them; null, core and
			// self entries are always excluded.
			include_standby = cond.condition == SkillManager.eConditionType.PARTY_ELEMENT;
			count = 0;
			for (int k = 0; k < unitManager.playerUnits.Count; ++k)
			{
				var unit = unitManager.playerUnits[k];
				if (unit == null || unit.isCoreUnit || unit.Equals(this) || (unit.IsStatePlyStandBy() && !include_standby))
					continue;
				if ((int)unit.elementType == cond.compare)
					count++;
			}
			// A counter of 0 always passes, since any count is at least 0; otherwise the count
			// must reach the counter.
			if (cond.counter == 0 && count == 0)
				result = true;
			else if (count >= cond.counter)
				result = true;
			break;
		case SkillManager.eConditionType.LINKED_JOBTYPE:
		case SkillManager.eConditionType.PARTY_JOBTYPE:
			include_standby = cond.condition == SkillManager.eConditionType.PARTY_JOBTYPE;
			count = 0;
			for (int k = 0; k < unitManager.playerUnits.Count; ++k)
			{
				var unit = unitManager.playerUnits[k];
				if (unit == null || unit.isCoreUnit || unit.Equals(this) || (unit.IsStatePlyStandBy() && !include_standby))
					continue;
				if ((int)unit.jobType == cond.compare)
					count++;
			}
			if (cond.counter == 0 && count == 0)
				result = true;
			else if (count >= cond.counter)
				result = true;
			break;
		case SkillManager.eConditionType.LINKED_ARCANA:
		case SkillManager.eConditionType.PARTY_ARCANA:
			include_standby = cond.condition == SkillManager.eConditionType.PARTY_ARCANA;
			count = 0;
			for (int k = 0; k < unitManager.playerUnits.Count; ++k)
			{
				var unit = unitManager.playerUnits[k];
				if (unit == null || unit.isCoreUnit || unit.Equals(this) || (unit.IsStatePlyStandBy() && !include_standby))
					continue;
				if (unit.arcanaType == cond.compare)
					count++;
			}
			if (cond.counter == 0 && count == 0)
				result = true;
			else if (count >= cond.counter)
				result = true;
			break;
		case SkillManager.eConditionType.LINKED_UNIT:
		case SkillManager.eConditionType.PARTY_UNIT:
			include_standby = cond.condition == SkillManager.eConditionType.PARTY_UNIT;
			count = 0;
			for (int k = 0; k < unitManager.playerUnits.Count; ++k)
			{
				var unit = unitManager.playerUnits[k];
				if (unit == null || unit.isCoreUnit || unit.Equals(this) || (unit.IsStatePlyStandBy() && !include_standby))
					continue;
				if (unit.unitId == cond.compare)
					count++;
			}
			if (cond.counter == 0 && count == 0)
				result = true;
			else if (count >= cond.counter)
				result = true;
			break;
		case SkillManager.eConditionType.LINKED_GENDER:
		case SkillManager.eConditionType.PARTY_GENDER:
			include_standby = cond.condition == SkillManager.eConditionType.PARTY_GENDER;
			count = 0;
			for (int k = 0; k < unitManager.playerUnits.Count; ++k)
			{
				var unit = unitManager.playerUnits[k];
				if (unit == null || unit.isCoreUnit || unit.Equals(this) || (unit.IsStatePlyStandBy() && !include_standby))
					continue;
				// Gender and type conditions cast each counted unit to TelvaTixBase, so the player
				// list is expected to hold only that type.
				if ((unit as TelvaTixBase).m_player_data.gender == cond.compare)
					count++;
			}
			if (cond.counter == 0 && count == 0)
				result = true;
			else if (count >= cond.counter)
				result = true;
			break;
		case SkillManager.eConditionType.LINKED_TYPE:
		case SkillManager.eConditionType.PARTY_TYPE:
			include_standby = cond.condition == SkillManager.eConditionType.PARTY_TYPE;
			count = 0;
			for (int k = 0; k < unitManager.playerUnits.Count; ++k)
			{
				var unit = unitManager.playerUnits[k];
				if (unit == null || unit.isCoreUnit || unit.Equals(this) || (unit.IsStatePlyStandBy() && !include_standby))
					continue;
				if ((unit as TelvaTixBase).m_player_data.category == cond.compare)
					count++;
			}
			if (cond.counter == 0 && count == 0)
				result = true;
			else if (count >= cond.counter)
				result = true;
			break;
		case SkillManager.eConditionType.CIRCLE_INFLUENCE:
			if (m_circle_influenced == (cond.compare == 1))
				result = true;
			break;
		case SkillManager.eConditionType.INSIDE_CIRCLE:
			// Requires a cannon unit, which is used without a null check.
			if (unitManager.cannonUnit.IsInCircleInfluence(this) == (cond.compare == 1))
				result = true;
			break;
		case SkillManager.eConditionType.ALONE:
			if (IsAloneUnit(this) == (cond.compare == 1))
				result = true;
			break;
		case SkillManager.eConditionType.NORMAL_ATTACK:
			if (IsAttacking())
				result = true;
			break;
		case SkillManager.eConditionType.FIRST_ATTACK:
			// True only right after the first attack of a sequence and never during a special
			// skill pause.
			if (m_ability_values[i].elapsed_time == 1f && !battleManager.pauseActvSkill)
				result = true;
			break;
		case SkillManager.eConditionType.ATTACK_STATE:
			if (IsAttacking() == (cond.compare == 1))
				result = true;
			break;
		case SkillManager.eConditionType.STAGE:
			if (BattleManager.battleData.stage_climate == cond.compare)
				result = true;
			break;
		case SkillManager.eConditionType.LIVING_UNIT_COUNT:
			count = 0;
			for (int k = 0; k < unitManager.playerUnits.Count; ++k)
			{
				var unit = unitManager.playerUnits[k];
				// Counts this unit too, unlike the party counts above.
				if (unit == null || unit.isCoreUnit || unit.IsStatePlyStandBy())
					continue;
				count++;
			}
			if (cond.counter == 0 && count == 0)
				result = true;
			else if (count >= cond.counter)
				result = true;
			break;
		}
		return result;
	}
	#endregion

#region ステータス常駐設定類
	public virtual bool isFlying { get { return m_is_flying; } }
	public virtual bool isFloating { get { return m_is_floating; } }
	public virtual bool isBlock { get { return m_is_block; } }
	public int attackCounter { get { return m_atk_counter; } }
	public bool isNoneAtkEffect { get { return m_is_none_atk_effect; } }
	public float[] elementRegistTable { get { return m_element_regist_table; } }

	/// <summary>
	/// Logs a warning when no state machine was created, but still returns null.
	/// </summary>
	protected IStateMachine stateUnit {
		get {
			if (m_fsm_unit == null)
			{
				Debug.LogWarning("Erro: m_stateMachine is null. You mush call SetStateMachine().");
			}
			return m_fsm_unit;
		}
	}

	public bool isMSize { get { return m_is_Msize; } }
	public SoulSkillParam soulSkillParam { get { return m_soul_skill_param; } }
	public eUnitElementType elementType { get { return m_element_type; } }
	public float moveSpeedCoef { get { return MOVE_SPEED_COEF; } }

	public bool isPlayer {
		get {
			// Decided by runtime type, so isPlayer and isEnemy reflect the class rather than
			// m_is_enemy; UnitScriptedBase counts as an enemy only as an exact type.
			return GetType().IsSubclassOf(typeof(TelvaTixBase)) || GetType() == typeof(TelvaTixBase);
		}
	}

	public bool isEnemy {
		get {
			return GetType().IsSubclassOf(typeof(UnitEnemyBase)) || GetType() == typeof(UnitEnemyBase) || GetType() == typeof(UnitScriptedBase);
		}
	}

	public bool isBoss { get { return m_is_boss; } }
	public int uId { get { return m_uid; } }
	public int unitId { get { return m_unit_id; } }
	public float attackRange { get { return m_attack_range; } }
	public eBodySize bodySize { get { return m_body_size; } }
	public eWeapon weaponType { get { return m_weapon; } set { m_weapon = value; } }
	public int formationSort { get { return m_formation_sort_value; } set { m_formation_sort_value = value; } }
	public GameClass.WeaponParams.eJobType jobType { get { return m_job_type; } }
	public int arcanaType { get { return m_arcana_type; } }
	public	int		abilityType				{ get { return m_ability_type; } }
	/// <summary>
	/// These properties index lookup arrays by the enum values, so the arrays must cover every
	/// value in use.
	/// </summary>
	public string elementSpriteName { get { return OKUtility.ELEMENT_SPRITE_NAME[(int)elementType]; } }
	public string weaponTypeGroupSpriteName { get { return OKUtility.WEAPON_TYPE_GROUP_SPRITE_NAME[(int)m_job_type]; } }
	public string weaponTypeGroupSpriteNameBattle { get { return OKUtility.WEAPON_TYPE_GROUP_SPRITE_NAME_BATTLE_LOCAL[(int)m_job_type]; } }
	/// <summary>
	/// Recomputed on every read, including ability condition checks.
	/// </summary>
	public int animaCost { get { return AbilityProc_CalcAnimaCost(m_anima_cost, m_add_anima_cost); } }
	public int addAnimaCost { get { return m_add_anima_cost; } }
	public Vector2 shotMoveVector { get { return m_shot_move_vector; } }
	public List<CircleCollider2D> sphereColliders { get { return m_sphere_colliders; } }
	public Transform unitImage { get { return m_transform_unit_image; } }
	public int bountCountMax { get { return m_bount_count_max; } }

	public float lifeHpMax {
		get {
			// Recomputed on every read and evaluates ability conditions, which is why Run caches
			// it once per frame. For example 1000 × 1.1 × 1.0 gives 1100.
			return AbilityProc_CalcHPMax() * AbilityProc_CalcMaxHpPower() * soulSkillParam.GetHpCoef();
		}
	}

	public float downHpMax { get { return m_downhp_max; } }
	public bool isDeadEnd { get { return m_dead_end; } }
	public eMoveDirection moveDirection { get { return m_moveDir; } }
	public int enableAtkHeight { get { return m_enable_atk_height; } }
	public int deadEmberFrame { get { return m_dead_ember_frame; } }
	public string iconABPath { get { return m_icon_ab_path; } }
	public string iconABName { get { return m_icon_ab_name; } }
	public List<GameClass.UnitAttackCollision> atkNormalCollisions { get { return m_atk_normal_collisions; } }
	public List<GameClass.UnitAttackCollision> atkBoundCollisions { get { return m_atk_bound_collisions; } }
	public int atkCollisionIndex { get { return m_atk_collision_index; } }
	public SpecialMotionManager specialMotionMgr { get { return m_special_motion_mgr; } }
	public WeakpointInfo bossWeakpointInfo { get { return m_weakpoint_info; } }
	public UnitSkillTarget unitSkillTarget { get { return m_unit_skill_target; } }

	public Animator unitAnimation {
		get {
			// Cached only once found, and only if the prefab exists.
			if (m_unit_animation == null && m_unit_prefab)
			{
				m_unit_animation = m_unit_prefab.GetComponent<Animator>();
			}
			return m_unit_animation;
		}
	}

	public Animator[] unitAnimations {
		get {
			if (m_unit_animations == null && m_unit_prefab)
			{
				m_unit_animations = m_unit_prefab.transform.GetComponentsInChildren<Animator>(true);
			}
			return m_unit_animations;
		}
	}

	public EventReceiverUnit eventReceiver {
		get {
			if (m_event_receiver == null)
			{
				m_event_receiver = GetComponentInChildren<EventReceiverUnit>();
				// The first lookup also records the resting position used by DamagedShakeBody, so
				// an event receiver must exist under the unit.
				m_shaked_transformex = new Vector2(m_event_receiver.transformex.localPositionX, m_event_receiver.transformex.localPositionY);
			}
			return m_event_receiver;
		}
	}

	public float damageShakeTime { set { m_damageShakeTime = value; } }
	public bool isCoreUnit { get { return m_is_core_unit; } set { m_is_core_unit = value; } }
	public int lineIndex { get { return m_line_index; } set { m_line_index = value; } }
	public int lineOrder { get { return m_line_order; } set { m_line_order = value; } }
	/// <summary>
	/// Current HP as stored; SetLifeHp writes it without clamping to 0 or to max.
	/// </summary>
	public float lifeHp { get { return m_hpcur; } }
	public float downHp { get { return m_downhp_cur; } }
	public AttackTarget attackTarget { get { return m_attack_target; } }
	public List<UnitBase> attackTargets { get { return m_attack_targets; } }
	public virtual bool HasEnergyConvertArts { get { return false; } }

	public void SetLifeHp(float hp)
	{
		m_hpcur = hp;
	}
#endregion

	protected List<SpriteRenderer> m_sprites = new List<SpriteRenderer>();
	/// <summary>
	/// The order restored by ResetOrderInLayer; SetDefaultOrderInLayer sets it.
	/// </summary>
	protected int m_default_order_in_layer;

	protected void InitSprites()
	{
		this.m_sprites.Clear();
		// Sprites are collected under the event receiver, including inactive ones.
		var sprites = this.eventReceiver.transformex.transform.GetComponentsInChildren<SpriteRenderer>(true);
		foreach(var sprite in sprites)
		{
			if(sprite != null)
			{
				m_sprites.Add(sprite);
			}
		}
	}
	
	public void SetDefaultOrderInLayer(int order)
	{
		m_default_order_in_layer = order;
	}
	
	public void SetOrderInLayer(int order)
	{
		int num = m_sprites.Count;
		// Iterating from the end lets destroyed renderers, which compare equal to null in Unity,
		// be removed without skipping entries.
		for(int i=num-1;0<=i;--i)
		{
			if(m_sprites[i] == null)
			{
				m_sprites.RemoveAt(i);
			}else
			{
				var sprite = m_sprites[i];
				sprite.sortingOrder = order;
			}
		}
	}
	
	public void ResetOrderInLayer()
	{
		int num = m_sprites.Count;
		for(int i=num-1;0<=i;--i)
		{
			if(m_sprites[i] == null)
			{
				m_sprites.RemoveAt(i);
			}else
			{
				var sprite = m_sprites[i];
				sprite.sortingOrder = m_default_order_in_layer;
			}
		}
	}
	
	public void SetSortingLayer(SPRITE_LAYER layer)
	{
		switch(layer)
		{
		case SPRITE_LAYER.DEFAULT:
			{
				int num = m_sprites.Count;
				for(int i=num-1;0<=i;--i)
				{
					if(m_sprites[i] == null)
					{
						m_sprites.RemoveAt(i);
					}else
					{
						var sprite = m_sprites[i];
						// These sorting layer names must exist in the project's settings.
						sprite.sortingLayerName = "Default";
					}
				}
			}
			break;
		case SPRITE_LAYER.EFFECT:
			{
				int num = m_sprites.Count;
				for(int i=num-1;0<=i;--i)
				{
					if(m_sprites[i] == null)
					{
						m_sprites.RemoveAt(i);
					}else
					{
						var sprite = m_sprites[i];
						sprite.sortingLayerName = "Effect";
					}
				}
			}
			break;
		}
	}

	protected List<BattleEffectGenerator.ActiveEffectInfo> m_saved_list = new List<BattleEffectGenerator.ActiveEffectInfo>();

	/// <summary>
	/// Hides this unit's effects for a cut scene. Each controller hides its own, and the buff and
	/// debuff anchor is registered with the generator, deactivated, and its record kept for
	/// UpdateEffectsDepth.
	/// </summary>
	public virtual void AddEffectsCutSceneHide()
	{
        // The saved list holds only the current cut scene's records.
        this.m_saved_list.Clear();

		foreach(var ec in this.effectControllers.Values)
		{
			ec.AddEffectsCutSceneHide();
		}

		// バフデバフはunit内で保存してもらう
		if(this.effBuffDebuff != null)
		{
            var saved = this.effectGenerator.AddCutSceneHide(this.effBuffDebuff, true, true);
			this.effBuffDebuff.gameObject.SetActive(false);

            this.m_saved_list.Add(saved);
		}
	}

	public virtual void UpdateEffectsDepth()
	{
		foreach(var ec in this.effectControllers.Values)
		{
			ec.UpdateEffectsDepth();
		}

        for (int i = 0, count = this.m_saved_list.Count; i < count; i++)
        {
            if (this.m_saved_list[i] != null)
            {
                // Saved buff effects are ordered just below MASK_ORDER_IN_LAYER_ARTS.
                this.m_saved_list[i].SetOrderInLayer(0, OKUtility.MASK_ORDER_IN_LAYER_ARTS - 1, true);
            }
        }
	}

	public int abilityId { get { return m_ability_id; } }
	public void SetAbility(int _ability_id) { m_ability_id = _ability_id; }
	public int kizunaId { get { return m_kizuna_id; } }
	public float defaultDepth { get { return m_default_depth; } set { m_default_depth = value; } }

	/// <summary>
	/// Derived classes can add to the plain depth write.
	/// </summary>
	public virtual void SetDepth(float _depth)
	{
		depth = _depth;
	}

	public DamagePart[] damageParts { get { return m_parts; } }


	public static string GetElementName(eUnitElementType elementType)
	{
		// EMPTY, NONE and MAX all map to "Non"; the other names are used in hit effect paths.
		string element_name = "Non";
		
		switch(elementType)
		{
		case eUnitElementType.FIRE:
			element_name = "Fire";
			break;
		case eUnitElementType.WATER:
			element_name = "Water";
			break;
		case eUnitElementType.WOOD:
			element_name = "Wood";
			break;
		case eUnitElementType.LIGHT:
			element_name = "Light";
			break;
		case eUnitElementType.DARK:
			element_name = "Dark";
			break;
		}
		
		return element_name;
	}

	public virtual CircleCollider2D[] ColliderCheck()
	{
		// Requires at least one body collider, since every slot starts as the first one.
		CircleCollider2D[] checked_colliders = new CircleCollider2D[(int)eCollider.MAX];	// 左端、右端、下、上、中心の5つ

		// A collider is picked only when its bounds lie inside these starting values of ±9999
		// world units; otherwise the slot keeps the first collider.
		float left_value_save = 9999.0f;		// 左端
		float right_value_save = -9999.0f;		// 右端
		float bottom_value_save = 9999.0f;		// 下端
		float top_value_save = -9999.0f;		// 上端
		float max_value_save = 0.0f;			// サイズの最大

		for(int i=0;i<(int)eCollider.MAX;++i)
		{
			checked_colliders[i] = sphereColliders[0];
		}
	
		int num = m_sphere_colliders.Count;
		// With a single collider every slot stays that collider.
		if(num>1)
		{
			for(int i=0;i<num;i++)
			{
				// Disabled colliders are skipped, so Activate(false) removes them from the
				// extremes.
				if(m_sphere_colliders[i].enabled == false)
				{
					continue;
				}
				// Comparisons are strict, so on ties the earlier collider in the list keeps the
				// slot.
				if(left_value_save > m_sphere_colliders[i].bounds.min.x)		// 左端
				{
					left_value_save = m_sphere_colliders[i].bounds.min.x;
					checked_colliders[(int)eCollider.LEFT] = m_sphere_colliders[i];
				}
				
				if(right_value_save < m_sphere_colliders[i].bounds.max.x)		// 右端
				{
					right_value_save = m_sphere_colliders[i].bounds.max.x;
					checked_colliders[(int)eCollider.RIGHT] = m_sphere_colliders[i];
				}
				
				if(bottom_value_save > m_sphere_colliders[i].bounds.min.y)		// 下端
				{
					bottom_value_save = m_sphere_colliders[i].bounds.min.y;
					checked_colliders[(int)eCollider.BOTTOM] = m_sphere_colliders[i];
				}
				
				if(top_value_save < m_sphere_colliders[i].bounds.max.y)			// 上端
				{
					top_value_save = m_sphere_colliders[i].bounds.max.y;
					checked_colliders[(int)eCollider.TOP] = m_sphere_colliders[i];
				}
				
				// 一番大きいコライダを中心とする
				if(max_value_save < m_sphere_colliders[i].bounds.size.x)
				{
					// CENTER holds the widest collider, not the one nearest the middle.
					max_value_save = m_sphere_colliders[i].bounds.size.x;
					checked_colliders[(int)eCollider.CENTER] = m_sphere_colliders[i];
				}
			}
			
		}
		return checked_colliders;
	}

	public UnityEngine.CircleCollider2D[] checkedColliders { get { return m_checked_colliders; } }
	
	public void CacheBounds()
	{
		// Requires m_checked_colliders from InitCommon or Run.
		this.globalMinX = m_checked_colliders[(int)eCollider.LEFT].bounds.min.x;
		this.globalMaxX = m_checked_colliders[(int)eCollider.RIGHT].bounds.max.x;
		this.globalCenterX = (this.globalMaxX + this.globalMinX) * 0.5f;
	}

	public void EvaluateHitstop(DamageInfo _damage_info)
	{
		// When HITSTOP_IGNORE_DURING_ATTACKS is set, a unit in its attack-exec state takes no hit
		// stop.
		if (OKUtility.HITSTOP_IGNORE_DURING_ATTACKS && IsStateAttackExec())
			return;
		
		int dmg_disp_count = 1;
		if(_damage_info.attack_collision != null){
			dmg_disp_count = _damage_info.attack_collision.dmg_disp_count;
		}

		// With split damage the receiver stops for the whole popup sequence: a power of 0.05 with
		// 3 popups gives 0.15.
		if (OKUtility.HITSTOP_SPLIT_DAMAGE)
		{
			this.SetDamageStop(_damage_info.hitstop_power * dmg_disp_count);
		}
		else
		{
			this.SetDamageStop(_damage_info.hitstop_power);
		}

		// Only melee attackers share the stop. With split damage the attacker stops for one step
		// after (count - 1) × power, 0.1 in the example, so it lines up with the last popup.
		if (OKUtility.HITSTOP_BOTH_SIDE && _damage_info.main_attacker != null && !_damage_info.main_attacker.IsRanged())
		{
			if (OKUtility.HITSTOP_SPLIT_DAMAGE)
			{
				_damage_info.main_attacker.SetDamageStop (_damage_info.hitstop_power, ((dmg_disp_count - 1) * _damage_info.hitstop_power));
			}
			else
			{
				_damage_info.main_attacker.SetDamageStop(_damage_info.hitstop_power);
			}
		}
	}
	
	#region 当たり判定

	[System.Serializable]
	public class DamageInfo
	{
		public eAttackType attacktype;					// 攻撃側の攻撃情報ビットフラッグ
		public UnitBase main_attacker;					// 攻撃ユニット参照（基本的にはこれ）
		public UnitBase sub_attacker;					// 攻撃ユニット参照

		/// <summary>
		/// damage_hp is the sum of damage_hp_detail.physics and element once CalcDamageValue
		/// finishes.
		/// </summary>
		public DamageValue damage_hp;					// 戦力ダメージ値
		public DamageValue damage_downhp;				// ダウンダメージ値
		public DamageValue defence_power;				// 防御値
		public bool nodamage_kill;						// 0ダメージで死亡させる
		public bool is_killall;							// 攻撃－味方全体判定
		public bool is_weakpoint;						// 弱点攻撃
		public int damage_part;							// ダメージのパターン
		public bool is_crytical;						// クリティカルヒット
		public bool is_killer;							// 種族or大きさ特攻
		public float ability_coef;						// アビリティの係数
		public bool is_miss;							// ミス（完全回避）
		public bool is_dodge;							// 回避
		public int attack_type;							// 攻撃の種別属性
		/// <summary>
		/// Vector3.zero means no position was recorded, and the popups fall back to the centre
		/// collider.
		/// </summary>
		public Vector3 hit_position;					// 当たったポイントの位置

		public bool is_none_effect;						// ヒットエフェクトを出さない
		/// <summary>
		/// Seconds; CalcDamageValue converts the collision's milliseconds and scales them by size.
		/// </summary>
		public float hitstop_power;						// ヒットストップ時間

		public float ui_scale;

		public GameClass.UnitAttackCollision attack_collision;			// 攻撃コリジョン
		public CollisionHitManager.HitTarget target;

		public DamageHpDetail damage_hp_detail;

		public DamageInfo()
		{
			// The detail is always created here, so damage code writes into it without null
			// checks.
			damage_hp_detail = new DamageHpDetail ();
		}

		public eUnitElementType attackElementType
		{
			get{
				// A missing collision or an EMPTY element both read as NONE.
				return (attack_collision == null || attack_collision.atk_element == eUnitElementType.EMPTY) ? eUnitElementType.NONE : attack_collision.atk_element;
			}
		}
		public class DamageHpDetail {
			public float physics;
			public float element;
			public float coef;
		}
	}

	[System.Serializable]
	public class FlinchInfo
	{
		public UnitBase attacker;								///< のけぞり攻撃者
		public float elapsed_time;								///< 仰け反っている時間

		public void Clear()
		{
			attacker = null;
			elapsed_time = 0f;
		}
	}

	public FlinchInfo flinchInfo{get{return m_flinch_info;}}

	public class AttackTarget
	{
		/// <summary>
		/// The distance a cleared target reports, larger than any real distance it is compared
		/// with.
		/// </summary>
		private readonly float DEFAULT_DISTANCE = 99999.9f;

		private UnitBase m_unit;							///< ユニット
		private CircleCollider2D m_collider;				///< コライダ
		private float m_distance;							///< 対象からの距離

		public AttackTarget()
		{
			Clear ();
		}

		public UnitBase unit{get{return m_unit;}}
		public CircleCollider2D collider{get{return m_collider;}}
		public float distance{get{return m_distance;}}

		public void SetParam(UnitBase _unit, CircleCollider2D _collider, float _distance = 0) {
			m_unit = _unit;
			m_collider = _collider;
			m_distance = _distance;
		}

		public void Clear() {
			m_unit = null;
			m_collider = null;
			m_distance = DEFAULT_DISTANCE;
		}

		/// <summary>
		/// Valid only while a unit is held; Clear empties it.
		/// </summary>
		public bool IsValid() {
			return m_unit != null;
		}
	}
	[System.Serializable]
	public class HitBase
	{
		public UnitBase unit;					///< ユニット
		public int index;						///< 攻撃コリジョンのインデックス
		public float radius;					///< 攻撃コリジョンの半径
		public Vector2 wpos;					///< 攻撃コリジョンのワールド位置

		public HitBase()
		{
			Clear ();
		}

		/// <summary>
		/// Copies values, so the copy is independent of the source.
		/// </summary>
		public HitBase(HitBase _base)
		{
			this.unit = _base.unit;
			this.index = _base.index;
			this.radius = _base.radius;
			this.wpos = _base.wpos;
		}

		public HitBase(UnitBase _unit, int _index, float _radius, Vector2 _wpos) {
			this.unit = _unit;
			this.index = _index;
			this.radius = _radius;
			this.wpos = _wpos;
		}

		public void Clear() {
			this.unit = null;
			this.index = 0;
			this.radius = 0f;
			this.wpos = Vector2.zero;
		}
	}
	
	[System.Serializable]
	public class HitInfo
	{
		public HitBase attacker;
		public HitBase damager;
		
		public HitInfo() : this(new HitBase(), new HitBase())
		{
		}
		
		/// <summary>
		/// The copy constructor shares the same HitBase objects with the source, so Clear on one
		/// clears both.
		/// </summary>
		public HitInfo(HitInfo _info) : this(_info.attacker, _info.damager)
		{
		}
		
		public HitInfo(HitBase _attacker, HitBase _damager)
		{
			this.attacker = _attacker;
			this.damager = _damager;
		}
		
		public void Clear()
		{
			this.attacker.Clear ();
			this.damager.Clear ();
		}
	}

	/// <summary>
	/// One per ability entry, at the same index as m_ability_skills; timers and flags are written
	/// by the ability methods above.
	/// </summary>
	public class AbilityValues
	{
		public float elapsed_time;
		public bool is_proc;
		public float regene_elapsed_time;
		public float regene_total_time;
		public bool has_regene;
	}

	[System.Serializable]
	public class WeakpointInfo
	{
		public float[] weakpointHitCoefs;
		public bool[] enableWeakpoints;
	}

	[System.Serializable]
	public class DebugInfo
	{
		public bool moveStop;
	}
#endregion

	/**
	 * アビリティによって敵にタゲられずに動けるかどうか
	 */
	public bool FieldComprehensionCheck(UnitBase _unit)
	{
	 	// Currently returns true for every unit.
	 	bool check = true;
	 	return check;
	}
	
	// ビット指定
	public bool IsEnemyEffectType(eHitEffectType type, eEnemyHitEffectType cmp)
	{
		// Reads the hit effect value as a bit field with one bit per enemy hit effect. BLOW (3)
		// sets bits 0 and 1, so FORCE_DOWN and CANCEL_AERIAL both test true.
		return ( (int)type & ( 1 << (int)cmp ) ) > 0;
	}
	
	public UnitDepthAdjuster depthAdjuster{ get
		{
			// Created on first use on unitImage, so it must not be read before InitCommon finds
			// the image.
			if (m_depth_adjuster == null)
				m_depth_adjuster = new UnitDepthAdjuster (this, unitImage.gameObject);
			return m_depth_adjuster;
		}
	}

	/**
	 * 遠距離攻撃かどうか
	 * @return true=遠距離
	 */
	public virtual bool IsRanged()
	{
		return false;
	}

	public Transform effBuffDebuff
	{
		get
		{
			// Tries "Center/Eff_Buff_Debuff", then "FlyPos/Center/Eff_Buff_Debuff", and repeats
			// the search on every read while neither exists.
			if(m_eff_buff_debuff == null)
			{
				m_eff_buff_debuff = eventReceiver.transformex.transform.Find("Center/Eff_Buff_Debuff");
			}
			if(m_eff_buff_debuff == null)
			{
				m_eff_buff_debuff = eventReceiver.transformex.transform.Find("FlyPos/Center/Eff_Buff_Debuff");
			}
			return m_eff_buff_debuff;
		}
	}

	public Dictionary<string, EffectController> effectControllers
	{
		get
		{
			if(m_effect_controllers == null)
			{
				m_effect_controllers = new Dictionary<string, EffectController>();
				
				// Built once from active controllers under the event receiver; controllers
				// activated later are not added.
				EffectController[] ecs = this.eventReceiver.GetComponentsInChildren<EffectController>();
				
				System.Array.ForEach(ecs, ec => m_effect_controllers.Add(ec.gameObject.name, ec));
			}
			return m_effect_controllers;
		}
	}
}
