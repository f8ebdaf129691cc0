/// <summary>
/// Builds the description of a battle mission from its type and parameter, e.g. type 3 with
/// parameter 5 gives the type's text with 5 in place of {0}. An unknown type gives an empty
/// string, which hides the mission row.
/// </summary>
public class MissionTextLoader
{
	// テキストデータのアセットバンドルパス
	private const string ASSET_BUNDLE_DEFAULT_DATA_PATH = "ABGameData/text_datas";

	private static s_mission_text mMissionText;

	private static s_mission_text s_MissionText
	{
		get
		{
			if( mMissionText == null )
			{
				mMissionText = ABLoader.Load<s_mission_text>( ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_mission_text", true );
			}
			return mMissionText;
		}
	}

	public static string GetMissionTextByMissionType( int _mission_type, int _param )
	{
		if( s_MissionText == null )
		{
			return string.Empty;
		}
		s_mission_text.Record record = s_MissionText.records.Find( r => r.type == _mission_type );
		if( record == null || string.IsNullOrEmpty( record.text ) )
		{
			return string.Empty;
		}
		return string.Format( record.text, _param );
	}
}
