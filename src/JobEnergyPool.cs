/*
 * Keeps the battle's pool of job energy orbs: it makes new orbs on a timer, tracks which orbs the
 * player's arts can spend, and sends orbs to the anima tank on request. Orbs are kept in display
 * order in m_energy_list and grouped by job type in an EnergyTable used for fast counts. Init must
 * run first. After that Run is called each frame: it syncs the orb visuals, then, only while the
 * battle is running, advances either the generation timer (NORMAL) or just the cleanup
 * (CHANGE_TO_ANIMA). OnChangeToAnima switches to CHANGE_TO_ANIMA and OnArrivalChangeEffect
 * switches back. Destroyed orbs are left in both collections until UpdateEnergySort removes them
 * and re-slides the survivors.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class JobEnergyPool : BattleBehaviour
{
	private readonly string PATH_JOB_ENERGY_PREFAB = "Prefabs/Battle/JobEnergy";
	private readonly string PATH_JOB_ENERGY_PREFAB_KIZUNA = "Prefabs/Battle/JobEnergy_Kizuna";
	private readonly string PATH_JOB_ENERGY_PREFAB_CHANGE = "Prefabs/Battle/JobEnergy_Change";

	/// <summary>
	/// Orbs in grid order: the index is the slot an orb moves to. Entries that Unity reports as
	/// null after their object is destroyed stay here until UpdateEnergySort drops them.
	/// </summary>
	private List<JobEnergy> m_energy_list = new List<JobEnergy>();

	/// <summary>使用中アートボタン更新リスト</summary>
	private List<JobEnergy> m_energy_update_buff = new List<JobEnergy>();

	/// <summary>現在残っていて使えるアートの種類</summary>
	private List<WeaponParams.eJobType> m_active_weapons = new List<WeaponParams.eJobType>();

	/// <summary>
	/// Per-type index of the same orbs. AddEnergy, ConvertEnergy and UpdateEnergySort keep it in
	/// step with m_energy_list, and UseEnergy and IsHasEnergy count from it.
	/// </summary>
	private EnergyTable m_energy_table = new EnergyTable();

	private enum eState
	{
		NORMAL,
		CHANGE_TO_ANIMA,
	}
	/// <summary>
	/// NORMAL runs generation and cleanup. CHANGE_TO_ANIMA runs only cleanup and blocks further
	/// tank requests until OnArrivalChangeEffect resets it.
	/// </summary>
	private eState m_state;
	/// <summary>
	/// Seconds left before the reserved orb joins the pool. It counts down from
	/// OKUtility.ADD_ENERGY_INTERVAL and also drives the generator fill gauge.
	/// </summary>
	private float m_rest_add_time;
	private bool  m_is_need_sort = false;

	/// <summary>
	/// Anima shown on the tank label. OnChangeToAnima resets it to 0 and each arrival adds one
	/// conversion value, so the label shows one conversion's gain.
	/// </summary>
	private int m_total_get_anima_by_change;

	// UIデヨコードヨ
	private bool m_is_full_count = false;
	[SerializeField]
	private GameObject  m_anima_tank_obj;
	[SerializeField]
	private UILabel m_total_change_anima_label;
	private Animator m_tank_animator;    // タンクのえあの入ったやつアニメーター
	private UISprite m_generator_sprite; // 生成中
	private UISprite m_cannon_icon;      // 固定砲アイコン
	private Transform m_trs_generator;
	private Transform m_trs_grid;
	private GameObject m_obj_energy_full_count_effect;
	private Transform m_trs_anima_tank;

	// タップトリガー
	[SerializeField]
	private GameObject m_obj_tap_charge; // タップで封数を使うので常に見えます
	[SerializeField]
	private Collider m_col_button; // タンクのボタン

	// 生成を予約してるエイナ
	private JobEnergy m_reserved_energy;
	/// <summary>
	/// m_reserved_energy is an orb already made at the generator while the timer runs.
	/// m_next_energy_type is the type rolled for the reservation after it.
	/// </summary>
	private WeaponParams.eJobType m_next_energy_type;

	// "満タン"ラベル
	private GameObject m_obj_full_label;

	public bool isPause { get; set; }
	public int energyCount { get { return m_energy_list.Count; } }

	/// <summary>
	/// Finds child objects by fixed hierarchy paths, so those paths and the serialized tank object
	/// must exist. It also starts the timer at a full interval and rolls the first orb type.
	/// </summary>
	public void Init()
	{
		m_trs_grid 					= transformex.transform.FindChild( "Transform/Grid" );
		m_generator_sprite 			= transformex.transform.FindChild( "Transform/Generator" ).GetComponent<UISprite>();
		m_tank_animator 			= transformex.transform.Find ("Transform/Anima").GetComponent<Animator>();
		m_obj_energy_full_count_effect 
									= transformex.transform.FindChild( "Transform/Background/FullCountEffect" ).gameObject;
		m_cannon_icon               = transformex.transform.Find( "Transform/Anima/Background/Button/Sprite" ).GetComponent<UISprite>();

		// エナジー生成関連の初期化
		m_rest_add_time 			= OKUtility.ADD_ENERGY_INTERVAL;
		// The type is rolled here so that the first UpdateGenerateCoolTime can reserve an orb
		// right away.
		m_next_energy_type 			= LotGenerateEnergyType();

		m_obj_full_label 			= transformex.transform.FindChild("Transform/PoolFull").gameObject;

		m_trs_anima_tank = m_anima_tank_obj.transform;
		m_trs_generator = m_generator_sprite.transform;

		isPause = false;

		// 固定砲のアイコンにする
		SetCannonIcon( BattleManager.battleData.cannonShipParam.view_level_air_tank );
	}

	/// <summary>
	/// エーテルタンクのアイコン差し替え
	/// </summary>
	/// <param name="tank_item_id">Tank item_id.</param>
	private void SetCannonIcon( int tank_item_id )
	{
		// Finds the view record for the ship's tank item. Without a match, sprite id 1 is used.
		var _temp = StaticTextLoader.CannonShipView.records.Find (
			a => a.item_id == tank_item_id );
		int _sprite_id = 1;
		if (_temp != null) 
		{
			_sprite_id = _temp.battle_sprite_name;
		}

		// The id is padded to two digits, so id 3 gives "Icon_EtherTank_Lv03".
		string _icon_name = "Icon_EtherTank_Lv" + _sprite_id.ToString ("00") ;
		m_cannon_icon.spriteName = _icon_name;
		m_cannon_icon.MakePixelPerfect ();

		// The button's normal sprite is set as well, so that a state change on the button does not
		// swap back the old icon.
		UIButton _icon_button = m_cannon_icon.GetComponent<UIButton> ();
		if (_icon_button) 
		{
			_icon_button.normalSprite = _icon_name;
		}
	}

	/// <summary>
	/// エナジー生成タンクをロックする
	/// </summary>
	/// <param name="is_lock">If set to <c>true</c> is lock.</param>
	public void LockTankButton( bool is_lock )
	{
		// Locking hides the tap-charge prompt and turns off the tank collider so it cannot be
		// tapped. Either reference may be unassigned, and that case is skipped.
		if (m_obj_tap_charge) 
		{
			m_obj_tap_charge.SetActive( !is_lock );
		}

		if (m_col_button) 
		{
			m_col_button.enabled = !is_lock;
		}
	}

	/// <summary>
	/// エナジーのスキルアイコンの移動をロックする
	/// </summary>
	/// <param name="is_lock">If set to <c>true</c> is lock.</param>
	public void LockSkillIconMove(bool is_lock)
	{
		foreach (JobEnergy energy in m_energy_list) {
			energy.LockSkillIconMove(is_lock);
		}
	}

	/// <summary>
	/// 現在のゲーム状態でアートが使わないものはキャンセルする
	/// (アーツ所持者がいなくなって、値が更新された場合)
	/// </summary>
	public void UpdateArtsJobTypes()
	{
		// Rebuilds the distinct job types held by every player unit in the list, whatever its
		// state. ResetArtsEnergy then marks each orb as arts-usable only if its type is in this
		// set.
		m_active_weapons.Clear();

		foreach ( UnitBase _unit in unitManager.playerUnits )
		{
			foreach ( WeaponParams.eJobType _job_type in _unit.jobTypes )
			{
				if ( !m_active_weapons.Contains( _job_type ) )
				{
					m_active_weapons.Add( _job_type );
				}
			}
		}

		UpdateArtsUsableEnergy();
	}

	public void Run()
	{
		UpdateFullCountEffect();

		// The first orb whose GetTA is not NaN sets the value for all orbs after it. A NaN value
		// resets to 0 and the next orb is tried. Example: orb0 returns NaN and orb1 returns 0.4,
		// so orbs 2 and later get 0.4 while orbs 0 and 1 keep their own. This runs even while the
		// battle is paused.
		int _color_count = 0;
		float _color_ta = 0;

		foreach(JobEnergy _energy in m_energy_list)
		{
			if( _color_count == 0 )
			{
				_color_ta = _energy.GetTA();

				if( !float.IsNaN( _color_ta ) )
				{
					++_color_count;
				}
				else
				{
					_color_ta = 0;
				}
			}
			else
			{
				_energy.SetTA( _color_ta );
			}

			_energy.ChangeWhiteMark();
		}
		
		// バトルが止まっていたら看板エナジーは回さない。
		if( !IsEnableRun() )
		{
			return;
		}
		
		// Generation happens only in NORMAL. During a tank conversion, destroyed orbs are still
		// swept out.
		switch( m_state )
		{
		case eState.NORMAL:
			{
				UpdateStateNormal();
			}
			break;
			
		case eState.CHANGE_TO_ANIMA:
			{
				UpdateStateChangeToAnima();
			}
			break;
		}
	}

	/// <summary>
	/// アーツに使うエナジーを消費する
	/// 消費になるエナジーは自動で選択される
	/// </summary>
	/// <returns><c>true</c>, if energy was used, <c>false</c> otherwise.</returns>
	/// <param name="_job_types">Job types.</param>
	/// <param name="_count">Count.</param>
	public bool UseEnergy( List<WeaponParams.eJobType> _job_types, int _count )
	{
		// Checks the table count, which can include orbs already reserved for destruction or
		// disabled, so the usable matches are counted again below.
		if ( !IsHasEnergy( _job_types, _count ) )
		{
			return false;
		}

		// Gathers the enabled orbs of any requested type in grid order, so the orbs nearest the
		// front are spent first.
		List<JobEnergy> _use_energy_list
			= m_energy_list.FindAll( (JobEnergy e) => {
					foreach( var _job_type in _job_types )
					{
						if( e.jobType == _job_type && e.IsEnable() )
						{
							return true;
						}								      
					}
					
					return false;
				} );

		if ( _use_energy_list.Count < _count )
		{
			return false;
		}

		// Both counters move together, so this reserves the first _count matches. The orbs are
		// only marked here. They leave the list after they are destroyed and UpdateEnergySort
		// runs.
		for ( int l = 0, j = 0; j < _use_energy_list.Count && l < _count; j++, l++ )
		{
			_use_energy_list[j].ReserveDestroy();
		}

		return true;
	}

	/// <summary>
	/// エナジーを保持してるかどうか
	/// </summary>
	/// <returns><c>true</c>, if has energy was ised, <c>false</c> otherwise.</returns>
	/// <param name="_job_types">Job types.</param>
	/// <param name="_count">Count.</param>
	public bool IsHasEnergy( List<WeaponParams.eJobType> _job_types, int _count )
	{
		// Sums the table lists for each type in the list. A type listed twice is counted twice.
		return m_energy_table.GetCount( _job_types ) >= _count;
	}

	/// <summary>
	/// アーツ系で使用可能なエナジーを更新する
	/// </summary>
	public void UpdateArtsUsableEnergy()
	{
		if ( !IsEnableRun() )
		{
			return;
		}

		// Every orb's usable flag is cleared first. Each eligible unit then marks enough orbs for
		// its own special motion.
		ResetArtsEnergy();
		
		foreach( UnitBase _unit in unitManager.playerUnits )
		{
			if( _unit.isCoreUnit 
				|| _unit.IsStatePlyStandBy()
				|| !_unit.IsStateLiving() )
			{
				continue;
			}
			
			// The unit is read as TelvaTixBase to reach its player data. Units without player data
			// or special motion info mark nothing.
			TelvaTixBase _player_unit = _unit as TelvaTixBase;
			
			if( _player_unit.m_player_data != null
				&& _player_unit.m_player_data.special_motion_info != null )
			{
				UpdateArtsEnergy( _player_unit.jobTypes, _player_unit.m_player_data.special_motion_info.need_energy);
			}
		}
	}

	/// <summary>
	/// アーツの使用可能更新値限定の初期化
	/// </summary>
	private void ResetArtsEnergy()
	{
		// Clears usability and sets the arts-use flag from m_active_weapons, which
		// UpdateArtsJobTypes fills.
		foreach ( JobEnergy _energy in m_energy_list )
		{
			_energy.SetUseful( false );
			_energy.SetAtrsUse( m_active_weapons.Contains( _energy.jobType ) );
		}
	}

	/// <summary>
	/// アーツのエナジー使用可能を更新する
	/// </summary>
	/// <param name="_job_types">Job types.</param>
	/// <param name="_count">Count.</param>
	private void UpdateArtsEnergy( List<WeaponParams.eJobType> _job_types, int _count )
	{
		// If there are fewer orbs in total than needed, nothing can be marked, so the reset state
		// from ResetArtsEnergy stands.
		if( m_energy_list.Count < _count )
		{
			return;
		}

		m_energy_update_buff.Clear();

		int _len_i = m_energy_list.Count;
		int _len_j = _job_types.Count;
		
		// Collects enabled orbs whose type matches any of the unit's types, in grid order, and
		// stops as soon as _count are found.
		for( int i = 0; i < _len_i; i++ )
		{
			
			if( m_energy_list[i].IsEnable())
			{
				for( int j = 0; j < _len_j; j++ )
				{
					if( m_energy_list[i].jobType == _job_types[j] )
					{
						m_energy_update_buff.Add( m_energy_list[i] );
						break;
					}
				}

				if( m_energy_update_buff.Count >= _count )
				{
					break;
				}				
			}
		}

		_len_i = m_energy_update_buff.Count;
		// All or nothing. For a need of 3 with matches at slots 0, 2 and 5, all three are marked.
		// With only two matches, none are marked.
		if ( _len_i >= _count )
		{
			for ( int i = 0; i < _len_i; i++ )
			{
				m_energy_update_buff[i].SetUseful( true );
			}
		}
	}

	/// <summary>
	/// タップの訴求表示を更新する
	/// </summary>
	/// <param name="_job_types">Job types.</param>
	/// <param name="_count">Count.</param>
	/// <param name="_is_appeal">If set to <c>true</c> is appeal.</param>
	public void SetEnergyAppeal( List<WeaponParams.eJobType> _job_types, int _count, bool _is_appeal )
	{
		// The first _count enabled orbs of a matching type get the highlight flag. Every other
		// orb, disabled or not matching, gets the same appeal state without it.
		int _count_counter = 0;
		
		foreach ( JobEnergy _energy in m_energy_list )
		{
			// 使えないものは飛ばす
			if( _energy.IsEnable() )
			{
				bool is_equal_jobtype = false;
				
				foreach( var _job_type in _job_types )
				{
					if( _energy.jobType == _job_type )
					{
						is_equal_jobtype = true;
						break;
					}
				}
				
				if ( is_equal_jobtype && _count_counter < _count )
				{
					_energy.ArtsMode( _is_appeal, true );
					++_count_counter;
				}
				else
				{
					_energy.ArtsMode(_is_appeal, false);
				}
			}
			else
			{
				_energy.ArtsMode(_is_appeal, false);
			} 
		}
	}


	/// <summary>
	/// 次生成するエナジーのタイプ
	/// </summary>
	/// <param name="_job_type">Job type.</param>
	public void SetNextEnergyType( WeaponParams.eJobType _job_type )
	{
		m_next_energy_type = _job_type;
	}

	/// <summary>
	/// 上限値エフェクトの状態を更新
	/// </summary>
	private void UpdateFullCountEffect()
	{
		// The pool counts as full only while the battle can run, so a pause hides the full label
		// and effect.
		m_is_full_count = false;

		if ( IsEnableRun() )
		{
			m_is_full_count = ( m_energy_list.Count >= OKUtility.ENERGY_CAPACITY_MAX );
		}

		if(m_obj_full_label.activeSelf != m_is_full_count )
		{
			m_obj_full_label.SetActive( m_is_full_count );
		}

		if( m_obj_energy_full_count_effect.activeSelf != m_is_full_count )
		{
			// 満タンエフェクトの表示・非表示の切り替え
			m_obj_energy_full_count_effect.SetActive( m_is_full_count );

			// This branch runs once, on the change into full. The orb waiting at the generator is
			// destroyed, the next type is rerolled and the timer restarts. That makes the fill
			// gauge 1 - interval/interval = 0.
			if( m_is_full_count )
			{
				// 満タンにしたら、生成遷移中のオーブを返却して消す。
				if( m_reserved_energy != null )
				{
					m_reserved_energy.ReserveDestroy();
					m_reserved_energy = null;
				}

				// 次の生成タイプを抽出しなおす。
				m_next_energy_type = LotGenerateEnergyType();

				m_rest_add_time = OKUtility.ADD_ENERGY_INTERVAL;
				m_generator_sprite.fillAmount = ( 1.0f - m_rest_add_time / OKUtility.ADD_ENERGY_INTERVAL );
			}
		}
	}

	/// <summary>
	/// エナジーをプールに追加する。
	/// </summary>
	/// <param name="_energy">Energy.</param>
	private void AddEnergy ( JobEnergy _energy)
	{
		if ( !IsGeneratable() )
		{
			return;
		}

		// Inserting at Count appends, so the new orb always takes the last slot.
		int i_insert = m_energy_list.Count;
		m_energy_list.Insert(i_insert, _energy );
		m_energy_table.Add( _energy );

		int count = m_energy_list.Count;
		// The new orb moves in from the generator with StartDynamicMove. The others slide to their
		// current index, which keeps every slot in place.
		for ( int i = 0; i < count; i++ )
		{
			if ( i == i_insert )
			{
				m_energy_list[i].StartDynamicMove( i );
			}
			else
			{
				m_energy_list[i].StartSlideMove( i );
			}
		}
	}

	/// <summary>
	/// 新しいエナジーのインスタンスを生成して、プールに入れる。
	/// </summary>
	public void AddNewEnergy(int _skill_id = 0, UnitBase _skill_user = null)
	{
		// AddEnergy checks capacity again, but this check also avoids loading a prefab that would
		// not be added.
		if ( !IsGeneratable() )
		{
			return;
		}

		JobEnergy _energy = GenerateEnergy( LotGenerateEnergyType(),_skill_id,_skill_user );
		AddEnergy ( _energy );
	}

	/// <summary>
	/// 指定時間後にエナジーを追加する
	/// </summary>
	/// <param name="_job_id">Job identifier.</param>
	/// <param name="delay">Delay.</param>
	public void AddNewEnergy(WeaponParams.eJobType _job_id, float delay )
	{
		StartCoroutine(_addNewEnergy(_job_id,delay));
	}

	/// <summary>
	/// Capacity is checked after the wait because the pool may have filled during the delay.
	/// </summary>
	private System.Collections.IEnumerator _addNewEnergy(WeaponParams.eJobType _job_id, float delay )
	{
		yield return new WaitForSeconds(delay);

		if ( IsGeneratable() )
		{
			// A job id of 0 asks for a random type.
			JobEnergy _energy = GenerateEnergy((int)_job_id == 0 ? LotGenerateEnergyType() : _job_id );
			AddEnergy ( _energy );
		}
	}

	/// <summary>
	/// エナジーを生成する。
	/// </summary>
	/// <param name="_job_type">Job type.</param>
	/// <param name="_skill_id">Skill identifier.</param>
	/// <param name="_skill_user">Skill user.</param>
	private JobEnergy GenerateEnergy( WeaponParams.eJobType _job_type ,int _skill_id = 0, UnitBase _skill_user = null)
	{
		string _path = PATH_JOB_ENERGY_PREFAB;
		// A positive skill id selects the Kizuna prefab. For 0 or below the normal one is used.
		if( 0 < _skill_id )
		{
			_path = PATH_JOB_ENERGY_PREFAB_KIZUNA;
		}
		GameObject _obj = preloader.LoadPrefab(_path, m_trs_grid );

		JobEnergy _energy = _obj.GetComponent<JobEnergy>();

		// Orbs start at the generator, so AddEnergy's move animates them from there into their
		// slot.
		_energy.transformex.position = m_trs_generator.position;

		bool _is_active_weapon = m_active_weapons.Contains( _job_type );
		_energy.Init( this, _job_type, _is_active_weapon, _skill_id, _skill_user);

		return _energy;
	}

	/// <summary>
	/// 生成タイマーの形勢
	/// </summary>
	private void UpdateGenerateCoolTime()
	{
		// While the pool is full the timer stays at a full interval, so it restarts from zero once
		// a slot frees up.
		if ( !IsGeneratable() )
		{
			m_rest_add_time = OKUtility.ADD_ENERGY_INTERVAL;

			// 使えない時状態は処理にぬける
			return;
		}

		// 生成するエナジーを予約
		if ( m_reserved_energy == null )
		{
			// The orb is created as soon as a reservation is free, and the following type is
			// rolled at once.
			m_reserved_energy = GenerateEnergy( m_next_energy_type );
			m_next_energy_type = LotGenerateEnergyType();
		}

		// Clamped at 0 so that a large frame delta cannot make the time negative.
		m_rest_add_time = Mathf.Max( 0.0f, m_rest_add_time - Time.deltaTime );

		if( m_rest_add_time <= 0 && m_reserved_energy != null)
		{
			AddEnergy( m_reserved_energy );
			m_reserved_energy = null;
			m_rest_add_time = OKUtility.ADD_ENERGY_INTERVAL;
			SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_ARTS_ICON_ADD, false, 0.0f );
		}

		// Gauge fill is the elapsed share of the interval. With a 3 s interval and 1.5 s left, the
		// fill is 0.5.
		m_generator_sprite.fillAmount = 1- m_rest_add_time / OKUtility.ADD_ENERGY_INTERVAL;
	}

	/// <summary>
	/// 生成するエナジーを抽選で決める
	/// </summary>
	/// <returns>The generate energy type.</returns>
	private WeaponParams.eJobType LotGenerateEnergyType()
	{
		const int MIN = 1;
		const int MAX = 5;

		// The value from OKUtility.GetRand between MIN and MAX is cast directly to the job type.
		var _value = OKUtility.GetRand( MIN, MAX );

		return (WeaponParams.eJobType)_value;
	}

	/// <summary>
	/// エナジーが生成可能状態かどうか
	/// </summary>
	/// <returns><c>true</c>, if generate was ised, <c>false</c> otherwise.</returns>
	public bool IsGeneratable()
	{
		return m_energy_list.Count < OKUtility.ENERGY_CAPACITY_MAX;
	}

	/// <summary>
	/// 動けるかどうか
	/// </summary>
	/// <returns><c>true</c>, if enable run was ised, <c>false</c> otherwise.</returns>
	private bool IsEnableRun()
	{
		// Any masked pause flag, the area-select or fire UI state, or being outside battle stops
		// orb generation and state updates.
		if ( battleManager.pauseCtrl.IsPausing( BattleManager.PauseControl.ePauseFlag.FLAG_MASK ) ||
		     battleUI.StateSelectArea() ||
		     battleUI.StateFire() ||
		     !battleManager.isBattle)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// エナジー生成トライの場所を更新する
	/// </summary>
	public void UpdateEnergySort()
	{
		m_is_need_sort = false;

		// Runs back to front so that RemoveAt does not shift entries that have not been checked
		// yet.
		for ( int i = m_energy_list.Count - 1; 0 <= i; i-- )
		{
			if ( m_energy_list[i] == null )
			{
				m_energy_list.RemoveAt( i );
				m_is_need_sort = true;
			}
		}

		if (m_is_need_sort) 
		{
			// This only runs when something was removed. The table is pruned the same way, the
			// survivors slide to their new indices, and arts usability is recomputed for the new
			// order.
			m_energy_table.CleanUp();
			// 残ってるグリッドの更新
			for (int i = 0; i < m_energy_list.Count; i++) 
			{
				m_energy_list [i].StartSlideMove (i);
			}

			// 再ソート
			UpdateArtsUsableEnergy();
		}
	}

	/// <summary>
	/// プールされている属性エナジーの数を取得する。
	/// </summary>
	/// <returns>The energy count by job type.</returns>
	/// <param name="type">Type.</param>
	public int GetEnergyCountByJobType(WeaponParams.eJobType type)
	{
		// Counts list entries of the type, including orbs reserved for destruction that have not
		// been removed yet.
		return m_energy_list.FindAll( (JobEnergy je) =>
                                                  {
                                                      return je.jobType==type;
                                                  }).Count;
	}

	/// <summary>
	/// エナジーの指定属性から、別属性に変換する。
	/// </summary>
	/// <returns>The energy.</returns>
	/// <param name="_from">この属性から.</param>
	/// <param name="_to">この属性へ.</param>
	/// <param name="_count">指定数変換する。指定しなかった場合は全数変換。</param>
	public int ConvertEnergy( WeaponParams.eJobType _from , WeaponParams.eJobType _to, int _count = 0 )
	{
		int _convert_count = 0;

		for( int i=0; i<m_energy_list.Count; ++i )
		{
			var _energy = m_energy_list[i];

			// Orbs about to be destroyed are not converted, so a spent orb never changes type.
			if( !_energy.WillDestroy() )
			{
				if( _energy.jobType == _from )
				{
					// The change effect is parented under the orb so that it follows the orb.
					GameObject _obj = preloader.LoadPrefab(PATH_JOB_ENERGY_PREFAB_CHANGE, _energy.transformex.transform );

					// The table is updated first because EnergyTable.Convert finds the orb's
					// current list through its jobType.
					m_energy_table.Convert( _energy , _to );
					_energy.Convert( _to , _obj );

					++_convert_count;

					// A _count of 0 converts every match. Otherwise it stops early: with 3 matches
					// and _count 2, the first two are converted and 2 is returned.
					if( 0 < _count )
					{
						if( _convert_count >=  _count )
						{
							return _convert_count;
						}
					}
				}
			}
		}

		return _convert_count;
	}

	/// <summary>
	/// 変身を待たずに状態を初期化する
	/// </summary>
	public void FinishConvertImmediate()
	{
		// Lets every orb end its conversion at once.
		int count = m_energy_list.Count;
		
		for ( int i = 0; i < count; i++ )
		{
			m_energy_list[i].FinishConvertImmediate();
		}
	}

	/// <summary>
	/// 回復状態(通常)での看板エナジーの操作
	/// </summary>
	private void UpdateStateNormal()
	{
		UpdateGenerateCoolTime();

		UpdateEnergySort();
	}

	/// <summary>
	/// 変換演出中の看板エナジーの操作
	/// </summary>
	private void UpdateStateChangeToAnima()
	{
		UpdateEnergySort();
	}

	/// <summary>
	/// エナジーを指定数アニマに返還する
	/// </summary>
	public void OnChangeToAnima()
	{
		if( isPause )
		{
			return;
		}
		
		// Only one orb can travel to the tank at a time. The state stays CHANGE_TO_ANIMA until
		// OnArrivalChangeEffect.
		if( m_state == eState.CHANGE_TO_ANIMA )
		{
			// 変化中なので返還できません。
			return;
		}

		if ( m_energy_list.Count <= 0 )
		{
			return;
		}

		// Only the front orb is ever sent, so a disabled front orb blocks the request even when
		// later orbs are usable.
		if ( !m_energy_list[0].IsEnable() )
		{
			return;
		}

		if ( !battleManager.isBattle )
		{
			return;
		}

		if ( battleManager.pauseActvSkill )
		{
			return;
		}

		if(battleManager.isPushableUI == false)
		{
			return;
		}

		m_state = eState.CHANGE_TO_ANIMA;

		// The orb heads for the tank's world position, and its arrival is expected to call
		// OnArrivalChangeEffect.
		m_energy_list[0].ChangeToMana( m_trs_anima_tank.position );
	
		m_total_get_anima_by_change = 0;

		// エナジー変換のSE
		SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_ENERGY_RAY, false, 0.0f );


		// エネルギータンクにエナジーを戻す警告のMission処理
		BattleActionManager.SetImplRecChargeAir();
	}

	public void OnArrivalChangeEffect()
	{
		// Adds one fixed conversion value to the label total and to the anima manager, then
		// returns to NORMAL so that generation resumes.
		m_total_get_anima_by_change += (int)OKUtility.CHANGE_ENERGY_TO_ANIMA_VALUE;
		m_total_change_anima_label.text = string.Format("+{0}", m_total_get_anima_by_change );
		animaManager.AddAnima( OKUtility.CHANGE_ENERGY_TO_ANIMA_VALUE );
		
		m_tank_animator.Play( "TankAnim", 0, 0 );
		
		SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_AIR_TANK, false, 0.0f );
		
		m_state = eState.NORMAL;
	}

	public void ChangeAnimaEffect(float delay)
	{
		// Plays only the tank animation and sound after the delay. No anima is added and the state
		// is not changed.
		StartCoroutine(_changeAnimaEffect( delay ));
	}
	
	private System.Collections.IEnumerator _changeAnimaEffect(float delay)
	{
		yield return new WaitForSeconds(delay);
		m_tank_animator.Play( "TankAnim", 0, 0 );
		SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_AIR_TANK, false, 0.0f );
	}

	/// <summary>
	/// 予約で生成されるエナジーの種類を変えたり、数を増減させて起きたい場合はこれを使う。
	/// </summary>
	/// <param name="_num">Number.</param>
	public void StartStockEnergy(int _num , WeaponParams.eJobType[] _job_type = null)
	{
		// ボタン運用になるので必要な処理
		// 現在予約済みのオブジェクトはオブジェクトを解放
		if(m_reserved_energy!=null)
		{
			// The orb waiting at the generator is added to the pool first, so it is not left
			// behind by the batch below.
			AddEnergy( m_reserved_energy );
		}
		// (前のエナジーが予約タイミングすぎると、「えなじーpoolの終了タイミング」が予約エナジーの挙動をかぶって）
		// 思わぬタイミングに発生してしまう事があるため


		// 指定持数だけ生成する。
		if (_job_type != null) 
		{
			// Types are taken from the array in order, and any beyond its length are rolled at
			// random. For _num 3 and one array entry, the result is that type plus two random
			// ones. The loop stops when the pool is full.
			for (int i = 0; i < _num; i++) 
			{
				if (!IsGeneratable ()) 
				{
					break;
				}

				if ( i < _job_type.Length ) 
				{
					m_next_energy_type = _job_type [i];
					m_reserved_energy = GenerateEnergy (m_next_energy_type);
					AddEnergy (m_reserved_energy);
				}
				else 
				{
					m_next_energy_type = LotGenerateEnergyType ();
					m_reserved_energy = GenerateEnergy (m_next_energy_type);
					AddEnergy (m_reserved_energy);
				}
			}
		}
		else 
		{
			for (int i = 0; i < _num; i++) 
			{
				if (!IsGeneratable ()) 
				{
					break;
				}

				m_next_energy_type = LotGenerateEnergyType ();
				m_reserved_energy = GenerateEnergy (m_next_energy_type);
				AddEnergy (m_reserved_energy);
			}
		}


		// 予約情報をクリアしておく。
		m_next_energy_type = LotGenerateEnergyType ();
		// m_reserved_energy served only as a temporary in the loops. It is cleared so that
		// UpdateGenerateCoolTime reserves a fresh orb on a full timer.
		m_reserved_energy = null;
	}

	/// <summary>
	/// Groups orbs by job type so counts can be read without scanning the pool. Entries are not
	/// removed when an orb is spent, so lists can hold null entries until CleanUp.
	/// </summary>
	private class EnergyTable
	{
		private Dictionary<WeaponParams.eJobType, List<JobEnergy>> energy_table 
			= new Dictionary<WeaponParams.eJobType, List<JobEnergy>>();

		public EnergyTable()
		{

		}

		public void Add( JobEnergy energy )
		{
			// A type's list is created the first time an orb of that type is added.
			if ( energy_table.ContainsKey( energy.jobType ) )
			{
				energy_table[ energy.jobType ].Add( energy );
			}
			else
			{
				var _job_list = new List<JobEnergy>();

				_job_list.Add( energy );
				energy_table.Add( energy.jobType, _job_list );
			}
		}

		/// <summary>
		/// テーブルを掃除する
		/// </summary>
		public void CleanUp()
		{
			int _count = 0;

			var _keys = energy_table.Keys;

			// Only list contents change here, not the dictionary keys, so iterating over Keys
			// stays valid.
			foreach( var _key in _keys )
			{
				var _list = energy_table[_key];

				_count = _list.Count;

				// 中にnullがあったら削除しとく(すでに消えてるやつ)
				for(int i = _count-1; 0 <= i; i-- )
				{
					if( _list[i] == null )
					{
						_list.RemoveAt(i);
					}
				}
			}
		}

		public void Convert( JobEnergy energy, WeaponParams.eJobType to )
		{
			// An orb whose current type has no entry is left as it is. Otherwise the target list
			// is created if needed, and every copy of the orb is removed from the old list before
			// it is added to the new one.
			if( energy_table.ContainsKey( energy.jobType ) )
			{
				var _from_list = energy_table[ energy.jobType ];

				// 変換先のエントリーを作る
				// 絶対エントリーしてなかったらね。
				if ( !energy_table.ContainsKey( to ) )
				{
					var _to_list = new List<JobEnergy>();

					energy_table.Add(to, _to_list);
				}

				// 現在の所属からエナジーを外す
				int _count = _from_list.Count;

				for( int i=_count-1; 0 <= i; i-- )
				{
					if( _from_list[i] == energy )
					{
						_from_list.RemoveAt( i );
					}
				}

				// 変換中オブジェクトだから「to」に新規追加
				energy_table[to].Add( energy );
			}
		}

		public int GetCount(List<WeaponParams.eJobType> jobList )
		{
			int _count = 0;

			// i holds the list length and j is the index. Types that have no entry add 0.
			for ( int i = jobList.Count, j = 0; j < i; j++ )
			{
				if ( energy_table.ContainsKey( jobList[j] ) )
				{
					_count += energy_table[jobList[j]].Count;
				}
			}
			
			return _count;
		}
	}
}
