/// <summary>
/// The lines of a tutorial step: the tutorial texts whose key and number match, in table order.
/// </summary>
public class TutorialTextLoader
{
	// テキストデータのアセットバンドルパス
	private const string ASSET_BUNDLE_DEFAULT_DATA_PATH = "ABGameData/text_datas";

	private static s_tutorial_text mTutorialText;

	private static s_tutorial_text s_TutorialText
	{
		get
		{
			if( mTutorialText == null )
			{
				mTutorialText = ABLoader.Load<s_tutorial_text>( ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_tutorial_text", true );
			}
			return mTutorialText;
		}
	}

	/// <summary>
	/// The lines of step _num of tutorial _key; none when the table or the step is missing.
	/// </summary>
	public static s_tutorial_text.Record[] GetTextDatasByKeyAndNum( string _key, int _num )
	{
		if( s_TutorialText == null )
		{
			return new s_tutorial_text.Record[0];
		}
		return s_TutorialText.records.FindAll( record => record.key == _key && record.num == _num ).ToArray();
	}
}
