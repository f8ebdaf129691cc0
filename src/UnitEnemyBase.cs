/*
 * Drives one enemy unit in battle: it loads the enemy's stats, attack collisions and options from
 * its data record, then runs an enemy-specific state machine and reacts to incoming damage. Init
 * stores the data through InitParam, builds the image and HP bar, and may put the unit into a
 * birth intro. AnimatorStateCheck, run after Init, can add a shield layer and enable the charge
 * behaviour. Every frame, Run updates timers and down-HP recovery, while the StmEnemy* handlers
 * move the unit between idle, move, attack, ambush, flinch, down and dead states. Damaged lowers
 * HP and down-HP and picks knockback, down, shield loss or death. A death spawns the drops set by
 * SetDropItem, which must be called before the unit dies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameClass;

public class UnitEnemyBase : UnitBase {
	protected const int	BOSS_SHAKE_TIME_STAND = 6;
	protected const int	BOSS_SHAKE_TIME_DOWN = 15;
	private const float	TURN_WAIT = 0.5f;

	/// <summary>
	/// Holds only the treasures picked for this unit by SetDropItem. While it is null,
	/// RequestDropItem spawns nothing.
	/// </summary>
	private GameClass.EnemyDropInfo		m_drop_info;
	public GameClass.BattleEnemyUnit	m_enemy_data;
	public GameClass.StageEnemy			m_stage_enemy;
	public GameClass.EnemyGroup			m_enemy_group;
	/// <summary>
	/// Seconds of knockback left. Damaged sets it to 0.2, and StmEnemyUpdateFlinchExe counts it
	/// down to zero.
	/// </summary>
	protected float						m_frinch_time;
	/// <summary>
	/// The first sphere collider whose name starts with "Head". Init puts it in the CENTER slot,
	/// and ColliderCheck puts it in slot 4.
	/// </summary>
	protected CircleCollider2D			cc2d_head;
	/// <summary>
	/// Current AI mode. A BIRTH type becomes ASSAULT, and PROTECT turns into ASSAULT once the unit
	/// is hit, a boss is damaged, or a target comes near while it waits in ambush.
	/// </summary>
	protected EnemyGroup.eAiType		m_ai_type;
	protected bool						m_ai_control_requested;
	/// <summary>
	/// Set only by AnimatorStateCheck. While it is non-null, a lethal hit strips the shield instead
	/// of killing the unit.
	/// </summary>
	protected EnemyShield				m_shield;
	protected bool						enable_assault;
	protected bool						is_assault;
	protected float						move_time;
	protected bool						m_hidden;
	protected float						m_action_delay;
	public GameObject[]					CoinPool;
	private int							m_attack_count;
	protected SpeedModifier				m_speed_modifier;
	protected List<DamagePart.GroupedParts>	m_grouped_parts;
	protected EnemyRushController		m_rush_controller;
	protected int						m_birth_anim;
	private bool						m_dropped;
	/// <summary>
	/// Cooldown in seconds before the unit may turn again. Run lowers it toward zero, and the move
	/// and attack-wait handlers refill it with random values.
	/// </summary>
	private float						m_turn_wait;
	private UnitBase.AttackTarget		atk_target;
	protected bool						m_boost_down;
	private EffectDamagePart			m_fx_dmg;
	protected bool						m_down_motion = true;
	protected CommonActionManager		m_action_manager = new CommonActionManager();
	protected Dictionary<eState, string>	m_animation_map = new Dictionary<eState, string>();
	protected eTarget					targetType = eTarget.GROUND_RANGE;

	//敵の状態
	public enum eState {
		IDLE,			// 待機中
		MOVE_WAIT,		// 移動待機中
		MOVE_EXEC,		// 移動中
		ATTACK_WAIT,	// 攻撃待ち
		ATTACK_EXEC,	// 攻撃動作中
		AMBUSH,			// 待ち伏せ中
		DEAD_DEF_BGN,	// 通常死亡開始
		DEAD_DEF_END,	// 通常死亡終了
		DEAD_JMP_BGN,	// バウンドで死ぬ時
		DEAD_JMP_END,	// バウンドで死ぬ時
		FLINCH_BGN,		// ノックバック開始
		FLINCH_EXE,		// ノックバック中
		DOWN_START,		// ダウン開始
		DOWN_IDLE,		// ダウン中
		DOWN_DAMAGE,	// ダウン中にダメージ
		DOWN_REVERSE,	// ダウンから復帰
		DROP_SHIELD,	// シールドパージ
		ASSAULT_MOVE,	// 突進中
		ASSAULT_ATTACK,	// 攻撃動作中
		DAMAGED,		// くらい中
		EXTRA1,			// 追加ステートその１
		EXTRA2,			// 追加ステートその２
		BIRTH,			// 誕生中
		AI_CONTROLLED,	// AI制御中
	}
	/// <summary>
	/// Treats the base stateUnit as a state machine over eState. The base must create it with that
	/// type, or every state query below fails the cast.
	/// </summary>
	protected StateMachine<eState>	stateMachine { get { return (StateMachine<eState>)stateUnit; } }

	//敵の状況フラグ
	public enum SituationFlag {
		SOMEONE_BEHIND,				// TelvaTixが敵の後ろにいる
		SOMEONE_IN_FRONT,			// TelvaTixが敵の前にいる
		AERIAL_BOUNCING,			// 敵が宙を舞っている(跳ね中)
		DISTANCE_TO_CANNON,			// 大砲との距離(独立)
		DISTANCE_TO_LEFT,			// 画面左端との距離
		DISTANCE_TO_RIGHT,			// 画面右端との距離
		DISTANCE_TO_TARGET,			// 攻撃対象とのX座標上の距離(位置関係判別は含まない)
		CURRENT_DIRECTION,			// 敵が現在どちらに向いているか
		TARGET_IN_RANGE,			// 攻撃対象が攻撃範囲内にいる
		TARGET_IN_DIRECTION_RANGE,	// 攻撃対象が向いている方向の攻撃範囲内にいる
	}

	// 現在の攻撃回数
	public int				attackCount { get { return m_attack_count; } }
	public CommonActionManager	actionManager { get { return m_action_manager; } }

	public override bool IsStateDown() {
		// Relies on the enum order. DOWN_START through DOWN_REVERSE are values 12 to 15, so adding
		// or reordering members before them would change which states count as down.
		return (12 <= (int)stateMachine.stateCur && (int)stateMachine.stateCur <= 15);
	}

	public override bool IsStateAttackExec() {
		return (stateMachine.stateCur == UnitEnemyBase.eState.ATTACK_EXEC || stateMachine.stateCur == UnitEnemyBase.eState.ASSAULT_ATTACK);
	}

	public override bool IsAttacking() {
		eState	s = stateMachine.stateCur;
		return (s == eState.ATTACK_EXEC || s == eState.ATTACK_WAIT || s == eState.ASSAULT_ATTACK);
	}

	public override bool IsStateMove() {
		return (stateMachine.stateCur == eState.MOVE_EXEC || stateMachine.stateCur == eState.ASSAULT_MOVE);
	}

	public override bool IsHidden() {
		return (stateMachine.stateCur == eState.BIRTH);
	}

	public override bool IsStateLiving() {
		eState	s = stateMachine.stateCur;
		// The unit counts as living only when it is in none of the four dead states and the base
		// dead-end flag is not set.
		return(s != eState.DEAD_DEF_BGN && s != eState.DEAD_DEF_END && s != eState.DEAD_JMP_BGN && s != eState.DEAD_JMP_END && !isDeadEnd );
	}

	protected override bool HasImpactAnimationSpeed() {
		return (stateMachine.stateCur == eState.ATTACK_EXEC || stateMachine.stateCur == eState.ATTACK_WAIT);
	}

	
	//--------------------------------------------------------
	// 初期化を行います
	//--------------------------------------------------------
	public override void Init(bool _is_enemy, GameClass.BattleEnemyUnit _enemy_data, bool _is_boss, GameClass.EnemyGroup.eAiType _ai_type) {
		// 各種情報保存
		InitParam(_enemy_data, _is_boss, _ai_type);

		// インスタンス生成
		InitInstantiate(_enemy_data.prefab_path, "UnitImage", 1 + _enemy_data.scale * 1.0f / 100);

		// 共通初期化
		InitCommon(_is_enemy);

		// Stops at the first match. If no collider name starts with "Head", cc2d_head stays null
		// and the CENTER slot keeps the value InitCommon gave it.
		foreach (CircleCollider2D col in m_sphere_colliders) {
			if (col.name.StartsWith("Head")) {
				cc2d_head = col;
				m_checked_colliders[(int)eCollider.CENTER] = cc2d_head;
				break;
			}
		}

		// A birth intro starts in the BIRTH state with its shadow and the "Center" child hidden.
		// The AI type is stored as ASSAULT, so the unit charges once the intro ends. Run shows the
		// shadow again when IsHidden stops reporting BIRTH.
		if (_ai_type == EnemyGroup.eAiType.BIRTH) {
			//誕生演出ステートに設定
			stateMachine.ChangeState(eState.BIRTH, false);

			//AIタイプを変更
			m_ai_type = EnemyGroup.eAiType.ASSAULT;

			//影を非表示
			m_shadow.SetActive(false);

			//ヒットボックス表示切り替え
			eventReceiver.transform.FindChild("Center").gameObject.SetActive(false);
		}
		else {
			//敵AI
			m_ai_type = _ai_type;
		}

		//HPバー生成
		GameObject hpObj = null;
		// Bosses, EnemyBranchBase and EnemyHeadquarterBase get the boss-style HP bar, which stays
		// hidden until DisplayUI. Only these units get a rush controller.
		if (_is_boss || (this as EnemyBranchBase) || (this as EnemyHeadquarterBase)) {
			hpObj = GL3UIUtility.LoadPrefab(OKUtility.PATH_HP_BAR_BOSS_PREFAB, transformex.transform, null);
			m_hpbar_object = hpObj.GetComponent<HpBar>();
			// The bar size grows with the unit's scale percentage. For example, a hp_bar_size of
			// 100 with a scale of 20 gives RoundToInt(100 * 1.2) = 120.
			int hpBarSize = Mathf.RoundToInt(m_hp_bar_size * (1+_enemy_data.scale*1f/100));
			m_hpbar_object.Init(this, HpBar.eDispMode.BOSS, hpBarSize);
			hpObj.SetActive(false);

			//大砲疾走イベントの初期化
			m_rush_controller = new EnemyRushController();
			m_rush_controller.Init(this);
			SetRush();
		}
		else {
			hpObj = GL3UIUtility.LoadPrefab(OKUtility.PATH_HP_BAR_S_PREFAB, transformex.transform, null);
			m_hpbar_object = hpObj.GetComponent<HpBar>();
			int hpBarSize = Mathf.RoundToInt(m_hp_bar_size * (1+_enemy_data.scale*1f/100));
			m_hpbar_object.Init(this, HpBar.eDispMode.NORMAL, hpBarSize);
		}

		// Collects every DamagePart under the event receiver, including inactive ones, because of
		// the true argument.
		m_parts = eventReceiver.transformex.transform.GetComponentsInChildren<DamagePart>(true);
	}

	/// <summary>
	/// Animatorのステートチェック
	/// </summary>	
	public void AnimatorStateCheck() {
		// Reads only the first Animator found under the unit. The shield and charge capabilities
		// both depend on which states that controller contains.
		UnityEngine.Animator	anm = gameObject.GetComponentsInChildren<UnityEngine.Animator>(true)[0];
		if (anm.HasState (0, UnityEngine.Animator.StringToHash (ANIM_NAME_BTL_SHIELD_BREAK))){
			// A shield is added only if the controller has the shield-break state and a sprite
			// renderer whose name starts with "Shield". Only the first such sprite gets the
			// EnemyShield component.
			SpriteRenderer[] sr = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
			for(int i=0;i<sr.Length;i++) {
				if(! sr[i].gameObject.name.StartsWith("Shield")) continue;
				m_shield = sr[i].gameObject.AddComponent<EnemyShield>();
				// Scales current and maximum HP by 1.5 and truncates, so 1000 becomes 1500. This
				// must run after InitParam has filled m_hpcur. Damaged later sets the maximum back
				// to the data's hp when the shield breaks.
				m_hpcur = (int)(m_hpcur*1.5f);
				m_hpmax = (int)(m_hpmax*1.5f);
				break;
			}
			if(m_shield != null && m_hpbar_object != null) {
				m_hpbar_object.SetHpBarLevel(1);
			}
		}

		// Charging is turned on only when both the charge-move and charge-attack animation states
		// exist. StmEnemyUpdateMove checks this flag before it switches to ASSAULT_MOVE.
		if(anm.HasState (0, UnityEngine.Animator.StringToHash (ANIM_NAME_BTL_ASSAULT_MOVE))) {
			if(anm.HasState (0, UnityEngine.Animator.StringToHash (ANIM_NAME_BTL_ASSAULT_ATTACK))) {
				enable_assault = true;
			}
		}
	}

	//--------------------------------------------------------
	// ユニット情報初期化
	//--------------------------------------------------------
	protected virtual void InitParam(
		GameClass.BattleEnemyUnit	_enemy_data, 		// ユニットデータ
		bool						_is_boss,			// ボスかどうか
		GameClass.EnemyGroup.eAiType _ai_type			// AIタイプ
	) {
		// Only logs a warning. The lines below still read fields of _enemy_data.
		if (_enemy_data == null) {
			Debug.LogWarning("unitData is Null");
		}

		//ユニット情報保存
		m_enemy_data		= _enemy_data;

		m_uid		        = _enemy_data.id;
		m_unit_id		    = _enemy_data.unit_id;
		m_attack_power		= _enemy_data.attack;
		m_defence_power		= _enemy_data.defence;
		m_body_size			= (UnitBase.eBodySize)_enemy_data.body_size;
		m_hp_bar_size		= _enemy_data.hp_bar_size;
		m_speed			    = _enemy_data.move_speed;
		m_attack_range		= _enemy_data.attack_range;
		m_attack_waittime	= _enemy_data.attack_wait_time;
		// Sets the attack height limit to 10000, which is far larger than the other values here.
		m_enable_atk_height	= 10000;
		
		m_element_type		= UnitBase.eUnitElementType.NONE;
		m_anima_cost		= 0;
		
		m_hpmax				= _enemy_data.hp;
		m_downhp_max		= _enemy_data.down_hp_max;
		m_bount_count_cur	= 0;
		m_bount_count_max	= 0;				// 敵はバウンドしない
		m_down_resttime_max	= _enemy_data.down_time;
		m_downhp_recovery	= _enemy_data.down_hp_recovery;

		//攻撃種
		if (_enemy_data.atk_normal_collisions != null) {
			// Attack collisions come from one of three sources, in order. The first is the data's
			// own list, copied. The second joins the collisions of every action that has any. The
			// third is one default collision.
			m_atk_normal_collisions = new List<GameClass.UnitAttackCollision>(_enemy_data.atk_normal_collisions);
		}
		else if (_enemy_data.actions != null && _enemy_data.actions.Length > 0) {
			// Any list left from an earlier call is emptied first. If no action has collisions,
			// the field stays empty, or null if it never existed.
			if (m_atk_normal_collisions != null) {
				m_atk_normal_collisions.Clear();
			}
			for (int i = 0; i < _enemy_data.actions.Length; ++i) {
				if (_enemy_data.actions[i].collisions != null && _enemy_data.actions[i].collisions.Length > 0) {
					if (m_atk_normal_collisions == null) {
						m_atk_normal_collisions = new List<UnitAttackCollision>();
					}
					m_atk_normal_collisions.AddRange(new List<UnitAttackCollision>(_enemy_data.actions[i].collisions));
				}
			}
		}
		else {
			m_atk_normal_collisions	= new List<GameClass.UnitAttackCollision>();
			m_atk_normal_collisions.Add(new GameClass.UnitAttackCollision());
		}
		
		
		
		//属性耐性
		m_element_regist_table[(int)UnitBase.eUnitElementType.NONE-1]  = 0.5f;
		m_element_regist_table[(int)UnitBase.eUnitElementType.FIRE-1]  = _enemy_data.element_regist_fire;
		m_element_regist_table[(int)UnitBase.eUnitElementType.WATER-1] = _enemy_data.element_regist_water;
		m_element_regist_table[(int)UnitBase.eUnitElementType.WOOD-1]  = _enemy_data.element_regist_wood;
		m_element_regist_table[(int)UnitBase.eUnitElementType.LIGHT-1] = _enemy_data.element_regist_light;
		m_element_regist_table[(int)UnitBase.eUnitElementType.DARK-1]  = _enemy_data.element_regist_dark;
		
		// 生存フラグ
		m_dead_end			= false;
		
		//HP・ダウンHP最大
		m_hpcur				= m_hpmax;
		m_downhp_cur		= m_downhp_max;

		//敵フラグ
		m_is_enemy                      = true;

		//攻撃停止時間
		m_damaged_stop_second           = 0.0f;
		
		// オプションの初期化
		if( _enemy_data.options != null ){
			// Each option record becomes a SkillAbilityInfo that is added to m_ability_skills.
			// opt.Init runs first so that it is filled from the server cache before its fields are
			// read.
			for(int i=0; i<_enemy_data.options.Length; ++i ){
				OptionData opt = _enemy_data.options[i];
				opt.Init( ServerCache.GetOption(opt.id) );
				
				Options.OptionEffect	effect = StaticTextLoader.OptionSettings.GetOptionEffect(opt.effect_type);
				SkillAbilityInfo 		tbl = new SkillAbilityInfo();
				tbl.id					= opt.id;
				tbl.effect_type			= (int)effect.type;
				tbl.condition			= effect.condition.type;
				tbl.status_type			= effect.status;
				// 効果量は条件に依存する場合に限りオプションから取得する
				tbl.effect_type_value	= ( effect.condition.comparison == Options.CONDITION_COMPARE_TYPE.USE_PARAM ) ? opt.param1 : effect.condition.compare;
				// param2 and param3 are scaled by 1000, so an option with param2 = 3 gives a
				// param_max of 3000.
				tbl.param_max			= opt.param2 * 1000;
				tbl.param_min			= opt.param3 * 1000;
				tbl.scope				= (SkillManager.eAbilityScope)opt.target_type;
				tbl.scope_param			= opt.target_param;
				tbl.Init();

				// An extra condition is added only when condition_type is positive. As with the
				// effect value, the option supplies the compare value only when the comparison
				// type is USE_PARAM.
				if(opt.condition_type > 0) {	// スキルにて条件により付与される特殊効果
					Options.OptionCondition cond = StaticTextLoader.OptionSettings.GetOptionCondition(opt.condition_type);
					tbl.conditions.Add( new SkillAbilityInfo.Condition(
						cond.condition.type,
						(cond.condition.comparison == Options.CONDITION_COMPARE_TYPE.USE_PARAM) ? opt.condition_param : cond.condition.compare,
						cond.condition.counter
						));
				}

				m_ability_skills.Add(tbl);
            }
        }

        // 特性効果量構造体数だけ作成。
        m_ability_values = new List<AbilityValues>();
        // Makes one AbilityValues for each entry in m_ability_skills, so both lists stay the same
        // length. Entries already in the skill list before the loop are counted too.
        for (int i = 0; i < m_ability_skills.Count; ++i) {
            m_ability_values.Add(new AbilityValues());
        }

        //スキル初期化済みフラグ
        m_skill_init = true;

        //ボスかどうか
        m_is_boss = _is_boss;

        //敵種別
        m_ai_type = _ai_type;

        //アクション初期化
        InitAction();
	}

	/// <summary>
	/// Sets up the action manager from the data's actions. It needs m_enemy_data, so it runs at the
	/// end of InitParam.
	/// </summary>
	public void InitAction() {
		//アクション初期化
		m_action_manager.Init(this, m_enemy_data.actions);
	}

	//--------------------------------------------------------
	// ドロップ品の設定
	//--------------------------------------------------------
	public void SetDropItem(GameClass.EnemyDropInfo _drop_info, int index = 0) {
		// フィルターをかける
		List<GameClass.DropItemInfo> filtered = new List<DropItemInfo>();
		// Keeps only the treasures for this unit's unit id and the given drop index. This needs
		// m_unit_id, so it must be called after Init.
		for (int i = 0; i < _drop_info.treasures.Length; ++i) {
			if (_drop_info.treasures[i].enemy_id == m_unit_id && _drop_info.treasures[i].drop_index == index) {
				filtered.Add(_drop_info.treasures[i]);
			}
		}
		
		//ドロップ情報を上書き
		m_drop_info = _drop_info.Clone();		
		// The clone keeps the original elementals and money. Only its treasure array is replaced
		// by the filtered one.
		m_drop_info.treasures = filtered.ToArray();
	}
	
	public void SetStageEnemy(GameClass.StageEnemy _stage_enemy) {
		m_stage_enemy = _stage_enemy;
	}

	public void SetEnemyGroup(GameClass.EnemyGroup _enemy_group) {
		m_enemy_group = _enemy_group;
	}
	
	// ダメージを受け取ります
	public override void Damaged(DamageInfo _damage_info) {
		// While an active skill pauses the battle, every call bounces the unit, even for null or
		// missed damage. It reuses the existing Bounce component if there is one.
		if (battleManager.pauseActvSkill) {
			Bounce	b = gameObject.GetComponent< Bounce >();
			if(b == null) {
				b = gameObject.AddComponent< Bounce >();
				b.Init(50, 0.2f);
		    } else {
		    	b.Reinit(50, 0.2f);
		    }
		}

		if (_damage_info == null) {
			return;
		}

		// ミスは何もなし
		if(_damage_info.is_miss) {
			CreateMissEffects(_damage_info);
			return;
		}

		//既に死んでいた場合は何もしない
		if (IsStateDying()) {
			return;
		}
		
		
		UnitBase		attacker = _damage_info.main_attacker;
		eAttackType		attacktype = _damage_info.attacktype;
		
		// A waiting PROTECT unit that is hit switches to ASSAULT and starts moving.
		if (m_ai_type == EnemyGroup.eAiType.PROTECT) {
			m_ai_type = EnemyGroup.eAiType.ASSAULT;
			stateMachine.ChangeState(eState.MOVE_WAIT, false);
		}
		
		actionManager.AddGauge(OKUtility.ADD_SKILL_POWER_BY_DAMAGED);
		
		EffectDamageCombo(attacktype);
		
		if (_damage_info.damage_hp != 0.0f) {
			EffectDamageHpBar();
		}
		
		//ダメージ表示とHP計算(ノーダメージ倒し以外は表示)
		EffectDamageMain(_damage_info);
		
		EffectDamagePart(null, _damage_info);
		
		//コリジョンヒット時の当たり判定無効化時間
		m_hit_cooldown = 7;
		
		//ダウン時はダウンHPは減らない
		if (IsStateDown()==false) {
			// Down-HP is taken off only while the unit is not already down, so hits during a down
			// cannot stack another one.
			m_downhp_cur -= _damage_info.damage_downhp;
		}
		
		// Hit sounds depend on the attacker's weapon and do not play during an active-skill pause.
		// Makimono and any weapon not listed play nothing here.
		if (attacker != null && !battleManager.pauseActvSkill) {
			switch(attacker.weaponType) {
			case UnitBase.eWeapon.MAKIMONO:
				break;
			case UnitBase.eWeapon.BOW:
			case UnitBase.eWeapon.RIFLE:
			case UnitBase.eWeapon.PISTOL:
			case UnitBase.eWeapon.BALL:
				SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_HIT_LONG_RANGE);
				break;
			case UnitBase.eWeapon.THROW:
				SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_STICK);
				break;
			}
		}

		if(! _damage_info.is_killall) {
			BattleActionManager.SetMaxDamage(_damage_info.damage_hp);
		}

		
		//生存判定
		if (lifeHp > 0) {
			//ヒットストップを確認
			EvaluateHitstop(_damage_info);
			
			//ダウン中の場合、ダメージステートへ
			if (IsStateDown()) {
				if (stateMachine.stateCur == eState.DOWN_IDLE) {
					stateMachine.ChangeState(eState.DOWN_DAMAGE, false);
				}
			}
			else {
				//ダウンHP0でダウン
				if (m_downhp_cur <= 0 || m_force_down) {
					if(m_force_down) {
						m_boost_down = true;
					}
					flinchInfo.attacker = _damage_info.main_attacker;
					
					stateMachine.ChangeState(eState.DOWN_START, false);
					//ダウン経過時間をリセット
					ResetDownRestTime();
				}
				//ザコのみ: ダウンHP最大値の半分以上のダメージでノックバック
				else if (!isBoss && _damage_info.damage_downhp >= downHpMax / 2) {
					flinchInfo.attacker = _damage_info.main_attacker;
					m_rest_attack_wait_time = m_attack_waittime;
					//ノックバック時間初期化
					m_frinch_time = 0.2f;
					
					stateMachine.ChangeState(eState.FLINCH_BGN, false);
				}
				// Keeps down-HP from going below zero after the subtraction above.
				m_downhp_cur = (int)Mathf.Max(0, m_downhp_cur);
			}

			// Reports HP to the action manager as a percentage, but only when there is no shield
			// or the shield is being dropped.
			if(m_shield == null || stateMachine.stateNext == eState.DROP_SHIELD) {
				actionManager.SetHp(100*lifeHp/lifeHpMax);
			}
		} else {
			//シールドがなかったらor(シールドがあったらor死亡ステート）
			if (m_shield == null || stateMachine.stateNext == eState.DROP_SHIELD || IsDeadState()) {
				//全状態異常クリア
				m_alteration_controller.Clear();
				flinchInfo.attacker = _damage_info.main_attacker;

				// A kill-all death is never used for bosses. It chooses the bouncing death states
				// and skips the kill-count records below.
				m_is_killall = _damage_info.is_killall && !isBoss;

				//死体の挙動。
				UnitEnemyBase.eState	next = m_is_killall ? UnitEnemyBase.eState.DEAD_JMP_BGN : UnitEnemyBase.eState.DEAD_DEF_BGN;
				// During an active-skill pause the death state is queued. At other times it is
				// entered at once.
				if (battleManager.pauseActvSkill) {
					stateMachine.ChangeState(next, false);
				} else {
					stateMachine.ChangeStateImmediate(next);
				}

				if(! m_is_killall && attacker != null) {
					m_unit_killed_me = attacker;
				}
				
				//アイテム取得
				RequestDropItem();
				
				// ターゲットリスト削除し生存ユニットがいなければ最後のウェーブ時はトドメ指示
				UnitBase	next_target = unitManager.RemoveFromTargetList(this);
				// This is the final enemy of the last wave. The finisher camera needs
				// main_attacker to be a player unit, so it only runs when the cast succeeds.
				if (unitManager.waveTargetEnemies.Count == 0 && next_target && battleManager.currentWave == battleManager.waveMax && _damage_info.main_attacker is TelvaTixBase) {
					battleManager.SetFinisher(_damage_info.main_attacker as TelvaTixBase);
					(_damage_info.main_attacker as TelvaTixBase).SetFinisher();
					battleCamera.StateChangeEeee( BattleCamera.eState.MOVE_FINISH, _damage_info.main_attacker);
				} else {
					//ヒットストップを確認 : 撃破演出中は不要
					EvaluateHitstop(_damage_info);
				}

				if (!m_is_killall) {
					// Kills made by attacks carrying a bound-mask bit are counted as aerial kills,
					// and all others as normal kills.
					if ((_damage_info.attacktype & UnitBase.eAttackType.ATK_BOUND_MSK) != 0) {
						BattleActionManager.enemyKillCount.Add(attacker, this, BattleActionChecker.EnemyKillCount.eType.ARIAL);
					} else {
						BattleActionManager.enemyKillCount.Add(attacker, this, BattleActionChecker.EnemyKillCount.eType.NORMAL);
					}
				}
				
				//最終ウェーブで倒されていて、ボス、コアだったら、
				//「演出ifまだだったらRecフィニッシュ」のスキルフラグを立てる。
				if (battleManager.pauseActvSkill && battleManager.currentWave == battleManager.waveMax) {
					if (isBoss || isCoreUnit) {
						//パウズActvSkill中だからスキルでしか見ることはできない。
						BattleActionManager.SetImplRecFinishByArts();
					}
				}

			} else {
				//ヒットストップを確認:シールドはがし演出中は不要
				EvaluateHitstop(_damage_info);
				
				//シールドを除去する前にhpcurを更新しておく
				m_hpmax = m_enemy_data.hp;
				m_hpcur = lifeHpMax;
				
				stateMachine.ChangeState(eState.DROP_SHIELD, false);
				Hook(eHookType.SHIELD_DOWN);
				
				if(m_hpbar_object != null) {
					m_hpbar_object.SetHpBarLevel(0);
				}
			}
		}

		if(isBoss) {
			battleManager.isBossDamaged = true;
		}
	}
	
	// ダメージ初期化その2
	public override void PostDamage() {
		// Clears the forced-down request after the hit is done, so it affects only the one Damaged
		// call that reads it.
		if (m_force_down) {
			m_force_down = false;
		}
	}
	
	// 強制的に倒す
	public override void ForceDeath() {
		// Kills the unit without damage data. It clears alterations, enters the normal death at
		// once, and spawns drops, but skips kill counts and the finisher camera.
		m_alteration_controller.Clear();

		UnitEnemyBase.eState next = UnitEnemyBase.eState.DEAD_DEF_BGN;
		stateMachine.ChangeStateImmediate(next);

		//アイテム取得
		RequestDropItem();
	}
	
	// 囲まれ係数を計算する
	protected override void CalcSurroundedCoef() {
		// Starts at 1 and subtracts DAMAGE_SURROUNDED_ENEMY_DECREMENT percent for each qualifying
		// attacker from the LIMIT-th one onward. An attacker qualifies if it is a non-core player
		// unit, is attacking, targets this unit, and stands within the distance. For example, with
		// a limit of 3 and five attackers, three decrements apply. The result never drops below
		// zero.
		m_surrounded_coef = 1.0f;
		int count = 0;
		
		for (int i = 0; i < unitManager.playerUnits.Count; ++i) {
			if (unitManager.playerUnits[i] == null) {
				continue;
			}
			
			if (unitManager.playerUnits[i].isCoreUnit) {	// コアユニットはスルー
				continue;
			}
			
			if (!unitManager.playerUnits[i].IsAttacking()) {
				continue;
			}
			if (!this.Equals(unitManager.playerUnits[i].GetMainTarget())) {
				continue;
			}
			if (Mathf.Abs(unitManager.playerUnits[i].globalCenterX - globalCenterX) * transformex.lossyScale.x > OKUtility.DAMAGE_SURROUNDED_ENEMY_DISTANCE) {
				continue;
			}
			
			++count;
			if (count >= OKUtility.DAMAGE_SURROUNDED_ENEMY_LIMIT) {
				m_surrounded_coef -= OKUtility.DAMAGE_SURROUNDED_ENEMY_DECREMENT / 100.0f;
			}
		}
		
		m_surrounded_coef = Mathf.Max(m_surrounded_coef, 0.0f);
	}	
	
	// メインのターゲットを取得する(ない場合、nullを返す)
	public override UnitBase GetMainTarget() {
		if (m_attack_target.IsValid()) {
			return m_attack_target.unit;
		}
		return null;
	}

	//--------------------------------------------------------
	// ドロップ品をリクエストします
	//--------------------------------------------------------
	protected override void RequestDropItem() {
		// This flag makes drops spawn at most once for each unit.
		if (m_dropped) {
			return;
		}
		
		if (m_drop_info != null) {
			m_dropped = true;
			foreach (GameClass.DropItemInfo treasure in m_drop_info.treasures) {
				GameObject	obj = null;
				// A treasure_box value of 1 spawns a chest and 2 spawns a silver box. Any other
				// value is skipped.
				if (treasure.treasure_box == 1) {
					obj = preloader.LoadPrefab(OKUtility.PATH_DROP_ITEM_CHEST_PREFAB, unitManager.transformex.transform);
				}
				else if (treasure.treasure_box == 2) {
					obj = preloader.LoadPrefab(OKUtility.PATH_DROP_ITEM_SILVER_PREFAB, unitManager.transformex.transform);
				}

				if(obj == null) continue;
				obj.GetComponent<DropItem>().Init(this, DropItem.eItemType.CHEST);
				obj.GetComponent<DropItem>().SetTreasure(treasure);
			}
			
			foreach (GameClass.DropItemInfo elemental in m_drop_info.elementals) {
				GameObject	obj = preloader.LoadPrefab(OKUtility.PATH_DROP_ITEM_ELEMENT_PREFAB, unitManager.transformex.transform);
				obj.GetComponent<DropItem>().Init(this, DropItem.eItemType.ORB);
				obj.GetComponent<DropItem>().SetElemental(elemental);
			}

			if(m_drop_info.money > 0) {
				// Splits money into 1 to 30 coins of money/20 each, and the first coin takes the
				// remainder. For example, 250 gives 12 coins of 20, with the first holding 30. 10
				// gives one coin of 10, and 1000 gives 30 coins of 33, with the first holding 43.
				int count = Mathf.Clamp(m_drop_info.money/20, 1, 30);
				int deficit = m_drop_info.money % count;
				for (int i = 0; i < count; ++i) {
					GameObject	obj = preloader.LoadPrefab(OKUtility.PATH_DROP_ITEM_COIN_PREFAB, unitManager.transformex.transform);
					DropItem	item = obj.GetComponent<DropItem>();
					item.Init(this, DropItem.eItemType.COIN);
					int value = m_drop_info.money/count;
					if(i==0) value += deficit;
					item.SetGold(value);
				}
				SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_DROP_COIN);

				// Spawns max(2, count / 3) sparkle effects, so 12 coins give 4 effects and 3 coins
				// give 2.
				for(int i=(int)Mathf.Max(2,count/3);i>0;--i) {
					GameObject	obj = preloader.LoadPrefab(OKUtility.PATH_DROP_ITEM_EFFECT_PREFAB, unitManager.transformex.transform);
					DropItem	item = obj.GetComponent<DropItem>();
					item.Init(this, DropItem.eItemType.EFFECT);
				}
			}
		}
	}
	
	// コンボ数カウントを行います
	protected void EffectDamageCombo(eAttackType _attack_type) {
		// 自キャラの攻撃以外はコンボカウントしない
		if (isValid(_attack_type & eAttackType.ATK_BOUND_ETC)) {
			// Counts a combo only for attacks carrying the ATK_BOUND_ETC bits.
			battleManager.AddComboCount(1);
			int i = battleManager.comboCount;

			if (i > 0) {
				GameObject effectObj = GL3UIUtility.LoadPrefab(
					OKUtility.PATH_BATTLE_EFFECT_COMBO, 
					effectGenerator.transformex.transform,
					null
				);

				//エフェクトの表示位置も 中央値を中心に頭上と左右に。
				Vector3		c = transformex.transform.InverseTransformVector(checkedColliders[(int)eCollider.CENTER].bounds.center);
				Vector3		m = transformex.transform.InverseTransformVector(checkedColliders[(int)eCollider.CENTER].bounds.max);
				// Places the number above the CENTER collider, 0.8 of its half-height past the top
				// edge. For example, a centre y of 10 and a top of 30 give 30 + 0.8 × 20 = 46.
				effectObj.transform.localPosition = new Vector3(c.x * 1.0f, m.y + (m.y - c.y)*0.8f, OKUtility.BATTLE_EFFECT_Z);

				BattleEffectCombo effect = effectObj.GetComponent<BattleEffectCombo>();
				if (effect != null) {
					effect.SetValue(i);
				}
			}
		}
	}
	
	// 攻撃を実際に行います
	public override void EventUnitAttack(int _atk_collisions_index) {
		// Called by animation events. It passes the collision index to the action manager, which
		// owns the current attack's motion.
		m_action_manager.ExecMotion(this, _atk_collisions_index);
	}
	
	// コリジョン出現アニメーションイベント終了
	public override void EventUnitAttackCollisionEnd() {
		m_action_manager.SyncAttackInfo();
	}

	// HpBarの表示処理
	protected void EffectDamageHpBar(bool _invisible = false) {
		if (m_hpbar_object != null) {
			if (m_is_boss==false) {
				m_hpbar_object.Display(HpBar.eDispMode.NORMAL);
			} else {
				m_hpbar_object.Display(HpBar.eDispMode.BOSS);
			}
		}
	}
	
	
	// 実際にダメージを表示したりHP計算をします
	protected void EffectDamageMain( DamageInfo _damage_info) {
		//もしノーダメで倒したときではない場合
		if (!_damage_info.nodamage_kill) {
			//計算分
			CreateBattleEffectDamage(_damage_info);
		}


		if( BattleTutorialManager.activeTutorialController != null ){
			BattleTutorialController1 ct = BattleTutorialManager.activeTutorialController as BattleTutorialController1;
			// In the tutorial, a hit that would drop the protected undead unit to zero or below
			// leaves its HP unchanged, although the damage number is still shown. This assumes the
			// active controller is a BattleTutorialController1.
			if( this == ct.undead_unit && m_hpcur - (int)(_damage_info.damage_hp) <= 0 ){
				return;
			}
		}

		//HP計算
		m_hpcur -= (int)_damage_info.damage_hp;
		// Keeps HP at zero or above after the hit is subtracted.
		m_hpcur = Mathf.Max(m_hpcur, 0);
	}
	
	public virtual void adjLine(){
		Vector2		line_offset = unitManager.enemyPositionManager.GetOffset(this.lineOrder);
		float		line_ypos;
		if (isBoss || isCoreUnit) {
			line_ypos = (OKUtility.UNIT_Y_DISTANCE) * (m_line_index - 1) / transformex.localScale.y;	// ボスは間隔を詰めない
		}
		else {
			line_ypos = (OKUtility.BATTLE_UNIT_LINE_RANGE / unitManager.enemyPositionManager.LINE_MAX) *m_line_index / transformex.localScale.y + line_offset.y;
		}
		unitImage.localPosition        = new Vector3(unitImage.localPosition.x + line_offset.x, line_ypos, unitImage.localPosition.z);
		
		//キャスト系なので全部同じ高さです。
		if (m_shadow != null) {
			m_shadow.Run();
		}
	}
	
	// 毎フレーム呼ばれます
	public override void Run() {
		base.Run();

		//ターンしていいか
		m_turn_wait -= m_delta_time;
		// Keeps the turn cooldown at zero or above, so the `<= 0` and `< 0.01` checks in the state
		// handlers stay meaningful.
		if (m_turn_wait < 0.0f) {
			m_turn_wait = 0.0f;
		}
		
		//ダウンHPの回復
		if (!battleManager.pauseActvSkill) {
			m_special_motion_down_limit = false;
		
			m_downhp_cur += m_downhp_recovery * m_delta_time;
			if (m_downhp_cur > m_downhp_max) {
				m_downhp_cur = m_downhp_max;
			}
		}
		
		
		if (m_rush_controller != null) {
			m_rush_controller.Run();
		}
		
		//影の非表示切り替え
		bool	hidden = IsHidden();
		// Toggles the shadow only when the hidden state changes, so the shadow is not set on every
		// frame.
		if (!m_hidden && hidden) {
			m_shadow.SetActive(false);
			m_hidden = true;
		}
		else if (m_hidden && !hidden) {
			m_shadow.SetActive(true);
			m_hidden = false;
		}
		

	}
	
	//現在のステートに再生すべきアニメーションのキー名を取得(オーバーライド用)
	protected override string GetAnimationNameByStateCur() {
		string ret = null;
		// On the first frame of an attack, the action manager names the animation. Later frames,
		// and all other states, look it up in m_animation_map and return null when there is no
		// entry.
		if (stateMachine.stateCur == eState.ATTACK_EXEC && stateMachine.statePrev != eState.ATTACK_EXEC) {
			ret = m_action_manager.GetAnimationNameByStateCur(this);
		} else {
			m_animation_map.TryGetValue(stateMachine.stateCur, out ret);
		}
		return ret;
	}
	
	//--------------------------------------------------------------
	// 敵用のステートごとの更新処理
	
	// ステート：待機中
	protected virtual void StmEnemyUpdateIdle() {
		//移動不能
		if (!m_enable_move) {
			return;
		}

		//移動停止中
		if (m_alteration_controller.stopMovingEx) {
			return;
		}

		//次のアクション実行までの遅延がある
		if (m_action_delay > 0) {
			m_action_delay -= m_delta_time;
			return;
		}
		
		//バトル中はすぐに移動待機開始
		if (battleManager.isBattle) {
			m_turn_wait = 0;
			stateMachine.ChangeState(eState.MOVE_WAIT, false);
		}
	}
	
	// ステート：移動待機中
	protected virtual void StmEnemyUpdateMove() {
		//移動不能
		if (!m_enable_move) {
			stateMachine.ChangeState(eState.IDLE, false);
			return;
		}
		
		//近くに攻撃対象がいたら攻撃へ
		atk_target = SearchAttackTargetByRange(m_attack_range);

		// Moves the unit's depth 70% of the way toward the target's depth. For example, from 0
		// toward 100 gives 70. The value is then clamped between the lane's maximum depth and the
		// cannon's depth, and the line offset is added before the adjuster eases there over 0.5.
		if (atk_target.IsValid() && FieldComprehensionCheck(this)) {
			if (!isFlying && depthAdjuster != null) {
				float targetY = unitImage.localPosition.y + (atk_target.unit.unitImage.localPosition.y - unitImage.localPosition.y) * 0.7f;
				float minY = unitManager.enemyPositionManager.GetMaxDepth(unitId);
				Vector2 line_offset = unitManager.enemyPositionManager.GetOffset(lineOrder);
				targetY = Mathf.Max(targetY, minY);
				float cannonY = depthAdjuster.CalcTargetObjectDepth(unitManager.cannonUnit, OKUtility.CANNON_WIDTH, OKUtility.SIDE_DEPTH_MOVE_START_DISTANCE);
				targetY = Mathf.Min(targetY, cannonY) + line_offset.y;
				
				depthAdjuster.Stop();
				depthAdjuster.SetTargetDifference(targetY, 0.5f);
			}
			// A unit that is charging goes straight into its charge attack. Any other unit waits
			// in ATTACK_WAIT first.
			if(stateMachine.stateCur == eState.ASSAULT_MOVE) {
				stateMachine.ChangeState(eState.ASSAULT_ATTACK, false);
			} else {
				stateMachine.ChangeState(eState.ATTACK_WAIT, false);
			}
			return;
		}

		//ターン回避
		if (m_turn_wait <= 0) {
			UnitBase.eMoveDirection next_direction = UnitBase.eMoveDirection.RIGHT;
			// When the cooldown allows, the unit faces the cannon, turning left if the cannon is
			// to its left. Each turn starts a random cooldown of 0.5 to 1.0 seconds.
			if (unitManager.cannonUnit.globalCenterX < globalCenterX) {
				next_direction = UnitBase.eMoveDirection.LEFT;
			}

			if (moveDirection != next_direction) {
				SetDirection(next_direction);
				m_turn_wait = Random.Range(0.5f, 1.0f);
			}
		}

		
		//回りこみ対策で、移動時間を集計して保持
		move_time += m_delta_time;
		
		// A non-charging unit that can charge starts charging when the nearest target is more than
		// 600 scaled units away in the facing direction. It also charges when no target is found,
		// because dist stays 9999.
		if (stateMachine.stateCur != eState.ASSAULT_MOVE && enable_assault) {
			UnitBase.AttackTarget	at = SearchAttackTargetByRange(9999);
			float	dist = 9999;
			if (at.IsValid()) {
				if (moveDirection == UnitBase.eMoveDirection.LEFT) {
					dist = globalMinX - at.unit.globalMaxX;
				}
				else {
					dist = at.unit.globalMinX - globalMaxX;
				}
				dist /= this.transform.lossyScale.x;
			}
			if(dist > 600) {
				stateMachine.ChangeState( UnitEnemyBase.eState.ASSAULT_MOVE, false);
				return;
			}
		}
		
		//待ち伏せ施行
		if (CheckChangeAmbush()) {
			stateMachine.ChangeState(eState.AMBUSH, false);
			return;
		}
		
		float	assault_coef = 1.0f;
		// A charging unit moves five times faster and looks for targets at ten times its attack
		// range to line up its depth early.
		if(is_assault) {
			assault_coef = 5.0f;
			if (depthAdjuster != null) {
				atk_target = SearchAttackTargetByRange(m_attack_range*10f);
				if (atk_target.IsValid() && FieldComprehensionCheck(this)) {
					float	targetY = unitImage.localPosition.y + (atk_target.unit.unitImage.localPosition.y - unitImage.localPosition.y) * 0.7f;
					float	minY = unitManager.enemyPositionManager.GetMaxDepth(unitId);
					Vector2 line_offset = unitManager.enemyPositionManager.GetOffset(lineOrder);
					targetY = Mathf.Max(targetY, minY);
					float	cannonY = depthAdjuster.CalcTargetObjectDepth(unitManager.cannonUnit, OKUtility.CANNON_WIDTH, OKUtility.SIDE_DEPTH_MOVE_START_DISTANCE);
					targetY = Mathf.Min(targetY, cannonY) + line_offset.y;
					
					depthAdjuster.Stop();
					depthAdjuster.SetTargetDifference(targetY, 0.5f);
				}
			}
		}
		
		float direction_coef = 1;
		if (moveDirection == UnitBase.eMoveDirection.LEFT) {
			direction_coef = -1;
		}
		// The distance moved is speed × MOVE_SPEED_COEF × frame time × charge factor, and it is
		// negative when the unit faces left. The speed modifier below scales it again.
		float distance = direction_coef * (moveSpeed * UnitBase.MOVE_SPEED_COEF * m_delta_time * assault_coef);
		if (Constants.DEBUG_ENEMY_DONTMOVE) {
			distance = 0;
		}
		
		// A SpeedModifier component, if present, replaces the motion speed factor used for this
		// move.
		if (m_speed_modifier != null) {
			m_motion_speed_modifier = m_speed_modifier.factor;
		}
		
		RestrictMove(distance * m_motion_speed_modifier, 0.0f);
		
		//吹っ飛び後の追撃までの待機時間(おいついてこれるように。
		if (m_rest_attack_wait_time > 0) {
			m_rest_attack_wait_time -= m_delta_time;
			if (m_rest_attack_wait_time < 0) {
				m_rest_attack_wait_time = 0;
			}
		}
		
		//ステートチェック
		if (stateMachine.stateCur == eState.MOVE_WAIT) {
			stateMachine.ChangeState(eState.MOVE_EXEC, false);
		}

		if (!isBoss) {
			SideDepthAdjust();
		}
	}
	
	
	// ステートに入る瞬間(次回Update呼出未)：ダウン開始動作(※)
	protected virtual void StmEnemyEnterDownStart() {
		Hook(eHookType.DOWN_ENTER);
		StmBaseEnter();
		
		// ダウンエフェクトを表示
		EffectDown();
		
		// ダウンHPをクリア
		m_downhp_cur = 0;
		
		// ノックバックを実行
		float	c = 1f;
		// A boosted down multiplies all three blow parameters by 1.5, so (1.5, 300, 240) becomes
		// (2.25, 450, 360). The flag is cleared so only this down is boosted.
		if(m_boost_down) {
			c = 1.5f;
			m_boost_down = false;
		}
		actionManager.AddDownCount();
		if(m_down_motion) {
			SetBlowParam(1.5f * c, 300.0f * c, 240.0f * c, flinchInfo);
		}
		
		// スキル補正終了
		m_alteration_controller.Cancel(Alteration.ALTERATION_CANCEL_TYPE.DOWN);
	}
	
	// ステート：ダウンベース（※）
	protected virtual void StmEnemyUpdateDownBase() {
		// ノックバックを更新
		UpdateBlow();
		
		// Without a down motion, the unit waits for the down-start animation to finish. With one,
		// it waits for the blow to end. Both paths then start the full down timer and stop depth
		// adjustment.
		if (!m_down_motion) {
			AnimatorStateInfo	s = m_anim.GetCurrentAnimatorStateInfo(0);
			if (s.IsName(ANIM_NAME_DOWN_START) && s.normalizedTime >= 1.0f) {
				stateMachine.ChangeState(eState.DOWN_IDLE, false);
				m_down_resttime_cur = m_down_resttime_max;
				depthAdjuster.Stop();
			}
		}
		else if (!m_is_blow_now) {
			stateMachine.ChangeState(eState.DOWN_IDLE, false);
			m_down_resttime_cur = m_down_resttime_max;
			depthAdjuster.Stop();
		}
	}
	
	// ステート：攻撃動作中
	protected virtual void StmEnemyUpdateAttackExec() {
		m_action_manager.Run();
		
		// Ends the attack once the animator has finished playing the clip named for the current
		// state.
		if (unitAnimation.GetCurrentAnimatorStateInfo(0).IsName(GetAnimationNameByStateCur())) {
			if (unitAnimation.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f) {
				AttackAnimPlayEnd();
			}
		}
	}
	
	
	// ステート：攻撃待機中
	protected virtual void StmEnemyUpdateAttackWait() {
		// Keeps the attack only while a target is within the larger of the cancel distance and the
		// attack range. Otherwise the unit goes back to moving.
		UnitBase.AttackTarget target = SearchAttackTargetByRange(Mathf.Max(m_enemy_data.cancel_distance, attackRange));
		if (!target.IsValid()) {
			stateMachine.ChangeState(eState.MOVE_WAIT, false);
			return;
		}
		//方向転換処理
		if (m_turn_wait < 0.01f) {
			UnitBase.eMoveDirection	next_direction = (unitImage.position.x <= target.unit.unitImage.position.x) ? UnitBase.eMoveDirection.RIGHT : UnitBase.eMoveDirection.LEFT;
			if (moveDirection != next_direction) {
				SetDirection(next_direction);
				m_turn_wait = Random.Range(1.0f, 1.5f);
			}
		}
		
		
		
		//追撃をするタイミングを設ける
		if (m_rest_attack_wait_time > 0) {
			// Counts the wait down faster under higher attack-speed alterations. An attackSpeed of
			// 2 halves the wait.
			m_rest_attack_wait_time -= m_delta_time * m_alteration_controller.attackSpeed;
		}
		
		if (m_rest_attack_wait_time <= 0) {
			m_turn_wait = 0;
			m_rest_attack_wait_time = 0;
			
			// Locks in the target and faces it before entering ATTACK_EXEC. The turn cooldown is
			// cleared first so it does not block this turn.
			m_attack_target = target;
			UnitBase.eMoveDirection	next_direction = (unitImage.position.x <= target.unit.unitImage.position.x) ? UnitBase.eMoveDirection.RIGHT : UnitBase.eMoveDirection.LEFT;
			if (moveDirection != next_direction) {
				SetDirection(next_direction);
			}
			stateMachine.ChangeState(eState.ATTACK_EXEC, false);
			return;
		}
	}
	
	// ステート：待ち伏せ中
	protected virtual void StmEnemyUpdateAmbush() {
		// Once any boss has been damaged, an ambusher gives up waiting and charges.
		if(battleManager.isBossDamaged) {
			m_ai_type = EnemyGroup.eAiType.ASSAULT;
			stateMachine.ChangeState(eState.MOVE_WAIT, false);
			return;
		}
		
		atk_target = SearchAttackTargetByRange(m_attack_range, true);
		if (atk_target.IsValid()) {
			stateMachine.ChangeState(eState.ATTACK_WAIT, false);
			return;
		} else {
			// A target within AMBUSH_SEARCH_RANGE but outside attack range makes the ambusher
			// leave its post and advance.
			UnitBase.AttackTarget atk_normal = SearchAttackTargetByRange(OKUtility.AMBUSH_SEARCH_RANGE, true);
			if ( atk_normal.IsValid() ) {
				m_ai_type = EnemyGroup.eAiType.ASSAULT;
				stateMachine.ChangeState(eState.MOVE_WAIT, false);
				return;
			}
		}
	}
	
	// ステート：死亡通常開始
	protected virtual void StmEnemyUpdateDeadDefBgn() {
		// ブロー中はここでブロー更新
		if (m_is_blow_now) {
			UpdateBlow();
			return;
		} else {
			depthAdjuster.Stop();
		}
		if (unitAnimation == null) {
			return;
		}
		if (unitAnimation.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f) {
			return;
		}
		
		// エンバー消えるまで待つ
		if (m_dead_ember_frame > 0) {
			m_dead_ember_frame--;
			return;
		}
		
		if (!m_dead_end) {
			m_dead_end = true;
		}
		
		//死亡モーション中に死亡した場合はエフェクト削除
		if (m_is_flying && !m_is_Msize) {
			PlayEffect(0, EffectController.EffectFlag.NONE);
		}

		if (m_is_killall) {
			PlayEffect(ANIM_NAME_BTL_DEAD, 0, EffectController.EffectFlag.NONE);

			stateMachine.ChangeState(UnitEnemyBase.eState.DEAD_JMP_END, false);
		} else {
			stateMachine.ChangeState(UnitEnemyBase.eState.DEAD_DEF_END, false);
		}
	}
	
	// ステート：ダウン中(※)
	protected virtual void StmEnemyUpdateDownIdle() {
		m_down_resttime_cur -= m_delta_time;
		// A frozen unit stays down after its timer runs out, until the freeze ends.
		if (m_down_resttime_cur <= 0 && !m_alteration_controller.freezing) {
			stateMachine.ChangeState(eState.DOWN_REVERSE, false);
			m_down_resttime_cur = 0;
		}
	}
	
	// ステート：ノックバック開始
	protected void StmEnemyUpdateFlinchBgn() {
		// Passes through to FLINCH_EXE after one frame.
		stateMachine.ChangeState(eState.FLINCH_EXE, false);
	}
	
	// ステート：ノックバック中
	protected void StmEnemyUpdateFlinchExe() {
		// Each frame the unit is pushed in the direction its attacker faces, or to the right if
		// there is no attacker. When the timer reaches zero, it clears the flinch data and waits a
		// full attack interval in ATTACK_WAIT.
		if (m_frinch_time > 0.0f) {
			float	direction = 1.0f;
			if(flinchInfo != null && flinchInfo.attacker != null) {
				direction = (flinchInfo.attacker.moveDirection == eMoveDirection.RIGHT) ? 1.0f : -1.0f;
			}
			RestrictMove(direction * OKUtility.KNOCKBACK_DISTANCE_IN_ONE_SECOND * m_delta_time * OKUtility.FLINCH_DISTANCE_LIMITER_ENEMY, 0);
		}
		else {
			//次攻撃開始まで時間置く
			flinchInfo.Clear();
			m_rest_attack_wait_time = m_attack_waittime;
			stateMachine.ChangeState(UnitEnemyBase.eState.ATTACK_WAIT, false);
		}
		
		m_frinch_time -= m_delta_time;
		m_frinch_time = Mathf.Max(0, m_frinch_time);
	}
	
	// ステート：自キャラに攻撃されている時
	protected virtual void StmEnemyUpdateLoseIdle() {
	}
	
	
	//攻撃ステートに入る瞬間(次回Update呼出未)
	protected virtual void StmEnemyEnterAttackExec() {
		// Counts every entry into ATTACK_EXEC. The attackCount property reads this total.
		m_attack_count++;
		m_action_manager.EnterMotion();
		
		StmBaseEnter();
	}
	
	//攻撃ステートを抜ける
	protected void StmEnemyExitAttackExec() {
		m_action_manager.ExitMotion();
	}
	
	// ダウン動作後に数秒待つタイミング
	protected virtual void StmUpdateDownPost() {
        	
	}
	
	// ダウン動作後に数秒立った時点で動くタイミング
	protected virtual void StmExitDownPost() {
		// Tells subclasses through Hook when a down has ended.
		Hook(eHookType.DOWN_OVER);
	}
	
	//--------- 敵ユニットで使用する機能 ----------//
	//-------------------------------------//
	public void SetShadowColor(Color _color) {
		m_shadow.SetColor(_color);
	}
	
	//--------- 命令受信系統 ----------//
	//---------------------------------//
	//■生存系
	public void EnemyHP1() {
		//このユニットはHP1で固定
		m_hpcur = 1;
		
	}

	//弱点の座標を取得する
	public virtual List<Vector3> GetWeakPointWorldPosition() {
		return new List<Vector3>();
	}
	
	//弱点を持つかどうか確認する
	public virtual bool HasWeakpoint() {
		return false;
	}
	
	//コンポーネントIDを設定する
	public virtual void SetComponentID(UnitBase.eComponentId _component_id) {
		//どのターゲットを優先して攻撃するのか
		switch (_component_id) {
		// Decides which targets the unit searches for.
		case UnitBase.eComponentId.ENEMY_FLY_S:
		case UnitBase.eComponentId.ENEMY_BASE_S:
			m_search_target_type = UnitBase.eFindTargetType.GROUND_ONLY;
			break;
		case UnitBase.eComponentId.ENEMY_KAMIKAZE:
		case UnitBase.eComponentId.ENEMY_FLY_CORE:
			m_search_target_type = UnitBase.eFindTargetType.CORE_ONLY;
			break;
		default:
			m_search_target_type = UnitBase.eFindTargetType.ALL;
			break;
		}
		
		//プレイヤーに触れた時どうするのか
		switch (_component_id) {
		// This switch runs separately from the one above and sets the target priority from the
		// same id.
		case UnitBase.eComponentId.ENEMY_CANNON:
		case UnitBase.eComponentId.ENEMY_HERO:
			m_target_priority = UnitBase.eTargetPriority.GROUND;
			break;
		case UnitBase.eComponentId.ENEMY_ARCHER:
		case UnitBase.eComponentId.ENEMY_FLY:
			m_target_priority = UnitBase.eTargetPriority.FLY;
			break;
		default:
			m_target_priority = UnitBase.eTargetPriority.TOP;
			break;
		}
	}
	
	// 待ち伏せの変更条件を満たしているかチェックする
	protected bool CheckChangeAmbush() {
		//待機型でなければダメ
		if (m_ai_type != EnemyGroup.eAiType.PROTECT) {
			return false;
		}
		
		// No ambush once any boss has been damaged.
		if(battleManager.isBossDamaged) {	//クエスト開始時にオフになる
			return false;
		}
		
		// Ambush is allowed only at or left of fieldWidth − AMBUSH_BASE_DISTANCE + attackRange ×
		// ATK_RANGE_RATE_FOR_AMBUSH_DISTANCE. A longer range moves that limit to the right.
		int marginLimit = battleManager.fieldWidth - OKUtility.AMBUSH_BASE_DISTANCE + (int)(attackRange * OKUtility.ATK_RANGE_RATE_FOR_AMBUSH_DISTANCE);
		if (transformex.localPosition.x > marginLimit) {
			return false;
		}
		
		return true;
	}
	
	public eTarget GetTargetType() {
		return targetType;
	}

	// 飛行ユニットに切り替える
	public virtual void SetFly() {
	
	}
	
	// 登場演出の開始Ｘポジションズレ
	public virtual float StartOffsetX() {
		return 0.0f;
	}

	public override void DisplayUI() {
		// ボス敵専用
		if (m_is_boss || (this as EnemyBranchBase) || (this as EnemyHeadquarterBase)) {
			m_hpbar_object.gameObject.SetActive(true);
		}
	}
	

	//新コリジョンの効果を適用する
	public virtual void EffectDamagePart(Collider2D col, DamageInfo _dmg_info) {
		// Flashes once for each displayed hit, starting each flash i × hitstop_power seconds after
		// the previous one. For example, with 3 hits and a power of 0.1, the delays are 0, 0.1 and
		// 0.2.
		int		displayUnit = 1;
		if (_dmg_info.attack_collision != null) {
			displayUnit = _dmg_info.attack_collision.dmg_disp_count;
		}
		
		//表示数分発生させる
		for (int i = 0; i < displayUnit; ++i) {
			StartCoroutine(_effectDamagePart(col, i * _dmg_info.hitstop_power));
		}
	}

	IEnumerator _effectDamagePart(Collider2D col, float _delay) {
		//待機
		if (_delay > 0) {
			yield return new WaitForSeconds(_delay);
		}

		//エフェクト準備
		if (m_fx_dmg == null) {
			// Adds the flash component on first use and reuses it afterwards.
			m_fx_dmg = gameObject.AddComponent< EffectDamagePart >();
			m_fx_dmg.Init (m_sprites);
		}
		
		//エフェクト開始
		m_fx_dmg.Init (0.2f, OKUtility.FLASH_HIT_COLOR, true);
	}
	
	public virtual void SetMove(float displacement, float delay, Easing.EASING_TYPE easing) {
	}

	//AIタイプの更新
	public void ChangeAiType(EnemyGroup.eAiType _ai_type) {
		m_ai_type = _ai_type;
	}
	
	//AIタイプを敵陣突入に変更する
	public void ChangeAiTypeAssault() {
		m_ai_type = EnemyGroup.eAiType.ASSAULT;
		stateMachine.ChangeState(eState.MOVE_WAIT, false);
	}
	
	public override string GetABPath() {
        return m_enemy_data.prefab_ab_path;
    }
    
    // 現在の攻撃方法が飛び道具かどうか
    public override bool IsRanged() {
    	// The current attack counts as ranged only when the action manager's current action is an
    	// EnemyActionThrow.
    	if (m_action_manager.GetCurrentAction() as EnemyActionThrow != null) {
    		return true;
    	}
    	return false;
    }
	
	// 大砲爆走イベントの設定
	public virtual void SetRush() {
		// Adds two HP-threshold rush triggers, using Unity's integer Random.Range with an
		// exclusive upper bound. The first is 0.6 to 0.9 and the second is 0.2 to 0.5. Optimize is
		// called after both are added.
		float	rate = Random.Range(6, 10) * 1.0f / 10;
		m_rush_controller.AddRushInfo(new EnemyRushInfo(this, EnemyRushInfo.eRushTriggerType.REST_HP, rate));
		rate = Random.Range(2, 6) * 1.0f / 10;
		m_rush_controller.AddRushInfo(new EnemyRushInfo(this, EnemyRushInfo.eRushTriggerType.REST_HP, rate));
		m_rush_controller.Optimize();
	}
	
	// おくれて攻撃する
	public void AddDelay() {
		m_action_delay = Random.Range(0, OKUtility.ACTION_DELAY_RANDOM_RANGE);
	}
	
	public override float GetAnimationSpeed() {
		// A stopped-animation alteration freezes the animation. Move states use the move speed ×
		// the move ability, attack states use the attack speed × the attack ability, and every
		// other state plays at 1.
		if (m_alteration_controller.stopAnimaion) {
			return 0;
		}

		switch (stateMachine.stateCur) {
		case eState.IDLE:
		case eState.MOVE_WAIT:
		case eState.MOVE_EXEC:
			return m_alteration_controller.moveAnmSpeed * AbilityProc_MoveSpeed();
		case eState.ATTACK_WAIT:
		case eState.ATTACK_EXEC:
			return m_alteration_controller.attackAnmSpeed * AbilityProc_AttackSpeed();
		}
		
		return 1.0f;
	}

	public override void StateIdle() {
		stateMachine.ChangeStateImmediate(eState.IDLE);
	}
	
	public override void StateIdleStop() {
		stateMachine.ChangeStateImmediate(eState.IDLE);
	}
	
	protected bool IsDeadState() {
		// Counts the unit as dying when either the current state or the queued next state is one
		// of the four dead states.
		return (stateMachine.stateCur == eState.DEAD_DEF_BGN || stateMachine.stateCur == eState.DEAD_DEF_END || stateMachine.stateCur == eState.DEAD_JMP_BGN || stateMachine.stateCur == eState.DEAD_JMP_END
			|| stateMachine.stateNext == eState.DEAD_DEF_BGN || stateMachine.stateNext == eState.DEAD_DEF_END || stateMachine.stateNext == eState.DEAD_JMP_BGN || stateMachine.stateNext == eState.DEAD_JMP_END);
	}

	public virtual void PlayIntro(bool on) {
	}
	
	public enum eHookType {
		NONE,
		SHIELD_DOWN,
		ENTER_AI_STATE,
		EXIT_AI_STATE,
		ATTACK_OVER,
		RUSH_TIME,
		DOWN_OVER,
		DEATH,
		DESTROY,
		DOWN_ENTER,
		ATTACK_ENTER,
		MOVE_ENTER,
	};

	/// <summary>
	/// A no-op in this class. It is called on shield loss, on entering a down and when a down ends,
	/// so subclasses can respond.
	/// </summary>
	public virtual void Hook(eHookType _type) {
	}

	public virtual bool Destroy() {
		return true;
	}

	public override CircleCollider2D[] ColliderCheck() {
		CircleCollider2D[]	ret = base.ColliderCheck();
		if (cc2d_head != null) {
			// Puts the head collider in slot 4 of the base result when one was found.
			ret[4] = cc2d_head;
		}
		return ret;
	}

	public enum eTarget	{
		ALL_SINGLE,
		ALL_RANGE,
		GROUND_SINGLE,
		GROUND_RANGE,
		BUILDING_SINGLE,
		BUILDING_RANGE
	};
}
