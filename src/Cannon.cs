// Class: Cannon
// Description: キャノン
// Language: Language: C# 4.0
// Created: 2013/04/09
// Revised: 2015/05/20

using UnityEngine;
using System.Collections.Generic;
using System;


/// <summary>
/// 状態:キャノン.
/// </summary>
public class Cannon : UnitBase, IEventBase, IEventCannon
{
	/// <summary>待機位置 X座標.</summary>
	public const float STANDBY_POSITION_X = -200F;

	/// <summary>SyncPositionメソッドで位置を更新するスピードの係数.</summary>
	private const float SYNC_POSITION_SPEED_COEF = 0.25F;
	/// <summary>初期登場演出で移動するスピード.</summary>
	private const float ENTRY_EFFECT_MOVE_SPEED = 600.0F;
	/// <summary>初期登場演出で歩くアニメーションの再生スピード.</summary>
	private const float ENTRY_WALK_ANIM_SPEED_COEF = 3.0F;

	/// <summary>アニメーション名 待機.</summary>
	private const string ANIM_NAME_IDLE				= "Ship_Idle";
	/// <summary>アニメーション名 攻撃.</summary>
	private const string ANIM_NAME_SHOT				= "Ship_Atk";
	/// <summary>アニメーション名 入る.</summary>
	private const string ANIM_NAME_INTO				= "Ship_IntoCannon";
	/// <summary>アニメーション名 待機（入り後）.</summary>
	private const string ANIM_NAME_INTO_IDLE		= "Ship_IntoCannon_Idle";
	/// <summary>アニメーション名 ドラッグ.</summary>
	private const string ANIM_NAME_DRAG				= "Ship_Aim";
	/// <summary>アニメーション名 歩き.</summary>
	private const string ANIM_NAME_WALK				= "Ship_Walk";
	/// <summary>アニメーション名 ダメージ.</summary>
	private const string ANIM_NAME_DAMAGE			= "Ship_Dmg";
	/// <summary>アニメーション名 ユニット投下.</summary>
	private const string ANIM_NAME_DROP				= "Ship_Drop";
	/// <summary>アニメーション名 死亡.</summary>
	private const string ANIM_NAME_DEAD				= "Ship_Dead";
	/// <summary>アニメーション名 吹っ飛ばされ.</summary>
	private const string ANIM_NAME_KNOCKBACK		= "Ship_Down";

	/// <summary>ドラッグSEの再生間隔.</summary>
	private const float CANNON_DRAG_SE_WAIT			= 0.1F;
	/// <summary>ヒビ段階の最大.</summary>
	private const int BREAK_POINT_LEVEL_MAX			= 4;
	/// <summary>ステージ左端の境界.</summary>
	public const float CANNON_STAGE_BOUND_MIN		= -1600.0F;
	/// <summary>攻撃範囲の基本の大きさ.</summary>
	public const float CANNON_CIRCLE_INFLUENCE_RANGE	= 500.0F;
	/// <summary>ユニットの大きさ.</summary>
	public const float CIRCLE_UNIT_SIZE				= 37.5F;
	/// <summary>最大の力になる引っ張り距離.</summary>
	private const float CANNON_PULL_RANGE_TO_MAX	= 0.4F;

	/// <summary>状態ごとのアニメーション名.</summary>
	private static readonly Dictionary<eState, string> m_animation_map;

	/// <summary>クリティカル時のスウェイエフェクト.</summary>
	private GameObject m_battle_stop_effect			= null;

	/// <summary>誘導.</summary>
	private DragNavigation		m_drag_induction = null;
	/// <summary>バレルトランスフォーム.</summary>
	private Transform			m_cannon_barrel = null;
	/// <summary>引力トランスフォーム.</summary>
	private Transform			m_cannon_pull = null;
	/// <summary>発射用弾道線.</summary>
	private BallisticIndicator	m_ballistic_indicator = null;
	/// <summary>出撃ボタン.</summary>
	private UIButton			m_release_unit_button;
	/// <summary>出撃ボタン.</summary>
	private BattleUnitButton	m_set_button_entry_unit = null;

	/// <summary>引っ張っている位置 相対ドラッグ前に押していた位置を加味したポジション.</summary>
	private Vector2			m_drag_value = Vector2.zero;
	/// <summary>引っ張っている位置 ドラッグ毎に更新.</summary>
	private Vector2			m_power_value = Vector2.zero;
	/// <summary>引っ張った力.</summary>
	private float			m_power = 0.0F;
	/// <summary>射角.</summary>
	private float			m_angle = 0.0F;
	/// <summary>引っ張った位置の基準.</summary>
	private Vector2			m_drag_value_base;
	/// <summary>再生までのオフセット.</summary>
	private float			m_cannon_drag_se_wait = 0.0F;

	/// <summary>ドラッグのフラグ.</summary>
	private bool					m_pressed = false;
	/// <summary>ドラッグ時間.</summary>
	private float					m_press_elapsed_time = 0.0F;
	/// <summary>移動先の座標.</summary>
	private Vector3					m_dst_pos = Vector3.zero;
	/// <summary>読み込みのフラグ.</summary>
	private bool					m_loaded = false;
	/// <summary>発射位置 トランスフォーム.</summary>
	private	Transform				m_cannon_fire_point = null;
	/// <summary>設置位置 トランスフォーム.</summary>
	private Transform				m_cannon_center_point = null;
	/// <summary>チャージしてるかのフラグ.</summary>
	private bool					m_charge = false;
	/// <summary>攻撃範囲の大きさ.</summary>
	private float					m_circle_influence_range = CANNON_CIRCLE_INFLUENCE_RANGE;
	/// <summary>攻撃範囲オブジェクト.</summary>
	private GameObject				m_circle_influence = null;
	/// <summary>攻撃範囲の有無.</summary>
	public bool						m_influence_active = false;
	/// <summary>出撃しているフラグ.</summary>
	private bool					m_is_unit_sortie = false;
	/// <summary>配置できるかどうか.</summary>
	private bool					m_is_can_set_unit = true;
	/// <summary>ダメージ情報.</summary>
	private DamageInfo				m_damage_info;
	/// <summary>次の何％がヒビ入りますか。レベル.</summary>
	private int						m_break_point_level = 1;
	/// <summary>バトルUI.</summary>
	private CacheGameObject			m_battle_ui = new CacheGameObject("BattleHeader", FindType.WithTag);

	/// <summary>ドラッグ開始位置.</summary>
	private Vector2					m_drag_start_pos;
	/// <summary>ドラッグ現在位置.</summary>
	private Vector2					m_drag_cur_pos;
	/// <summary>ドラッグ終了位置.</summary>
	private Vector2					m_drag_end_pos;
	/// <summary>マウスでドラッグを代用しているかどうか.</summary>
	private bool					m_drag_emulate;

#region MoveForUI
	private float moveTimer;
	private float moveTimerMax;
	private float moveFrom;
	private float moveTo;
	private Easing.EASING_TYPE moveEasing;
#endregion // MoveForUI

	/// <summary>動的初期化メソッド.</summary>
	static Cannon()
	{
		Dictionary<eState, string> state_anim_map = new Dictionary<eState, string>();
		state_anim_map.Add(eState.SHIP_IDLE, ANIM_NAME_IDLE);
		state_anim_map.Add(eState.SHIP_SHOT, ANIM_NAME_SHOT);
		state_anim_map.Add(eState.SHIP_DRAG, ANIM_NAME_DRAG);
		state_anim_map.Add(eState.SHIP_INTO, ANIM_NAME_INTO);
		state_anim_map.Add(eState.SHIP_CHARGE, ANIM_NAME_INTO_IDLE);
		state_anim_map.Add(eState.SHIP_WALK,		ANIM_NAME_WALK);
		state_anim_map.Add(eState.SHIP_DAMAGE,		ANIM_NAME_DAMAGE);
		state_anim_map.Add(eState.SHIP_DROP,		ANIM_NAME_DROP);
		state_anim_map.Add(eState.DEAD_BGN,		ANIM_NAME_DEAD);
		state_anim_map.Add(eState.DEAD_END,		ANIM_NAME_DEAD);
		state_anim_map.Add(eState.SHIP_KNOCKBACK,	ANIM_NAME_KNOCKBACK);

		m_animation_map = state_anim_map;
	}

	/// <summary>出撃しているフラグ プロパティ.</summary>
	public bool isUnitSorie
	{
		get { return m_is_unit_sortie; }
		set { m_is_unit_sortie = value; }
	}


	/// <summary>死亡終了フラグを返す.</summary>
	public bool isStateDeadEnd
	{
		get { return (stateMachine.stateCur == eState.DEAD_END); }
	}


	/// <summary>配置できるかどうか プロパティ.</summary>
	public bool isCanSetUnit
	{
		get { return m_is_can_set_unit; }
		set { m_is_can_set_unit = value; }
	}



	/// <summary>誘導.</summary>
	private DragNavigation dragInduction
	{
		get
		{
			if( m_drag_induction == null )
			{
				m_drag_induction = GameObject.FindGameObjectWithTag( "BattleUI" ).transform.Find( "Induction" ).GetComponent<DragNavigation>();
			}

			return	m_drag_induction;
		}
	}


	/// <summary>ドラッグSEが再生できるかどうか.</summary>
	private bool isCanPlayDragSE
	{
		get { return ( m_cannon_drag_se_wait < 0.0F ); }
	}


	/// <summary>発射用弾道線.</summary>
	private BallisticIndicator ballisticIndicator
	{
		get
		{
			if( m_ballistic_indicator == null )
			{
				m_ballistic_indicator = transformex.transform.Find( "BallisticIndicator" ).GetComponent<BallisticIndicator>();
			}

			return	m_ballistic_indicator;
		}
	}



	/// <summary>バレルトランスフォーム.</summary>
	private Transform cannonBarrel
	{
		get
		{
			if( m_cannon_barrel == null )
			{
				m_cannon_barrel = GameObject.FindGameObjectWithTag( "CannonBarrel" ).transform;
			}

			return	m_cannon_barrel;
		}
	}



	/// <summary>引力トランスフォーム.</summary>
	private Transform cannonPull
	{
		get
		{
			if( m_cannon_pull == null )
			{
				m_cannon_pull = GameObject.FindGameObjectWithTag( "CannonPull" ).transform;
			}

			return	m_cannon_pull;
		}
	}



	/// <summary>発射位置 トランスフォーム.</summary>
	public Transform cannonFirePoint
	{
		get
		{
			if( m_cannon_fire_point == null )
			{
				m_cannon_fire_point = eventReceiver.transformex.transform.Find( "CannonFirePoint" );
			}

			return	m_cannon_fire_point;
		}
	}



	/// <summary>設置位置 トランスフォーム.</summary>
	public Transform cannonCenterPoint
	{
		get
		{
			if( m_cannon_center_point == null )
			{
				m_cannon_center_point = eventReceiver.transformex.transform.Find( "CannonCenterPoint" );
			}

			return	m_cannon_center_point;
		}
	}



	/// <summary>ファイア中かどうか 真ならファイア中.</summary>
	public bool isStateShot
	{
		get { return ( stateMachine.stateCur == eState.SHIP_SHOT ); }
	}



	/// <summary>状態マシーン.</summary>
	private StateMachine<eState> stateMachine
	{
		get { return stateUnit as StateMachine<eState>; }
	}



	/// <summary>出撃ボタン インスタンス プロパティ.</summary>
	public BattleUnitButton buttonEntryUnit
	{
		get { return m_set_button_entry_unit; }
	}



	/// <summary>移動先の座標を取得.</summary>
	public Vector3 dstPos
	{
		get { return m_dst_pos; }
	}


	/// <summary>命中位置と除く.</summary>
	public bool HitTarget( UnitBase _unit ) { return ballisticIndicator.HitTarget( _unit ); }


	/// <summary>状態マシン作成メソッド.</summary>
	protected override IStateMachine CreateStateMachine()
	{
		StateMachine<eState> state_machine = new StateMachine<eState>( eState.SHIP_IDLE );
		if( state_machine != null )
		{
			state_machine.Add( eState.SHIP_IDLE,		StmUpdateCannonShipIdle,		null, null, StmBaseEnter );
			state_machine.Add( eState.SHIP_INTO,		StmUpdateCannonShipInto,		null, null, StmBaseEnter );
			state_machine.Add( eState.SHIP_CHARGE,		StmUpdateCannonShipCharge,		null, null, StmEnterCannonShipCharge,	StmExitCannonShipCharge );
			state_machine.Add( eState.SHIP_DRAG,		StmUpdateCannonShipDrag,		null, null, StmEnterCannonShipDrag,	StmExitCannonShipDrag );
			state_machine.Add( eState.SHIP_SHOT,		StmUpdateCannonShipShot,		null, null, StmBaseEnter );
			state_machine.Add( eState.SHIP_WALK,		StmUpdateCannonShipIdle,		null, null, StmBaseEnter );
			state_machine.Add( eState.SHIP_DAMAGE,		StmUpdateCannonShipDamage,		null, null, StmBaseEnter );
			state_machine.Add( eState.SHIP_DROP,		StmUpdateCannonShipDrop,		null, null, StmBaseEnter, StmExitCannonShipDrop );
			state_machine.Add( eState.DEAD_BGN,				StmUpdateCannonDeadBgn,			null, null, StmEnterCannonDeadBgn );
			state_machine.Add( eState.DEAD_END,				StmUpdateCannonDeadEnd);
			state_machine.Add( eState.SHIP_KNOCKBACK,	StmUpdateCannonKnockBack,		null, null, StmBaseEnter );

			state_machine.AddTransition( eState.SHIP_INTO,				eState.SHIP_CHARGE	);
			state_machine.AddTransition( eState.SHIP_INTO,				eState.DEAD_BGN		);
			state_machine.AddTransition( eState.SHIP_DROP,				eState.DEAD_BGN		);
			state_machine.AddTransition( eState.DEAD_BGN,				eState.DEAD_END		);
			state_machine.AddTransition( eState.DEAD_END,				eState.SHIP_IDLE	);
		}

		return state_machine;
	}


	/// <summary>初期化関数.</summary>
	public void Init( bool _need_instance )
	{
		if( _need_instance )
		{
			// 出撃ユニット画像を取得
			m_transform_unit_image = transformex.transform.Find( "UnitImage" );
			CannonShip cannonShip = new CannonShip( transformex.transform.Find( "UnitImage" ), BattleManager.battleData.cannonShip, false );
			cannonShip.SetFigure_Battle(BattleManager.battleData.cannonShipParam);
			m_unit_prefab = cannonShip.gameObject;

			if( m_unit_prefab )
			{
				// ステートマシン割り当て
				InitStateMachine();

				// ユニットマネージャーにプレイヤーユニットとして登録する
				unitManager.playerUnits.Add( this );

				// スフィアコライダー コリジョン割り当て
				m_sphere_colliders.AddRange( transformex.transform.GetComponentsInChildren<CircleCollider2D>( true ) );

				// 各ステータス
				m_hpmax = BattleManager.battleData.cannonShipParam.hp_power;
				m_attack_power = 0.0F;
				m_defence_power = 0.0F;

				m_display_frame = GetComponentInChildren<BoxCollider2D>();
			}
			else
			{
				Debug.LogError( "Error: Ship の生成エラー" );
			}
		}

		m_hpcur = m_hpmax;

		m_is_enemy = false;
		m_dead_end = false;

		m_loaded = true;
		m_dst_pos = transformex.localPosition;

		isCoreUnit = true;

		stateMachine.ChangeState( eState.SHIP_IDLE, false );
		SetDirection( eMoveDirection.RIGHT, false );

		// コライダ 、マーカーのチェック用コライダを取る
		m_checked_colliders = ColliderCheck();

		// ユニット影エフェクト生成
		BornEffectShadow();


		eventReceiver.transformex.transform.Find( "Center/Body/Damage_Lv1" ).gameObject.SetActive( false) ;
		eventReceiver.transformex.transform.Find( "Center/Body/Damage_Lv2" ).gameObject.SetActive( false) ;
		eventReceiver.transformex.transform.Find( "Center/Body/Damage_Lv3" ).gameObject.SetActive( false) ;
		m_break_point_level = 1;

		if( _need_instance )
		{
			GameObject tmpObj = GL3UIUtility.LoadPrefab( OKUtility.PATH_HP_BAR_CANNON_PREFAB, transformex.transform.Find( "UnitImage" ) );
			m_hpbar_object = tmpObj.GetComponent<HpBar>();
			m_hpbar_object.Init( this, HpBar.eDispMode.BOSS ,-10);
			tmpObj.SetActive( false );

			// ギミック範囲表示
			m_circle_influence = preloader.Instantiate( OKUtility.PATH_CANNON_CIRCLE );
			Vector3 tmp_pos = m_circle_influence.transform.localPosition;
			m_circle_influence.transform.parent = transformex.transform.Find( "UnitImage" );
			m_circle_influence.transform.localPosition = tmp_pos;
			m_circle_influence.transform.localScale = Vector3.one * ( ( CANNON_CIRCLE_INFLUENCE_RANGE * BattleManager.battleData.cannonShipParam.magic_circle_size - CIRCLE_UNIT_SIZE ) / CANNON_CIRCLE_INFLUENCE_RANGE );
			m_circle_influence_range *= BattleManager.battleData.cannonShipParam.magic_circle_size;
			m_circle_influence.SetActive( false );
			m_influence_active = ( m_circle_influence_range > 0 );
		}

		// とりあえずバトルカメラに追加
		battleCamera.AddTargetUnit( this );
		// 大げさな見た目の状態異常系コントローラ
		m_alteration_controller = new AlterationController(this);

		PreloadEffects();
	}

	public void InitUnitImage()
	{
		m_transform_unit_image = transformex.transform.Find( "UnitImage" );
	}



	/// <summary>初期登場演出の更新.</summary>
	public void UpdateEntryEffect()
	{
		unitAnimation.Play( ANIM_NAME_WALK );
		unitAnimation.speed = ENTRY_WALK_ANIM_SPEED_COEF;

		m_dst_pos.x += ENTRY_EFFECT_MOVE_SPEED * Time.deltaTime;
		SyncPosition();
	}


	/// <summary>初期登場演出が終わったかどうかを返す.</summary>
	public bool IsFinishEntryEffect()
	{
		if( transformex.localPositionX < STANDBY_POSITION_X )
		{
			stateMachine.ChangeState( eState.SHIP_WALK, false );
			return	false;
		}

		transformex.localPositionX = STANDBY_POSITION_X;
		m_dst_pos.x = STANDBY_POSITION_X;
		unitAnimation.Play( ANIM_NAME_IDLE );
		unitAnimation.speed = 1.0F;
		stateMachine.ChangeState( eState.SHIP_IDLE, false );

		return	true;
	}

	public void StartLifeEffect()
	{
		m_hpcur = 1.0F;
		m_hpbar_object.UpdateImmediate();
		m_hpbar_object.Display( HpBar.eDispMode.BOSS );
	}

	public void UpdateLifeEffect()
	{
		m_hpcur += (lifeHpMax * 1.5f) * Time.deltaTime;
		m_hpcur = Mathf.Clamp(lifeHp, 1.0F, lifeHpMax);
	}

	public bool IsFinishLifeEffect()
	{
		return lifeHpMax-0.001f < lifeHp;
	}

	public void SetUnit( BattleUnitButton _button_entry_unit )
	{
		battleManager.pauseShipAiming = false;

		battleUI.AwayStandardUI( true );
		battleUI.AwayUICannonMode( false );
		battleUI.EndDim();

		SetEntryUnitButton( _button_entry_unit );
		DeleteDragIndicator();
		stateMachine.ChangeStateImmediate( eState.SHIP_INTO );

		battleCamera.BackupSize();
		battleCamera.SetCameraPositionMinXAbs( 0.0F );

		battleCamera.StateChangeEeee( BattleCamera.eState.FOCUS_CANNON, this );
	}


	/// <summary>次の wave の大砲待機メソッド.</summary>
	public void StandbyNextWave()
	{
		if( stateMachine.stateCur == eState.SHIP_WALK )
		{
			stateMachine.ChangeState( eState.SHIP_IDLE, false );
			unitAnimation.Play( ANIM_NAME_IDLE );
		}
	}

	public override void StopAnimation( bool fx= true )
	{
		switch( stateMachine.stateCur )
		{
		case eState.SHIP_DRAG:
			break;
		default:
			base.StopAnimation ( fx );
			break;
		}
	}
	public override void ResumeAnimation()
	{
		base.ResumeAnimation ();
	}


	public override bool IsStatePlyStandBy()
	{
		return	false;
	}

	public override bool IsStateLiving()
	{
		switch( stateMachine.stateCur )
		{
		case eState.DEAD_BGN:
		case eState.DEAD_END:
			return false;

		}
		return true;
	}
	/// <summary>更新メソッド.</summary>
	public override void Run()
	{
		if( !m_loaded )
		{
			return;
		}
		adjLine();
		base.Run();
		SyncPosition();
		// UIからの移動要求
		if(moveTimer > 0.0f)
		{
			moveTimer -= Time.deltaTime;
			if(moveTimer <= 0.0f) moveTimer = 0.0f;
			SetPositionForce(new Vector3(Easing.Ease(moveFrom, moveTo, 1.0f-moveTimer/moveTimerMax, moveEasing), transformex.localPosition.y, transformex.localPosition.z));
		}

		// 引っ張ってる秒数
		if( m_pressed )
		{
			m_press_elapsed_time += Time.deltaTime;
		}


	}
	public void adjLine()
	{
		unitImage.localPosition = new Vector3( unitImage.localPosition.x, OKUtility.UNIT_Y_DISTANCE * m_line_index - OKUtility.UNIT_Y_DISTANCE, unitImage.localPosition.z );
	}

	/// <summary>現在の状態に再生すべきアニメーション名を返す.</summary>
	protected override string GetAnimationNameByStateCur()
	{
		string		animation_name = null;

		m_animation_map.TryGetValue( stateMachine.stateCur, out animation_name );

		return	animation_name;
	}
	
	/// <summary>ダメージ処理.</summary>
	public override void Damaged( DamageInfo _damage_info )
	{
		if( _damage_info == null )
		{
			return;
		}

		if( stateMachine.stateCur == eState.DEAD_BGN )
		{
			return;
		}

		if( m_dead_end )
		{
			return;
		}

		if (battleManager.pauseEnemySkill)
		{
			var temp = gameObject.GetComponent<Bounce>();
			if (temp == null)
			{
				temp = gameObject.AddComponent<Bounce>();
				temp.Init(50f, 0.2f);
			}
			else
			{
				temp.Reinit(50f, 0.2f);
			}
		}

		m_damage_info = _damage_info;
	}

	/// <summary>ダメージ後処理.</summary>
	public override void PostDamage()
	{
		DamageInfo _damage_info = m_damage_info;
		m_damage_info = null;

		if( _damage_info == null )
		{
			return;
		}

		if( stateMachine.stateCur == eState.DEAD_BGN )
		{
			return;
		}

		if( m_dead_end )
		{
			return;
		}

		if( IsEnemyEffectType( _damage_info.attack_collision.hit_effect_type, eEnemyHitEffectType.MULTI_GUARD ) )
		{
			int max_x = -99999;
			for( int i=0; i<unitManager.playerUnits.Count; i++ )
			{
				if( unitManager.playerUnits[i].Equals( this) || !unitManager.playerUnits[i].IsStateLiving() || unitManager.playerUnits[i].IsStatePlyStandBy() ) 
				{ 
					continue;
				}
				if( unitManager.playerUnits[i].weaponType != eWeapon.SHIELD )
				{
					continue;
				}

				if( !( unitManager.playerUnits[i] as TelvaTixBase ).isGuarding )
				{
					continue;
				}
					
				float unit_max_x = unitManager.playerUnits[i].checkedColliders[1].bounds.max.x / transformex.lossyScale.x;
				if( unit_max_x > max_x )
				{
					max_x = (int)unit_max_x;
				}
			}

			float cannon_max_x = checkedColliders[ 1 ].bounds.max.x / transformex.lossyScale.x;
			if( cannon_max_x < max_x )
			{
				CreateGuardEffect();
				return;
			}
		}

		CreateBattleEffectDamage( _damage_info );

            m_hpcur -= (int)_damage_info.damage_hp;
            m_hit_cooldown = 7;

            if (BattleTutorialManager.activeTutorialController != null) {
                m_hpcur += (int)_damage_info.damage_hp;
            }

		if( lifeHp <= 0.0F )
		{
			SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_CANNON_DEATH );
			battleCamera.StateChangeEeee( BattleCamera.eState.MOVE_FAIL, this );
			m_dead_end = true;
			stateMachine.ChangeStateImmediate( eState.DEAD_BGN );
		}
		else
		{
			SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_CANNON_DAMAGE );
            if (IsEnemyEffectType( _damage_info.attack_collision.hit_effect_type, eEnemyHitEffectType.CANNON_KNOCKBACK)) {
                if (stateMachine.stateCur == eState.SHIP_WALK || IsCanChangeDamageState()) {
                    stateMachine.ChangeState(eState.SHIP_KNOCKBACK, false);
                }
            }
			else
			{
				if( IsCanChangeDamageState() )
				{
					stateMachine.ChangeState( eState.SHIP_DAMAGE, false );
				}
			}
				
			float per = ((float)(4 - m_break_point_level)) / 4.0f;
			if( per * lifeHpMax >= lifeHp )
			{
				eventReceiver.transformex.transform.Find( "Center/Body/Damage_Lv" + m_break_point_level ).gameObject.SetActive( true) ;
				m_break_point_level++;
			}
		}

		if( m_hpbar_object != null )
		{
			m_hpbar_object.Display( HpBar.eDispMode.BOSS );
		}
	}



	/// <summary>ダメージ演出生成.</summary>
	/// <param name="_damage_info">ダメージ情報.</param>
	protected override void CreateBattleEffectDamage( UnitBase.DamageInfo _damage_info )
	{
		string				prefab_name = OKUtility.PATH_BATTLE_EFFECT_SHIP;
		int					damage_hp = (int)_damage_info.damage_hp;

		if( damage_hp <= 0 )
		{
			return;
		}

		// ダメージ数
		int					pop_damage_amount = Mathf.Max( 1, _damage_info.attack_collision.dmg_disp_count );

		for( int i=0; i < pop_damage_amount; i++ )
		{
			DamageInfo	pop_damage_info = new DamageInfo();
			pop_damage_info.damage_hp_detail.physics = _damage_info.damage_hp_detail.physics / pop_damage_amount;
			pop_damage_info.damage_hp_detail.element = _damage_info.damage_hp_detail.element / pop_damage_amount;
			pop_damage_info.is_weakpoint = _damage_info.is_weakpoint;
			pop_damage_info.damage_hp_detail.coef = _damage_info.damage_hp_detail.coef;
			pop_damage_info.main_attacker = _damage_info.main_attacker;

			GameObject			obj = (GameObject)preloader.LoadPrefab( prefab_name, effectGenerator.transformex.transform );

			Vector3				effect_pos = transformex.transform.InverseTransformVector( _damage_info.hit_position );
			float				effect_z = ( unitImage.position.z / transformex.lossyScale.z ) + OKUtility.BATTLE_EFFECT_Z;

			obj.transform.localPosition = new Vector3( effect_pos.x, effect_pos.y, effect_z );

			SiegeDamage			siege_damage = obj.GetComponent<SiegeDamage>();
			if( siege_damage != null )
			{
				siege_damage.SetDamageValue( (int)damage_hp, lifeHpMax );
			}
		}
		EffectDamageHit( _damage_info );
	}




	/// <summary>出撃ボタンが押せるかどうか.</summary>
	public bool IsStandbyShot()
	{
		return	buttonEntryUnit != null;
	}

	/// <summary>移動先を設定する.</summary>
	public void SetMove( Vector3 _value )
	{
		if( IsStateDying() )
		{
			return;
		}

		if( BattleTutorialManager.activeTutorialController != null )
		{
			if( _value.x < m_dst_pos.x )
			{
				return;
			}
		}

		battleCamera.SetCameraPositionMinXOff( _value.x - m_dst_pos.x );
		m_dst_pos = _value;
	}

	public void SetMove( float displacement, float delay, Easing.EASING_TYPE easing )
	{
		if(moveDirection == eMoveDirection.RIGHT)
		{
			displacement = -displacement;
		}
		if(delay == 0.0f) transformex.localPosition = new Vector3(Mathf.Min(transformex.localPosition.x-displacement, battleManager.fieldWidth), transformex.localPosition.y, transformex.localPosition.z);
		else
		{
			moveFrom = transformex.localPosition.x;
			moveTo = transformex.localPosition.x - displacement;
			moveTimerMax = delay;
			moveTimer = moveTimerMax;
			moveEasing = easing;
		}
	}

	/// <summary>発射できるかどうか.</summary>
	private bool IsCanShot()
	{
		bool	can_shot = false;
		if( stateMachine.stateCur == eState.DEAD_BGN )
		{
			return	can_shot;
		}
		// 発射できたかどうかのチェック
		float			pull_value = m_power;

		if( m_set_button_entry_unit != null &&
			stateMachine.stateCur == eState.SHIP_DRAG &&
			pull_value >= OKUtility.CANNON_POWER_MIN )
		{
			can_shot = true;
		}

		return	can_shot && battleManager.tutorialManager.CanShot();
	}



	/// <summary>ユニットを大砲に入れる.</summary>
	public void CannonWarpath( BattleUnitButton _button_entry_unit )
	{
		battleManager.pauseShipAiming = false;

		battleUI.EndDim();

		SetEntryUnitButton( _button_entry_unit );

		TelvaTixBase telvaTixBase = m_set_button_entry_unit.m_unit;
		animaManager.AddAnima( -telvaTixBase.animaCost );
		DeleteDragIndicator();
		stateMachine.ChangeStateImmediate( eState.SHIP_DROP);
	}



	/// <summary>キャノンユニット出撃メソッド.</summary>
	/// <param name="_unit">The unit.</param>
	public void SallyGroundUnit( TelvaTixBase _unit )
	{
		GameObject		bottom_prefab = transformex.transform.Find( "Bottom" ).gameObject;
		Transform		parent_tmp = bottom_prefab.transform.parent;
		bottom_prefab.transform.parent = transformex.transform.parent;
		Vector3			cannon_center_point = bottom_prefab.transform.localPosition;
		bottom_prefab.transform.parent = parent_tmp;

		_unit.transformex.localPosition = cannon_center_point;
		_unit.SetUnitInitialParam( Vector2.zero, true, false );
		_unit.adjLine();
		_unit.defaultDepth = _unit.unitImage.localPosition.y;

		_unit.depthAdjuster.SetStartDepth( 0);
		_unit.unitImage.localPosition = new Vector3(_unit.unitImage.localPosition.x,(defaultDepth + OKUtility.UNIT_Y_DISTANCE)/2-OKUtility.UNIT_Y_DISTANCE, _unit.unitImage.localPosition.z);

		battleCamera.AddTargetUnit( _unit );
		_unit.PlayVoice( SoundInfo.eBattleVoiceGroup.ATTACK ,1);
	}

	/// <summary>発射.</summary>
	private void CannonShot()
	{
		if( stateMachine.stateCur == eState.DEAD_BGN )
		{
			return;
		}

		// 殴っていいよフラグ

		battleManager.pauseShipAiming = false;

		battleUI.AwayUICannonMode( true );
		
		battleUI.EndDim();

		// 発射角度と強さを計算
		float angle = m_angle;
		float power = m_power;

		Vector2 angle_power = CalcCannonPower( angle, power );

		// ファーポイントの変更
		GameObject m_prefab_FirePoint = transformex.transform.Find( "FirePoint" ).gameObject;
		Transform tmp = m_prefab_FirePoint.transform.parent;
		m_prefab_FirePoint.transform.parent = transformex.transform.parent;
		m_prefab_FirePoint.transform.parent = tmp;

		TelvaTixBase telvaTixBase = m_set_button_entry_unit.m_unit;
		
		if( telvaTixBase )
		{
			animaManager.AddAnima( -telvaTixBase.animaCost );
			telvaTixBase.transformex.position = cannonBarrel.position;
			telvaTixBase.transformex.localPosition = new Vector3( telvaTixBase.transformex.localPosition.x, telvaTixBase.transformex.localPosition.y, 0.0F );
			telvaTixBase.SetUnitInitialParam( angle_power, true, false );
			telvaTixBase.adjLine();
			telvaTixBase.defaultDepth = telvaTixBase.unitImage.localPosition.y;

			telvaTixBase.depthAdjuster.SetStartDepth( telvaTixBase.defaultDepth);

			battleCamera.StateChangeEeee( BattleCamera.eState.AUTO , null );
			battleCamera.AddTargetUnit( telvaTixBase );

			SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_CANNON_LAUNCH );
			telvaTixBase.PlayVoice( SoundInfo.eBattleVoiceGroup.ATTACK ,1);
		}

		battleUI.AwayStandardUI( false );

		m_charge = false;
		m_set_button_entry_unit.SetStateFighting();
		SetEntryUnitButton( null, false );
		stateMachine.ChangeStateImmediate( eState.SHIP_SHOT );
	}

	/// <summary>インジケーター 更新メソッド.</summary>
	private void UpdateDragIndicator()
	{
	}

	/// <summary>インジケーター 削除メソッド.</summary>
	private void DeleteDragIndicator()
	{
		dragInduction.gameObject.SetActive( false );
		ballisticIndicator.HideBallistics();
	}



	/// <summary>誘導線 更新メソッド.</summary>
	private void UpdateBallisticIndicator()
	{
		float angle = m_angle;
		float power = m_power;
		
		ballisticIndicator.transformex.position = cannonBarrel.position;
		Vector2 angle_power = CalcCannonPower( angle, power );
		
		ballisticIndicator.ShowBallistics( angle_power, IsCanShot() );
	}

	/// <summary>入力の角度を算出 戻り値が度数.</summary>
	private float CalcCannonAngle( Vector2 _vec )
	{
		// 角度を算出する
		float angle = OKUtility.CalcAngle( _vec.x, _vec.y ) + 180;
		
		// 0度になったら調整
		if( angle >= OKUtility.CANNON_ANGLE_OVER )
		{
			angle = 0;
		}
		
		// 見た目上の角度なので、バレルの角度を更に制限する
		angle = Mathf.Clamp( angle, OKUtility.CANNON_ANGLE_MIN, OKUtility.CANNON_ANGLE_MAX );

		return	angle;
	}



	/// <summary>発射力を算出.</summary>
	/// <param name="_angle">角度.</param>
	/// <param name="_scalar">引っ張り力.</param>
	private Vector2 CalcCannonPower( float _angle, float _scalar )
	{
		if( _angle == 180.0F )
		{
			_angle = 0.0F;
		}

		float angle_radius = _angle * Mathf.Deg2Rad;
		Vector2 vec = new Vector2( Mathf.Cos( angle_radius ) * _scalar, Mathf.Sin( angle_radius ) * _scalar );

		vec /= OKUtility.CANNON_POWER_COEF * 10.0F;

		return	vec;
	}



	/// <summary>目的地に移動.</summary>
	private void SyncPosition()
	{
		if( ( stateMachine.stateCur == eState.SHIP_DRAG ) ||
			( stateMachine.stateCur == eState.SHIP_KNOCKBACK ) ||
			( stateMachine.stateCur == eState.SHIP_DROP ) ||
			( stateMachine.stateCur == eState.SHIP_INTO ) ||
			( lifeHp <= 0 ) )
		{
			return;
		}

		if( transformex.localPosition.x - CANNON_CIRCLE_INFLUENCE_RANGE < CANNON_STAGE_BOUND_MIN )
		{
			if( m_dst_pos.x < transformex.localPosition.x )
			{
				return;
			}
		}

		UnitBase core_unit = unitManager.GetCoreUnit();
		if( core_unit != null )
		{
			if( !battleManager.isInfiniteStage &&
				!core_unit.isFlying &&
				core_unit.isFloating &&
				transformex.localPosition.x + CANNON_CIRCLE_INFLUENCE_RANGE > battleManager.fieldWidth )
			{
				if( m_dst_pos.x > transformex.localPosition.x )
				{
					return;
				}
			}

			if( ( !core_unit.isFlying || ( core_unit.isFlying && core_unit.isBlock ) ) &&
				( !core_unit.isFloating || ( core_unit.isFloating && core_unit.isBlock ) ) )
			{
				if( checkedColliders[ 1 ].bounds.max.x > core_unit.checkedColliders[ 0 ].bounds.min.x )
				{
					if( m_dst_pos.x > transformex.localPosition.x )
					{
						m_dst_pos = transformex.localPosition;
						return;
					}
				}
			}
		}
		else
		{
			if( !battleManager.isInfiniteStage &&
				transformex.localPosition.x + CANNON_CIRCLE_INFLUENCE_RANGE > battleManager.fieldWidth )
			{
				if( m_dst_pos.x > transformex.localPosition.x )
				{
					return;
				}
			}
		}

		//せっかくだからリプレイ記録
		float	sync_rest = m_dst_pos.x - transformex.localPosition.x;
		if(sync_rest < 0.0f)
		{
			BattleActionManager.SetImplRecCannonStepBack( );
		}
		if( Mathf.Abs( sync_rest ) > 0.001F )
		{
			stateMachine.ChangeState( eState.SHIP_WALK, false );
			transformex.localPositionX += sync_rest * SYNC_POSITION_SPEED_COEF;
		}
		else if( stateMachine.stateCur == eState.SHIP_WALK )
		{
			stateMachine.ChangeState( eState.SHIP_IDLE, false );
			transformex.localPositionX = m_dst_pos.x;
		}

		float depth = unitImage.localPosition.y;
		unitImage.localPosition = new Vector3( unitImage.localPosition.x, OKUtility.UNIT_Y_DISTANCE * ( m_line_index - 1 ), unitImage.localPosition.z );
		ballisticIndicator.transformex.localPosition = new Vector3( ballisticIndicator.transformex.localPosition.x, ballisticIndicator.transformex.localPosition.y + OKUtility.UNIT_Y_DISTANCE * ( m_line_index - 1 ) - depth, ballisticIndicator.transformex.localPosition.z );
	}

	public void SetPositionForce( Vector3 _pos )
	{
		transformex.localPosition = _pos;
		m_dst_pos = _pos;
	}
	#region IEventCannon
	public void EventCannonSpawnUnit()
	{
		TelvaTixBase unit = m_set_button_entry_unit.m_unit;
		
		SallyGroundUnit( unit );
		
		SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_CANNON_DROP);
	}
	
	public void EventCannonStandbySetUnit()
	{
		isCanSetUnit = true;
	}
	#endregion
	/// <summary>配置後の状態かどうかを返す.</summary>
	public bool IsCanSpwanUnit()
	{
		return stateMachine.stateCur == eState.SHIP_IDLE || 
						stateMachine.stateCur == eState.SHIP_CHARGE || 
							stateMachine.stateCur == eState.SHIP_WALK;
	}



	/// <summary>ユニットを配置する大砲のアニメーション正規化時間が 1.0 以上時間（ポーズ中も進む時間）を取得.</summary>
	public float GetSetUnitAnimationNormalizeTime()
	{

		float	time = 0.0F;

		if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).IsName( ANIM_NAME_INTO ) )
		{
			time = unitAnimation.GetCurrentAnimatorStateInfo( 0 ).normalizedTime;
		}
		else if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).IsName( ANIM_NAME_INTO_IDLE ) ||  unitAnimation.GetCurrentAnimatorStateInfo( 0 ).IsName( ANIM_NAME_DRAG ) )
		{
			time = 1;
		}

		return	Mathf.Min( time, 1.0F );  
	}



	/// <summary>被ダメージステートに移行できるかどうか.</summary>
	private bool IsCanChangeDamageState()
	{

		return	( stateMachine.stateCur == eState.SHIP_IDLE ||

				  stateMachine.stateCur == eState.SHIP_DAMAGE );

	}



	/// <summary>狙えるかどうか.</summary>
	private bool IsCanAim()
	{
		return	( ( stateMachine.stateCur == eState.SHIP_CHARGE ) ||
				  ( stateMachine.stateCur == eState.SHIP_DRAG ) );
	}



	/// <summary>充電開始メソッド.</summary>
	private void StmEnterCannonShipCharge()
	{
		StmBaseEnter();
		battleManager.pauseShipAiming = true;
		battleUI.BeginDim( CANNON_PULL_RANGE_TO_MAX, false, 0.0f );
		SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_CANNON_LOAD );
	}



	/// <summary>充電更新メソッド.</summary>
	private void StmUpdateCannonShipCharge()
	{
		bool	is_display_dragging_ui = false;
		
		if( battleManager.state == BattleManager.eState.BATTLE )
		{
			is_display_dragging_ui = ( m_set_button_entry_unit != null ) ? true : false;
		}

		dragInduction.gameObject.SetActive( is_display_dragging_ui );
		if( is_display_dragging_ui )
		{
			dragInduction.UpdatePosition();
		}
	}



	/// <summary>充電終了メソッド.</summary>
	private void StmExitCannonShipCharge()
	{
		if( dragInduction.gameObject.activeSelf )
		{
			if( m_set_button_entry_unit == null )
			{
				dragInduction.gameObject.SetActive( false );
			}
		}
	}



	/// <summary>引っ張る状態 メソッド.</summary>
	private void StmEnterCannonShipDrag()
	{
		m_charge = true;

		// 背景も止める
		bgManager.SetTrans( true, 0.33f );

		StmBaseEnter();
		battleManager.WeakpointReminder();
	}



	/// <summary>引っ張る状態中 メソッド.</summary>
	private void StmUpdateCannonShipDrag()
	{
		float	angle = m_angle;
		float	power = m_power;
		float	limited_power = OKUtility.CANNON_POWER_MAX_LIMITED;

		// 再生位置を比率から算出
		float position_rate = (angle - OKUtility.CANNON_ANGLE_MIN) / (OKUtility.CANNON_ANGLE_MAX - OKUtility.CANNON_ANGLE_MIN);
		
		// 射角に合わせて再生位置をキープ
		unitAnimation.Play( ANIM_NAME_DRAG, 0, position_rate );
		
		cannonFirePoint.parent = cannonBarrel;
		cannonFirePoint.localPosition = Vector3.zero;
		cannonFirePoint.localEulerAngles = Vector3.zero;
		cannonFirePoint.parent = eventReceiver.transform;
		cannonFirePoint.localScale = Vector3.one;
		
		UpdateBallisticIndicator();
		
		float pull_rate = Mathf.Clamp( power, 0.0F, limited_power ) / limited_power;
		float pull_x = -2.0F * pull_rate;
		cannonPull.localPosition = new Vector3( pull_x, cannonPull.localPosition.y, cannonPull.localPosition.z );
		
		// ドラッグ状態のSE キャノン誘導音.  
		m_cannon_drag_se_wait -= Time.deltaTime;
		m_cannon_drag_se_wait = Mathf.Max( m_cannon_drag_se_wait, -1.0F );

		if( UITutorialManager.IsPlaying() )
		{
			dragInduction.UpdatePosition();
		}

	}



	/// <summary>引っ張る状態終了 メソッド.</summary>
	private void StmExitCannonShipDrag()
	{
		battleManager.RemoveWeakpoint();

		// チャージ状態を無効化
		m_charge = false;

		bgManager.SetTrans( false, 0.33f );
		battleManager.RemoveWeakpoint();
	}


	/// <summary>ショット更新メソッド.</summary>
	private void StmUpdateCannonShipShot()
	{
		if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).IsName( GetAnimationNameByStateCur() ) )
		{
			if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1.0F )
			{
				stateMachine.ChangeState( eState.SHIP_IDLE, false );
				m_is_unit_sortie = false;
				unitManager.UpdateArtsJobTypes();
			}
		}
	}



	/// <summary>待機更新メソッド.</summary>
	private void StmUpdateCannonShipIdle()
	{

	}



	/// <summary>ダメージ更新メソッド.</summary>
	private void StmUpdateCannonShipDamage()
	{
		if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).IsName( GetAnimationNameByStateCur() ) )
		{
			if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1.0F )
			{
				stateMachine.ChangeState( eState.SHIP_IDLE, false );
			}
		}
	}



	/// <summary>入場更新メソッド.</summary>
	private void StmUpdateCannonShipInto()
	{
		if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).IsName( GetAnimationNameByStateCur() ) )
		{
			if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1.0F )
			{
					stateMachine.ChangeState( eState.SHIP_CHARGE, false );

			}
		}
	}



	/// <summary>ドロップ更新メソッド.</summary>
	private void StmUpdateCannonShipDrop( )
	{
		if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).IsName( GetAnimationNameByStateCur() ) )
		{
			m_is_unit_sortie = false;
			if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1.0F )
			{
				OnReleaseSettingUnit( );
			}
		}
	}



	/// <summary>ドロップ終了メソッド.</summary>
	private void StmExitCannonShipDrop()
	{
		unitManager.UpdateArtsJobTypes();
		battleUI.isCanUseSkill = true;
	}



	/// <summary>やられステート開始メソッド.</summary>
	private void StmEnterCannonDeadBgn()
	{
		CancelSettingUnit();
		DeleteDragIndicator();
		StmBaseEnter();
	}



	/// <summary>やられステート開始更新メソッド.</summary>
	private void StmUpdateCannonDeadBgn()
	{
		if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).IsName( GetAnimationNameByStateCur() ) )
		{
			if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1.0F )
			{
				stateMachine.ChangeState( eState.DEAD_END, false );
			}
		}

		if( !battleManager.isBattle )
		{
			CancelSettingUnit();
		}

	}

	private void StmUpdateCannonKnockBack()
	{
		if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).IsName( GetAnimationNameByStateCur() ) )
		{
			if( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1.0F )
			{
				m_dst_pos = transformex.localPosition;
				stateMachine.ChangeState( eState.SHIP_IDLE, false );
			}
		}
	}

	/// <summary>やられステート終了更新メソッド.</summary>
	private void StmUpdateCannonDeadEnd()
	{
	}



	/// <summary>ドラッグ中の処理.</summary>
	/// <param name="_delta">The delta.</param>
	private void OnDrag( Vector2 _delta )
	{
		if( stateMachine == null || !IsCanAim() )
		{
			return;
		}

		if( m_set_button_entry_unit == null )
		{
			return;
		}

		if( !m_pressed )
		{
			return;
		}

		if( m_drag_emulate )
		{
			m_drag_cur_pos = new Vector2( Input.mousePosition.x, Input.mousePosition.y );
		}
		else
		{
			m_drag_cur_pos = Input.GetTouch( 0 ).position;
		}
		m_drag_cur_pos = battleCamera.mainCamera.ScreenToViewportPoint( new Vector3( m_drag_cur_pos.x, m_drag_cur_pos.y, battleCamera.mainCamera.transform.position.z ) );
		Vector2			delta = m_drag_cur_pos - ( Vector2.one * 0.5F );
		stateMachine.ChangeState( eState.SHIP_DRAG, false );

		m_drag_value_base += _delta;
		_delta *= OKUtility.AIM_POWER_CONVERT_COEF;
		m_power_value += _delta;
		m_drag_value += _delta;
		m_power = Mathf.Lerp( 0.0F, OKUtility.CANNON_POWER_MAX_LIMITED, Mathf.Min( 1.0F, delta.magnitude / CANNON_PULL_RANGE_TO_MAX ) );
		m_angle = Vector2.Angle( new Vector2( Mathf.Abs( delta.x ), ( delta.x > 0 ) ? delta.y : -delta.y ), Vector2.right );
		if( ( ( delta.x < 0 ) && ( delta.y > 0 ) )
			|| ( ( delta.x > 0 ) && ( delta.y < 0 ) ) )
		{
			m_angle = -m_angle;
		}
		m_angle = Mathf.Clamp( m_angle, OKUtility.CANNON_ANGLE_MIN, OKUtility.CANNON_ANGLE_MAX );


		if( Constants.FEATURES_STOP_BY_AIM_CANNON )
		{
			// 狙ってる間は止める
			battleManager.pauseShipAiming = true;
		}

		// 再生までのオフセット 戦闘用SE.
		if( isCanPlayDragSE )
		{
			m_cannon_drag_se_wait = CANNON_DRAG_SE_WAIT;
			SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_CANNON_AIM );
		}

	}



	/// <summary>押しっぱなしの処理.</summary>
	/// <param name="_is_down">押してるかどうか.</param>
	private void OnPress( bool _is_down )
	{

		// 戦闘準備じゃなければ カメラを加速させる

		if( !m_loaded )
		{
			battleCamera.SpeedUpMode( _is_down, true );
			return;
		}

		if( !IsCanAim() )
		{
			// 初期登場演出
			if( stateMachine.stateCur != eState.SHIP_INTO )
			{
				battleCamera.SpeedUpMode( _is_down, false );
			}
			return;
		}

		if( Input.touchCount > 1 )
		{
			return;
		}

		// 押しっぱなしの場合
		if( _is_down )
		{
			if( !m_pressed )
			{
				try
				{
					m_drag_cur_pos = m_drag_start_pos = Input.GetTouch( 0 ).position;
				}
				catch( Exception )
				{
					// エディタ用。マウスの位置を取得する
					m_drag_cur_pos = m_drag_start_pos = new Vector2( Input.mousePosition.x, Input.mousePosition.y );
					m_drag_emulate = true;
				}
			}
			else
			{
				m_drag_cur_pos = Input.GetTouch( 0 ).position;
			}
			
			m_drag_cur_pos = battleCamera.mainCamera.ScreenToViewportPoint( new Vector3( m_drag_cur_pos.x, m_drag_cur_pos.y, battleCamera.mainCamera.transform.position.z ) );
			Vector2	delta = m_drag_cur_pos - ( Vector2.one * 0.5F );
			delta.x *= Screen.height * 1.0F / ( Screen.width * 1.0F );

			stateMachine.ChangeState( eState.SHIP_DRAG, false );
			battleCamera.StateChangeEeee ( BattleCamera.eState.AIM_CANNON , null );

			if( UITutorialManager.currentTutorialFlag == Tutorial.eFlags.BATTLE_DESC1 )
			{
				dragInduction.CenterCircleActive( false );
			}
			else
			{
				dragInduction.gameObject.SetActive( false );
			}

			m_power_value = Vector2.zero;
			m_power = 0.0F;
			m_drag_value = Vector2.zero;
			m_drag_value_base = Vector2.zero;
			m_pressed = true;
			m_press_elapsed_time = 0.0F;
		}

		// ボタンを話した場合、発射、ドラッグ状態から待機状態への移行を行う
		if( !_is_down )
		{
			if( m_pressed )
			{
				m_drag_end_pos = m_drag_cur_pos;
				m_pressed = false;
				DeleteDragIndicator();

				if( IsCanShot() )
				{
					CannonShot();
				}
				else if( stateMachine != null )
				{
					stateMachine.ChangeState(eState.SHIP_CHARGE, false );
					dragInduction.CenterCircleActive( true );
				}
			}
			cannonPull.localPosition = Vector3.zero;
		}
	}

	public bool IsCannonCharge()
	{
		return	m_charge;
	}

	/// <summary>ユニット出撃.</summary>
	public void OnReleaseSettingUnit()
	{
		if( battleManager.isPaused )
		{
			return;
		}

		if( stateMachine.stateCur == eState.SHIP_INTO )
		{
			// もし配置中の場合配置できるようにしておかないと削除できなくなるので補正する
			battleUI.DisplayUICannonMode( false, false );
			isCanSetUnit = true;
		}

		battleManager.pauseShipAiming = false;

		battleUI.AwayStandardUI( false );
		battleUI.AwayUICannonMode( true );
		battleUI.EndDim();

		// 出撃ユニットボタンの初期化を行う
		SetEntryUnitButton( null, true );

		stateMachine.ChangeState( eState.SHIP_IDLE,true );

		dragInduction.gameObject.SetActive( false );

		if( battleManager.isBattle )
		{
			battleCamera.StateChangeEeee( BattleCamera.eState.AUTO, null );
		}

		m_is_unit_sortie = false;

		DeleteDragIndicator();
	}

	/// <summary>配置とりやめ.</summary>
	public void CancelSettingUnit()
	{
		battleManager.pauseShipAiming = false;
		battleUI.AwayStandardUI( false );
		battleUI.DisplayUICannonMode( false );
		if( battleManager.isBattle )
		{
			battleUI.EndDim();
		}

		// 出撃ユニットボタンの初期化を行う
		SetEntryUnitButton( null, true );
		dragInduction.gameObject.SetActive( false );
		isCanSetUnit = true;
		battleCamera.StateChangeEeee( BattleCamera.eState.AUTO, null );

		m_is_unit_sortie = false;

		DeleteDragIndicator();
	}

	public void SetReverse( bool r )
	{
		if( unitAnimation )
		{
			unitAnimation.SetFloat( "speed", ( r ? -1 : 1 ) );
		}
	}

	public void SetAnimationSpeed( float sp )
	{
		if( unitAnimation )
		{
			unitAnimation.speed = sp;
		}
	}

	public void StopMove()
	{
		m_dst_pos.x = transformex.localPosition.x;
	}



	/// <summary>移動できるかどうかを返す.</summary>
	public bool IsMoveable()
	{
		return	( !IsStateDying() && 
				  stateMachine.stateCur != eState.SHIP_DROP &&
				  stateMachine.stateCur != eState.SHIP_KNOCKBACK &&
				  m_enable_move);
	}

	/// <summary>大砲の範囲内にいるかどうか.</summary>
	/// <param name="unit"> 対象ユニット</param>
	public bool IsInCircleInfluence( UnitBase unit )
	{
		return ( m_influence_active &&
				 Mathf.Abs( unit.transformex.localPosition.x - transformex.localPosition.x ) <= m_circle_influence_range );
	}

	/// <summary>出撃ユニットボタンのセットメソッド.</summary>
	/// <param name="_unit_button">The unit button.</param>
	/// <param name="_is_reset">初期化を行うかどうか.</param>
	private void SetEntryUnitButton( BattleUnitButton _unit_button = null, bool _is_reset = true )
	{
		if( _is_reset )
		{
			// 前置ユニットを初期化する
			if( m_set_button_entry_unit != null )
			{
				m_set_button_entry_unit.Reset();
			}
		}

		m_set_button_entry_unit = _unit_button;
	}

	override public void DisplayUI()
	{
		m_hpbar_object.gameObject.SetActive( true );
		if( m_influence_active )
		{
			m_circle_influence.gameObject.SetActive( true );
		}
	}

	public float GetMoveSpeed()
	{
		return OKUtility.CANNON_MOVE_SPEED / ( ( this.EnemyOnCannon() * 0.33f ) + 1.0f );
	}

	/// <summary> 戦艦の上にいる敵の数 </summary>
	private int EnemyOnCannon()
	{
		int enemies_count = unitManager.enemyUnits.Count;
		int on_cannon_count = 0;

		for( int i = 0; i < enemies_count; i++ )
		{
			var unit = unitManager.enemyUnits[i];
			if( unit.onCannon && !unit.isFlying )
			{
				on_cannon_count++;
			}
		}

		return on_cannon_count;
	}

    /// <summary>状態.</summary>
    public enum eState
    {
        SHIP_IDLE,      // 待機
        SHIP_SHOT,      // 発射
        SHIP_DRAG,      // 引っ張り攻撃
        SHIP_INTO,      // 大砲入り
        SHIP_CHARGE,    // 大砲の中で待機
        SHIP_WALK,      // 移動
        SHIP_DAMAGE,    // ダメージ
        SHIP_KNOCKBACK, // ダメージ ノックバック
        SHIP_DROP,      // ユニット投下
        DEAD_BGN,       // 死亡開始 意味上はこれがある方がベター?
        DEAD_END,       // 死亡終了
    };
}
