/*
 * Popup asking whether to follow a player, filled from a GameClass.FriendData passed to SetData.
 * SetData builds a weapon icon whose long press opens a hero info popup. It also fills labels with
 * levels, name, rank, days since login, and the current follow count and limit. Callers attach
 * handlers to the yes and no buttons with SetOkButtonEvent and SetNoButtonEvent.
 */
using UnityEngine;
using System;

public class PopupResultFollow : PopupController
{
	[SerializeField]	Transform	m_icon_parent = null;

	[SerializeField]
	UILabel m_weapon_level = null;
	[SerializeField]
	UILabel m_character_level = null;
	[SerializeField]
	UILabel m_user_name = null;
	[SerializeField]
	UILabel m_user_rank = null;
	[SerializeField]
	UILabel m_login_time = null;
	[SerializeField]
	UILabel m_follow_count = null;
	[SerializeField]
	UILabel m_follow_max = null;

	[SerializeField]
	private UIButton m_no_button = null;
	[SerializeField]
	private UIButton m_ok_button = null;

	//======================================================================
	// public
	//======================================================================
	/// <summary>
	/// 
	/// </summary>
	/// <param name="_friend_data"></param>
	public override void SetData( object _friend_data )
	{
		base.SetData ( _friend_data );

		// SetData expects a GameClass.FriendData; any other object makes this cast throw.
		GameClass.FriendData friend_data = (GameClass.FriendData)_friend_data;

		// アイコンの生成
		CreateIcon ( friend_data );

		// その他データの下地
		TimeSpan	login_past_time = friend_data.server_time - friend_data.user_login_time;

		// キャラレベル
		m_character_level.text = friend_data.leader_unit.level.ToString();
		// 武器Lv
		m_weapon_level.text = friend_data.leader_weapon.level.ToString();
		// 名前
		m_user_name.text =  friend_data.user.nickname;
		// ランク
		m_user_rank.text = friend_data.user.level.ToString();
		// 何日ログイン
		m_login_time.text = login_past_time.Days.ToString();

		// フォロー数
		m_follow_count.text = ServerCache.cacheGameData.userFriends.followCount.ToString();
		// フォロー上限数
		m_follow_max.text = ServerCache.cacheGameData.userFriends.follow_max.ToString();
	}


	//------------------------------------------------------------
	//
	//------------------------------------------------------------
	/// <summary>
	/// アイコン生成
	/// </summary>
	/// <param name="_friend_data"></param>
	void CreateIcon( GameClass.FriendData _friend_data )
	{
		//-------------------
		// アイコン生成
		//-------------------
		IconWeapon	icon_unit = IconWeapon.Create ( m_icon_parent, "IconWeapon" );

		// 2Dレイヤに設定
		OKUtility.SetLayerRecursive(icon_unit.gameObject, "Popup2D");

		// データ反映
		icon_unit.SetData( _friend_data );

		// The long press captures _friend_data, so it always opens info for this friend. It does
		// nothing unless this popup is the active one.
		icon_unit.SetLongPress(new EventDelegate(() =>
		{
			// このポップアップがアクティブでない時は何もしない。
			if ( PopupListManager.instance.activePopup != this ) { return; }

			SoundUtil.PlaySE_PositiveButton();
			PopupListManager.instance.Open<PopupHeroInfo>(_friend_data);
		}));
	}
	
	//-------------------------------------------------------
	// ボタンイベント設定
	//-------------------------------------------------------
	/// <summary>
	/// 設定される側はEventDelegate.Executeじゃなくて、 MonoBehaviour.SendMessageで直接Invokeする。
	/// </summary>
	/// <param name="_target"></param>
	/// <param name="_method"></param>
	/// <param name="_param"></param>
	public void SetNoButtonEvent( MonoBehaviour _target, string _method, GameObject _param = null )
	{
		SetButtonEvent( m_no_button, _target, _method, _param );
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="_target"></param>
	/// <param name="_method"></param>
	/// <param name="_param"></param>
	public void SetOkButtonEvent( MonoBehaviour _target, string _method, GameObject _param = null )
	{
		SetButtonEvent( m_ok_button, _target, _method, _param );
	}

	/// <summary>
	/// ボタンイベント設定
	/// </summary>
	/// <param name="_button"></param>
	/// <param name="_target"></param>
	/// <param name="_method"></param>
	/// <param name="_param"></param>
	void SetButtonEvent( UIButton _button, MonoBehaviour _target, string _method, GameObject _param = null )
	{
		// Builds the handler from the target object and a method name.
		EventDelegate	action = new EventDelegate( _target, _method );

		if ( _param != null )
		{
			EventDelegate.Parameter par;
			// When a GameObject is given, it is bound to the named method's first parameter.
			par = action.parameters[0];
			par.obj = _param.gameObject;
		}

		// Handlers are appended to the button's list rather than replacing existing ones.
		_button.onClick.Add( action );
	}
	
	//---------------------------------
	// コールバック : フォローしない
	//---------------------------------
	/// <summary>
	/// 
	/// </summary>
	public void OnPressCancel()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close(false);
	}
	
	//---------------------------------
	// コールバック : フォローする
	//---------------------------------
	/// <summary>
	/// 
	/// </summary>
	public void OnPressAgree()
	{
		SoundUtil.PlaySE_PositiveButton();
		// Unlike OnPressCancel, this does not close the popup itself.
		if( yg != null ) { yg.Execute(); }
	}
}
