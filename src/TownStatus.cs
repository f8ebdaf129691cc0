/*
 * Drives the town status panel, which shows the town level, the exp left to the next level, a
 * progress gauge, the ring count and the resident count, all read from the global server caches.
 * Start takes a snapshot of the level, the exp and the next level's parameters. Each Update then
 * compares that snapshot with the cache. On any difference, InitLevelupDirection starts an
 * animation that UpdateLevelupDirection advances every frame until the shown values catch up, and
 * it queues a rank-up popup when the level rose. _UpdateTownLabel redraws the labels every standby
 * frame and eases the resident count toward the cached value.
 */
using UnityEngine;

/*
	街でのステータス表示クラス
*/

public class TownStatus : StatusMenu {

	private const int ADD_EXP = 5;
	private const float TIME_COUNT = 2f;

	[SerializeField] protected UILabel	m_label_town_level;
	[SerializeField] protected UILabel	m_label_town_point;
	[SerializeField] protected UILabel	m_label_town_next_level_exp;
	[SerializeField] protected UILabel	m_label_town_ring;
	[SerializeField] protected UILabel	m_label_town_resident;
	[SerializeField] protected UISprite	m_spr_town_next_level_gauge;
	[SerializeField] protected Animator	m_anm_user_info;
	[SerializeField] protected Animator	m_anm_town_info;

	private bool m_user_info_flag;
	private bool m_town_info_flag;
    /// <summary>
    /// Level at which the current rank-up run started. It is compared with the settled level to
    /// decide on a rank-up popup. Reset sets it back to the cache level, and so does the code right
    /// after the popup is queued.
    /// </summary>
    private int m_town_level_before;

	private int m_town_level;
	/// <summary>
	/// The shown level and exp lag behind the cache while the animation runs. The exp is a float so
	/// it can grow by the fractional per-frame step held in m_town_exp_add.
	/// </summary>
	private float m_town_exp;
	private float m_town_exp_add;
	private bool m_level_up_anm_flag;

	private GameClass.TownParam m_next_level_param;
	/// <summary>
	/// Count of entries in the static town parameter list when it was last read. A change in that
	/// count also triggers InitLevelupDirection.
	/// </summary>
	private int m_town_level_max;

    /// <summary>
    /// Share of the remaining resident gap, further divided by 10, that is added to the shown count
    /// each frame.
    /// </summary>
    private float m_resident_add_speed = 0.5f;

    private Transform m_trans_hakoniwa;
    private Animator m_anim_hakoniwa_exp;
    private UILabel m_label_hakoniwa_plus_count;
    private GameObject m_go_hakoniwa_plus_count;
	/// <summary>
	/// Resident count currently on screen, eased toward the cached count.
	/// </summary>
	private int m_draw_resident_count;
    private UILabel m_next_level_title_label;

    public Transform hakoniwaTrans {get{ return m_trans_hakoniwa; }}

	// Startです
	private void Start()
	{
		// 最初は0から表示する
		m_label_town_point.text = "0";

		// 街の情報
		m_town_level = GlobalObject.Instance.serverTownUserChache.user_town.level;
		m_town_exp = GlobalObject.Instance.serverTownUserChache.user_town.exp;
		m_town_level_max = GlobalObject.Instance.serverTownStaticChache.town_params.Count;
		// Parameters of the level after the current one. Find returns null at the top level, which
		// _UpdateTownLabel shows as zero exp remaining and a full gauge.
		m_next_level_param = GlobalObject.Instance.serverTownStaticChache.town_params.Find(( GameClass.TownParam param ) => { return param.level == m_town_level + 1; } );
		m_draw_resident_count = GlobalObject.Instance.serverTownUserChache.user_town_resident_count;

		// 街ランクの押下時処理上書き
		if (m_anm_town_info != null)
		{
			// The added click handler opens the level info popup from the first UIButton found
			// under the town info panel.
			UIButton buttonClose = m_anm_town_info.gameObject.GetComponentInChildren<UIButton>();
			if (buttonClose != null)
			{
				buttonClose.onClick.Add(new EventDelegate(OnPressTownInfoNextLevel));
			}
		}

        // 箱庭ポイント
        var self = this.transform;
        Transform baseTrans = null;

        // The hakoniwa point nodes are optional. When HakoniwaPoint is absent, these fields stay
        // null, and PlayGetHakoniwaExp and Reset skip them.
        baseTrans = self.FindChild("HakoniwaPoint");
        if(baseTrans != null) {
            m_trans_hakoniwa = baseTrans;
            m_anim_hakoniwa_exp = baseTrans.GetComponent<Animator>();
            m_go_hakoniwa_plus_count = baseTrans.Find("PlusCount").gameObject;
            m_label_hakoniwa_plus_count = baseTrans.FindChild("PlusCount/Lbl1_Count").GetComponent<UILabel>();
        }

        // 次のLvラベル調整
        var nextLevel = self.FindChild("NextLevel/Lbl1_Title");
        if(nextLevel) {
            m_next_level_title_label = nextLevel.GetComponent<UILabel>();
        }
	}

	// 毎フレーム更新です
	protected override void Update()
	{
		// Nothing runs until the global object reports standby, including the base update and the
		// label refresh.
		if( !GlobalObject.Instance.isStandby ) return;

		// 呼んでおく
		base.Update();

		if (m_level_up_anm_flag == true)
		{
			UpdateLevelupDirection();
		}
		else
		{
			// A difference in level, exp or parameter count from the cache starts the animation.
			// The gauge sound is skipped when the parameter count changed.
			bool bLevel = m_town_level == GlobalObject.Instance.serverTownUserChache.user_town.level ? false : true;
			bool bExp = m_town_exp == GlobalObject.Instance.serverTownUserChache.user_town.exp ? false : true;
			bool bMax = m_town_level_max == GlobalObject.Instance.serverTownStaticChache.town_params.Count ? false : true;
			if (bLevel || bExp || bMax) {
				if( bMax == false ){
					SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_GAUGE_UP );
				}
				InitLevelupDirection();
			}
		}

		// Labels are redrawn every frame, so values moved by the animation appear at once.
		_UpdateTownLabel();
	}

	// ラベルの情報を更新
	private void _UpdateTownLabel()
	{
		m_label_town_level.text = m_town_level.ToString();
		m_label_town_ring.text = ServerCache.cacheUserData.ring.ToString();

		if (m_next_level_param != null)
		{
			// Remaining exp is the next level's total_exp minus the shown exp, clamped at zero.
			int toNextLevel = (int)(m_next_level_param.total_exp - m_town_exp);
			if (toNextLevel < 0) toNextLevel = 0;
			m_label_town_next_level_exp.text = toNextLevel.ToString();

			// The gauge shows progress within the current level, e.g. a previous total of 100, a
			// next total of 300 and a shown exp of 250 give (250-100)/200 = 0.75. A span that is
			// not positive leaves the gauge full.
			int prev_level_exp = TownUtility.GetNeedTotalExp(m_town_level);

			float gauge_per = 1.0f;
			float diff = m_next_level_param.total_exp - prev_level_exp;
			if (diff > 0f)
			{
				gauge_per = (m_town_exp - prev_level_exp) / diff;
			}

			m_spr_town_next_level_gauge.fillAmount = gauge_per;
		}
		else
		{
			m_label_town_next_level_exp.text = "0";
			m_spr_town_next_level_gauge.fillAmount = 1.0f;
		}

		// 住民の数
		_UpdateResidentCount();
	}

	// カウント更新
	private void _UpdateResidentCount(){
		// The step is the gap times m_resident_add_speed / 10, truncated, with a minimum of 1.
		// With a gap of 100 and a speed of 0.5 the count rises by 5, and a gap of 10 gives 0,
		// which is raised to 1. When the shown count is at or above the cache, it snaps to the
		// cached value, so decreases show at once.
		if (m_draw_resident_count < GlobalObject.Instance.serverTownUserChache.user_town_resident_count)
		{
			int value = GlobalObject.Instance.serverTownUserChache.user_town_resident_count - m_draw_resident_count;
			value = (int)(value * m_resident_add_speed / 10f);
			value = Mathf.Max( 1, value );
			m_draw_resident_count += value;
		}
		else m_draw_resident_count = GlobalObject.Instance.serverTownUserChache.user_town_resident_count;

		m_label_town_resident.text = m_draw_resident_count.ToString();
	
	}

	// Uiレベルアップの演出開始するための初期化
	private void InitLevelupDirection()
	{
		m_level_up_anm_flag = true;

		m_town_level_before = m_town_level;

		int town_exp = GlobalObject.Instance.serverTownUserChache.user_town.exp - (int)m_town_exp;
		// The exp gap is spread over two seconds of frames at Application.targetFrameRate, e.g. a
		// gap of 120 at 60 fps adds 1 per frame.
		m_town_exp_add = town_exp / (2.0f * Application.targetFrameRate);

		// With no parameters for the next level the town is at its top level. The shown values
		// then jump straight to the cache, and the animation flag is cleared again.
		GameClass.TownParam townParam = TownUtility.GetTownParam(m_town_level + 1);
		if (townParam != null)
		{
			m_next_level_param = townParam;
		}
		else
		{
			m_town_level = GlobalObject.Instance.serverTownUserChache.user_town.level;
			m_town_exp = GlobalObject.Instance.serverTownUserChache.user_town.exp;
			m_level_up_anm_flag = false;
		}

		// Refreshing the count here stops the parameter-count check in Update from triggering
		// again.
		m_town_level_max = GlobalObject.Instance.serverTownStaticChache.town_params.Count;
	}

	// レベルアップ時の更新処理
	private void UpdateLevelupDirection()
	{
		// Crossing the next level's threshold raises the shown level by one and resets the shown
		// exp to that level's required total, then looks up the following threshold. At the top
		// level the old parameters are kept, so the threshold never becomes null.
		m_town_exp += m_town_exp_add;

		// 経験値が超えたら次のレベル閾値設定
		if ((int)m_town_exp >= m_next_level_param.total_exp)
		{
			m_town_level++;
			m_next_level_param = TownUtility.GetTownParam(m_town_level + 1) ?? m_next_level_param;
			int exp = TownUtility.GetNeedTotalExp(m_town_level);
			if (exp >= 0)
			{
				m_town_exp = exp;
			}
		}

		// オーバーしたら修正
		if (m_town_level == GlobalObject.Instance.serverTownUserChache.user_town.level)
		{
			// When the shown level matches the cache, exp is clamped so the increment never shows
			// past the cached value.
			if ((int)m_town_exp >= GlobalObject.Instance.serverTownUserChache.user_town.exp)
			{
				m_town_exp = GlobalObject.Instance.serverTownUserChache.user_town.exp;
			}
		}

		// 最後の更新処理
		if (TownUtility.IsTownRankMax(m_town_level) || (m_town_level >= GlobalObject.Instance.serverTownUserChache.user_town.level && (int)m_town_exp >= GlobalObject.Instance.serverTownUserChache.user_town.exp))
		{
			// The run ends at max rank, or once both the level and the exp have reached the cache.
			// The shown values are then set exactly to the cache.
			m_town_level = GlobalObject.Instance.serverTownUserChache.user_town.level;
			m_town_exp = GlobalObject.Instance.serverTownUserChache.user_town.exp;

			if (TownPopupManager.instance != null) {
				// While the popup manager's warehouse gauge is still running, the animation stays
				// open and this check repeats next frame, so the rank-up popup waits for it.
				if (TownPopupManager.instance.warehouse_gauge != null && TownPopupManager.instance.warehouse_gauge.isEnd == false) {
					return;
				}
			}

			m_level_up_anm_flag = false;

			// Refreshed once more after the level settles, so the gauge and the remaining exp use the
			// final level's threshold.
			m_next_level_param = TownUtility.GetTownParam(m_town_level + 1);
			// A popup is queued only when the level rose during this run. The starting level is
			// passed to it, and afterwards m_town_level_before moves to the cache level, so
			// isRankup turns false.
			if (m_town_level_before < m_town_level)
			{
                if (TownPopupManager.instance != null)
                {
                    TownPopupManager.instance.AddTownPopup<PopupTownRankUp>("Popup/PopupTownRankUp", m_town_level_before);
                }
                    // オブジェクト指向的にはイマイチだが、PopupTownRankUpのClose時に直接呼んでこれるようにする
                m_town_level_before = GlobalObject.Instance.serverTownUserChache.user_town.level;
			}


		}
	}

	// ランクアップしているかどうか
	public bool isRankup { get { return (m_town_level_before < GlobalObject.Instance.serverTownUserChache.user_town.level); } }

	// ユーザー情報ボタン押下
	public void OnPressUserInfoButton()
	{
		// The flag tracks whether the user info panel is open. The object is activated only on
		// opening and is left active after Close plays.
		if (m_user_info_flag == false)
		{
			m_anm_user_info.Play("Open");
			m_anm_user_info.gameObject.SetActive(true);
			m_user_info_flag = true;
		}
		else
		{
			m_anm_user_info.Play("Close");
			m_user_info_flag = false;
		}
	}

	// 街ランクボタン押下
	public void OnPressTownInfoButton()
	{
		if (m_town_info_flag == false)
		{
            SoundUtil.PlaySE_PositiveButton();
			m_anm_town_info.Play("Open");
			m_town_info_flag = true;
            // The next-level title label is forced to rebuild its text each time the panel opens
            // or closes.
            if(m_next_level_title_label) {
                m_next_level_title_label.MarkAsChanged();
                m_next_level_title_label.ProcessText();
            }
		}
		else
		{
            SoundUtil.PlaySE_NegativeButton();
			m_anm_town_info.Play("Close");
			m_town_info_flag = false;
            if(m_next_level_title_label) {
                m_next_level_title_label.MarkAsChanged();
                m_next_level_title_label.ProcessText();
            }
		}
	}

	// 街ランク情報通知表ボタン
	public void OnPressTownInfoNextLevel()
	{
		if (TownPopupManager.instance != null)
		{
			TownPopupManager.instance.AddTownPopup<PopupTownLevelInfo>("Popup/PopupTownLevelInfo");
		}
        SoundUtil.PlaySE_PositiveButton();
	}

    // 箱庭経験値取得アニメーション再生
    public void PlayGetHakoniwaExp(int plusPt) {
        if(m_anim_hakoniwa_exp != null) {
            // Play restarts the Get state from time zero on layer 0, even if it is already
            // playing.
            m_anim_hakoniwa_exp.Play("Get", 0, 0.0f);
        }

        if(m_label_hakoniwa_plus_count != null) {
            m_label_hakoniwa_plus_count.text = plusPt.ToString();
        }
    }

	// リセット
	public override void Reset()
	{
		base.Reset();

		// Reset snaps the shown resident count to the cache, hides the pending plus count and
		// clears any rank-up record by setting the start level to the cache level.
		m_draw_resident_count = GlobalObject.Instance.serverTownUserChache.user_town_resident_count;

        // 箱庭取得中のポイント初期化
        if(m_go_hakoniwa_plus_count != null) {
            m_go_hakoniwa_plus_count.SetActive(false);
        }

		m_town_level_before = GlobalObject.Instance.serverTownUserChache.user_town.level;
	}
}
