/*
 * Collects per-battle statistics that mission checks read after the fight: a play-time clock, the
 * cannon's remaining HP as a percentage, counters from BattleActionChecker, the largest damage
 * seen, and flags raised by static calls. All of this state lives on one instance, which Awake
 * stores in a static field. Every static accessor and setter reads through that field, so none of
 * them may run before Awake. SetResumeBattleParam overwrites the fresh values with saved ones when
 * a battle is resumed. The flags only move from false to true, and SetMaxDamage only ever raises
 * the stored damage.
 */
using UnityEngine;

public class BattleActionManager : MonoBehaviour
{
	#region Define

	/// <summary>
	/// プレイ時間管理
	/// </summary>
	public class PlayTime
    {
        /// <summary>
        /// ToString pads hours, minutes and seconds to two digits each, so the hour field is shown
        /// only up to 99.
        /// </summary>
        private const string TIME_FORMAT = "{0}:{1}:{2}";

		/// <summary>
		/// 99 hours 59 minutes 59 seconds expressed in seconds (99*3600 + 59*60 + 59), the largest
		/// value the two-digit format shows; UpdateTime clamps the clock to it.
		/// </summary>
		private const float TIME_MAX = 359999f;

		private float m_playtime;

		public float resumePlayTime
		{
			get { return m_playtime; }
			set { m_playtime = value; }
		}

		/// <summary>
		/// Rounds to the nearest whole second, so 59.6 becomes 60; the mission time checks compare
		/// this value.
		/// </summary>
		public int GetTime() { return Mathf.RoundToInt(m_playtime); }

		public override string ToString()
        {
			// Example: 3725 seconds gives hour 1, minute 62 % 60 = 2 and second 5, printed as
			// "01:02:05".
			int time = GetTime();
			int hour = time / 3600;
			int minute = time / 60 % 60;
			int second = time % 60;

			return string.Format( TIME_FORMAT, hour.ToString("00"), minute.ToString("00"), second.ToString("00") );
        }

        public void UpdateTime()
        {
			// While the time scale is zero, as when paused, the clock does not advance.
			if( 0f < Time.timeScale)
			{
				// Only while accelerated does the time scale affect the clock; otherwise real
				// elapsed time is added, whatever the time scale is.
				m_playtime += BattleCamera.Accelerated ? Time.deltaTime : Time.unscaledDeltaTime;
				m_playtime = Mathf.Min( m_playtime, TIME_MAX );
			}
        }
    }

    /// <summary>
    /// 主砲残HP管理
    /// </summary>
    public class CannonRemainHp
    {
        public CannonRemainHp() { }

        /// <summary>
        /// Stays 0 until Set is called.
        /// </summary>
        private float m_cannon_remain_hp = 0f;

		/// <summary>
		/// 巡航主砲の現在値と最大値から残り主砲HPを計算する.
		/// </summary>
		/// <param name="_cannon_current_hp">巡航主砲の現在値(小数点以下切り捨て済み)</param>
		/// <param name="_cannon_max_hp">巡航主砲の最大値</param>
		public void Set(float _cannon_current_hp, float _cannon_max_hp)
        {
			// Stores the percentage rounded down: 37 of 120 gives 30.83, stored as 30. Full HP
			// gives exactly 100, which the cannon no-damage mission requires.
			float t_by100cannon = (_cannon_current_hp / _cannon_max_hp) * 100f;
			m_cannon_remain_hp = Mathf.Floor(t_by100cannon);
		}

        public float GetRemainHp()
        {
            return m_cannon_remain_hp;
        }
    }
    #endregion

    /// <summary>
    /// Assigned in Awake; every static member below dereferences it.
    /// </summary>
    private static BattleActionManager m_instance;

	// impl計算用データ
	private PlayTime m_playtime;
	private CannonRemainHp m_cannon_remain_hp;
	private BattleActionChecker.EnemyKillCount m_enemy_kill_count;
	private BattleActionChecker.EnemyBoundCount m_enemy_bound_count;
	private BattleActionChecker.OccurStatusChange m_occur_status_change;
	private BattleActionChecker.PlayerDeadCount m_player_dead_count;
	private float m_max_damage;
	private bool m_has_charged_air;
	private bool m_has_cannon_stepped_back;
	private bool m_has_used_arts;
	private bool m_has_finished_by_arts;
	private bool m_has_finished_by_bound;
	private bool m_has_changed_state_abnormally;
	
	// Instance
	public static BattleActionManager instance
	{
		get { return m_instance; }
	}

	// impl計算用データ.
	public static PlayTime playTime {
		get { return m_instance.m_playtime; }
	}
	public static CannonRemainHp cannonRemainHp {
		get { return m_instance.m_cannon_remain_hp; }
	}
	public static BattleActionChecker.EnemyKillCount enemyKillCount {
		get { return m_instance.m_enemy_kill_count; }
	}
	public static BattleActionChecker.EnemyBoundCount enemyBoundCount {
		get { return m_instance.m_enemy_bound_count; }
	}
	public static BattleActionChecker.OccurStatusChange occurStatusChange {
		get { return m_instance.m_occur_status_change; }
	}
	public static BattleActionChecker.PlayerDeadCount playerDeadCount {
		get { return m_instance.m_player_dead_count; }
	}
	public static float maxDamage {
		get { return m_instance.m_max_damage; }
	}
	public static bool hasChargedAir {
		get { return m_instance.m_has_charged_air; }
	}
	public static bool hasCannonSteppedBack {
		get { return m_instance.m_has_cannon_stepped_back; }
	}
	public static bool hasUsedArts {
		get { return m_instance.m_has_used_arts; }
	}
	public static bool hasFinishedByArts {
		get { return m_instance.m_has_finished_by_arts; }
	}
	public static bool hasFinishedByBound {
		get { return m_instance.m_has_finished_by_bound;  }
	}
	public static bool hasChangedStateAbnormally {
		get { return m_instance.m_has_changed_state_abnormally; }
	}
	
	void Awake()
	{
		// Each new instance starts with fresh counters and cleared flags, which a resumed battle
		// then overwrites through SetResumeBattleParam.
		m_instance								= this;
		m_playtime								= new PlayTime();
		m_cannon_remain_hp						= new CannonRemainHp();
		m_enemy_kill_count						= new BattleActionChecker.EnemyKillCount();
		m_enemy_bound_count						= new BattleActionChecker.EnemyBoundCount();
		m_occur_status_change					= new BattleActionChecker.OccurStatusChange();
		m_player_dead_count						= new BattleActionChecker.PlayerDeadCount();
		m_max_damage							= 0;
		m_has_charged_air						= false;
		m_has_cannon_stepped_back				= false;
		m_has_used_arts							= false;
		m_has_finished_by_arts					= false;
		m_has_finished_by_bound					= false;
		m_has_changed_state_abnormally			= false;
	}

	void Update()
	{
	}

	/// <summary>
	/// Restores saved progress over the values set in Awake. The cannon remaining HP and the two
	/// finish flags are not read from the save, so they keep their Awake values.
	/// </summary>
	public void SetResumeBattleParam(GameClass.BattleSaveData _battle_save_data )
	{
		m_playtime.resumePlayTime = _battle_save_data.play_time;
		m_enemy_kill_count.resumeData = _battle_save_data.enemy_kill_count;
		m_enemy_bound_count.resumeData = _battle_save_data.enemy_bound_count;
		m_occur_status_change.resumeData = _battle_save_data.occur_status_change;
		// When the save holds no dead count, the counter created in Awake is kept.
		if ( _battle_save_data.player_dead_count != null ) {
			m_player_dead_count.resumeData = _battle_save_data.player_dead_count;
		}

		m_max_damage = _battle_save_data.max_damage;
		m_has_charged_air = _battle_save_data.has_charged_air;
		m_has_cannon_stepped_back = _battle_save_data.has_cannon_stepped_back;
		m_has_used_arts = _battle_save_data.has_used_arts;
		m_has_changed_state_abnormally = _battle_save_data.has_changed_state_abnormally;
	}

    /// <summary>
    /// エナジーチャージバインドを使用した外部からの呼び出し
    /// </summary>
    public static void SetImplRecChargeAir()
	{
		// Like the other SetImplRec methods, this only sets a flag to true; nothing in this class
		// clears it except Awake.
		m_instance.m_has_charged_air = true;
	}

    /// <summary>
    /// 主砲バウンドを使用した外部からの呼び出し
    /// </summary>
    public static void SetImplRecCannonStepBack()
	{
		m_instance.m_has_cannon_stepped_back = true;
	}

    /// <summary>
    /// アーツを使用した外部からの呼び出し
    /// </summary>
    public static void SetImplRecUseArts()
    {
        m_instance.m_has_used_arts = true;
    }

    /// <summary>
    /// アーツフィニッシュを使用した外部からの呼び出し
    /// </summary>
    public static void SetImplRecFinishByArts()
    {
        m_instance.m_has_finished_by_arts = true;
    }

    /// <summary>
    /// バウンドを使用した外部からの呼び出し
    /// </summary>
    public static void SetImplRecFinishByBound()
    {
        m_instance.m_has_finished_by_bound = true;
    }

    /// <summary>
    /// 状態異常発生を使用した外部からの呼び出し(バインドを使った異常状態は除く)
    /// </summary>
    public static void SetImplRecChangedStateAbnormally()
    {
        m_instance.m_has_changed_state_abnormally = true;
    }

	/// <summary>
	/// 最大ダメージを更新.
	/// </summary>
	public static void SetMaxDamage(float damage)
	{
		// Keeps the largest value seen and ignores equal or smaller damage: with 500 recorded, 480
		// changes nothing and 620 replaces it.
		if (m_instance.m_max_damage < damage)
			m_instance.m_max_damage = damage;
	}
}
