/// <summary>
/// Plays the gift sound and opens the friend gift popup when the cached follow presents carry
/// reward items. It advances once no popup is open.
/// </summary>
public class WorldMapStateFollowPresent : WorldMapState
{
	public override void Enter()
	{
		if (ServerCache.cacheGameData.follow_presents != null && ServerCache.cacheGameData.follow_presents.reward_items != null)
		{
			SoundUtil.PlaySE(SoundInfo.eSeId.MAP_GIFT_OPEN);
			PopupListManager.instance.Open<PopupFriendGift>();
		}
	}

	public override void Update()
	{
		if (!PopupListManager.instance.isOpen)
		{
			WorldMapState.SetNextState();
		}
	}
}
