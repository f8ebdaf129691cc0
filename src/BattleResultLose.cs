/*
 * Runs the defeat result sequence as a per-frame state machine, started by Init. The lose logo
 * shows for at least two seconds and until its animation has played once, then a continue popup
 * opens. Once the popup closes, the result is sent to the server. After the server reports
 * success, the exp pop-up and then the unit level-up view are shown, each until its IsEnd is true.
 * The machine then ends. OnPressNextButton jumps straight to END, and IsEnd reports completion to
 * the owner.
 */
using UnityEngine;

public class BattleResultLose : BattleResultBehaviour {
	private enum eState {
		RESULT,
		BATTLE_CONTINUE,
		LOAD,
		LOAD_WAIT,
		EXP_COUNT,
		UNIT_LEVEL_UP,
		STANDBY,
		END,
	}

    /// <summary> クリアシーン表示前待機時間 </summary>
    private const float RESULT_DRAW_WAIT_TIME = 2.0f;

	[SerializeField] private Animator	m_anm_logo;
	[SerializeField] private UIButton	m_next_button;
	[SerializeField] private BattleResultExpCountPop	m_exp_count;
	[SerializeField] private BattleResultUnitLevelUp	m_unit_level_up;

	private float	m_wait_time;
	/// <summary>
	/// Starting at END keeps Update idle and IsEnd true until Init runs.
	/// </summary>
	private eState	m_state	= eState.END;

	//---------------------------------------------------------------------------
	/*!
	* @brief		Initialize
	* @param	none
	* @return	none
	*/
	public void Init() {

		m_state = eState.RESULT;
		m_wait_time = RESULT_DRAW_WAIT_TIME;
		// 次へボタン非表示
		m_next_button.gameObject.SetActive( false );

		// 「負け」の文字
		m_anm_logo.gameObject.SetActive( true );
		m_anm_logo.Play("CharaResult", 0, 0);

		// SE
		SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_LOSE, false);

		// 惜敗可能フラグ
		WorldMapManager.loseBattle = true;

		// 操作ユニットのボイス
		if (GetUnitManager() != null)
		{
			GetUnitManager().PlayRandomUnitVoice(SoundInfo.eBattleVoiceGroup.LOSE);
		}
	}

	void Update() {
		switch(m_state)
		{
			case eState.RESULT: Result(); break;
			case eState.BATTLE_CONTINUE: BattleContinue(); break; // 惜敗
			case eState.LOAD: Load(); break;
			case eState.LOAD_WAIT: LoadWait(); break;
			case eState.EXP_COUNT: ExpCount(); break;
			case eState.UNIT_LEVEL_UP: UnitLevelUp(); break;
		}
	}

	//---------------------------------------------------------------------------
	/*!
	@brief		結果表示
	* @param	none
	* @return	none
	*/
	void Result() {
		// カウント減算
		m_wait_time -= Time.deltaTime;
		
		// カウント終了
		if( m_wait_time <= 0.0f ) {

			// All three conditions must hold: the wait has elapsed, the logo animation has played
			// once, and no popup is open. Until then this is rechecked every frame.
			if ( m_anm_logo.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f
			  && ! PopupListManager.instance.isOpen )
			{
				// 惜敗ポップ
				PopupListManager.instance.Open<PopupBattleContinue>(null);
				m_state = eState.BATTLE_CONTINUE;

				// BGM再生
				GlobalObject.Instance.soundManager.PlayBGM(12, 1.0f, 1.0f);
			}
		}
	}

	//---------------------------------------------------------------------------
	/*!
	@brief		惜敗
	* @param	none
	* @return	none
	*/
	void BattleContinue() {

		// Waits until the continue popup, or any other popup, has closed.
		if( PopupListManager.instance.isOpen ) {
			return;
		}

		// 文字停止
		m_anm_logo.gameObject.SetActive(false);

		m_state = eState.LOAD;
	}

	//---------------------------------------------------------------------------
	/*!
	@brief		Load
	* @param	none
	* @return	none
	*/
	void Load() {

		// 結果送信
		BattleResultServerControl.BattleResult();

		// Moving on at once ensures the result is sent only once.
		m_state = eState.LOAD_WAIT;
	}
	void LoadWait() {

		// サーバー応答待ち
		if( ! BattleResultServerControl.IsSuccess() ) {
			// Polls every frame and stays in LOAD_WAIT until the server control reports success.
			return;
		}

		// 獲得経験値
		SetExpCount();
	}

	// 獲得経験値
	void SetExpCount() {

		m_exp_count.gameObject.SetActive(true);

		m_state = eState.EXP_COUNT;
	}
	void ExpCount() {
		if (!m_exp_count.IsEnd()) {
			return;
		}

		// ユニットの経験値
		SetUnitLevelUp();
	}

	// ユニットの経験値
	void SetUnitLevelUp() {
		m_unit_level_up.gameObject.SetActive(true);

		m_state = eState.UNIT_LEVEL_UP;
	}
	void UnitLevelUp() {
		if (!m_unit_level_up.IsEnd()) {
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		m_state = eState.END;
	}

	/// 次へボタン
	public void OnPressNextButton() {
		// Ends the sequence from any state, so the remaining steps are not run.
		m_state = eState.END;
	}

	public bool IsEnd() {
		return m_state == eState.END ? true : false;
	}
}
