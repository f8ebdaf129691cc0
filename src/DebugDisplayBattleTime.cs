/*
 * Debug overlay that, while toggled on, shows the battle play time as minutes and seconds every
 * frame, and switches itself off outside the Battle scene.
 */
using UnityEngine;

public class DebugDisplayBattleTime : MonoBehaviour {

	public UILabel				m_lavel;

	public GameObject			m_flame;

	private bool				m_display_flag = false;
	public bool isDisplayFlag {
		get	{
			return m_display_flag;
		}
	}

	private int m_time;
	private int m_minute;
	private int m_second;
	
	void Update () {

		// 表示しているかのチェック
		if ( !m_display_flag ) {
			return;
		}

		// バトルシーン以外は表示を切る
		if ( SceneRoot.GetSceneName() != "Battle" ) {
			// Toggling here turns the flag off and hides the label and frame.
			PushDisplayBattleTime();
			return;
		}

		// 秒数更新
		m_time = BattleActionManager.playTime.GetTime();
		// Splits whole seconds into minutes and remainder, e.g. 125 gives 2分05秒.
		m_minute = m_time / 60;
		m_second = m_time - (m_minute * 60);
		m_lavel.text = m_minute.ToString("00")+"分"+m_second.ToString("00")+"秒";
	}

	public void PushDisplayBattleTime() {

		// 表示非表示の切り替え
		m_display_flag = !m_display_flag;
		if ( m_display_flag ) {
			m_lavel.gameObject.SetActive( true );
			m_flame.SetActive( true );
		}else{
			m_lavel.gameObject.SetActive( false );
			m_flame.SetActive( false );
		}
	}
}
