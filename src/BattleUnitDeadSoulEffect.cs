/*
 * Plays the soul effect that rises from a dead unit and flies to that unit's entry button. Init
 * must run first: it attaches the object at the unit's position, looks up BattleUI and the
 * matching button, and queues the WAIT state. Update drives the state machine. In WAIT the object
 * bobs vertically for MOVE_WAIT_TIME seconds. Entering MOVE reparents it under BattleUI, carries
 * its screen position over from the main camera to the UI camera, and adds a MoveArch that arcs it
 * to the button. MoveArch then calls OnFinishMove, which runs the caller's callback and spawns an
 * end effect.
 */
using UnityEngine;

public class BattleUnitDeadSoulEffect : GMonoBehaviour {
	
	/// <summary>
	/// Compared against m_elapsed_time, which accumulates Time.deltaTime, so the bob lasts about
	/// 0.4 seconds of scaled game time.
	/// </summary>
	private const float			MOVE_WAIT_TIME		= 0.4f;	// 待ち時間
	/// <summary>
	/// Handed to MoveArch.SetNeedParams for the flight to the button.
	/// </summary>
	private const float			MOVE_COLLECT_TIME	= 0.4f;	// 集中までの時間
	
	private enum eState {
		IDLE,
		WAIT,
		MOVE,
	}
	
	private Vector3 m_start_pos;			// 最初
	private Vector3 m_target_pos;			// 目標
	
	private float m_elapsed_time;			// 経過時間
	
	private float m_wait_effect_speed;		// 演出スピード
	private float m_effect_value;			// 演出値
	
	private UnitBase			m_unit;				//!< 死んだユニット
	
	private BattleUnitButton	m_unit_button;		//!< 配置ボタン
	
	/// <summary>
    /// バトル用のメインクラス
    /// </summary>
	private BattleUI m_battle_ui;
	private BattleUI battleUI
	{
		get {
			return m_battle_ui;
		}
	}
	
	private EventDelegate	m_finish_callback;
	
	/// <summary>
    /// ステートマシーン
    /// </summary>
	private StateMachine<eState> m_fsm_etry = null;
	/// <summary>
	/// Built on first use and starts in IDLE; WAIT and MOVE register enter methods that take their
	/// start positions when those states are entered.
	/// </summary>
	private StateMachine<eState> stateMachine
	{
		get {
			if( m_fsm_etry == null )
			{
				m_fsm_etry = new StateMachine<eState>( eState.IDLE );
				
				m_fsm_etry.Add( eState.IDLE, StmUpdateIDLE );
				m_fsm_etry.Add( eState.WAIT, StmUpdateWait, null, null, StmEnterWait );
				m_fsm_etry.Add( eState.MOVE, StmUpdateMove, null, null, StmEnterMove );
			}
			return m_fsm_etry;
		}
	}
	
	public void Init( UnitBase _unit, Transform _parent, Camera _ui_camera, EventDelegate _delegate = null )
	{
		m_finish_callback = _delegate;
		
		// ChangeState only queues WAIT: its Enter, which takes m_start_pos, runs on the first
		// Update, after the object is moved here, so the wait bob starts at the unit.
		stateMachine.ChangeState( eState.WAIT );
		m_unit = _unit;
		m_elapsed_time = 0;
		m_wait_effect_speed = 10;
		
		transformex.transform.parent = _parent;
		// X and z come from the unit's transform and height from the centre of its collider at
		// index 3, so checkedColliders needs at least four entries.
		transformex.position = new Vector3( _unit.transformex.position.x,
											_unit.checkedColliders[3].bounds.center.y,
											_unit.transformex.position.z );
		
		transformex.localScale = Vector3.one;
		
		// m_battle_ui is assigned only here, so battleUI stays null until Init runs; the button
		// lookup that follows matches on uId and yields null when no entry button has the dead
		// unit's uId.
		m_battle_ui = GameObject.FindGameObjectWithTag("BattleUI").GetComponent<BattleUI>();

        //	選択してるユニットボタンを検索して代入
        m_unit_button = battleUI.entryUnitButtonList.Find( (BattleUnitButton button)=>{return button.m_unit.uId == m_unit.uId;} );
	}

	private void Update()
	{
		stateMachine.ExecUpdate();
	}
	
	#region 移動終了
	
	private void OnFinishMove()
	{
		if(m_finish_callback != null)
		{
			m_finish_callback.Execute();
		}
		//エフェクト
		
		var path_file = OKUtility.GetPathAndFile( "Eff/Eff_Btl/Eff_Btl_Dead_Unit_Soul_End" );
		// Without a path no end effect is spawned, but the finish callback has already run.
		if( path_file == null ) return;
		
		// エフェクトリソースが無ければ読み込む
		if(ResourceManager.IsOpenAB(path_file.path) == false)
		{
			ResourceManager.OpenAB( path_file.path );
		}
		
		// The end effect is placed under this object's parent at its current position, which by
		// now is under BattleUI at the button.
		var finish_effect = ResourceManager.LoadToAB<GameObject>( path_file.path, path_file.file, true );
		finish_effect.transform.parent = transformex.transform.parent;
		finish_effect.transform.position = transformex.position;
		finish_effect.transform.localScale = Vector3.one;
	}
	
	#endregion
	
	#region ステートマシーン用メソッド
	
	/// <summary>
	/// IDLE does nothing; the object stays here until Init queues WAIT.
	/// </summary>
	private void StmUpdateIDLE()
	{
	}
	
	private void StmEnterWait()
	{
		// Base height of the bob, taken after Init has placed the object at the unit.
		m_start_pos = transformex.localPosition;
	}
	
	private void StmUpdateWait()
	{
		// 待ち時間を計算
		if( m_elapsed_time >= MOVE_WAIT_TIME )
		{
			stateMachine.ChangeState( eState.MOVE );
			m_elapsed_time = 0;
		}
		else
		{
			// 待ち時間には上下に動かす
			m_target_pos.x = transformex.localPosition.x;
			// Only y changes. The angle grows by 10 degrees per frame, so after 9 frames sin(90°)
			// lifts the object 10 units above the start, and a full up-down cycle takes 36 frames.
			m_target_pos.y = m_start_pos.y + ( Mathf.Sin( (m_effect_value) * Mathf.Deg2Rad ) * 10 );
			m_target_pos.z = transformex.localPosition.z;
			transformex.localPosition = m_target_pos;
			
			m_effect_value += m_wait_effect_speed;
			
			// The angle advances per frame but the wait ends by seconds, so the bob's extent
			// depends on frame rate: at 60 fps about 24 frames run, reaching roughly 240 degrees.
			m_elapsed_time += Time.deltaTime;
		}
	}
	
	private void StmEnterMove()
	{
		Camera cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		// The world position is projected to the screen with the main camera and back with the UI
		// camera, so the soul stays on the same screen spot after moving under BattleUI; z comes
		// from the button so the soul lies in the button's plane.
		Vector3 screenPos = cam.WorldToScreenPoint( transformex.position );
		Vector3 worldPos = battleUI.uiCamera.ScreenToWorldPoint( screenPos );
		
		transformex.transform.parent = battleUI.transform;
		transformex.position = new Vector3( worldPos.x, worldPos.y, m_unit_button.transformex.position.z );
		transformex.localScale = Vector3.one;
		// Children are zeroed so that no local offsets shift the visual away from the converted
		// position.
		foreach( Transform child in transform )
		{
			child.localPosition = Vector3.zero;
		}
		
		m_start_pos = new Vector3( transformex.position.x, transformex.position.y, m_unit_button.transformex.position.z );
		m_target_pos = new Vector3( m_unit_button.transformex.position.x, m_unit_button.transformex.position.y, m_unit_button.transformex.position.z );

        #region UI(外側のUIカメラ)に移る際にサイズ変更
		// Each particle system's start size is halved when the effect moves under the UI camera.
		var particles = this.GetComponentsInChildren<ParticleSystem>();
		for(int i = 0;i < particles.Length;++i)
			particles[i].startSize = particles[i].startSize / 2;
		#endregion
		
		MoveArch move = gameObject.AddComponent<MoveArch>();
		move.isOnFinishDestroy = true; 	// アニメーションを勝手に消す
		move.SetNeedParams( MOVE_COLLECT_TIME, 0.0f, 0.5f );
		move.SetPosition( m_start_pos, m_target_pos );
		move.SetArchSize( 0.0f, 150.0f);
		
		// MoveArch calls OnFinishMove when the arc completes.
		move.SetOnFinishCallback( OnFinishMove );
	}
	/// <summary>
	/// Nothing runs per frame in MOVE; the MoveArch component does all of the motion.
	/// </summary>
	private void StmUpdateMove()
	{
	}
	#endregion
}
