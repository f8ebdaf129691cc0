/*
 * Reopens the quest selection popup that matches how the player last entered a quest, then
 * advances after a short delay once the popup closes. Three cases are handled: a reboot reopen, a
 * quest counter stage filtered by rank, and a plain stage lookup by stage_id. Before advancing it
 * rechecks hard-mode availability and updates the camera clipping.
 */
using UnityEngine;

public class WorldMapStateOpenQuest : WorldMapState
{
	private float m_wait_time;

	public override void Enter()
	{
		// These flags are reset on every entry, before any branch can return early.
		WorldMapManager.endQuestScenario = false;
		WorldMapManager.endBattle = false;
		WorldMapManager.loseBattle = false;
		GlobalObject.Instance.scenarioEventManager.ResetEndFlag();
		if (WorldMapSelectQuest.data != null && WorldMapSelectQuest.isOpenQuestList)
		{
			if (WorldMapSelectQuest.isReboot)
			{
				if (PopupSelectQuest.CanReopenWindow())
				{
					PopupListManager.instance.Open<PopupSelectQuest>(new PopupSelectQuest.RequestData(null, null, true));
				}
			}
			else if (WorldMapSelectQuest.isSelectQuestCounter)
			{
				GameClass.Stage stage = WorldMapQuestCounterDataGetter.Find();
				if (stage == null)
				{
					Debug.LogError("クエストカウンターの情報がありません");
					// This return skips setting m_wait_time, so Update relies on the timer's
					// current value plus the popup check.
					return;
				}
				if (WorldMapQuestCounterDataGetter.IsEnableQuest(stage, WorldMapSelectQuest.data.quest_ui_id))
				{
					PopupListManager.instance.Open<PopupSelectQuest>(new PopupSelectQuest.RequestData(stage, WorldMapQuestCounterDataGetter.GetEnableQuestByRank(WorldMapSelectQuest.data.quest_rank, stage)));
				}
			}
			else
			{
				PopupListManager.instance.Open<PopupSelectQuest>(new PopupSelectQuest.RequestData(GameClass.WorldMapQuestInfo.FindStage(WorldMapSelectQuest.data.stage_id)));
			}
			// Update waits at least this long before checking isOpen. Example: at 60 fps the check
			// starts after about 30 frames, even when no popup was opened.
			m_wait_time = 0.5f;
		}
	}

	public override void Update()
	{
		m_wait_time -= Time.deltaTime;
		// The timer keeps decreasing below zero, so after the delay only the popup check gates the
		// transition.
		if (!(m_wait_time > 0f) && !PopupListManager.instance.isOpen)
		{
			WorldMapManager.instance.CheckIsHardPlayableChange(false);
			WorldMapState.worldMap.cameraController.UpdateClippingPos();
			WorldMapState.SetNextState();
		}
	}
}
