/*
 * Shows the experience pop-up on the result screen. Start fills the quest name, difficulty, the
 * highest pre-battle unit level and the exp label, lights one wave indicator, and plays a win,
 * win-bonus or per-wave lose animation. When a bonus applies, Update counts the exp label up from
 * the quest's base exp to the awarded exp over EXP_UP_TIME and ticks a sound effect. That count-up
 * starts only once m_bonus_activated is true. IsEnd tells the owning result flow when both the
 * animation and any count-up are finished.
 */
using UnityEngine;

public class BattleResultExpCountPop : BattleResultBehaviour {
	[System.Serializable]
	private class WaveObject {
		public GameObject	root;
		public UILabel[]	labelArray;

		/// <summary>
		/// Writes the same "N%" text to every label in the set.
		/// </summary>
		public void SetExpPercent( int num ) {
			if ( labelArray == null )
				return;

			foreach( var label in labelArray ) {
				label.text = num.ToString() + "%";
			}
		}
	}

	/// <summary> アニメーション：獲得経験値ポップ (勝った時) </summary>
	private const string ANIM_WIN = "Win";

	/// <summary> アニメーション：獲得経験値ポップ (ボーナスがあるとき) </summary>
	private const string ANIM_WIN_BONUS = "Win_Bonus";

	/// <summary> アニメーション：獲得経験値ポップ (勝った wave 数に応じて) </summary>
	private const string ANIM_LOSE_FORMAT = "Lose_Wave{0}";

	/// <summary>
	/// 経験値ボーナスのカウントアップ時間
	/// アナウンスに併せるため HUD のそれを転用している
	/// </summary>
	private const float EXP_UP_TIME = 0.4f;

	/// <summary>
	/// カウントアップの SE を前回鳴らしてからの間隔
	/// </summary>
	private const float EXP_UP_SE_WAIT = 0.15f;

	[SerializeField] private Animator	m_anim_get_exp;
	[SerializeField] private UILabel	m_label_quest_name;
	[SerializeField] private UILabel	m_label_enemy_level;
	[SerializeField] private UILabel	m_label_enemy_level_front;
	[SerializeField] private UILabel	m_label_unit_max_level;
	[SerializeField] private UILabel	m_label_unit_max_level_front;
	[SerializeField] private UILabel	m_label_unit_get_exp;
	[SerializeField] private UILabel	m_label_exp_bonus;
	/// <summary>
	/// Update counts nothing until this is true; as a serialized field it can be set from the
	/// inspector or an animation.
	/// </summary>
	[SerializeField] private bool		m_bonus_activated;
	[SerializeField] private WaveObject[]	m_wave_object;

	private bool	m_is_initialized;
	private string	m_anim_name					= string.Empty;
	private int		m_exp_start					= 1;
	private int		m_exp_end					= 1;
	private bool	m_is_bonus					= false;
	private float	m_exp_up_timer				= 0;
	private bool	m_is_finish_add				= false;
	private float	m_exp_up_se_wait			= 0;

	/// <summary>
	/// 終了しているか
	/// </summary>
	public bool IsEnd() {
		
		if (!m_is_initialized) {
			return false;
		}

		// While a bonus count-up is still running, the pop-up is not finished even if its
		// animation is.
		if (m_is_bonus && m_exp_up_timer < EXP_UP_TIME) {
			return false;
		}

		// Finished once the chosen state is playing and its normalized time is past 1, meaning one
		// full play has completed. During a transition into that state this is false.
		return m_anim_get_exp.GetCurrentAnimatorStateInfo(0).IsName(m_anim_name)
			&& m_anim_get_exp.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f;
	}

	//---------------------------------------------------------------------------
	/*!
	@brief		Initialize
	* @param	none
	* @return	none
	*/
	public void Start()
	{
		// 勝ったら2番目のアニメ
		bool is_win = true;
		
		// クエスト名
		m_label_quest_name.text = ServerCache.battleStartData.questData.name;

		// 敵の強さ
		m_label_enemy_level.text = ServerCache.battleStartData.questData.difficulty.ToString();
		m_label_enemy_level_front.text = ServerCache.battleStartData.questData.difficulty.ToString();

		// ユニットのレベル
		int		unit_max_level = 1;
		if (battleResult.battleResultUnits == null) {
			Debug.LogError("battleResult.battleResultUnits が null です.",this);
		}
		// A null list is skipped, leaving the max level at 1.
		if (battleResult.battleResultUnits != null)
		foreach (var unit in battleResult.battleResultUnits) {
			// Takes the highest pre-battle level, never below 1.
			if (unit_max_level < unit.before.level) {
				unit_max_level = unit.before.level;
			}
		}
		m_label_unit_max_level.text = unit_max_level.ToString();
		m_label_unit_max_level_front.text = unit_max_level.ToString();

		// ユニットの経験値
		m_exp_start = ServerCache.battleStartData.questData.add_unit_exp;
		m_exp_end = battleResult.unitExp;

		// ボーナス
		bool is_win_by_server = battleResultNeedData.m_is_win;

		// is_win is always true here, so this term requires the server result to be a win. A bonus
		// also needs a positive bonus percent and awarded exp above the base.
		m_is_bonus = (battleResult.difficultyBonusPer > 0) && (m_exp_end > m_exp_start) && (is_win_by_server == is_win);

		if (m_is_bonus) {
			m_label_exp_bonus.text = battleResult.difficultyBonusPer.ToString() + "%";
		}

		if (!m_is_bonus) {
			m_label_unit_get_exp.text = m_exp_end.ToString();
		}
		else {
			// With a bonus, the label starts at the base value and Update raises it.
			m_label_unit_get_exp.text = m_exp_start.ToString();
		}

		// Wave 数
		int wave_max = battleResultNeedData.m_wave_max;
		int wave = battleResultNeedData.m_wave;

		// Skipped when wave_max exceeds the number of wave objects.
		if (wave_max <= m_wave_object.Length) {
			// Example: reaching wave 3 shows 20%.
			int	percent = (wave - 1) * 10;

			// 　ボットの一番右にあるのが index 0
			m_wave_object[wave_max - 1].root.SetActive(true);

			m_wave_object[wave_max - 1].SetExpPercent(percent);
		}

		// アニメーション名
		m_anim_name = m_is_bonus ? ANIM_WIN_BONUS : ANIM_WIN;
		if (!is_win_by_server) {
			// A defeat overrides the win names: reaching wave 3 plays "Lose_Wave2".
			m_anim_name = string.Format(ANIM_LOSE_FORMAT, (wave - 1).ToString());
		}

		// アニメスタート
		m_anim_get_exp.Play(m_anim_name, 0, 0);

		// 初期化済み
		m_is_initialized = true;
	}

    void Update()
    {
		if (!m_is_bonus) {
			return;
		}

		if (!m_bonus_activated) {
			return;
		}

		if (m_is_finish_add) {
			return;
		}

		// タイマー
		m_exp_up_timer += Time.deltaTime;

		// 時間の割合
		float ratio = m_exp_up_timer/EXP_UP_TIME;

		// 値取得
		float 	value	= Mathf.Lerp(m_exp_start, m_exp_end, ratio);
		// Example: with start 100, end 150 and timer 0.2, the ratio is 0.5 and the value 125. The
		// clamp keeps the label between start and end.
		int 	intVal	= Mathf.Clamp(Mathf.RoundToInt(value), m_exp_start, m_exp_end);

		// 加算終了
		if (ratio > 1.0f) {
			// The frame whose ratio passes 1 still writes the label, which then shows the end
			// value; later frames return early.
			m_is_finish_add = true;
		}

		// 文字列に変換してラベルにセット
		m_label_unit_get_exp.text = intVal.ToString();

		// SE 鳴らすのを待つ
		m_exp_up_se_wait -= Time.deltaTime;
		// 気持ち程度にリミットをかける
		m_exp_up_se_wait = Mathf.Max(m_exp_up_se_wait, -1.0f);
		// カウントアップの SE を鳴らすか
		bool	try_to_play_se = (m_exp_up_se_wait < 0);
		// The wait starts at 0, so the first counting frame plays the sound. After that it plays
		// at most about once every 0.15 s while counting.
		if (try_to_play_se) {
			// 次までの待ち時間をセット
			m_exp_up_se_wait = EXP_UP_SE_WAIT;

			// SE 鳴らしてみる
			SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_EXP_BONUS_UP, false);
		}
    }
}
