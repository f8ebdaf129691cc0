/*
 * Holds the one currently selected quest in static state, as either a world map quest or a weapon
 * quest, plus flags that travel with the choice. The Change overloads overwrite that state, and
 * Clear resets it. ChangeCoroutine first fetches the stage's quest data from the server when the
 * stage needs it, then picks a quest, calls Change, and notifies the caller one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameClass;

public class WorldMapSelectQuest
{
    /// <summary>
    /// Shared by both quest kinds. The data and weaponQuestData properties cast it with "as", so
    /// whichever one does not match the stored kind returns null.
    /// </summary>
    private static QuestBase select_quest = null;
    private static ServerCache.BattleStartData.eType select_quest_type = ServerCache.BattleStartData.eType.NONE;
    public static Quest data { get { return select_quest as Quest; } }
    public static WeaponQuestInfo.WeaponQuest weaponQuestData { get { return select_quest as WeaponQuestInfo.WeaponQuest; } }
    public static ServerCache.BattleStartData.eType questType { get { return select_quest_type; } }

    public static bool isSelectQuestCounter { get; private set; }

    public static bool isReboot { get; private set; }
    public static bool isOpenQuestList { get; private set; }

    /// <summary>
    /// Leaves isReboot unchanged and sets isOpenQuestList back to true.
    /// </summary>
    public static void Clear()
    {
        select_quest_type = ServerCache.BattleStartData.eType.NONE;
        select_quest = null;
        isOpenQuestList = true;
        isSelectQuestCounter = false;
    }

    public static void Change(Quest _selectQuest, bool _open_quest_list = true, bool _select_from_quest_counter = false, bool _reboot = false)
    {
        select_quest_type = ServerCache.BattleStartData.eType.WORLDMAP_QUEST;
        select_quest = _selectQuest;
        isOpenQuestList = _open_quest_list;
        isSelectQuestCounter = _select_from_quest_counter;
        isReboot = _reboot;
    }
    /// <summary>
    /// Weapon quests always reset the counter and reboot flags to false.
    /// </summary>
    public static void Change(WeaponQuestInfo.WeaponQuest _selectQuest, bool _open_quest_list = true)
    {
        select_quest_type = ServerCache.BattleStartData.eType.WEAPON_QUEST;
        select_quest = _selectQuest;
        isOpenQuestList = _open_quest_list;
        isSelectQuestCounter = false;
        isReboot = false;
    }

    public static IEnumerator ChangeCoroutine(Stage _stage, WorldMapDataGetter _data_getter,Quest.eBattleDifficultyMode _difficulty,OnChangeSelectQuestDelegate onChangeSelectQuestDelegate, bool _open_quest_list = true)
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        if (_stage.IsNeedQuestGetConnection(_difficulty))
        {
            _data_getter.RequestGetQuestDataByStage(_stage.id, _difficulty);
            // Keeps calling the getter's Update once per end of frame until it reports that no
            // wait is needed.
            while (_data_getter.IsNeedWait())
            {
                _data_getter.Update();
                yield return wait;
            }
        }
        
        var quests = _stage.GetMyStageQuests(_difficulty, true, true);
        Quest nextQuest = null;
        // Picks the first uncleared quest in list order.
        foreach (var q in quests)
        {
            if (!q.isCleared)
            {
                nextQuest = q;
                break;
            }
        }
        if(nextQuest == null)
        {
            Quest lastQuest = null;
            foreach (var item in quests)
            {
                // If every quest is cleared, the highest priority wins, and a tie keeps the
                // earlier quest. For example, priorities 1, 3, 3 select the first 3. An empty list
                // leaves nextQuest null, and Change still sets the world map type.
                if (lastQuest == null || lastQuest.priority < item.priority)
                    lastQuest = item;
            }
            nextQuest = lastQuest;
        }
        Change(nextQuest, _open_quest_list);
        yield return wait;
        if (onChangeSelectQuestDelegate != null)
            onChangeSelectQuestDelegate();
    }
}
