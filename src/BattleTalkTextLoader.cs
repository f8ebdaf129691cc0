/*
 * Builds the talks of one quest battle from the battle talk table. The table is loaded from the
 * text-data asset bundle on first use and kept in a static field. Records with the same talk_no
 * become one talk, and talks keep the order in which their talk_no first appears. Each talk takes
 * its trigger from its first record, and its lines keep table order.
 */
using System.Collections.Generic;

/// <summary>
/// The talks of a quest battle, built from the battle talk text table.
/// </summary>
public class BattleTalkTextLoader
{
	// テキストデータのアセットバンドルパス
	private const string ASSET_BUNDLE_DEFAULT_DATA_PATH = "ABGameData/text_datas";

	/// <summary>
	/// Shared by every call; while it is null, each access to s_BattleTalkText tries the load
	/// again.
	/// </summary>
	private static s_battle_talk_text mBattleTalkText;

	private static s_battle_talk_text s_BattleTalkText
	{
		get
		{
			if( mBattleTalkText == null )
			{
				mBattleTalkText = ABLoader.Load<s_battle_talk_text>( ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_battle_talk_text", true );
			}
			return mBattleTalkText;
		}
	}

	/// <summary>
	/// Null when the battle has no talk (BattleTalkManager then stays idle).
	/// </summary>
	public static GameClass.BattleTalkData[] GetBattleTalkData( int _quest_battle_id )
	{
		// With no table there is no talk for any battle, the same result as a battle without
		// records.
		if( s_BattleTalkText == null )
		{
			return null;
		}
		List<GameClass.BattleTalkData> talks = new List<GameClass.BattleTalkData>();
		List<int> talk_nos = new List<int>();
		List<List<GameClass.BattleTalkInfo>> talk_infos = new List<List<GameClass.BattleTalkInfo>>();
		foreach( s_battle_talk_text.Record record in s_BattleTalkText.records )
		{
			if( record.quest_battle_id != _quest_battle_id )
			{
				continue;
			}
			// talk_nos, talks and talk_infos stay parallel by index, so one IndexOf finds all
			// three. For example, records with talk_no 2, 1, 2 give talks [2, 1], and talk 2 holds
			// two lines.
			int index = talk_nos.IndexOf( record.talk_no );
			if( index < 0 )
			{
				GameClass.BattleTalkData talk = new GameClass.BattleTalkData();
				// Only the first record of a talk_no sets the trigger; the trigger values of later
				// records with that number are not read.
				talk.trigger_type = record.trigger_type;
				talk.trigger_value = record.trigger_value;
				talks.Add( talk );
				talk_nos.Add( record.talk_no );
				talk_infos.Add( new List<GameClass.BattleTalkInfo>() );
				index = talks.Count - 1;
			}
			GameClass.BattleTalkInfo info = new GameClass.BattleTalkInfo();
			info.unit_id = record.unit_id;
			info.unit_type = record.unit_type;
			info.unit_name = record.unit_name;
			info.side = record.side;
			info.text = record.text;
			talk_infos[index].Add( info );
		}
		// No record matched this battle, so null is returned in place of an empty array.
		if( talks.Count == 0 )
		{
			return null;
		}
		for( int i = 0; i < talks.Count; i++ )
		{
			talks[i].talk_infos = talk_infos[i].ToArray();
		}
		return talks.ToArray();
	}
}
