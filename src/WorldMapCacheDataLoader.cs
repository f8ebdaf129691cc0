/*
 * Loads one world's cached stage and quest data from local files into
 * ServerCache.cacheGameData.worldMapQuestInfo, or resets that info when the cache cannot be used.
 * Load reads the files only when both exist. It installs the stages and their version, attaches
 * client data to each quest, then builds per-difficulty client data for every stage. A parse
 * failure, or only one file being present, deletes the existing files. In every case where the
 * cache is not loaded, the stage version becomes -1 and the stages are cleared. ClearCacheData
 * resets the same info, including quests and banners, without touching files.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldMapCacheDataLoader
{
	public static void Load(int _world_id, StageIconDatas _iconDatas)
	{
		// Names are suffixed with the world id, so world 3 reads STAGE_DATA_CACHE_NAME + "_3" and
		// QUEST_DATA_CACHE_NAME + "_3".
		string cache_name_stage = OKUtility.STAGE_DATA_CACHE_NAME + "_" + _world_id;
		string cache_name_quest = OKUtility.QUEST_DATA_CACHE_NAME + "_" + _world_id;

		bool cacheExist_stage = LocalSaveData.IsFileExists(cache_name_stage, LocalSaveData.CacheDataPath);
		bool cacheExist_quest = LocalSaveData.IsFileExists(cache_name_quest, LocalSaveData.CacheDataPath);

		bool isStageCacheError = false;
		bool clear = false;

		if (cacheExist_stage && cacheExist_quest)
		{
			try
			{
				string text = LocalSaveData.ReadFile(cache_name_stage, LocalSaveData.CacheDataPath);
				var json = JsonUtility.FromJson<GameClass.StageDataCache>(text);
				// Stages must be installed here first, because the loop further down iterates the
				// stages just stored.
				ServerCache.cacheGameData.worldMapQuestInfo.SetStage(json.GetStageData());
				ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version = json.GetVersion();

				string text2 = LocalSaveData.ReadFile(cache_name_quest, LocalSaveData.CacheDataPath);
				var json2 = JsonUtility.FromJson<GameClass.QuestDataCache>(text2);


				List<GameClass.Quest> quests = new List<GameClass.Quest>();
				foreach (var cache in json2.GetAllCache())
				{
					cache.quest.SetCliantData(cache.cliant_data);
					quests.Add(cache.quest);
				}

				ServerCache.cacheGameData.worldMapQuestInfo.SetQuest(quests.ToArray());


				foreach (GameClass.Stage stage in ServerCache.cacheGameData.worldMapQuestInfo.stages)
				{
					StageIconData iconData = _iconDatas.GetIconData(stage.id);
					// Creates client data for difficulty modes 0, 1 and 2, each labelled with the
					// text of the icon data matching the stage id.
					for (int i = 0; i < 3; i++)
					{
						stage.CreateCliantData(_world_id, (GameClass.Quest.eBattleDifficultyMode)i, iconData.LabelText);
					}
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError(ex.Message);
				// Any exception from reading, parsing or storing lands here. Stages already stored
				// before the failure are discarded below, because the error path also sets clear.
				isStageCacheError = true;

			}

		}
		else
		{
			// Reached when neither file exists, or only one does.
			clear = true;
		}



		//キャッシュデータ異常
		if (!cacheExist_stage && cacheExist_quest || cacheExist_stage && !cacheExist_quest)
		{			
			// Since && binds tighter than ||, this is true when exactly one of the two files
			// exists. A lone file is treated as broken and removed.
			isStageCacheError = true;
		}

		if (isStageCacheError)
		{
			// Only files that were found are deleted.
			if(cacheExist_stage) LocalSaveData.DeleteFile(cache_name_stage, LocalSaveData.CacheDataPath);
			if(cacheExist_quest) LocalSaveData.DeleteFile(cache_name_quest, LocalSaveData.CacheDataPath);

			Debug.LogError("キャッシュデータに異常があるので削除しました. stageCacheExist:" + cacheExist_stage + " questCacheExist:" + cacheExist_quest);
			ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version = -1;
			clear = true;
		}

		//キャッシュがないときは破棄しておく
		if (clear)
		{
			// -1 marks that no valid cached stage version is held.
			ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version = -1;
			ServerCache.cacheGameData.worldMapQuestInfo.SetStage(null);		
		}

		GlobalObject.RequestGC(true);
	}

	public static void ClearCacheData()
	{

		if (ServerCache.cacheGameData != null && ServerCache.cacheGameData.worldMapQuestInfo != null)
		{
			ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version = -1;
			ServerCache.cacheGameData.worldMapQuestInfo.SetStage(null);
			ServerCache.cacheGameData.worldMapQuestInfo.SetQuest(null);
			ServerCache.cacheGameData.worldMapQuestInfo.SetBannerInfo(null);

			GlobalObject.RequestGC(true);

		}
	}
}
