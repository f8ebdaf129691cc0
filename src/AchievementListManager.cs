/*
 * Keeps a grid of achievement rows in step with a new array of achievement data while reusing rows
 * that still apply. DrawAchievement splits the current rows into kept and removed, using
 * achievement id and the visibility rule in TimeAndPremiseCheck. It destroys the removed rows,
 * refreshes the kept ones in place, and clones m_select_item_obj for each visible achievement that
 * has no row yet. The combined list is then sorted by priority, which sets the sibling order
 * before the grid is repositioned. GetAchievementRewardType later searches m_achievement_list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AchievementListManager : GMonoBehaviour
{
    /// <summary>
    /// Template row: it is hidden and only cloned; the list holds the clones, not the template.
    /// </summary>
    [SerializeField]
    private AchievementItem m_select_item_obj;

    [SerializeField]
    private UIGrid m_grid;

    private List<AchievementItem> m_achievement_list = new List<AchievementItem>();

    private GameClass.AchievementInfo.AchievementData[] m_achievements;

    public void DrawAchievement(GameClass.AchievementInfo.AchievementData[] _achievements, GameClass.AchievementInfo.eAchievementType _achievementType)
    {
        this.m_achievements = _achievements;
        this.m_select_item_obj.gameObject.SetActive(false);
        // A row is kept when its id still appears in the new array and its previously stored data
        // passes the visibility check. That check runs against the new array, so premise lookups
        // see the latest clear flags.
        List<AchievementItem> achieve_list = (from _achieve in this.m_achievement_list
                                              where (from _in_achieve in this.m_achievements
                                                     select _in_achieve.achievement_id).Contains(_achieve.GetData().achievement_id) && TimeAndPremiseCheck(_achieve.GetData(), _achievements)
                                              select _achieve).ToList<AchievementItem>();
        List<AchievementItem> remove_list = (from _achievement in this.m_achievement_list
                                       where !achieve_list.Contains(_achievement)
                                       select _achievement).ToList<AchievementItem>();
        List<GameClass.AchievementInfo.AchievementData> new_data_list = CreateNewDataList(_achievements, achieve_list);
        foreach (AchievementItem achievementItem in remove_list)
        {
            // Detaching takes the row out of the grid immediately. Destroy only takes effect at
            // the end of the frame, so without this Reposition below would still lay the row out.
            achievementItem.transform.SetParent(null);
            UnityEngine.Object.Destroy(achievementItem.gameObject);
        }
        this.m_achievement_list.Clear();
        this.m_achievement_list.AddRange(achieve_list);
        foreach (AchievementItem keptItem in achieve_list)
        {
            // A reused row is drawn with its achievement's new data and keeps its icon.
            keptItem.SetData(Array.Find(_achievements, _data => _data.achievement_id == keptItem.GetData().achievement_id), false);
        }
        foreach (GameClass.AchievementInfo.AchievementData achievementData in new_data_list)
        {
            AchievementItem achievementItem2 = (AchievementItem)UnityEngine.Object.Instantiate(this.m_select_item_obj, this.m_grid.transform);
            // Names such as "5_1203" (priority 5, id 1203) identify each row in the hierarchy.
            achievementItem2.name = achievementData.priority + "_" + achievementData.achievement_id;
            achievementItem2.transform.localScale = Vector3.one;
            achievementItem2.gameObject.SetActive(true);
            achievementItem2.SetData(achievementData);
            this.m_achievement_list.Add(achievementItem2);
        }
        // OrderBy is stable, so rows with equal priority keep their order: kept rows first, then
        // new ones.
        this.m_achievement_list = (from _achievement in this.m_achievement_list
                                   orderby _achievement.GetData().priority
                                   select _achievement).ToList<AchievementItem>();
        foreach (AchievementItem achievementItem3 in this.m_achievement_list)
        {
            // Moving each row to the last sibling in sorted order makes the transform order match
            // priority before Reposition lays the rows out.
            achievementItem3.transform.SetAsLastSibling();
        }
        OKUtility.SetLayerRecursive(this.m_grid.gameObject, this.m_grid.gameObject.layer);
        this.m_grid.Reposition();
    }

    /// <summary>
    /// Returns the visible achievements that no kept row already shows. An id repeated in
    /// _achievements yields one entry per repeat.
    /// </summary>
    private static List<GameClass.AchievementInfo.AchievementData> CreateNewDataList(GameClass.AchievementInfo.AchievementData[] _achievements, List<AchievementItem> _recycle_achievement_items)
    {
        List<int> achievement_id_lists = (from _achievement in _recycle_achievement_items
                                          select _achievement.GetData().achievement_id).ToList<int>();
        return (from _achieve in _achievements
                where !achievement_id_lists.Contains(_achieve.achievement_id) && TimeAndPremiseCheck(_achieve, _achievements)
                select _achieve).ToList<GameClass.AchievementInfo.AchievementData>();
    }

    /// <summary>
    /// Hides an achievement when its event is not enabled. It also hides it when its premise
    /// achievement (release_achievement_id) is in the same array and that premise's reward is not
    /// yet received. Example: achievement 20 with release id 10 is hidden while 10 is CLEAR, shown
    /// once 10 is REWARD_RECEIVED, and shown if 10 is absent from the array.
    /// </summary>
    private static bool TimeAndPremiseCheck(GameClass.AchievementInfo.AchievementData _achieve, GameClass.AchievementInfo.AchievementData[] _achievements)
    {
        if (_achieve.event_time_id > 0 && !EventManager.IsEnableEventById(_achieve.event_time_id))
        {
            return false;
        }
        if (_achieve.release_achievement_id > 0)
        {
            GameClass.AchievementInfo.AchievementData achievementData = Array.Find<GameClass.AchievementInfo.AchievementData>(_achievements, (GameClass.AchievementInfo.AchievementData _achievement) => _achievement.achievement_id == _achieve.release_achievement_id);
            if (achievementData != null && achievementData.clear_flag != GameClass.AchievementInfo.eClearFlag.REWARD_RECEIVED)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the first row in priority order whose reward has the given type, or null when none
    /// matches.
    /// </summary>
    public AchievementItem GetAchievementRewardType(GameClass.eAssetType _type)
    {
        return (from _achievement_item in this.m_achievement_list
                where _achievement_item.GetData().reward_type == _type
                select _achievement_item).FirstOrDefault<AchievementItem>();
    }

}
