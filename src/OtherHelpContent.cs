/*
 * Rebuilds a four-item help list each time the object is enabled. Clones from the last build are
 * removed, then the hidden template is cloned four times, with each clone anchored to the one
 * before it and styled by its position.
 */
using UnityEngine;
using System;


public class OtherHelpContent : MonoBehaviour
{
    private const int ITEM_MAX = 4;

    [SerializeField]
    private GameObject m_content_item = null;
    [SerializeField]
    private UIGrid m_content_item_parent = null;
    
    private void OnEnable()
    {
        OtherHelpContentItem[] v_item_list = m_content_item_parent.GetComponentsInChildren<OtherHelpContentItem>(true);
        if (v_item_list != null)
        {
            // The template itself is kept and only its clones are destroyed, inactive ones
            // included, since the search above passed true.
            OtherHelpContentItem[] v_remove_list = Array.FindAll(v_item_list, data => data.gameObject != m_content_item);
            foreach (OtherHelpContentItem v_item in v_remove_list)
            {
                Destroy(v_item.gameObject);
            }
        }

        OtherHelpContentItem v_new_before_item = null;
        for (int i = 0; i < ITEM_MAX; i++)
        {
            // 項目の作成
            GameObject v_obj;
            v_obj = Instantiate(m_content_item) as GameObject;
            v_obj.transform.SetParent(m_content_item_parent.transform);
            v_obj.transform.localPosition = Vector3.zero;
            v_obj.transform.localRotation = Quaternion.identity;
            v_obj.transform.localScale = Vector3.one;
            v_obj.name = "ContentItem" + i.ToString();
            v_obj.SetActive(true);

            // アップデート処理始動
            OtherHelpContentItem v_item = v_obj.GetComponent<OtherHelpContentItem>();
            // The first item has no previous item, so it gets no anchor.
            if (v_new_before_item != null)
            {
                v_item.SetAnchor(v_new_before_item.backSprite.transform);
            }

            // With ITEM_MAX at 4, item 0 is TOP, items 1 and 2 are CENTER and item 3 is BOTTOM;
            // TOP is tested first, so a single item would be TOP.
            if (i <= 0)
            {
                v_item.SetActive(OtherHelpContentItem.eItemType.TOP);
            }
            else if (i >= ITEM_MAX - 1)
            {
                v_item.SetActive(OtherHelpContentItem.eItemType.BOTTOM);
            }
            else
            {
                v_item.SetActive(OtherHelpContentItem.eItemType.CENTER);
            }
            v_new_before_item = v_item;
        }
        // Enabling the grid after the items are added has it arrange them.
        m_content_item_parent.enabled = true;
    }
}
