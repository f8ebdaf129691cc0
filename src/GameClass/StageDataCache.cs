/*
 * Writes, per world, the stages from the server cache and the stage version into one JSON file,
 * and gives both back through its getters after loading.
 */
using System;
using System.Linq;
using UnityEngine;

namespace GameClass
{
	/// <summary>
	/// 端末に保存するステージ情報 ( ワールドごと ) : the stages of a world and the version they came with.
	/// </summary>
	[Serializable]
	public class StageDataCache
	{
		/// <summary>
		/// Stays -1 when no version was stored.
		/// </summary>
		public int version = -1;
		public Stage[] stages;

		public Stage[] GetStageData()
		{
			return stages;
		}

		public int GetVersion()
		{
			return version;
		}

		/// <summary>
		/// 今のステージ情報のうちワールドの分をファイルに書く
		/// </summary>
		public static void WrightCurrentCacheData( int _world_id )
		{
			WorldMapQuestInfo info = ( ServerCache.cacheGameData != null ) ? ServerCache.cacheGameData.worldMapQuestInfo : null;
			if( info == null || info.stages == null )
			{
				return;
			}
			StageDataCache cache = new StageDataCache();
			cache.version = info.stage_datas_version;
			// Only stages whose world_id matches go in; the version is copied as it is.
			cache.stages = info.stages.Where( _stage => _stage.world_id == _world_id ).ToArray();
			LocalSaveData.WriteFile( OKUtility.STAGE_DATA_CACHE_NAME + "_" + _world_id, JsonUtility.ToJson( cache ), LocalSaveData.CacheDataPath );
		}
	}
}
