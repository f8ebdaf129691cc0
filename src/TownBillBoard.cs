/*
 * A billboard town object that, when touched while no popup is open, shows its building's
 * billboard title and description in an OK-only window. Init must set the building first, because
 * its id selects the text record.
 */
using UnityEngine;

public class TownBillBoard : TownObjectBase
{
	private GameClass.TownBuilding m_town_building;

	public override eType objType
	{
		get
		{
			return eType.Billboard;
		}
	}

	public void Init(GameClass.TownBuilding _town_building)
	{
		m_town_building = _town_building;
	}

	public override void OnTouch(TouchController child, bool _isPlayAnim)
	{
		base.OnTouch(child, _isPlayAnim);

		if(m_town_building == null)
		{
			return;
		}

		if (!PopupListManager.instance.isOpen)
		{
			s_town_billboard.Record rec = StaticTextLoader.GetTownBillBoardText(m_town_building.id);

			if(rec == null)
			{
				return;
			}

			PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY, "", "");
			// TrimEnd removes trailing whitespace, and literal backslash-n pairs in the stored
			// text become real line breaks.
			param.title = rec.title.TrimEnd().Replace("\\n", "\n");
			param.comment = rec.description.TrimEnd().Replace("\\n", "\n");

			PopupListManager.instance.Open<PopupCommonWindow>(param);
			SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_FACILITY_OPEN);
		}
	}
}
