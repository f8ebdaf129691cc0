/*
 * Chooses which scripted battle talks to play and when, based on battle and unit conditions. Init
 * wraps each talk's data in a Talk entry and enters STANDBY. Each STANDBY update scans for the
 * first unplayed talk whose trigger is met, marks it played and hands its lines to the
 * BattleTalkController. During TALK, the manager waits out an optional delay, then runs the
 * controller. The talk is cut short if its wave ends, and the controller is hidden while the
 * battle is paused. The battle manager is notified with TALK_OVER when the talk finishes or is cut
 * short.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleTalkManager : BattleBehaviour
{
	/// <summary>
	/// Delays in seconds applied before a wave-start or boss-entry talk begins, counted down in
	/// StmUpdateTalk.
	/// </summary>
	const float START_WAVE_WAIT = 3.0f;
	const float BOSS_BATTLE_START = 2.0f;

	public enum eTrigger
	{
		BATTLE_START = 0,
		BATTLE_WIN,
		BATTLE_LOSE,
		BATTLE_NEXT_WAVE,
		PLAYER_UNIT_ENTRY,
		ENEMY_DOWN,
		ENEMY_DEAD,
		ENEMY_BOSS_ENTRY,
		ENEMY_BOSS_HP,
		TIME_ELAPSE,
	}

	/// <summary>
	/// トーク情報
	/// </summary>
	private class Talk
	{
		public Talk(GameClass.BattleTalkData _talk_data)
		{
			m_is_finished	= false;
			m_talk_data		= _talk_data;
		}
		
		/// <summary>
		/// Once set, the talk is never picked again by GetEnableTalk, whether it played or was
		/// skipped as out of date.
		/// </summary>
		private bool						m_is_finished;	// 今回のバトル中に終わったかどうか
		private GameClass.BattleTalkData	m_talk_data;	// バトルトーク情報

		public GameClass.BattleTalkData talkData{
			get{ return m_talk_data; }
		}
		public bool isFinished{
			get{ return m_is_finished; }
			set{ m_is_finished = value;}
		}
	}

	private enum eState
	{
		IDLE,
		STANDBY,
		TALK
	}

	// バトルトーク
	private BattleTalkController m_btl_talk_controller;
	// バトルトーク情報リスト
	private List<Talk> m_talk_list = new List<Talk>();
	// 初期化済みかどうか
	private bool m_is_initialized;
	// トーク開始待機時間
	private float m_wait_time;
	// 流すチークのウェーブ数
	private int m_set_wave;
	// ステートマシン
	private StateMachine<eState> m_fsm_etry;

	// バトルトークを隠す
	private bool m_hidden;

	// 一時停止フラグ(リザルト、リタイア画面用)
	public bool IsPause { get; set; }



	// ステートマシン
	private StateMachine<eState> stateMachine
	{
		get
		{
			if( m_fsm_etry == null )
			{
				m_fsm_etry = new StateMachine<eState>( eState.IDLE );
				m_fsm_etry.Add( eState.IDLE, StmUpdateIdle );
				m_fsm_etry.Add( eState.STANDBY, StmUpdateStandby );
				m_fsm_etry.Add( eState.TALK, StmUpdateTalk );
			}

			return m_fsm_etry;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(GameClass.BattleTalkData[] _btl_talks)
	{
		// バトルトークを再生するオブジェクトを初期化
		m_btl_talk_controller = GetComponent<BattleTalkController>();
		m_btl_talk_controller.Init();

		// With no talk data, m_is_initialized stays false, so Run never drives the state machine
		// or the controller.
		if( _btl_talks == null ) return;

		// バトルトーク情報を積む
		foreach( GameClass.BattleTalkData data in _btl_talks )
		{
			Talk talk = new Talk( data );
			m_talk_list.Add( talk );
		}
		
		stateMachine.ChangeState( eState.STANDBY );
		m_is_initialized = true;
		IsPause = false;
	}

	/// <summary>
	/// トーク中かどうかを返す
	/// </summary>
	public bool IsTalking()
	{
		return stateMachine.stateCur == eState.TALK;
	}

	/// <summary>
	/// 実行
	/// </summary>
	public void Run()
	{
		if( !m_is_initialized ) return;

		if( UITutorialManager.IsPlaying() ) return;
		stateMachine.ExecUpdate();
	}

	/// <summary>
	/// チークを開始させるかどうか確認
	/// </summary>
	private void CheckTrigger()
	{
		// The talk is marked played before it starts, so a talk ended early is not picked again.
		Talk talk = GetEnableTalk();
		if( talk != null )
		{
			talk.isFinished = true;
			m_btl_talk_controller.StartTalk( talk.talkData.talk_infos );
			stateMachine.ChangeState( eState.TALK );
		}
		else
		{
			// When nothing triggers, the controller is still stepped with an ended sequence, which
			// lets any open balloons close and finish their animations.
			m_btl_talk_controller.EndTalk();
			m_btl_talk_controller.Run();
		}
	}

	/// <summary>
	/// IDを指定してトーク開始
	/// </summary>
	public void StartTalk( int id, bool visual = false, bool sound = false )
	{
		// The id is a position in m_talk_list, which keeps the order of the array given to Init.
		if( id >= 0 && id < m_talk_list.Count )
		{
			Talk talk = m_talk_list[id];
			talk.isFinished = true;
			m_btl_talk_controller.StartTalk( talk.talkData.talk_infos, visual, sound );
			stateMachine.ChangeState( eState.TALK );
		}
	}
	
	/// <summary>
	/// チークをスキップする
	/// </summary>
	public void Skip()
	{
		m_btl_talk_controller.Skip();
	}

	/// <summary>
	/// 流せるチークを返す
	/// </summary>
	private Talk GetEnableTalk()
	{
		foreach( Talk talk in m_talk_list )
		{
			// まだ再生していないトークのみ
			if( talk.isFinished == false )
			{
				// The delay and wave binding are reset for every candidate, so only the talk that
				// is returned keeps its values.
				m_wait_time = 0;
				m_set_wave = 0;
				switch( talk.talkData.trigger_type )
				{
				// 戦闘開始時
				case eTrigger.BATTLE_START:
					if( battleManager.isPlayable && battleManager.currentWave == 1 )
					{
						m_wait_time = START_WAVE_WAIT;
						m_set_wave = battleManager.currentWave;
						return talk;
					}
					else if( battleManager.currentWave > 1 )
					{
						// A wave-start talk not played on wave 1 is retired so it cannot fire
						// later.
						talk.isFinished = true;
					}
					break;

				// 戦闘勝利時
				case eTrigger.BATTLE_WIN:
					if( battleManager.IsSameState( BattleManager.eState.WAVE_CLEAR_DELIGHT_EFFECT ) )
					{
						return talk;
					}
					break;

				// 戦闘敗北時
				case eTrigger.BATTLE_LOSE:
					// Lose talks never trigger from this scan.
					break;

				// 次のウェーブ開始時
				case eTrigger.BATTLE_NEXT_WAVE:
					if( battleManager.IsSameState( BattleManager.eState.WAVE_SETUP )
						&& battleManager.currentWave == (int)talk.talkData.trigger_value )
					{
						m_set_wave = battleManager.currentWave;
						return talk;
					}
					else if( battleManager.currentWave > (int)talk.talkData.trigger_value )
					{
						// Once the battle is past the target wave, the talk is retired without
						// playing.
						talk.isFinished = true;
					}
					break;

				// プレイヤーユニット出撃時
				case eTrigger.PLAYER_UNIT_ENTRY:
					UnitBase p_unit = unitManager.playerUnits.Find(
											pc => pc.unitId == (int)talk.talkData.trigger_value );

					if( p_unit != null
						&& !p_unit.IsStateDying()
						&& !p_unit.IsStatePlyStandBy() )
					{
						return talk;
					}
					break;

				// 敵ユニットがダウン時
				case eTrigger.ENEMY_DOWN:
					UnitBase down_unit = unitManager.enemyUnits.Find(
											enemy => enemy.unitId == (int)talk.talkData.trigger_value );
					if( down_unit != null && down_unit.IsStateDown() )
						return talk;
					break;
				

				// 敵ユニットが死亡時
				case eTrigger.ENEMY_DEAD:
					UnitBase e_unit = unitManager.enemyUnits.Find(
											enemy => enemy.unitId == (int)talk.talkData.trigger_value );
					if( e_unit != null && !e_unit.IsStateLiving() )
						return talk;
					break;

				// 敵ユニットボス登場時
				case eTrigger.ENEMY_BOSS_ENTRY:
					if( battleManager.isBossBattle && battleManager.IsSameState( BattleManager.eState.BATTLE ) )
					{
						m_wait_time = BOSS_BATTLE_START;
						m_set_wave = battleManager.currentWave;
						return talk;
					}
					break;

				// ボスのHPが参照値以下の時
				case eTrigger.ENEMY_BOSS_HP:
					// Only the first wave target is checked; its remaining HP as a percentage of
					// max is compared against trigger_value.
					if( unitManager.waveTargetEnemies.Count > 0 && unitManager.waveTargetEnemies[0] != null )
					{
						float f_hp = unitManager.waveTargetEnemies[0].lifeHp / unitManager.waveTargetEnemies[0].lifeHpMax * 100f;
						if( f_hp <= talk.talkData.trigger_value )
						{
							return talk;
						}
					}
					break;

				// 戦闘開始から指定秒数経過した時
				case eTrigger.TIME_ELAPSE:
					// trigger_value is cast to int before comparing with play time, so any
					// fractional part is dropped.
					if( BattleActionManager.playTime.GetTime() >= (int)talk.talkData.trigger_value )
					{
						return talk;
					}
					break;
				}
			}
		}

		return null;
	}


	/// <summary>
	/// 待機中
	/// </summary>
	private void StmUpdateIdle()
	{
		// do nothing
	}

	/// <summary>
	/// 待機開始
	/// </summary>
	private void StmUpdateStandby()
	{
		CheckTrigger();
	}

	/// <summary>
	/// チークを再生
	/// </summary>
	private void StmUpdateTalk()
	{
		// The lines were already handed to the controller when the talk started; during the delay
		// the controller is not run.
		if( m_wait_time > 0.0f )
		{
			m_wait_time -= Time.deltaTime;
			return;
		}

		// 流そうとしていたチークのWAVEじゃなくなったので終了
		if( m_set_wave != 0 && m_set_wave != battleManager.currentWave ||

			// ウェーブクリアしてしまったので終了
			m_set_wave != 0 && battleManager.IsSameState( BattleManager.eState.WAVE_CLEAR_DELIGHT_EFFECT ) )
		{
			// A talk tied to a wave, meaning m_set_wave is nonzero, is abandoned if the wave
			// changes or reaches its clear effect. Talks with no wave binding only end when the
			// controller finishes.
			battleManager.OnNotify( BattleManager.BATTLE_NOTIFICATION.TALK_OVER );
			stateMachine.ChangeState( eState.STANDBY );
			return;
		}

		// While paused, the controller is not run, so its line timer does not count down until the
		// pause ends.
		if( battleManager.pauseActvSkill || battleManager.pauseShipAiming || IsPause )
		{
			// 隠してない時だけ隠す
			if( !m_hidden )
			{
				m_btl_talk_controller.Show( false );
				m_hidden = true;
			}
			return;
		}
		else
		{
			// 表示
			if( m_hidden )
			{
				m_btl_talk_controller.Show( true );
				m_hidden = false;
			}
		}
		
		// Run advances the talk sequence only after the delay, wave and pause checks above have
		// passed for this frame.
		m_btl_talk_controller.Run();

		// 終了した
		if( m_btl_talk_controller.IsFinishTalk() )
		{
			// Returning to STANDBY lets the next triggered talk be picked on a later update.
			battleManager.OnNotify( BattleManager.BATTLE_NOTIFICATION.TALK_OVER );
			stateMachine.ChangeState( eState.STANDBY );
		}
	}
}
