/*
 * Shows gold, treasure and item counts on the battle HUD, rolling each label up toward its target
 * over about CALC_TIME seconds. The Add methods raise a target and set a per-frame step. Update
 * advances the shown values and clamps them at their targets. Init resets everything to zero,
 * while SetResumeData jumps straight to totals from saved drop data.
 */
using System.Collections.Generic;

using UnityEngine;

public class DropItemCounter : BattleBehaviour
{
    private const float CALC_TIME = 1f;

    [SerializeField]
    private UILabel m_label_gold;
    [SerializeField]
    private UILabel m_label_treasure;
    [SerializeField]
    private UILabel m_label_item;

    private int m_gold_num;
    private int m_treasure_num;
    private int m_item_num;

    private int m_target_gold_num;
    private int m_target_treasure_num;
    private int m_target_item_num;

    private int m_add_gold_num;
    private int m_add_treasure_num;
    private int m_add_item_num;

    private bool m_update_flag;

    public void Init()
    {
        m_gold_num = m_target_gold_num = 0;
        m_treasure_num = m_target_treasure_num = 0;
        m_item_num = m_target_item_num = 0;

        m_update_flag = false;

        RefreshLabel();
    }

    public void SetResumeData( BattleDropItemData _drop_item_data )
    {
        // Entries with treasure_box of 1 or more count as treasure and the rest as items, each
        // summed by get_count.
        List<GameClass.DropItemInfo> list_treasure = _drop_item_data.dropItemList.FindAll(item => item.treasure_box >= 1);
        List<GameClass.DropItemInfo> list_item = _drop_item_data.dropItemList.FindAll(item => item.treasure_box < 1 );

        int treasure_num = 0;
        foreach(GameClass.DropItemInfo item in list_treasure)
        {
            treasure_num += item.get_count;
        }

        int item_num = 0;
        foreach( GameClass.DropItemInfo info in list_item)
        {
            item_num += info.get_count;
        }

        m_gold_num = m_target_gold_num = _drop_item_data.goldTotal;
        m_treasure_num = m_target_treasure_num = treasure_num;
        m_item_num = m_target_item_num = item_num;

        RefreshLabel();
    }

    public void AddCountItem(int _value = 1)
    {
        m_update_flag = true;

        m_target_item_num += _value;
        // The step is based on the whole target, not the remaining gap. A target of 300 at
        // deltaTime 0.02 gives 6 per frame, about 50 frames from zero. The minimum of 1 keeps
        // small totals moving.
        m_add_item_num = Mathf.RoundToInt(m_target_item_num * (Time.deltaTime/CALC_TIME));
        if(m_add_item_num < 1) m_add_item_num = 1;
    }

    public void AddCountGold(int _value = 1)
    {
        m_update_flag = true;

        m_target_gold_num += _value;
        m_add_gold_num = Mathf.RoundToInt(m_target_gold_num * (Time.deltaTime/CALC_TIME));
        if(m_add_gold_num < 1) m_add_gold_num = 1;
    }

    public void AddCountTreasure(int _value = 1)
    {
        m_update_flag = true;

        m_target_treasure_num += _value;
        m_add_treasure_num = Mathf.RoundToInt(m_target_treasure_num * (Time.deltaTime/CALC_TIME));
        if(m_add_treasure_num < 1) m_add_treasure_num = 1;
    }

    void Update()
    {
        if(!m_update_flag) return;

        m_gold_num += m_add_gold_num;
        m_item_num += m_add_item_num;
        m_treasure_num += m_add_treasure_num;

        // Clamping stops the count from overshooting when a step jumps past the target, and zeroes
        // the step.
        if(m_gold_num >= m_target_gold_num)
        {
            m_gold_num = m_target_gold_num;
            m_add_gold_num = 0;
        }
        if(m_item_num >= m_target_item_num)
        {
            m_item_num = m_target_item_num;
            m_add_item_num = 0;
        }
        if(m_treasure_num >= m_target_treasure_num)
        {
            m_treasure_num = m_target_treasure_num;
            m_add_treasure_num = 0;
        }

        m_label_gold.text = m_gold_num.ToString();
        m_label_item.text = m_item_num.ToString();
        m_label_treasure.text = m_treasure_num.ToString();

        if( m_target_gold_num == 0 && m_target_item_num == 0 && m_target_treasure_num == 0 )
        {
            m_update_flag = false;
            RefreshLabel();
        }
    }

    private void RefreshLabel()
    {
        m_label_gold.text = m_gold_num.ToString();
        m_label_item.text = m_item_num.ToString();
        m_label_treasure.text = m_treasure_num.ToString();
    }
}
