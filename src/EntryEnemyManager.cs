/*
 * Schedules and creates the enemies of each wave. InitEnemyEntry sorts the battle data's enemy
 * groups into ordinary, rush and boss wrappers for the wave, then creates the bosses and the first
 * ordinary groups. Once per frame, Run ages active rushes, queues a refill for any group whose
 * living count has dropped to its limit, and spawns queued groups when their delay runs out.
 * ReserveRush starts rushes, which raise rush-group limits while active. InitiateBirth and
 * DirectSpawnEnemy spawn groups outside the queue.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntryEnemyManager : BattleBehaviour {
	/// <summary>
	/// Queue entry for one pending spawn: the delay left before the group is created, and whether
	/// it has spawned. Spawn nulls the slot afterwards so AddStackGroup can reuse it.
	/// </summary>
	private class SpawnGroupData {
		public float m_rest_delay_second;
		public BattleEnemyGroup m_enemy_group;
		public bool m_spawned = true;
		public int repop_counter;
		public int max_repop;

		public SpawnGroupData( float _rest_delay_second, BattleEnemyGroup _enemy_group ) {
			m_spawned = false;
			m_rest_delay_second = _rest_delay_second;
			m_enemy_group = _enemy_group;
			max_repop = _enemy_group.maxRepop;
		}
	}

	/// <summary>
	/// Wraps one enemy group for a wave and tracks the units it has spawned. It can be merged with
	/// JOIN groups, whose members, delays and limits are added to its own.
	/// </summary>
	private class BattleEnemyGroup {
		private bool m_is_stacked;
		private GameClass.EnemyGroup m_enemy_group;
		private List<GameClass.EnemyGroup> m_join_enemy_groups;
		private int m_repop_counter;

		public UnitBase birthInitiator;
		private List<GameClass.StageEnemy> m_stage_enemy_datas;
		private List<UnitEnemyBase> m_enemy_units = new List<UnitEnemyBase>( );
		private float m_delay_second = -1.0f;
		private int m_limit_count = -1;

		public bool isStacked {
			get {
				return m_is_stacked;
			}
			set {
				m_is_stacked = value;
			}
		}

		public int repopCounter {
			get {
				return m_repop_counter;
			}
			set {
				m_repop_counter = value;
			}
		}
		public GameClass.EnemyGroup enemyGroup {
			get {
				return m_enemy_group;
			}
		}

		public GameClass.StageEnemy[] stageEnemies {
			get {
				// Built on first read and cached, so join groups must be set before any read. Each
				// read returns a new array copy of the merged list.
				if( m_stage_enemy_datas == null ) {
					m_stage_enemy_datas = new List<GameClass.StageEnemy>( );
					m_stage_enemy_datas.AddRange( m_enemy_group.stage_enemies );
					if( m_join_enemy_groups != null ) {
						for( int i = 0; i < m_join_enemy_groups.Count; i++) {
							m_stage_enemy_datas.AddRange( m_join_enemy_groups[ i ].stage_enemies );
						}
					}
				}
				return m_stage_enemy_datas.ToArray( );
			}
		}

		public float delaySecond {
			get {
				// Sum of the main and join delays, cached only while positive: 3.0 plus joins of
				// 1.5 and 0.5 caches 5.0, whereas a sum of 0 is recomputed on every read.
				if( m_delay_second <= 0.0f ) {
					m_delay_second = m_enemy_group.delay_second;
					if( m_join_enemy_groups != null) {
						for( int i = 0; i < m_join_enemy_groups.Count; i++) {
							m_delay_second += m_join_enemy_groups[ i ].delay_second;
						}
					}
				}
				return m_delay_second;
			}
		}

		public int limitCount {
			get {
				// Same caching as delaySecond over the limit counts, e.g. 2 + 1 + 1 = 4.
				if( m_limit_count <= 0 ) {
					m_limit_count = m_enemy_group.limit_count;
					if( m_join_enemy_groups != null) {
						for( int i = 0; i < m_join_enemy_groups.Count; i++) {
							m_limit_count += m_join_enemy_groups[ i ].limit_count;
						}
					}
				}
				return m_limit_count;
			}
		}

		public int maxRepop {
			get {
				// Only the main group's value; join groups add nothing here.
				return m_enemy_group.max_repop;
			}
		}

		public void SetEnemyGroup( GameClass.EnemyGroup _enemy_group ) {
			m_enemy_group = _enemy_group;
		}

		public void SetJoinEnemyGroup( List<GameClass.EnemyGroup> _enemy_groups ) {
			m_join_enemy_groups = _enemy_groups;
		}
		
		public void AddEnemyUnit( UnitEnemyBase _enemy_unit ) {
			m_enemy_units.Add( _enemy_unit );
		}

		public int GetLivingCount() {
			// Prunes entries that compare equal to null, as destroyed Unity objects do, so the
			// count covers units not yet destroyed.
			m_enemy_units.RemoveAll( MatchNull );
			return m_enemy_units.Count;
		}

		private bool MatchNull( UnitEnemyBase _unit ) {
			return _unit == null ? true : false;
		}
	}

	private const int NOT_JOIN_AREA = -1;
	/// <summary>
	/// A defence_area of 0 marks a group present in every wave, and only such groups receive JOIN
	/// groups.
	/// </summary>
	private const int COMMON_AREA = 0;

	/// <summary>
	/// Assault entry offsets and random margin range. CreateEnemyZakoGroup subtracts the offset and
	/// adds the margin, both scaled by wave width. CreateBoss spaces bosses by the margin maximum.
	/// </summary>
	private readonly float ASSAULT_FIRST_AJUST_ENTRY_POS_X = 500f;
	private readonly float ASSAULT_SPAWN_AJUST_ENTRY_POS_X = -300f;
	private readonly int ASSAULT_ENEMY_SPAWN_MARGE_X_MIN = 0;
	private readonly int ASSAULT_ENEMY_SPAWN_MARGE_X_MAX = 300;
	
	private readonly float PROTECT_FIRST_AJUST_ENTRY_POS_X = 400f;
	private readonly float PROTECT_SPAWN_AJUST_ENTRY_POS_X = -400f;
	private readonly int PROTECT_ENEMY_SPAWN_MARGE_X_MIN = 0;
	private readonly int PROTECT_ENEMY_SPAWN_MARGE_X_MAX = 246;

	private float m_wave_stage_width;
	private int m_branch_count;
	private bool m_is_exist_boss;
	/// <summary>
	/// Battle field width recorded at the last ordinary group creation; GetWaveFieldWidth keeps the
	/// next wave from starting behind it.
	/// </summary>
	private float m_prev_wave_front_pos;

	/// <summary>
	/// Pending spawns; slots become null after spawning and are reused before the list grows.
	/// </summary>
	private List<SpawnGroupData> m_stack_groups = new List<SpawnGroupData>();

	private List<BattleEnemyGroup> m_zako_group_list = new List<BattleEnemyGroup>();
	private List<BattleEnemyGroup> m_boss_group_list = new List<BattleEnemyGroup>();
	private List<BattleEnemyGroup> m_rush_group_list = new List<BattleEnemyGroup>();
	/// <summary>
	/// Active rushes. Their count multiplies rush-group limits, and an empty list ends rush time.
	/// </summary>
	private List<EnemyRushInfo> m_current_rush_info = new List<EnemyRushInfo>();

	public bool isExistBoss {
		get {
			return m_is_exist_boss;
		}
	}

	public void Init() {
		// Highest defence_area among non-JOIN groups, never below START_WAVE_COUNT; GetWaveMax
		// returns it, e.g. areas 0, 2 and 4 give 4 whenever START_WAVE_COUNT is 4 or less.
		int branch_count = OKUtility.START_WAVE_COUNT;
		foreach( GameClass.EnemyGroup temp in BattleManager.battleData.enemyGroups ) {
			if( temp.ai_type == GameClass.EnemyGroup.eAiType.JOIN ) {
				continue;
			}
			if( branch_count <= temp.defence_area ) {
				branch_count = temp.defence_area;
			}
		}

		m_branch_count = branch_count - OKUtility.START_WAVE_COUNT;
	}

	public List<UnitEnemyBase> InitEnemyEntry( int _wave ) {
		// Order matters. The width set here scales spawn offsets, and CreateBoss must run before
		// the first ordinary groups so m_is_exist_boss is current when their depth targets are
		// chosen. Only the boss list is returned.
		m_wave_stage_width = _wave >= GetWaveMax() ? OKUtility.STAGE_LAST_WAVE_WIDTH : OKUtility.STAGE_OTHER_WAVE_WIDTH;
		m_stack_groups.Clear();
		SetEnemyGroupForWave( _wave );
		List<UnitEnemyBase> boss_list = CreateBoss( _wave );

		EntryFirstZakoGroup( _wave );

		return boss_list;
	}

	public void Run() {
		// Nothing advances, not even rush timers or spawn delays, while the battle is not playable
		// or any of these pauses holds.
		if(! battleManager.isPlayable ) {
			return;
		}
		
		if( battleManager.pauseActvSkill ) {
			return;
		}

		if( battleManager.pauseShipAiming ) {
			return;
		}

		if( battleManager.pauseEnemySkill ) {
			return;
		}

		// Rushes expire before triggers are checked. Groups stacked this frame lose this frame's
		// delta in Spawn, so a zero delay spawns at once.
		UpdateRushTime();
		CheckTriggerRestCount();
		CheckTriggerRush();
		Spawn();
	}

	public int GetWaveMax() {
		return m_branch_count + OKUtility.START_WAVE_COUNT;
	}

	public int GetWaveFieldWidth( int _wave ){
		int add = 0;
		float p_x = unitManager.cannonUnit.transform.localPosition.x;
		// Rounds the cannon x up to a whole number of ordinary wave widths, e.g. width 1000 and x
		// 2300 give 3, so the next wave starts at 3000.
		float wave_floor = Mathf.Ceil( p_x / OKUtility.STAGE_OTHER_WAVE_WIDTH );
		float prev_wave_floor = Mathf.Ceil( m_prev_wave_front_pos / OKUtility.STAGE_OTHER_WAVE_WIDTH );

		// OBデータ処理落ち対策。前回の配置カ所より手前だった場合に前回配置カ所を生成カ所とする
		if( m_prev_wave_front_pos > 0 ) {
			// With width 1000, a cannon at 2300 (floor 3) and a previous front at 4200 (floor 5):
			// 3 <= 4, so floor 5 is used and the result is 5000 plus the width.
			if( wave_floor <= ( prev_wave_floor - 1 ) ) {
				wave_floor = prev_wave_floor;
			}
		}

		float next_pos = wave_floor * OKUtility.STAGE_OTHER_WAVE_WIDTH;
		if( _wave == GetWaveMax() ) {
			add = ( int )next_pos + OKUtility.STAGE_LAST_WAVE_WIDTH;
		} else {
			add = ( int )next_pos + OKUtility.STAGE_OTHER_WAVE_WIDTH;
		}
		return add;
	}

	public void ReserveRush( EnemyRushInfo _rush_info ) {
		// Each call adds an entry, so an info reserved twice counts as two rushes. Resetting every
		// rush group's repop counter lets each spawn up to maxRepop times again.
		m_current_rush_info.Add( _rush_info );

		foreach( BattleEnemyGroup temp in m_rush_group_list) {
			temp.repopCounter = 0;
		}
	}

	public void UpdateRushTime() {
		
		int max = m_current_rush_info.Count;
		// Walks backwards so RemoveAt skips no entry. A rush ends when its time runs out or its
		// owning unit is gone or no longer living.
		for( int i = max - 1; i >= 0; i-- ) {
			m_current_rush_info[ i ].enableTime -= Time.deltaTime;
			if( m_current_rush_info[ i ].enableTime <= 0.0f || ! m_current_rush_info[ i ].IsAlive( ) ) {
				m_current_rush_info.RemoveAt( i );
			}
		}
	}

	public List<UnitEnemyBase> DirectSpawnEnemy( GameClass.EnemyGroup _enemy_group, bool _is_first = false ) {
		// The wrapper has no join groups and no birth initiator, so only stage enemies with a
		// non-negative count spawn, at the width set by the last InitEnemyEntry.
		BattleEnemyGroup be = new BattleEnemyGroup( );
		be.SetEnemyGroup( _enemy_group );
		return CreateEnemyZakoGroup( be, _is_first );
	}

	private bool IsRushTime() {
		return m_current_rush_info.Count > 0;
	}
	
	// 現在waveに対応する敵グループだけを監視対象に置く
	private void SetEnemyGroupForWave( int _wave ) {
		// Groups with a positive defence_area other than this wave are skipped; area 0 and
		// negative areas pass in every wave.
		m_zako_group_list.Clear();
		m_rush_group_list.Clear();
		m_boss_group_list.Clear();
		
		// JOIN groups are collected first so the second pass can attach this one shared list to
		// every area-0 ZAKO, PROTECT and RUSH group. JOIN groups themselves land in no list.
		List<GameClass.EnemyGroup> join_list = new List<GameClass.EnemyGroup>();

		foreach( GameClass.EnemyGroup temp in BattleManager.battleData.enemyGroups ) {
			if( temp.defence_area > 0) {
				if( temp.defence_area != _wave ) {
					continue;
				}
			}

			if( temp.ai_type == GameClass.EnemyGroup.eAiType.JOIN ) {
				join_list.Add( temp );
			}
		}

		foreach( GameClass.EnemyGroup temp in BattleManager.battleData.enemyGroups ) {
			if( temp.defence_area > 0) {
				if( temp.defence_area != _wave ) {
					continue;
				}
			}
			
			BattleEnemyGroup group = new BattleEnemyGroup( );
			group.SetEnemyGroup( temp );

			if( temp.ai_type == GameClass.EnemyGroup.eAiType.ZAKO || temp.ai_type == GameClass.EnemyGroup.eAiType.PROTECT ) {
				if( temp.defence_area == COMMON_AREA ) {
					group.SetJoinEnemyGroup( join_list );
				}
				m_zako_group_list.Add( group );
			}

			if( temp.ai_type == GameClass.EnemyGroup.eAiType.RUSH ) {
				if( temp.defence_area == COMMON_AREA ) {
					group.SetJoinEnemyGroup( join_list );
				}
				m_rush_group_list.Add( group );
			}

			if( temp.ai_type == GameClass.EnemyGroup.eAiType.ASSAULT_BOSS || temp.ai_type == GameClass.EnemyGroup.eAiType.PROTECT_BOSS) {
				m_boss_group_list.Add( group );
			}
		}
	}

	private List<UnitEnemyBase> EntryFirstZakoGroup( int _wave ) {
		List<UnitEnemyBase> unit_list = new List<UnitEnemyBase>();

		List<BattleEnemyGroup> first_assault_group = new List<BattleEnemyGroup>();
		List<BattleEnemyGroup> first_protect_group = new List<BattleEnemyGroup>();

		foreach( BattleEnemyGroup temp in m_zako_group_list ) {
			if( temp.enemyGroup.defence_area > 0) {
				if( _wave != temp.enemyGroup.defence_area) {
					continue;
				}
			}
			if( temp.enemyGroup.ai_type == GameClass.EnemyGroup.eAiType.ZAKO ) {
				first_assault_group.Add( temp );
			}
			else if( temp.enemyGroup.ai_type == GameClass.EnemyGroup.eAiType.PROTECT) {
				first_protect_group.Add( temp );
			}
			else {
				continue;
			}
		}

		// PROTECT groups use the first-entry offsets. ZAKO groups use the later-spawn offsets and
		// the screen-edge clamp, even here.
		foreach( BattleEnemyGroup temp in first_protect_group) {
			List<UnitEnemyBase> protect_list = CreateEnemyZakoGroup( temp, true );
			unit_list.AddRange( protect_list );
		}

		foreach( BattleEnemyGroup temp in first_assault_group ) {
			List<UnitEnemyBase> assault_list = CreateEnemyZakoGroup( temp, false );
			unit_list.AddRange( assault_list );
		}

		return unit_list;
	}
	
	// 敵グループのメンバーを1体づつ生成しリストに入れる。ザコ用
	private List<UnitEnemyBase> CreateEnemyZakoGroup( BattleEnemyGroup _group_data, bool _is_first = false,float pos_x = 0.0f, int _anim_id = 0  ) {

		// Returns null for a missing wrapper or group. Otherwise it returns one unit per count of
		// each eligible stage enemy, possibly an empty list.
		if( _group_data == null ) {
			return null;
		}
		if( _group_data.enemyGroup == null ) {
			return null;
		}
		if( _group_data.stageEnemies == null ) {
			return null;
		}

		float field_width = battleManager.fieldWidth;
		// Recorded before the clamp below, so GetWaveFieldWidth sees the battle field width rather
		// than the screen edge.
		m_prev_wave_front_pos = field_width;

		if( _is_first == false ) {
			// Viewport (1,1,1) is the top-right corner one unit in front of the camera. Converted
			// to the unit manager's local space, it moves later spawns out to at least the visible
			// right edge.
			Vector3 screen_right = battleCamera.mainCamera.ViewportToWorldPoint( Vector3.one );
			Vector3 local_right = unitManager.transformex.transform.InverseTransformPoint( screen_right );

			if( field_width <= local_right.x ) {
				field_width = local_right.x;
			}
		}

		List<UnitEnemyBase> unit_list = new List<UnitEnemyBase>();

		foreach( GameClass.StageEnemy sample in _group_data.stageEnemies ) {
			int count = sample.count;
			// Birth groups take only negative-count entries and ordinary groups only the others; a
			// count of 0 or less spawns a single unit.
			if( count < 0 && _group_data.birthInitiator == null ) {
				continue;
			}
			if( count >= 0 && _group_data.birthInitiator != null ) {
				continue;
			}
			if( count <= 0) {
				count = 1;
			}
			
			while( count > 0 ) {
				count--;
				// A failed creation, or a result that is not a UnitEnemyBase, gives null and is
				// skipped; the count still drops.
				UnitEnemyBase enemy = unitManager.CreateEnemyUnit( sample.enemy, false, ( _group_data.birthInitiator != null ? GameClass.EnemyGroup.eAiType.BIRTH : _group_data.enemyGroup.ai_type ) ) as UnitEnemyBase;
				if( enemy ) {
					
					enemy.SetStageEnemy( sample );
					enemy.SetEnemyGroup( _group_data.enemyGroup );
					
					enemy.AddDelay();
					
					float pos_marge = 0.0f;
					float entry_trans_offset = 0.0f;
					if( _group_data.enemyGroup.ai_type == GameClass.EnemyGroup.eAiType.PROTECT ) {
						pos_marge = OKUtility.GetRand( PROTECT_ENEMY_SPAWN_MARGE_X_MIN, PROTECT_ENEMY_SPAWN_MARGE_X_MAX );
						entry_trans_offset = _is_first ? PROTECT_FIRST_AJUST_ENTRY_POS_X : PROTECT_SPAWN_AJUST_ENTRY_POS_X;
					}
					else {
						pos_marge = OKUtility.GetRand( ASSAULT_ENEMY_SPAWN_MARGE_X_MIN, ASSAULT_ENEMY_SPAWN_MARGE_X_MAX );
						entry_trans_offset = _is_first ? ASSAULT_FIRST_AJUST_ENTRY_POS_X : ASSAULT_SPAWN_AJUST_ENTRY_POS_X;
					}

					// Offsets are sized for the last-wave width and shrink in proportion on other
					// waves; on the last wave the ratio is 1.
					pos_marge *= m_wave_stage_width / OKUtility.STAGE_LAST_WAVE_WIDTH;
					entry_trans_offset *= m_wave_stage_width / OKUtility.STAGE_LAST_WAVE_WIDTH;

					float host_geometry = 0.0f;
					// Later spawns add half the x-span from the first checked collider's min to
					// the second's max, in the unit manager's scale; this needs at least two
					// checked colliders.
					if( _is_first == false ) {
						float cl_min = enemy.checkedColliders[ 0 ].bounds.min.x / unitManager.transformex.lossyScale.x;
						float cl_max = enemy.checkedColliders[ 1 ].bounds.max.x / unitManager.transformex.lossyScale.x;
						host_geometry = ( cl_max - cl_min ) / 2.0f;
					}

					float default_depth = enemy.defaultDepth;

					// Birth units ignore field width and margins: they start at pos_x, with height
					// and image depth taken from the initiator.
					if( _group_data.birthInitiator != null ) {
						enemy.transformex.localPositionX = pos_x;
						( enemy as UnitEnemyZako ).SetBirthOffset( _group_data.birthInitiator.transformex.position.y );
						( enemy as UnitEnemyZako ).SetBirthAnim( _anim_id );
						enemy.unitImage.localPosition = new Vector3( 0, enemy.unitImage.localPosition.y, _group_data.birthInitiator.transformex.localPosition.z );
					}
					else {
						// An assault spawn with field_width 2000, margin 150, offset -300, ratio 1
						// and half-span 40 lands at 2000 + 150 + 300 + 40 = 2490.
						enemy.transformex.localPositionX = field_width + pos_marge - entry_trans_offset + host_geometry;
					}

					// Tracked so GetLivingCount can drive refills for this wrapper.
					_group_data.AddEnemyUnit( enemy );
					
					if( isExistBoss ) {
						enemy.depthAdjuster.EnemyStartTargetDepth( default_depth );
					}
					else {	
						// ShipQ、EnemyQのどちらか早い方の最終奥行きや手前の座標へ侵入してくるようズラす。
						if( unitManager.enemyQuarter != null ) {
							enemy.depthAdjuster.EnemyStartTargetDepth( default_depth, unitManager.enemyQuarter, OKUtility.HQ_WIDTH, OKUtility.SIDE_DEPTH_MOVE_START_DISTANCE );
						}
						else {
							enemy.depthAdjuster.EnemyStartTargetDepth( default_depth, unitManager.enemyBase, OKUtility.MQ_WIDTH, OKUtility.SIDE_DEPTH_MOVE_START_DISTANCE );
						}
					}

					enemy.ResetShadow();

					unit_list.Add( enemy );
				}
			}
		}
		return unit_list;
	}

	// どのグループを出現させるか検討する
	private void Spawn() {

		// Each pending entry loses this frame's delta. At zero or below, its group is created as a
		// later spawn, unstacked so triggers can queue it again, and its slot is freed.
		for( int i = 0; i < m_stack_groups.Count; i++ ) {
			if( m_stack_groups[ i ] == null ) {
				continue;
			}
			if( m_stack_groups[ i ].m_spawned ) {
				continue;
			}
			m_stack_groups[ i ].m_rest_delay_second -= Time.deltaTime;
			
			if( m_stack_groups[ i ].m_rest_delay_second > 0.0f ) {
				continue;
			}
			
			CreateEnemyZakoGroup( m_stack_groups[ i ].m_enemy_group );
			m_stack_groups[ i ].m_enemy_group.isStacked = false;
			m_stack_groups[ i ].m_spawned = true;
			m_stack_groups[ i ] = null;
		}
	}

	private void AddStackGroup( BattleEnemyGroup _group, float _add_delay_second = 0.0f ) {
		bool find_space = false;

		// Delays shrink with elapsed play time: each full stride multiplies by (1 - STEP), and Max
		// keeps the factor from dropping below SPAWN_TIME_MODIFIER_MAX. STEP 0.1 after 3 strides
		// gives 0.729, so a 5 second delay becomes about 3.65.
		int present_time = BattleActionManager.playTime.GetTime( ) - BattleManager.BattleStartTime;
		int step_loop = present_time / OKUtility.SPAWN_TIME_MODIFIER_STRIDE;
		float spawn_modifier = 1.0f;
		for( int i = 0; i < step_loop; i++ ) {
			spawn_modifier *= Mathf.Pow( 1.0f - OKUtility.SPAWN_TIME_MODIFIER_STEP, 1 );
		}
		spawn_modifier = Mathf.Max( spawn_modifier, OKUtility.SPAWN_TIME_MODIFIER_MAX );

		float enemy_spawn_delay = _group.delaySecond + _add_delay_second;

		enemy_spawn_delay *= spawn_modifier;
		
		SpawnGroupData next_data = new SpawnGroupData( enemy_spawn_delay, _group );

		// Reuses the first freed slot, else appends.
		for( int i = 0; i < m_stack_groups.Count; i++ ) {
			if( m_stack_groups[ i ] == null ) {
				m_stack_groups[ i ] = next_data;
				find_space = true;
				break;
			}
		}

		if( find_space == false ) {
			m_stack_groups.Add( next_data );
		}

		// Marked so neither trigger queues the group again until Spawn creates it.
		_group.isStacked = true;
	}


	private void CheckTriggerRestCount() {
		foreach( BattleEnemyGroup temp in m_zako_group_list ) {
			if( temp.enemyGroup.defence_area > 0) {
				if( temp.enemyGroup.defence_area != battleManager.currentWave ) {
					continue;
				}
			}
			if( temp.isStacked ) {
				continue;
			}
			var lcount = temp.GetLivingCount();
			var lcount2 = temp.limitCount;
			
			// Refills when living units are at or below the limit: with a limit of 3, three
			// survivors already queue another group, and a limit of 0 waits until none remain.
			if( lcount <= lcount2 ) {
				AddStackGroup( temp );
			}
		}
	}

	private void CheckTriggerRush() {
		foreach( BattleEnemyGroup temp in m_rush_group_list ) {
			if( temp.enemyGroup.defence_area > 0) {
				if( temp.enemyGroup.defence_area != battleManager.currentWave ) {
					continue;
				}
			}
			if( temp.isStacked ) {
				continue;
			}
			var lcount = temp.GetLivingCount( );
			// The limit scales with active rushes: limit 2 with two rushes refills while 4 or
			// fewer remain. With no rush the product is 0, and IsRushTime blocks spawning anyway.
			var lcount2 = temp.limitCount * m_current_rush_info.Count;
			if( lcount <= lcount2  && IsRushTime( ) ) {
				// A maxRepop of 0 means no cap. Otherwise the counter, raised when queued rather
				// than spawned, stops refills until ReserveRush resets it.
				if( temp.maxRepop == 0 || temp.repopCounter < temp.maxRepop ) {
					temp.repopCounter++;
					AddStackGroup( temp, 0.0f );
				}
			}
		}
	}

	public void InitiateBirth( UnitBase _initiator, GameClass.EnemyGroup _enemy_group, float _pos_x, int _anim_id ) {
		// Only groups holding a negative-count entry give birth. The loop stops at the first one,
		// and that single call spawns every negative-count entry, one unit each, at _pos_x.
		for( int i = 0; i < _enemy_group.stage_enemies.Length; i++ ) {
			if( _enemy_group.stage_enemies[ i ].count < 0 ) {
				BattleEnemyGroup data = new BattleEnemyGroup( );
				data.birthInitiator = _initiator;
				data.SetEnemyGroup( _enemy_group );
				CreateEnemyZakoGroup( data, false, _pos_x, _anim_id  );
				break;
			}
		}
	}

	// OKBoss
	private List<UnitEnemyBase> CreateBoss( int _wave ) {
		List<BattleEnemyGroup> temp_boss_group = null;
		
		// Falls back to area-0 boss groups when none target this wave; a miss leaves the list
		// empty.
		temp_boss_group = m_boss_group_list.FindAll( group => ( group.enemyGroup.defence_area == _wave ) );
	
		// Before the last wave, the area-0 fallback accepts only groups whose first stage enemy's
		// component_id lies in [40001, 50001) or equals 99999. On the last wave any area-0 group
		// qualifies. Find takes only the first match.
		if( temp_boss_group == null || temp_boss_group.Count <= 0) {
			if( _wave < GetWaveMax( ) ) {
				BattleEnemyGroup boss_group = m_boss_group_list.Find( group => ( group.enemyGroup.defence_area == 0 
				                                                            	&& ( group.enemyGroup.stage_enemies[ 0 ].enemy.component_id >= 40001 
				                                              		                 && group.enemyGroup.stage_enemies[ 0 ].enemy.component_id < 50001
				                                              		                 || group.enemyGroup.stage_enemies[ 0 ].enemy.component_id == 99999 ) ) );
				temp_boss_group = new List<BattleEnemyGroup>( );
				if( boss_group != null ) {
					temp_boss_group.Add( boss_group );
				}
			}
			else {
				BattleEnemyGroup boss_group = m_boss_group_list.Find( group => ( group.enemyGroup.defence_area == 0 ) );
				temp_boss_group = new List<BattleEnemyGroup>();
				if( boss_group != null ) {
					temp_boss_group.Add( boss_group );
				}
			}
		}
		
		bool is_boss = false;
		List<UnitEnemyBase> boss_unit_list = new List<UnitEnemyBase>();
		int boss_count = 0;
		
		// Negative-count entries are skipped, and a count of 0 creates one unit.
		for( int i = 0; i < temp_boss_group.Count; i++ ) {
			for( int j = 0; j < temp_boss_group[ i ].enemyGroup.stage_enemies.Length; j++ ) {
				int count = temp_boss_group[ i ].enemyGroup.stage_enemies[ j ].count;
				if( count < 0 ) {
					continue;
				}
				if( count == 0 ) {
					count = 1;
				}
				
				for( int k = 0; k < count; k++ ) {
					// A component_id below 40001 or equal to 99999 creates a boss. m_is_exist_boss
					// keeps the flag of the last unit attempted, or false when none is.
					is_boss = temp_boss_group[ i ].enemyGroup.stage_enemies[ j ].enemy.component_id < 40001 || temp_boss_group[ i ].enemyGroup.stage_enemies[ j ].enemy.component_id == 99999 ? true : false;
					UnitEnemyBase enemy = unitManager.CreateEnemyUnit( temp_boss_group[ i ].enemyGroup.stage_enemies[ j ].enemy, is_boss, temp_boss_group[ i ].enemyGroup.ai_type == GameClass.EnemyGroup.eAiType.PROTECT_BOSS ? GameClass.EnemyGroup.eAiType.PROTECT : GameClass.EnemyGroup.eAiType.ZAKO ) as UnitEnemyBase;

					if( enemy ) {
						enemy.SetStageEnemy( temp_boss_group[ i ].enemyGroup.stage_enemies[ j ] );
						enemy.SetEnemyGroup( temp_boss_group[ i ].enemyGroup );

						// Drop info is indexed by wave minus START_WAVE_COUNT and given the group
						// index; waves past the end of the drop array get none.
						if( BattleManager.battleData.dropInfo.drop_item_infos.Length > _wave - OKUtility.START_WAVE_COUNT ) {
							enemy.SetDropItem( BattleManager.battleData.dropInfo.drop_item_infos[ _wave - OKUtility.START_WAVE_COUNT ], i );
						}

						if( temp_boss_group[ i ].enemyGroup.ai_type == GameClass.EnemyGroup.eAiType.PROTECT_BOSS ) {
							// boss_count runs across all boss groups, so each further boss starts
							// one margin maximum further out: the third assault boss adds 2 × 300
							// = 600.
							enemy.transformex.localPositionX = battleManager.fieldWidth + enemy.StartOffsetX( ) 
								+ ( boss_count++ ) * PROTECT_ENEMY_SPAWN_MARGE_X_MAX;
						}
						else {
							enemy.transformex.localPositionX = battleManager.fieldWidth + enemy.StartOffsetX( ) 
								+ ( boss_count++ ) * ASSAULT_ENEMY_SPAWN_MARGE_X_MAX;
						}
						enemy.ResetShadow();
						
						boss_unit_list.Add( enemy );
					}
				}
			}
		}

		m_is_exist_boss = is_boss;
		return boss_unit_list;
	}
}
