/*
 * Renders one achievement row in a list. SetData stores the achievement record, Draw copies its
 * title, formatted description, level, progress and status into the row's labels and toggles, and
 * AttachIcon can spawn the reward icon. The stored record is the row's only state, and GetData
 * hands it back so a list owner can match rows to fresh data by id. The receive button runs
 * OnClickReceiveReward, which may pass through a confirmation popup before ServerAchieveReward
 * sends the claim. The icon handler and the claim path both first require this row's popup to be
 * the active one and the achievement popup to be fully open.
 */
using System;
using UnityEngine;

public class AchievementItem : GMonoBehaviour
{
    [SerializeField]
    private UILabel m_progress_current_count_label;

    [SerializeField]
    private UILabel m_progress_max_count_label;

    [SerializeField]
    private UILabel m_title_label;

    [SerializeField]
    private UILabel m_contents_label;

    [SerializeField]
    private UILabel m_level_label;

    [SerializeField]
    private UISprite m_progress_bar;

    [SerializeField]
    private Transform m_item_attach;

    [SerializeField]
    private Transform m_hero_attach;

    [SerializeField]
    private GameObject m_mission_count;

    [SerializeField]
    private GameObject m_button_parent;

    [SerializeField]
    private GameObject m_accept;

    [SerializeField]
    private UILabel m_limit_text;

    private GameClass.AchievementInfo.AchievementData m_achievement;

    /// <summary>
    /// Draw always runs, but the icon step is skipped when _attach_icon is false. Each AttachIcon
    /// call creates a new icon under m_item_attach.
    /// </summary>
    public void SetData(GameClass.AchievementInfo.AchievementData _achievement, bool _attach_icon = true)
    {
        this.m_achievement = _achievement;
        this.Draw();
        if (_attach_icon)
        {
            this.AttachIcon();
        }
    }

    public GameClass.AchievementInfo.AchievementData GetData()
    {
        return this.m_achievement;
    }

    private void Draw()
    {
        this.m_title_label.text = this.m_achievement.title;
        // The description is a format string whose {0} receives goal_value. For example, "Clear
        // {0} stages" with a goal of 10 reads "Clear 10 stages".
        this.m_contents_label.text = string.Format(this.m_achievement.description, this.m_achievement.goal_value);
        this.m_level_label.text = this.m_achievement.level.ToString();
        this.m_progress_current_count_label.text = this.m_achievement.progress_value.ToString();
        this.m_progress_max_count_label.text = this.m_achievement.goal_value.ToString();
        // Both sides are cast to float so the ratio keeps its fraction: progress 3 of goal 10
        // gives 0.3, where integer division would give 0. Progress above the goal yields a value
        // over 1.
        this.m_progress_bar.fillAmount = (float)this.m_achievement.progress_value / (float)this.m_achievement.goal_value;
        // Exactly one of the mission counter and the button group is visible: the counter while
        // the achievement is in CHALLENGE, the buttons in any other state. The accepted mark also
        // appears once the reward is received.
        this.m_mission_count.SetActive(this.m_achievement.clear_flag == GameClass.AchievementInfo.eClearFlag.CHALLENGE);
        this.m_button_parent.SetActive(this.m_achievement.clear_flag != GameClass.AchievementInfo.eClearFlag.CHALLENGE);
        this.m_accept.SetActive(this.m_achievement.clear_flag == GameClass.AchievementInfo.eClearFlag.REWARD_RECEIVED);
        // Only ANYTIME achievements write the limit text, so for other types the label keeps
        // whatever it already shows. An event_time_id above zero shows that event's end date;
        // otherwise the no-limit text is used.
        if (this.m_achievement.achievement_type == GameClass.AchievementInfo.eAchievementType.ANYTIME)
        {
            if (this.m_achievement.event_time_id > 0)
            {
                DateTime eventEndDate = EventManager.GetEventEndDate(this.m_achievement.event_time_id);
                this.m_limit_text.text = string.Format(StaticTextLoader.GetCommonTextByKey("EventAchievementLimit"), eventEndDate.ToString(StaticTextLoader.GetCommonTextByKey("DateString_Normal")));
            }
            else
            {
                this.m_limit_text.text = StaticTextLoader.GetCommonTextByKey("AchievementLimitNull");
            }
        }
    }

    /// <summary>
    /// Builds the reward icon from reward_type and reward_id. Only icons that carry an IconItem get
    /// the count, rarity and press handlers; other icon kinds are shown without them.
    /// </summary>
    private void AttachIcon()
    {
        IconBase icon = IconBase.Create(this.m_item_attach, this.m_achievement.reward_type, this.m_achievement.reward_id);
        IconItem item_icon = icon.GetComponent<IconItem>();
        if (item_icon != null)
        {
            // Shows reward_value as the count badge; for example, a reward of 5 shows 5.
            item_icon.SetActive_Count(true, new int?(this.m_achievement.reward_value));
            item_icon.SetActive_Rarity(true, 0);
            // One delegate serves both tap and long press. Its first parameter is bound to the
            // icon's item data, which reaches IconLongPressEvent as _item_data.
            EventDelegate eventDelegate = new EventDelegate(this, "IconLongPressEvent");
            eventDelegate.parameters[0].value = item_icon.itemData;
            item_icon.SetLongPress(eventDelegate);
            item_icon.SetButtonEvent(eventDelegate);
        }
        // Runs for every icon kind so the icon takes this row's layer, which Unity cameras use to
        // decide what they render.
        OKUtility.SetLayerRecursive(icon.gameObject, base.gameObject.layer);
    }

    private void IconLongPressEvent(GameClass.ItemInfo.ItemData _item_data)
    {
        // Ignores presses while another popup sits above this row's popup or while the achievement
        // popup has not reached OPEN_DONE.
        if (PopupListManager.instance.IsActivePopupORNothingActivePopup(PopupListManager.FindParentPopup(base.transform)) && PopupAchievement.GetState() == PopupController.eState.OPEN_DONE)
        {
            SoundUtil.PlaySE_PositiveButton();
            PopupListManager.instance.Open<PopupItemInfo>(_item_data, null).SetView(PopupItemInfo.eViewType.SIMPLE);
        }
    }

    public void OnClickReceiveReward()
    {
        if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(PopupListManager.FindParentPopup(base.transform)))
        {
            return;
        }
        if (PopupAchievement.GetState() != PopupController.eState.OPEN_DONE)
        {
            return;
        }
        SoundUtil.PlaySE_PositiveButton();
        // For item rewards, CannotSellItemCheck may open its own popup carrying
        // ServerAchieveReward as the follow-up. When it returns true this method stops and leaves
        // the claim to that popup.
        if (this.m_achievement.reward_type == GameClass.eAssetType.ITEM && CannotSellItemCheck.CheckAndOpenPopup(this.m_achievement.reward_id, this.m_achievement.reward_value, new EventDelegate(new EventDelegate.Callback(this.ServerAchieveReward))))
        {
            return;
        }
        // A positive overflow_value sends the claim through a warning popup's callback; zero or
        // less sends it at once.
        int overflow_value = ServerCache.cacheGameData.itemInfo.RecieveItemOverFlowValue(this.m_achievement.reward_id, this.m_achievement.reward_value);
        if (overflow_value > 0)
        {
            PopupListManager.instance.Open<PopupCommonRecieveWarning>(overflow_value, new EventDelegate(new EventDelegate.Callback(this.ServerAchieveReward)));
        }
        else
        {
            this.ServerAchieveReward();
        }
    }

    public void ServerAchieveReward()
    {
        // Only a CLEAR achievement is claimed, so a call for a row in REWARD_RECEIVED or still in
        // CHALLENGE sends nothing. The request receives the value returned by
        // PopupAchievement.ReceiveAchievementReward.
        if (this.m_achievement.clear_flag == GameClass.AchievementInfo.eClearFlag.CLEAR)
        {
            WorldMapServerControl.ServerAccessReceiveAchievementReward(this.m_achievement, PopupAchievement.ReceiveAchievementReward());
        }
    }

}
