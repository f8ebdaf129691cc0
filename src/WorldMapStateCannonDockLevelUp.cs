/// <summary>
/// Opens the cannon reinforce completion popup once when the selected cannon ship has a pending
/// level-up effect, and advances when no popup is open.
/// </summary>
public class WorldMapStateCannonDockLevelUp : WorldMapState
{
	public override void Enter()
	{
		GameClass.UserCannon selectCannonShip = ServerCache.cacheGameData.userCannonList.selectCannonShip;
		if (selectCannonShip.level_up_effect)
		{
			// The flag is cleared before the popup opens, so entering this state again does not
			// reopen it.
			selectCannonShip.level_up_effect = false;
			PopupListManager.instance.Open<PopupReinforceCannonComplete>();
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
