/*
 * Plays the stage-open animation that fits the latest progress and advances once it finishes.
 * Enter locks buttons and picks a version-end, area-open or stage-open effect. This happens only
 * after a fresh clear or while the per-difficulty end point flag in PlayerPrefs is 1, and only if
 * not every stage is cleared. In every other case the effect is skipped and the active icon is
 * shown at once. Update waits for the effect to end and for popups to close, then resets that flag
 * and moves on.
 */
using UnityEngine;

public class WorldMapStateAreaOpenEffect : WorldMapState
{
	public override void Enter()
	{
		WorldMapState.worldMap.LockButton();
		// Stays true when no branch starts an effect, including when the active stage is already
		// cleared.
		bool flag = true;
		if (WorldMapState.worldMap.isJustClearStage || PlayerPrefs.GetInt(ServerManager.GetStageData.END_POINT_UPDATE_KEY[(int)WorldMapState.worldMap.difficulty]) == 1)
		{
			if (!WorldMapState.worldMap.IsAllStageCleard())
			{
				if (WorldMapState.worldMap.isNowVersionAllStageCleared)
				{
					WorldMapState.worldMap.stageOpenEffect.StartVersionEndStageOpenEffect();
					flag = false;
				}
				else if (!WorldMapState.worldMap.activeStageData.IsCleared(WorldMapState.worldMap.difficulty))
				{
					// A previous stage with a different destination_id gives the area effect. A
					// null previous stage falls through to the plain stage effect.
					if (WorldMapState.worldMap.activePrevStageData != null && WorldMapState.worldMap.activePrevStageData.destination_id != WorldMapState.worldMap.activeStageData.destination_id)
					{
						WorldMapState.worldMap.stageOpenEffect.StartAreaOpenEffect();
						flag = false;
					}
					else
					{
						WorldMapState.worldMap.stageOpenEffect.StartStageOpenEffect();
						flag = false;
					}
				}
			}
		}
		if (flag)
		{
			WorldMapState.worldMap.stageOpenEffect.SkipEffect();
			if (WorldMapState.worldMap.stageIconManager.activeStage != null)
			{
				WorldMapState.worldMap.stageIconManager.activeStage.UpdateIconVisible(true);
			}
		}
	}

	public override void Update()
	{
		if (WorldMapState.worldMap.stageOpenEffect.IsEnd() && !PopupListManager.instance.isOpen)
		{
			// The flag is reset only after the effect ends, so the next entry replays an effect
			// only if isJustClearStage is set.
			if (PlayerPrefs.GetInt(ServerManager.GetStageData.END_POINT_UPDATE_KEY[(int)WorldMapState.worldMap.difficulty]) == 1)
			{
				PlayerPrefs.SetInt(ServerManager.GetStageData.END_POINT_UPDATE_KEY[(int)WorldMapState.worldMap.difficulty], 0);
			}
			WorldMapState.SetNextState();
		}
	}
}
