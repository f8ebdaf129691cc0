/*
 * Sets up a soul skill slot. Init hides the button and its attachment when no skill is given.
 * Otherwise it records whether the skill is active and fills the attached item icon. CreateIcon
 * looks up the user's cached item whose item_id matches the skill, and for active skills it also
 * shows the skill's enable_count on the icon.
 */
using UnityEngine;
using System;

public class SoulSkillButton : MonoBehaviour
{
    private bool m_is_active_skill;
    private GameClass.SoulSkillInfo m_soul_skill_info;
    private GameObject m_soul_obj;

    [SerializeField]
    private GameObject m_buttonObj;

    [SerializeField]
    private GameObject m_attachObj;

    public void Init(BattleUI _battle_ui, GameClass.SoulSkillInfo _soul_skill_info)
    {
        m_soul_skill_info = _soul_skill_info;

        if (m_soul_skill_info == null)
        {
            m_buttonObj.SetActive(false);
            m_attachObj.SetActive(false);
            return;
        }

        m_soul_obj = this.transform.FindChild("Attach/IconItem").gameObject;

        // アクティブかパッシブか
        m_is_active_skill = m_soul_skill_info.use_type == SoulSkillManager.eSoulSkillType.ACTIVE;

        CreateIcon();
    }

    // アイテムのアイコン作成
    private void CreateIcon()
    {
        IconItem icon = m_soul_obj.GetComponent<IconItem>();

        // If no owned item matches, the icon is left as it was.
        GameClass.ItemInfo.ItemData item_data = Array.Find(ServerCache.cacheGameData.itemInfo.userItems, (GameClass.ItemInfo.ItemData i) => {
            return i.item_id == m_soul_skill_info.item_id;
        });
        if (item_data != null)
        {
            icon.SetData(item_data);
            icon.SetActive_RaritySoulIcon(true, 0);

            if (m_is_active_skill)
            {
                m_soul_obj.GetComponent<IconItem>().SetActive_Count(true, m_soul_skill_info.enable_count);
            }
        }
    }


    public void OnButtonClick()
    {
        if (!m_is_active_skill)
        {
            return;
        }
    }
}
