/// <summary>
/// After a fresh clear that opens two or more stage icons, starts the quest tutorial for the first
/// opened icon that actually begins one. It focuses that tutorial on the icon and on the icon for
/// the active stage. It then may queue the guard rank tutorial and the class power-up tutorial,
/// unlocks buttons, and advances once no tutorial is playing.
/// </summary>
public class WorldMapStatePartsTutorial : WorldMapState
{
	public override void Enter()
	{
		// At least two opened icons are required, so a clear that opens a single icon starts no
		// quest tutorial here.
		if (WorldMapState.worldMap.stageOpenEffect.OpenStageIcons.Count >= 2 && WorldMapState.worldMap.isJustClearStage)
		{
			for (int i = 0; i < WorldMapState.worldMap.stageOpenEffect.OpenStageIcons.Count; i++)
			{
				// Icons whose stageData is null, NORMAL or NONE fall to the special icon branch,
				// which skips icons that have no special data.
				if (WorldMapState.worldMap.stageOpenEffect.OpenStageIcons[i].stageData != null && WorldMapState.worldMap.stageOpenEffect.OpenStageIcons[i].stageData.category != GameClass.Stage.eCategory.NORMAL && WorldMapState.worldMap.stageOpenEffect.OpenStageIcons[i].stageData.category != GameClass.Stage.eCategory.NONE)
				{
					UITutorialManager.Instance.SetupTutorialQuest(WorldMapState.worldMap.stageOpenEffect.OpenStageIcons[i].stageData.category, WorldMapState.worldMap.stageOpenEffect.OpenStageIcons[i].stageData.id);
					// IsPlaying is checked after each setup. The first icon that starts a tutorial
					// gets the focus and the loop stops. Example: with icons [NORMAL, EVENT], the
					// NORMAL one is tried as a special icon first, and the EVENT one is tried only
					// if nothing plays.
					if (UITutorialManager.IsPlaying())
					{
						StageIcon sameIdStage = WorldMapState.worldMap.stageIconManager.GetSameIdStage(WorldMapState.worldMap.activeStageData.id);
						(UITutorialManager.activeTutorialController as UITutorialQuestBase).SetFocusTargetStageIcon(WorldMapState.worldMap.stageOpenEffect.OpenStageIcons[i], sameIdStage);
						break;
					}
				}
				else
				{
					if (WorldMapState.worldMap.stageOpenEffect.OpenStageIcons[i].specialStageIconData == null)
					{
						continue;
					}
					UITutorialManager.Instance.SetupTutorialQuest(WorldMapState.worldMap.stageOpenEffect.OpenStageIcons[i].specialStageIconData.SpecialIconId);
					if (UITutorialManager.IsPlaying())
					{
						StageIcon sameIdStage2 = WorldMapState.worldMap.stageIconManager.GetSameIdStage(WorldMapState.worldMap.activeStageData.id);
						(UITutorialManager.activeTutorialController as UITutorialQuestBase).SetFocusTargetStageIcon(WorldMapState.worldMap.stageOpenEffect.OpenStageIcons[i], sameIdStage2);
						break;
					}
				}
			}
		}
		// Runs whatever the quest tutorial loop above did.
		if (ServerCache.cacheGameData.guardrankClearCount >= 1)
		{
			UITutorialManager.Setup(Tutorial.eFlags.GUARD_RANK);
		}
		// Both inner checks can pass in the same entry. A loss on stage 202 with quest 20005
		// already cleared calls Setup with 2 and then with 0.
		if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.CLASS_POWERUP) && WorldMapManager.endBattle)
		{
			if (WorldMapState.worldMap.activeStageData.id == 202)
			{
				GameClass.Quest[] myStageQuests = WorldMapState.worldMap.activeStageData.GetMyStageQuests(GameClass.Quest.eBattleDifficultyMode.NORMAL);
				foreach (GameClass.Quest quest in myStageQuests)
				{
					if (quest.quest_ui_id == 20005 && (quest.is_cleared == GameClass.QuestBase.eClearFlags.CLEAR || quest.is_cleared == GameClass.QuestBase.eClearFlags.COMPLETE))
					{
						UITutorialManager.Setup(Tutorial.eFlags.CLASS_POWERUP, 2);
					}
				}
			}
			if (WorldMapManager.loseBattle)
			{
				UITutorialManager.Setup(Tutorial.eFlags.CLASS_POWERUP, 0);
			}
		}
		WorldMapState.worldMap.UnlockButton();
	}

	public override void Update()
	{
		if (!UITutorialManager.IsPlaying())
		{
			WorldMapState.SetNextState();
		}
	}
}
