/*
 * Writes one JSON file per world holding that world's quests from the server cache, each paired
 * with its client data, and gives the loaded entries back through GetAllCache.
 */
using System;
using System.Linq;
using UnityEngine;

namespace GameClass
{
	/// <summary>
	/// 端末に保存するクエスト情報 ( ワールドごと ) : each quest with the client data that belongs to it.
	/// </summary>
	[Serializable]
	public class QuestDataCache
	{
		[Serializable]
		public class Cache
		{
			public Quest quest;
			public Quest.CliantData cliant_data;
		}

		public Cache[] caches;

		public Cache[] GetAllCache()
		{
			// A loaded file with no caches gives an empty array, so callers can loop without a
			// null check.
			return caches ?? new Cache[ 0 ];
		}

		/// <summary>
		/// 今のクエスト情報のうちワールドの分をファイルに書く
		/// </summary>
		public static void WrightCurrentCacheData( int _world_id )
		{
			WorldMapQuestInfo info = ( ServerCache.cacheGameData != null ) ? ServerCache.cacheGameData.worldMapQuestInfo : null;
			if( info == null || info.quests == null )
			{
				return;
			}
			QuestDataCache data = new QuestDataCache();
			data.caches = info.quests
				.Where( _quest => _quest.world_id == _world_id )
				.Select( _quest => new Cache { quest = _quest, cliant_data = _quest.cliantData } )
				.ToArray();
			// The file name is the quest cache name, an underscore and the world id, so world 3
			// ends in _3.
			LocalSaveData.WriteFile( OKUtility.QUEST_DATA_CACHE_NAME + "_" + _world_id, JsonUtility.ToJson( data ), LocalSaveData.CacheDataPath );
		}
	}
}
