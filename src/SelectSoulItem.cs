/*
 * Represents one soul skill row. SetData keeps the item, shows its name and clears the
 * description. OnClickDone writes the item id into battleDataParams.soul_item_id, then runs the
 * event the list set.
 */
using UnityEngine;

public class SelectSoulItem : MonoBehaviour
{
	[SerializeField]
	private UILabel m_skill_name;

	[SerializeField]
	private UILabel m_skill_description;

	private EventDelegate m_event;
	private GameClass.ItemInfo.ItemData m_item;

	public GameClass.ItemInfo.ItemData itemData
	{
		get{ return m_item; }
	}

	public void SetData(GameClass.ItemInfo.ItemData _item)
	{
		m_item = _item;
		m_skill_name.text = _item.name;
		m_skill_description.text = string.Empty;
	}

	public void SetEvent(EventDelegate _event)
	{
		m_event = _event;
	}

	public void OnClickDone()
	{
		SoundUtil.PlaySE_PositiveButton();
		// The id is stored before the event runs, so the event sees the new selection.
		ServerCache.battleDataParams.soul_item_id = m_item.item_id;
		if (m_event != null)
		{
			m_event.Execute();
		}
	}
}
