/*
 * When ServerCache.informationFlag is set, starts the notice fetch coroutine on the world map and
 * plays the popup sound. Update advances once no popup is open and the flag reads false.
 */
using UnityEngine;

public class WorldMapStateInfomation : WorldMapState
{
	public override void Enter()
	{
		if (ServerCache.informationFlag)
		{
			WorldMapState.StartCoroutine(WorldMapServerControl.ServerAccessGetNoticeInfo());
			SoundUtil.PlaySE(SoundInfo.eSeId.UI_POPUP_OPEN);
		}
	}

	public override void Update()
	{
		if (!PopupListManager.instance.isOpen && !ServerCache.informationFlag)
		{
			WorldMapState.SetNextState();
		}
	}
}
