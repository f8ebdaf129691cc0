using System;
using System.Linq;

namespace GameClass
{
	/// <summary>
	/// ワールドマップのステージ、クエスト、バナー. The static lookups read the cached game data.
	/// </summary>
	[Serializable]
	public class WorldMapQuestInfo
	{
		public Stage[] stages;
		public Quest[] quests;
		public InfoBanner[] bannerInfo;
		/// <summary>
		/// 手元のステージ情報の版 ( -1: 無し )
		/// </summary>
		public int stage_datas_version = -1;

		/// <summary>
		/// 全クエスト
		/// </summary>
		public Quest[] quest_data
		{
			get { return quests; }
		}

		public void SetStage( Stage[] _stages )
		{
			stages = _stages;
		}

		public void SetQuest( Quest[] _quests )
		{
			quests = _quests;
		}

		public void SetBannerInfo( InfoBanner[] _banner_info )
		{
			bannerInfo = _banner_info;
		}

		private static WorldMapQuestInfo current
		{
			get { return ( ServerCache.cacheGameData != null ) ? ServerCache.cacheGameData.worldMapQuestInfo : null; }
		}

		/// <summary>
		/// ステージを探す ( 無ければ null )
		/// </summary>
		public static Stage FindStage( int _stage_id )
		{
			WorldMapQuestInfo info = current;
			return ( info != null && info.stages != null ) ? Array.Find( info.stages, _stage => _stage.id == _stage_id ) : null;
		}

		/// <summary>
		/// クエストを探す ( 無ければ null )
		/// </summary>
		public static Quest FindQuest( int _quest_ui_id )
		{
			WorldMapQuestInfo info = current;
			return ( info != null && info.quests != null ) ? Array.Find( info.quests, _quest => _quest.quest_ui_id == _quest_ui_id ) : null;
		}

		/// <summary>
		/// 現在のバージョンの最終ステージID: the stage of the world marked as end point for the difficulty
		/// ( the highest id when several are ); 0 when none is, which turns the cap off.
		/// </summary>
		public static int GetEndStageId( int _world_id, Quest.eBattleDifficultyMode _difficulty )
		{
			WorldMapQuestInfo info = current;
			if( info == null || info.stages == null )
			{
				return 0;
			}
			int index = (int)_difficulty;
			return info.stages
				.Where( _stage => _stage.world_id == _world_id && _stage.end_point_flag != null && index < _stage.end_point_flag.Length && _stage.end_point_flag[ index ] != 0 )
				.Select( _stage => _stage.id )
				.DefaultIfEmpty( 0 )
				.Max();
		}
	}
}
