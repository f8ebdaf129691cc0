/*
 * Footer menu for the Other tab. StartView maps scene names to button kinds, registers each
 * serialized button with ButtonItem and passes it the current scene name. AbstractOtherManager
 * supplies that name from its own object name. Each press handler plays the positive sound and
 * boots the scene matching its button.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// フッターメニューのボタン：その他
/// </summary>
public class OtherFooterMenuButton : AbstractFooterMenuButton
{
	/// <summary>
	/// 種類
	/// </summary>
	private enum eType
	{
		PLAYER,			// プロフィール画面
		FRIEND,			// フレンド一覧
		PRESENT_CODE,	// プレゼントコード
		WORD,			// 一言機能
		HELP,			// ヘルプ画面
		CONFIG,			// Option画面
	}

	[SerializeField] private UIButton m_player;
	[SerializeField] private UIButton m_friend;
	[SerializeField] private UIButton m_present_code;
	[SerializeField] private UIButton m_word;
	[SerializeField] private UIButton m_help;
	[SerializeField] private UIButton m_config;

	/// <summary>
	/// 初期化：ボタンと画面の関連付けを作る
	/// </summary>
	public void StartView( string _current_scene_name )
	{
		// データを作る
		Dictionary<string,eType>	bootTable = new Dictionary<string,eType>();
		bootTable.Add("OtherProfile",		eType.PLAYER);
		bootTable.Add("OtherFriend",		eType.FRIEND);
		bootTable.Add("OtherInputCode",		eType.PRESENT_CODE);
		bootTable.Add("OtherWord",			eType.WORD);
		bootTable.Add("OtherHelp",			eType.HELP);
		bootTable.Add("OtherOption",		eType.CONFIG);
		// The table is rebuilt on every call and is kept only inside ButtonItem.
		ButtonItem<eType>	buttonItem = new ButtonItem<eType>(bootTable);
		buttonItem.AddButton(eType.PLAYER,		m_player);
		buttonItem.AddButton(eType.FRIEND,		m_friend);	
		buttonItem.AddButton(eType.PRESENT_CODE,m_present_code);	
		buttonItem.AddButton(eType.WORD,		m_word);	
		buttonItem.AddButton(eType.HELP,		m_help);	
		buttonItem.AddButton(eType.CONFIG,		m_config);	

		// The caller's object name is passed as given, so screen objects should be named like the
		// keys above.
		buttonItem.SetCurrentScene( _current_scene_name );
	}
	/// <summary>
	/// プレイヤーボタン押下
	/// </summary>
	public void OnPressPlayer()
	{
		// The sound is played before the scene boot begins, and the same holds for every handler
		// below.
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot(BootLoader.Scenes.OtherProfile);
	}
	/// <summary>
	/// フレンドボタン押下
	/// </summary>
	public void OnPressFriend()
	{
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot(BootLoader.Scenes.OtherFriend);
	}
	/// <summary>
	/// プレゼントコードボタン押下
	/// </summary>
	public void OnPressPresentCode()
	{
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot(BootLoader.Scenes.OtherInputCode);
	}
	/// <summary>
	/// 一言ボタン押下
	/// </summary>
	public void OnPressWord()
	{
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot(BootLoader.Scenes.OtherWord);
	}
	/// <summary>
	/// ヘルプボタン押下
	/// </summary>
	public void OnPressHelp()
	{
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot(BootLoader.Scenes.OtherHelp);
	}
	/// <summary>
	/// 設定ボタン押下
	/// </summary>
	public void OnPressConfig()
	{
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot(BootLoader.Scenes.OtherOption);
	}
}
