/*
 * Loads stage data in two phases. Enter falls back to the local cache when no stages are held,
 * then requests stage data for the current world. Once that request completes, Update batches a
 * quest data request for event stages that have not been requested yet. Otherwise it refreshes
 * function release and sets up the stages directly. In the second phase the same refresh and setup
 * run whenever the getter is idle.
 */
using System.Collections.Generic;

public class WorldMapStateGetStageData : WorldMapState
{
	private enum State
	{
		GET_STAGE_DATA,
		GET_EVENT_QUEST_DATA
	}

	private State state;

	public override void Enter()
	{
		if (ServerCache.cacheGameData.worldMapQuestInfo.stages == null)
		{
			WorldMapCacheDataLoader.Load(WorldMapState.worldMap.currentWorldId, WorldMapState.worldMap.stageIconDatas);
		}
		WorldMapState.worldMap.dataGetter.RequestGetStageDatas(ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version, WorldMapState.worldMap.currentWorldId, WorldMapState.worldMap.stageIconDatas);
		state = State.GET_STAGE_DATA;
	}

	public override void Update()
	{
		if (state == State.GET_STAGE_DATA)
		{
			if (!WorldMapState.worldMap.dataGetter.IsNeedWait())
			{
				List<int> list = new List<int>();
				GameClass.Stage[] stages = ServerCache.cacheGameData.worldMapQuestInfo.stages;
				foreach (GameClass.Stage stage in stages)
				{
					// Only EVENT stages whose quest data was not yet requested are fetched, in a
					// single request for the current difficulty.
					if (stage.category == GameClass.Stage.eCategory.EVENT && !stage.IsRequestedGetQuestDatas())
					{
						list.Add(stage.id);
					}
				}
				if (list.Count > 0)
				{
					WorldMapState.worldMap.dataGetter.RequestGetQuestDataByStage(list.ToArray(), WorldMapState.worldMap.difficulty);
				}
				else
				{
					FunctionReleaseManager.Instance.Refresh(ServerCache.cacheGameData);
					WorldMapState.worldMap.SetupStages();
				}
				// The phase changes on both paths. The branch below therefore also runs, on every
				// idle frame while this state stays current, after the direct setup above.
				state = State.GET_EVENT_QUEST_DATA;
				WorldMapState.worldMap.CheckUpdateEndPointEffectFlags();
			}
		}
		else if (!WorldMapState.worldMap.dataGetter.IsNeedWait())
		{
			FunctionReleaseManager.Instance.Refresh(ServerCache.cacheGameData);
			WorldMapState.worldMap.SetupStages();
		}
	}
}
