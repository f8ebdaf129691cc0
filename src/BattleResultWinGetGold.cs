/*
 * Counts the displayed gold up from 0 to battleResult.userGold over COUNT_UP_TIME seconds. After
 * Init, BattleResultWin ticks it through _Update and polls IsEnd.
 */
using UnityEngine;



/// <summary>
/// ゴールド取得の表示を実装したスクリプト
/// </summary>
public class BattleResultWinGetGold : BattleResultBehaviour {

	const float GOLD_GET_SE_WAIT = 0.1f;

	[SerializeField]
	UILabel	m_label_get_coin;

	float m_wait_time;
	float m_gold_get_se_wait;

	eState m_state = eState.END;

	public void Init()
	{
		m_state = eState.USER_GET_GOLD;
		m_wait_time = 0.0f;
	}

	public void _Update()
	{
		switch (m_state)
		{
			case eState.USER_GET_GOLD: UserGetGold(); break;
			default: break;
		}
	}

	void UserGetGold()
	{
		m_wait_time += Time.deltaTime;

		//何かのボタン押されたら最後に
		if (IsTapAnyKey())
		{
			// A tap forces the rate to 1, so the full amount is shown and END is reached on this
			// frame.
			m_wait_time = COUNT_UP_TIME;
		}

		float rate = m_wait_time / COUNT_UP_TIME;
		if (rate > 1f) rate = 1f;

		// Truncates toward zero; for example, a userGold of 1000 at a rate of 0.25 shows 250.
		int goldgain = (int)((float)battleResult.userGold * rate);
		m_label_get_coin.text = "" + goldgain;

		if (rate >= 1f)
		{
			m_wait_time = 0.0f;
			m_state = eState.END;
		}

		// SE再生
		m_gold_get_se_wait -= Time.deltaTime;
		m_gold_get_se_wait = Mathf.Max(m_gold_get_se_wait, -1f);
		// The timer starts at 0, so the coin SE plays on the first tick and then about every 0.1
		// s, including on the frame that reaches END.
		bool sePlayFlag = m_gold_get_se_wait < 0f;
		if (sePlayFlag)
		{
			m_gold_get_se_wait = GOLD_GET_SE_WAIT;
			SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_GET_COIN);
		}
	}

	public bool IsEnd() { return (m_state == eState.END) ? true : false; }

	enum eState
	{
		USER_GET_GOLD, //  所持金増加
		END,
	};

}
