/*
 * Shows the player's achievements in two tabbed lists, anytime and weekly, with badges counting
 * cleared entries and a countdown to the weekly deadline. SetData stores the achievement info and
 * snapshots the cached user, and IsFinishLoad draws the list once that info is present. The static
 * _instance lets the server reward callback from ReceiveAchievementReward update whichever popup
 * is open. Tab clicks switch m_achievement_type and redraw. Update refreshes the countdown each
 * frame and closes the popup once server time passes the weekly limit.
 */
using UnityEngine;
using System;
using GameClass;
using System.Collections.Generic;

public class PopupAchievement : PopupController
{
    private enum TimeUnit
    {
        Day,
        Hour,
        Minutes,
        Second
    }

    #region private serialized property

    [SerializeField] private AchievementListManager m_achievement_anytime;
    [SerializeField] private AchievementListManager m_achievement_weekly;

    [SerializeField] UILabel m_achievement_weekly_limit;

    [SerializeField] GameObject m_select_anytime_btn;
    [SerializeField] GameObject m_select_weekly_btn;

    [SerializeField] GameObject m_anytime_badge;
    [SerializeField] GameObject m_weekly_badge;
    #endregion

    GameClass.AchievementInfo m_achievement_info;
    /// <summary>
    /// Weekly is the tab shown when the popup first draws.
    /// </summary>
    GameClass.AchievementInfo.eAchievementType m_achievement_type = GameClass.AchievementInfo.eAchievementType.WEEKLY;

    /// <summary>
    /// User data captured before a reward is claimed, so the rank-up popup can compare old and new
    /// values. It is static because the reward callback runs without an instance reference.
    /// </summary>
    static GameClass.User m_before_user;
    readonly Dictionary<TimeUnit, string> m_time_unit_text_dictionary = new Dictionary<TimeUnit, string>();

	#region override function
    static PopupAchievement _instance = null;

	protected override void Awake()
    {
        base.Awake();
        _instance = this;
        LoadConstantTexts();
    }

    void LoadConstantTexts()
    {
        m_time_unit_text_dictionary.Clear();

        for (int i = 0; i < Enum.GetNames(typeof(TimeUnit)).Length; ++i)
        {
            // Each unit's format text is loaded by the enum name used as the key, for example
            // "Day" for TimeUnit.Day. The cast works because the enum values run 0 to 3 in
            // declaration order.
            m_time_unit_text_dictionary[(TimeUnit)i] = StaticTextLoader.GetCommonTextByKey(((TimeUnit)i).ToString());
        }

        GC.Collect();
    }

    public override void SetData (object _arg)
	{
		base.SetData (_arg);

        m_achievement_info = (GameClass.AchievementInfo)_arg;
        m_before_user = ServerCache.cacheUserData;
	}

	protected override void Load()
	{
		base.Load ();

        IconCommon.Load();
	}

    protected override bool IsFinishLoad()
    {
        // Loading counts as finished only after SetData has supplied the achievement info, and the
        // list is drawn at that point.
        bool bfinishload = m_achievement_info != null;
        if (bfinishload)
        {
            DrawList();
        }

        return bfinishload;
    }

    private void DrawList()
    {
        // Both list managers are null-checked before being shown or hidden, but the switch below
        // calls the selected one directly.
        if (m_achievement_anytime)
        {
            m_achievement_anytime.gameObject.SetActive(m_achievement_type == AchievementInfo.eAchievementType.ANYTIME);
        }
        if (m_achievement_weekly)
        {
            m_achievement_weekly.gameObject.SetActive(m_achievement_type == AchievementInfo.eAchievementType.WEEKLY);
        }

        Common.GoSetActive(m_select_anytime_btn, m_achievement_type == AchievementInfo.eAchievementType.ANYTIME);
        Common.GoSetActive(m_select_weekly_btn, m_achievement_type == AchievementInfo.eAchievementType.WEEKLY);

        switch (m_achievement_type)
        {
            case AchievementInfo.eAchievementType.ANYTIME:
                m_achievement_anytime.DrawAchievement(m_achievement_info.GetSortAchievements(), AchievementInfo.eAchievementType.ANYTIME);
                
                break;
            case AchievementInfo.eAchievementType.WEEKLY:
                m_achievement_weekly.DrawAchievement(m_achievement_info.GetSortAchievementWeekly(), AchievementInfo.eAchievementType.WEEKLY);
 
               break;
            default:
                break;
        }

        DrawBadgeCount();
    }
    #endregion

    #region function

    public static WorldMapServerControl.ServerAccessReceiveAchievementRewardCallback ReceiveAchievementReward()
	{
		// The returned callback swaps in the fresh achievement info from the server. It consumes
		// one cleared-achievement count, never going below zero, and redraws if the popup is still
		// alive. It then shows a reward popup whether or not this popup exists.
		return 
			(AchievementInfo _achievement_info, ReceiveReward recieve_data) => 
		{
            if (_instance)
            {
                _instance.m_achievement_info = _achievement_info;

                if (ServerCache.cacheGameData.AchievementClearCount > 0)
                {
                    ServerCache.cacheGameData.AchievementClearCount--;
                    WorldMapInformation.DrawBadgeAchievement();
                }

                _instance.DrawList();
                _instance.DrawBadgeCount();
            }

            if (recieve_data.origine_content_type == eAssetType.USER_EXP)
            {
                // The rank-up popup receives the snapshot taken before this claim, and the
                // snapshot then moves to the current cache so the next experience reward compares
                // from here.
                PopupListManager.instance.Open<PopupUserRankUp>(m_before_user);
                m_before_user = ServerCache.cacheUserData;

                WorldMapInformation.DrawBadgeEvent();
            }
            else
            {
                PopupListManager.instance.Open<PopupCommonRewardRecieve>(recieve_data);
            }
		};
	}

    public static eState GetState()
    {
        if (_instance)
        {
            return _instance.state;
        }
        // With no live instance the popup reports itself as fully closed.
        return PopupController.eState.CLOSE_DONE;
    }

    #endregion
    #region 汎用性の高いpublic関数

    /// <summary>
    /// Call from Button
    /// </summary>
    public void OnClickClose()
    {
        // Clicks are ignored unless this popup passes the active-popup check.
        if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this))
        {
            return;
        }

        SoundUtil.PlaySE_NegativeButton();

        Close();
    }

    public void OnDestroy()
    {
        // Clears the static snapshot so it does not outlive the popup.
        m_before_user = null;
    }

    public void OnClickChangeAchievement_Anytime()
    {
        if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this))
        {
            return;
        }

        // The click sound plays even when the chosen tab is already selected. Only the redraw is
        // skipped.
        SoundUtil.PlaySE_PositiveButton();

        if (m_achievement_type == AchievementInfo.eAchievementType.ANYTIME)
        {
            return;
        }

        m_achievement_type = AchievementInfo.eAchievementType.ANYTIME;
        DrawList();
    }

    public void OnClickChangeAchievement_Weekly()
    {
        if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this))
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        if (m_achievement_type == AchievementInfo.eAchievementType.WEEKLY)
        {
            return;
        }

        m_achievement_type = AchievementInfo.eAchievementType.WEEKLY;
        DrawList();
    }

    #endregion
    #region private

    public void DrawBadgeCount()
    {
        // Both badges are recounted every time, so the unselected tab's badge also stays current.
        SetBadgeCount(m_anytime_badge, GetClearAchievementCount(m_achievement_info.GetSortAchievements()));
        SetBadgeCount(m_weekly_badge, GetClearAchievementCount(m_achievement_info.GetSortAchievementWeekly()));
    }

    private int GetClearAchievementCount(AchievementInfo.AchievementData[] _achievement_datas)
    {
        // A null list counts as zero cleared achievements. Otherwise, for example, five entries
        // with two marked CLEAR give 2.
        if (_achievement_datas == null)
        {
            return 0;
        }

        return Array.FindAll(_achievement_datas, x => x.clear_flag == GameClass.AchievementInfo.eClearFlag.CLEAR).Length;
    }

    private static void SetBadgeCount(GameObject _badge_game_object, int _clear_count)
    {
        bool isDispBadgeCount = _clear_count > 0;
        if (isDispBadgeCount)
        {
            // The count label is written only when the badge will be visible, and a count of 0
            // just hides the badge.
            Common.ComponentFindChild<UILabel>(_badge_game_object, "Lbl1_Count").text = _clear_count.ToString();
        }

        Common.GoSetActive(_badge_game_object, isDispBadgeCount);
    }

    private void UpdateTimeLimitText()
    {
        // Picks the largest unit with a value of at least 1. For example, 1 day 5 hours shows 1
        // with the Day text, 3 hours 20 minutes shows 3 with the Hour text, and 45 seconds shows
        // 45 with the Second text.
        TimeSpan timeSpan = ServerManager.GetAchievementInformation.instance.GetWeeklyLimitDate() - GlobalObject.Instance.serverTime.serverDateTime;

        if (timeSpan.Days >= 1)
        {
            SetLimitText(TimeUnit.Day, timeSpan.Days);
        }
        else if (timeSpan.Hours >= 1)
        {
            SetLimitText(TimeUnit.Hour, timeSpan.Hours);
        }
        else if (timeSpan.Minutes >= 1)
        {
            SetLimitText(TimeUnit.Minutes, timeSpan.Minutes);
        }
        else
        {
            SetLimitText(TimeUnit.Second, timeSpan.Seconds);
        }
    }

    private void SetLimitText(TimeUnit _time_unit, int _num)
    {
        // The number is inserted into the unit's loaded format text.
        m_achievement_weekly_limit.text = string.Format(m_time_unit_text_dictionary[_time_unit], _num);
    }

    public override void Update()
    {
        base.Update();

        // Once the weekly deadline has passed, the popup starts closing, but the countdown text is
        // still refreshed this frame.
        if (ServerManager.GetAchievementInformation.instance.GetWeeklyLimitDate() < GlobalObject.Instance.serverTime.serverDateTime)
        {
            Close();
        }

        UpdateTimeLimitText();
    }

    #endregion
}
