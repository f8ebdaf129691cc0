using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The quest counter of the world map: the stage of category QUEST_COUNTER, whose quests (all of
/// COMMON difficulty) are fetched from the server on first use. A quest counts at the counter
/// while it is playable and its event is on.
/// </summary>
public class WorldMapQuestCounterDataGetter
{
	/// <summary>
	/// The quest counter stage of the cached world map, or null.
	/// </summary>
	public static GameClass.Stage Find()
	{
		if( ServerCache.cacheGameData == null || ServerCache.cacheGameData.worldMapQuestInfo.stages == null ) return null;
		return Array.Find( ServerCache.cacheGameData.worldMapQuestInfo.stages, s => s.category == GameClass.Stage.eCategory.QUEST_COUNTER );
	}

	/// <summary>
	/// Finds the counter stage, fetches its quests when they are not cached yet (with _data_getter,
	/// or a new one when null) and hands the stage to _on_get. _on_error runs when there is no
	/// counter stage.
	/// </summary>
	public static IEnumerator Get( GameClass.Quest.eBattleDifficultyMode _difficulty, WorldMapDataGetter _data_getter, Action<GameClass.Stage> _on_get, Action _on_error )
	{
		GameClass.Stage stage = Find();
		if( stage == null ) {
			if( _on_error != null ) _on_error();
			yield break;
		}

		if( stage.IsNeedQuestGetConnection( _difficulty ) ) {
			WorldMapDataGetter getter = _data_getter ?? new WorldMapDataGetter();
			getter.RequestGetQuestCounterData( stage );
			while( getter.IsNeedWait() ) {
				// A getter of our own is not ticked by the world map, so it is ticked here.
				if( _data_getter == null ) getter.Update();
				yield return null;
			}
		}

		if( _on_get != null ) _on_get( stage );
	}

	// カウンターで遊べるクエスト
	private static bool IsEnable( GameClass.Quest _quest )
	{
		return _quest != null && _quest.isPlayable && _quest.isEnableEvent;
	}

	/// <summary>
	/// True when the quest of the id can be played at the counter.
	/// </summary>
	public static bool IsEnableQuest( GameClass.Stage _stage, int _quest_ui_id )
	{
		if( _stage == null ) return false;
		List<GameClass.Quest> quests = _stage.GetMyStageQuests( GameClass.Quest.eBattleDifficultyMode.COMMON, true, true );
		return quests.Exists( q => q.quest_ui_id == _quest_ui_id && IsEnable( q ) );
	}

	/// <summary>
	/// The quests of the rank that can be played at the counter, in the stage's order.
	/// </summary>
	public static List<GameClass.Quest> GetEnableQuestByRank( int _quest_rank, GameClass.Stage _stage )
	{
		if( _stage == null ) return new List<GameClass.Quest>();
		List<GameClass.Quest> quests = _stage.GetMyStageQuests( GameClass.Quest.eBattleDifficultyMode.COMMON, true, true );
		return quests.FindAll( q => q.quest_rank == _quest_rank && IsEnable( q ) );
	}
}
