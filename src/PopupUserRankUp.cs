/*
 * Rank-up popup that compares the user's rank and maximum stamina before and after. SetData takes
 * the earlier GameClass.User, reads the new values from ServerCache.cacheUserData, and reports the
 * new level to Tapjoy. When loading finishes, it lowers the BGM to a fifth of its volume and plays
 * the level-up sound; the close button restores the saved volume.
 */
using UnityEngine;

public class PopupUserRankUp : PopupController
{
	const string	PATH_RANK				= "TransformObject/Rank/";
	const string	PATH_RANK_NOW 			= "TransformObject/Rank/Lbl1_Current";
	const string	PATH_RANK_AFTER 		= "TransformObject/Rank/Lbl1_Up";

	const string	PATH_GENKI				= "TransformObject/Stamina/";
	const string	PATH_GENKI_NOW 			= "TransformObject/Stamina/Lbl1_Current";
	const string	PATH_GENKI_AFTER 		= "TransformObject/Stamina/Lbl1_Up";

	private float m_bgm_volume = 1.0f;

	//------------------------------------------------------------
	// 初期化
	//------------------------------------------------------------
	/// <summary>
	/// 
	/// </summary>
	/// <param name="_before_user_data"></param>
	public override void SetData( object _before_user_data )
	{
		base.SetData( _before_user_data );

		// The passed object must be a GameClass.User holding the values before the rank up; the
		// after values come from the cache.
		GameClass.User 		user = (GameClass.User)_before_user_data;

		// Labels are found by fixed paths under this popup, so the hierarchy must contain all
		// four.
		UILabel			rank_now_label = transform.FindChild( PATH_RANK_NOW ).GetComponent<UILabel>();
		UILabel			rank_after_label = transform.FindChild( PATH_RANK_AFTER ).GetComponent<UILabel>();
		
		UILabel			genki_now_label = transform.FindChild( PATH_GENKI_NOW ).GetComponent<UILabel>();
		UILabel			genki_after_label = transform.FindChild( PATH_GENKI_AFTER ).GetComponent<UILabel>();
		
		GameClass.User	current_user = ServerCache.cacheUserData;
		
		
		// テキスト設定
		rank_now_label.text = user.level.ToString ();
		rank_after_label.text = current_user.level.ToString ();
		
		genki_now_label.text = user.genki_point_max.ToString ();
		genki_after_label.text = current_user.genki_point_max.ToString ();
		
		// ユーザレベル情報をTapjoyへ送信
		TapJoyHelper.SetUserLevel( current_user.level );
	}
	

	//---------------------------------------------------
	// override
	//---------------------------------------------------
	/// <summary>
	/// 
	/// </summary>
	/// <returns></returns>
	protected override bool IsFinishLoad()
	{
		// 既に音が出ているなら止める
		SoundUtil.StopSE( SoundInfo.eSeId.BATTLE_USER_LEVEL_UP );
		// Saved so OnPressClose can restore it. For example, a volume of 0.8 drops to 0.16 while
		// the popup is shown.
		m_bgm_volume = GlobalObject.Instance.soundManager.GetBgmVolume();
		GlobalObject.Instance.soundManager.SetBgmVolume( m_bgm_volume * 0.2f );

		SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_USER_LEVEL_UP );

		// The base result is ignored, so this always reports finished.
		base.IsFinishLoad ();
		return true;
	}

	//------------------------------------------------------------
	// 処理
	//------------------------------------------------------------
	public void OnPressClose()
	{
		SoundUtil.PlaySE_PositiveButton();
		Close(false);

		// Restores the BGM volume saved when loading finished.
		GlobalObject.Instance.soundManager.SetBgmVolume( m_bgm_volume );
	}
}
