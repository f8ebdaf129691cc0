/*-----------------------------------*/
/**
 * クエストのリスト表示クラス（リスト１行分）
 */
using System;
using System.Collections;
using UnityEngine;
using GameClass;

/// <summary>
/// One row of the quest list. Init fills the stamina cost, mission marks, reward icon and banner
/// from the quest data, and OnEnable runs the event countdown when Init found an event time.
/// </summary>
public class BattleQuest : QuestListBase
{
    /*-----------------------------------*/
    /* 定数 */
    /*-----------------------------------*/
    /*-----------------------------------*/
    /* メンバー変数 */
    /*-----------------------------------*/
    [SerializeField] private Transform m_parent_reward_icon = null; // 報酬アイコンの親.
    [SerializeField] private GameObject m_obj_mission = null;   // ミッション全体
    [SerializeField] private GameObject m_obj_mission1 = null;  // ミッション1

    [SerializeField] private GameObject m_obj_mission2 = null;  // ミッション2

    [SerializeField] private GameObject m_obj_mission3 = null;  // ミッション3

    /// <summary>
    /// Each clear mark is shown from its own is_cleared_missionN flag, apart from whether that
    /// mission exists.
    /// </summary>
    [SerializeField] private GameObject m_obj_mission1_clear = null;
    [SerializeField] private GameObject m_obj_mission2_clear = null;
    [SerializeField] private GameObject m_obj_mission3_clear = null;

    [SerializeField] private UILabel m_label_quest_difficulty = null;   // 難易度文字列（段位）
    [SerializeField] private UILabel m_label_need_stamina = null;   // 必要スタミナ数字

    /// <summary>
    /// This animator is shown or hidden by SetActiveDisableMask and plays "UnLock" in
    /// PlayBattleQuestAnime.
    /// </summary>
    [SerializeField] private Animator m_lock_quest_mask = null; // クエスト解除演出用マスク（ロック状態）
    [SerializeField] private GameObject m_obj_select = null;		// 選択枠

    [SerializeField] private UILabel m_challenge_count = null;	// 挑戦残数
    [SerializeField] private GameObject m_clear_mask = null; // クリアマスク.

    [SerializeField] private UILabel m_quest_time_count = null; // クエストの残り時間表示.

    [SerializeField] private BannerIllust m_banner = null;

    /*-----------------------------------*/
    /* プロパティ */
    /*-----------------------------------*/
    /*-----------------------------------*/
    /* 関数 */
    /*-----------------------------------*/
    private bool m_lock_quest = false;
    /// <summary>
    /// Set in Init from the quest's event time or, failing that, its stage's event time; OnEnable
    /// shows the countdown only when it is non-null.
    /// </summary>
    private GameClass.EventTimes m_event_time;
    /// <summary>
    /// Guards against running two countdown coroutines at once.
    /// </summary>
    private bool m_updating_remain_time;
    /// <summary>
    /// The day and hour format texts are loaded once on first use and then reused.
    /// </summary>
    private string m_hour_string = string.Empty;
    private string m_day_string = string.Empty;
    /// <summary>
    /// The last values drawn; -1 means nothing was drawn yet, so the first pass always writes the
    /// label.
    /// </summary>
    private int m_prev_days = -1;
    private int m_prev_hours = -1;
    private int m_prev_minutes = -1;
    private int m_prev_seconds = -1;

    /**
     * 有効化時に残り時間を検出して表示.
     */ 
    private void OnEnable()
    {
        // Runs each time the row becomes active, so a row that is enabled before Init sets
        // m_event_time hides the timer.
        if (null != m_event_time)
        {
            m_quest_time_count.transform.parent.gameObject.SetActive(true);
            // Unity stops a behaviour's coroutines when its object is disabled, which would leave
            // the guard stuck at true; clearing it lets the countdown restart.
            m_updating_remain_time = false;
            StartCoroutine(UpdateEventRemainTime(m_event_time));
        }
        else
        {
            m_quest_time_count.transform.parent.gameObject.SetActive(false);
        }
    }

    /**
     * 初期化
     */
    public override void Init(Transform _parent, GameClass.QuestBase _quest_data)
    {
        base.Init(_parent, _quest_data);
        // null when the data is a different QuestBase type, such as a weapon quest. The cost then
        // stays at the raw need_stamina and no event time or banner is looked up.
        GameClass.Quest quest = m_quest_data as Quest;

        // スタミナ設定.
        int need_stamina = m_quest_data.need_stamina;
        if (null != quest)
        {
            float genkiRate = GetGenkiRate(quest);

            // The quest's own event time is tried first; the stage's event time is used only when
            // none matches.
            m_event_time = Array.Find(ServerCache.cacheGameData.event_times, (GameClass.EventTimes a) =>
            {
                return a.event_time_id == quest.event_time_id; //イベント
            });

            //イベント見つからなかったら、ステージのほうで
            if (m_event_time == null)
            {
                GameClass.Stage stage = WorldMapQuestInfo.FindStage(quest.stage_id);
                m_event_time = Array.Find(ServerCache.cacheGameData.event_times, (GameClass.EventTimes a) =>
                {
                    return a.event_time_id == stage.event_time_id; //イベント
                });
            }

            //勝利数が0になるとき、初回勝利は体験スタミナ
            if (quest.win_play_count == 0 && quest.trial_stamina > 0)
            {
                // A quest that has never been won and has a trial cost uses that cost, and the
                // event rate does not apply.
                need_stamina = quest.trial_stamina;
            }
            else
            {
                // The rate is applied, and the cast truncates: a base of 15 with a rate of 0.5
                // gives 7.5, shown as 7.
                need_stamina = (int)(m_quest_data.need_stamina * genkiRate);
            }
        }

        // ミッション達成状況表示.
        m_obj_mission.SetActive(m_quest_data.mission1_id > 0 || m_quest_data.mission2_id > 0 || m_quest_data.mission3_id > 0);

        m_obj_mission1.SetActive(m_quest_data.mission1_id > 0);
        m_obj_mission2.SetActive(m_quest_data.mission2_id > 0);
        m_obj_mission3.SetActive(m_quest_data.mission3_id > 0);
        m_obj_mission1_clear.SetActive(m_quest_data.is_cleared_mission1);
        m_obj_mission2_clear.SetActive(m_quest_data.is_cleared_mission2);
        m_obj_mission3_clear.SetActive(m_quest_data.is_cleared_mission3);

        m_label_quest_difficulty.text = m_quest_data.difficulty.ToString();
        m_label_need_stamina.text = need_stamina.ToString();

        // The color marks a cost above or below the base value; an equal cost leaves the label
        // color unchanged.
        if (need_stamina > m_quest_data.need_stamina)
        {
            m_label_need_stamina.color = GameClass.QuestBase.EXTRA_STAMINA_COLOR;
        }
        else if (need_stamina < m_quest_data.need_stamina)
        {
            m_label_need_stamina.color = GameClass.QuestBase.LESS_STAMINA_COLOR;
        }

        // 固定報酬.
        if (null != m_parent_reward_icon)
        {
            // The fixed reward icon always shows a JEWEL asset.
            IconCommon.Load();
            IconCommon iconCommon = IconCommon.Create(m_parent_reward_icon, "CommonIcon");
            iconCommon.SetData(GameClass.eAssetType.JEWEL);
        }

        // バナー読み込み
        if (null != quest && null != m_banner)
        {
            // Banner priority: a quest_ui_id match, then an event_time_id match, then the quest's
            // own banner_path. Nothing is loaded if all three are empty.
            string target_banner_name = string.Empty;
            foreach (var a in ServerCache.cacheGameData.worldMapQuestInfo.bannerInfo)
            {
                if (a.quest_ui_id == quest.quest_ui_id)
                {
                    target_banner_name = a.title_banner_path;
                    break;
                }
            }

            //クエスト特定のバナーがなかったらイベントバナー
            if (string.IsNullOrEmpty(target_banner_name))
            {
                foreach (var a in ServerCache.cacheGameData.worldMapQuestInfo.bannerInfo)
                {
                    // A quest with no event (id 0 or less) skips the event match at once.
                    if (quest.event_time_id <= 0)
                    {
                        break;
                    }

                    if (a.event_time_id == quest.event_time_id)
                    {
                        target_banner_name = a.title_banner_path;
                        break;
                    }
                }
            }

            //イベントバナーもなかったら通常バナー
            if (string.IsNullOrEmpty(target_banner_name))
            {
                 target_banner_name = quest.banner_path;
            }

            if (!string.IsNullOrEmpty(target_banner_name))
            {
                m_banner.Init(target_banner_name, true);
            }
        }
    }

    /**
     * クエスト選択時を開く
     */
    public void OnClickQuest()
    {
        // 通常クエストとして開く
        if (PopupSelectQuest.instance && m_quest_data is GameClass.Quest)
        {
            // Opens the normal quest detail; the tutorial setup that follows runs only on this
            // path.
            PopupSelectQuest.instance.OpenQuestDetail((GameClass.Quest)m_quest_data);

            // クエスト選択でのチュートリアル起動
            UITutorialManager.Setup(Tutorial.eFlags.AIR_SOUCE, 0);
        }
        // 進化クエストとして開く
        else if (PopupSelectQuestEvolution.instance && m_quest_data is GameClass.WeaponQuestInfo.WeaponQuest)
        {
            // A weapon quest opens its detail only when enable_flag is set; otherwise an error
            // window is shown.
            if (((GameClass.WeaponQuestInfo.WeaponQuest)m_quest_data).enable_flag)
            {
                PopupSelectQuestEvolution.instance.OpenQuestDetail((GameClass.WeaponQuestInfo.WeaponQuest)m_quest_data);
            }
            else
            {
                // このポップアップにいつまでもいるとクエスト受注時のログインボーナス演出がバグる（ポップアップをまたげないので）
                // そのため何かしらの理由でポップアップが開けない場合はポップアップを開かないように変更する
                if(!PopupListManager.instance.IsActivePopupORNothingActivePopup( PopupListManager.FindParentPopup( this.transform ) ) )
                {
                    return;
                }

                // クリアしていないのでエラーを出す
                PopupListManager.instance.Open<PopupCommonWindow>(
                    new PopupCommonWindow.CommonWindowParam(
                            PopupCommonWindow.eButtonType.OK_ONLY,
                            StaticTextLoader.GetCommonTextByKey("EvolutionError_Title"),
                            StaticTextLoader.GetCommonTextByKey("EvolutionError_CannotPlayQuest")
                    )
                );
            }
        }

    }

    /**
     * 非有効化マスク設定
     */
    public void SetActiveDisableMask(bool _flag)
    {
        m_lock_quest_mask.gameObject.SetActive(_flag);
    }

    /**
     * 選択枠の表示設定
     */
    public void SetActiveSelectObj(bool _flag)
    {
        m_obj_select.SetActive(_flag);
    }

    /**
     * クリアマスクの表示設定.
     */
    public void SetActiveClearMask(bool _flag)
    {
        m_clear_mask.SetActive(_flag);
    }

    /**
     * 挑戦残数の表示設定.
     */
    public void SetActiveChallengeCount(bool _flag, int _challenge_count)
    {
        m_challenge_count.text = _challenge_count.ToString();
        // The label's grandparent is the object that is shown or hidden. The count text is written
        // even when it is being hidden.
        GameObject root_obj = m_challenge_count.transform.parent.parent.gameObject;
        if (root_obj != null)
        {
            root_obj.SetActive(_flag);
        }
    }

    /**
     * クエストロックフラグON
     */
    public void OnLockQuest()
    {
        // Only stores the flag; IsLockQuest reads it back, and no display changes here.
        m_lock_quest = true;
    }

    /**
     * クエストロックフラグOFF
     */
    public void OffLockQuest()
    {
        m_lock_quest = false;
    }

    /**
     * クエストロックフラグ取得
     */
    public bool IsLockQuest()
    {
        return m_lock_quest;
    }

    /// <summary>
    /// ロックされたクエスト解除時の再生
    /// </summary>
    public void PlayBattleQuestAnime()
    {
        m_lock_quest_mask.Play("UnLock");
    }

    /**
     * イベントの残り時間更新.
     */ 
    private IEnumerator UpdateEventRemainTime( GameClass.EventTimes event_times )
    {
        // A second start while one countdown runs ends at once.
        if (m_updating_remain_time) yield break;
        m_updating_remain_time = true;
        // The hour, minute and second caches are reset so the new run redraws them; the day cache
        // is left as it is.
        m_prev_hours = -1;
        m_prev_minutes = -1;
        m_prev_seconds = -1;
        while (true)
        {
            TimeSpan remainTime = event_times.end_time_dt - GlobalObject.Instance.serverTime.serverDateTime;
            // Starts from the current text, so a branch that finds no change leaves the label
            // untouched.
            string remainTimeStr = m_quest_time_count.text;

            // 時間になったら何もせず終了.
            if( event_times.end_time_dt <= GlobalObject.Instance.serverTime.serverDateTime )
            {
                remainTimeStr = "00:00";
                m_quest_time_count.text = remainTimeStr;
                break;
            }

            // Format choice: 1 day 3 hours uses the day text with 1; 2 hours 30 minutes uses the
            // hour text with 2; 0 hours 5 minutes 9 seconds gives "05:09".
            if (remainTime.Days >= 1)
            {
                if (string.IsNullOrEmpty(m_day_string))
                {
                    //00日
                    m_day_string = StaticTextLoader.GetCommonTextByKey("Day");
                }

                if( m_prev_days != remainTime.Days )
                {
                    remainTimeStr = string.Format( m_day_string , remainTime.Days );
                    m_prev_days = remainTime.Days;
                }
            }
            else if (remainTime.Hours < 1)
			{
				if( m_prev_minutes != remainTime.Minutes || m_prev_seconds != remainTime.Seconds )
				{
					remainTimeStr = string.Format( "{0:D2}:{1:D2}" , remainTime.Minutes , remainTime.Seconds );
					m_prev_minutes = remainTime.Minutes;
					m_prev_seconds = remainTime.Seconds;
				}
			}
			else
			{
                if (string.IsNullOrEmpty(m_hour_string))
                {
                    //00時間
                    m_hour_string = StaticTextLoader.GetCommonTextByKey("Hour");
                }

                if ( m_prev_hours != remainTime.Hours )
				{
					remainTimeStr = string.Format( m_hour_string , remainTime.Hours );
					m_prev_hours = remainTime.Hours;
				}
			}

			// The label is written only when the text differs, which avoids redrawing it every
			// frame.
			if( remainTimeStr != m_quest_time_count.text )
			{
				m_quest_time_count.text = remainTimeStr;
			}

            // Checks once per frame until the end time is reached.
            yield return null;
        }
        // Reached only after the end-time break, so the guard is released for a later start.
        m_updating_remain_time = false;
    }

    /// <summary>
    /// Returns a multiplier for the base stamina, starting at 1. With a description of "2" it
    /// becomes 0.5; if extra_stamina_rate is 150 and the stage check below fails, 0.5 * 1.5 gives
    /// 0.75.
    /// </summary>
    public static float GetGenkiRate(Quest quest)
    {
        float need_stamina = 1f;
        if (null != quest)
        {
            EventTimes stamina_event_data = EventManager.GetParamChangeEventData(WorldMapQuestInfo.FindStage(quest.stage_id).event_group_id, EventManager.eCategory.STAMINA_HALF);

            if (null != stamina_event_data)
            {
                // The event's description text is parsed as an integer divisor; a value of 0 or
                // less leaves the multiplier unchanged, and text that is not numeric makes
                // Int32.Parse throw.
                int rate = Int32.Parse(stamina_event_data.description);
                if (rate > 0)
                {
                    need_stamina /= rate;
                }
            }

            // The extra rate applies only when the stage fails the playable check for the current
            // difficulty and the quest has a positive extra_stamina_rate.
            if (!WorldMapQuestInfo.FindStage(quest.stage_id).IsPlayable(WorldMapManager.difficulty, false, true, true) && 0 < quest.extra_stamina_rate)
            {
                need_stamina *= ((float)quest.extra_stamina_rate / 100f);
            }
        }

        return need_stamina;
    }
}
