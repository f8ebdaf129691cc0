/*
 * Shows the player's genki point count, the time to the next point and the time to full, and
 * toggles an over-cap marker. Init caches the count and the total refill time, and Update
 * refreshes the labels each frame once GlobalObject reports standby.
 */
using UnityEngine;

public class UserStatus : StatusMenu {
	[SerializeField]
	protected UILabel m_label_stamina_recovery_time_one;							// 体力回復一人分の時間テキスト
	[SerializeField]
	protected UILabel m_label_stamina_recovery_time_all;							// 体力回復時間テキスト

	[SerializeField]
	protected Animator m_anm_stamina;							// 体力アニメーション

	[SerializeField]
	protected GameObject m_obj_stamina_over;							// 体力オーバー認証オブジェクト

	private bool m_stamina_recovery_time_flag = false;

	// 現在の元気ポイント
	private int m_genki_now = 0;
	// 体力回復までの最大時間
	private float m_recovery_time_max = 0;

	public override void Init () {
		base.Init ();

		// 現在のポイント数を取得
		m_genki_now = ServerCache.cacheUserData.genki_point;
		
		// Example: max 10, current 7 and interval 300 give 900 seconds to full.
		if (ServerCache.cacheGameData.serverParam != null) {
			// ポイント回復までの最大時間を取得
			m_recovery_time_max = (ServerCache.cacheUserData.genki_point_max - m_genki_now)
				* ServerCache.cacheGameData.serverParam.genki_interval;
		}
	}

	protected override void Update() 
	{
		if (!GlobalObject.Instance.isStandby) {
			return;
		}

		base.Update ();

		// 元気ポイント
		UpdateGenki();

		m_label_user_stamina_now.text = m_genki_now.ToString ();
		m_label_user_stamina_now_over.text = m_label_user_stamina_now.text;
		m_label_user_stamina_now_over_effect.text = m_label_user_stamina_now.text;

		// 上限を超えているなら
		if (m_genki_now < ServerCache.cacheUserData.genki_point_max) {
			m_obj_stamina_over.SetActive (false);
		} 
		else {
			m_obj_stamina_over.SetActive (true);
		}
	}

	/// <summary>
	/// 元気ポイント 時間
	/// </summary>
	private void UpdateGenki(){

		// While a refresh is in progress, the labels keep their last text.
		if (GlobalObject.Instance.refleshingGenki) {
			return;
		}

		// 1ポイント分の回復時間
		float timeAll = 0.0f;
		float time = 0.0f;

		// 元気ポイント回復
		if (m_genki_now != ServerCache.cacheUserData.genki_point) {
			m_genki_now = ServerCache.cacheUserData.genki_point;

			// ポイント回復までの最大時間を取得
			m_recovery_time_max = 
				(ServerCache.cacheUserData.genki_point_max - m_genki_now) 
					* ServerCache.cacheGameData.serverParam.genki_interval;
		}

		// At or above max, both times stay 0 and display as 00:00:00.
		if (m_genki_now < ServerCache.cacheUserData.genki_point_max) {

			// 体力回復までの時間
			timeAll = m_recovery_time_max - GlobalObject.Instance.elapsedTime;

			// elapsedTime is subtracted from both totals, so the two countdowns drop by the same
			// amount.
			time = ServerCache.cacheGameData.serverParam.genki_interval - GlobalObject.Instance.elapsedTime;
		}
		
		// 体力回復時間文字列変換
		m_label_stamina_recovery_time_one.text = ConvertStringTime (time); 
		m_label_stamina_recovery_time_all.text = ConvertStringTime (timeAll); 
	}

	/// <summary>
	/// 時間文字列変換
	/// </summary>
	private string ConvertStringTime(float _sec)
	{
		// Truncates toward zero, then splits into hours, minutes and seconds: 3725 gives 01:02:05.
		// Hours are not capped at 24.
		int a_sec = (int)_sec;
		int hour = a_sec / 3600;
		a_sec = a_sec % 3600;
		int min = a_sec / 60;
		a_sec = a_sec % 60;
		int sec = a_sec;
		return hour.ToString ("D2") + ":" + min.ToString ("D2") + ":" + sec.ToString ("D2");
	}

	/// <summary>
	/// 体力ボタン
	/// </summary>
	public void OnPressStaminaButton(){
		// Each press alternates between the Open and Close animations, each with its own sound.
		if(m_stamina_recovery_time_flag == false){
			SoundUtil.PlaySE_PositiveButton ();

			m_anm_stamina.Play ("Open");

			m_stamina_recovery_time_flag = true;
		}
		else{
			SoundUtil.PlaySE_NegativeButton ();

			m_anm_stamina.Play ("Close");

			m_stamina_recovery_time_flag = false;
		}
	}
}
