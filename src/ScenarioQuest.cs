/*
 * Quest row that can show a character sprite from an asset-bundle atlas. On click it sends the
 * player to the scenario skip confirmation or to an error dialog. Init loads the atlas through
 * ResourceABLoadList and Final unloads the same path and name, so the two calls are paired. A flag
 * set through SetRequestedByQuestCounter tells the confirmation popup whether the row was opened
 * from the quest counter or the world map.
 */
using UnityEngine;
using GameClass;

public class ScenarioQuest : QuestListBase {
	[SerializeField] private UISprite m_spr_chara;
	/// <summary>
	/// Atlas fetched in Init. It stays null when the quest has no character data.
	/// </summary>
	private UIAtlas m_illust_atlas;

	private bool m_requested_by_quest_counter = false;

	#region public method
	public override void Final() {
		ResourceABLoadList.UnloadObject(m_quest_data.characterDataPath,m_quest_data.characterDataName );
		base.Final();
	}

	public override void Init( Transform _parent, QuestBase _quest_data ) {
		base.Init( _parent, _quest_data );

		if (m_quest_data.isExistCharacterData)
		{
			m_illust_atlas = ResourceABLoadList.GetLoadObject<UIAtlas>(m_quest_data.characterDataPath,m_quest_data.characterDataName);
			// The bool cast uses Unity's object check, so a null or destroyed atlas leaves the
			// sprite untouched.
			if ((bool)m_illust_atlas)
			{
				m_spr_chara.atlas = m_illust_atlas;
				m_spr_chara.spriteName = m_quest_data.characterDataSpriteName;
			}
		}
	}
	#endregion

	public void OnClickQuest() {
		SoundUtil.PlaySE_PositiveButton();

		// A user level below need_user_level shows a notice, sets up the GUARD_RANK tutorial and
		// returns before any quest state is set. With a need of 10, level 9 is blocked and level
		// 10 passes.
		if ( m_quest_data.need_user_level > ServerCache.cacheUserData.level ) {			
			PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam( PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty );

			// ユーザーランクが足りない.
			s_window_text.Record user_rank_record = StaticTextLoader.GetWindowText( "NotEnoughUserRank" );
			param.title = user_rank_record.title;
			param.comment = user_rank_record.contents;
			
			// 足りてない旨を表示
			PopupListManager.instance.Open<PopupCommonWindow>( param, null );
			UITutorialManager.Setup( Tutorial.eFlags.GUARD_RANK, 0 );
			return ;
		}
		
		// クエストに入る前にクエストの状態をクエストクラスに設定しておく。
		GlobalObject.Instance.SetQuestComplete( m_quest_data.iconStatus == QuestBase.eIconState.CLEAR_GOLD );
		
		// クエストのプレイタイプがシナリオのものを選択した時だけ、シナリオスキンを表示する。
		if( m_quest_data is GameClass.Quest )
		{
			// Skips opening when a skip confirmation is already open, so repeated clicks open at
			// most one.
			if( !PopupListManager.instance.hasOpenedPopup<PopupScenarioSkipConfirmation>() )
			{
				PopupScenarioSkipConfirmation.RequestData.RequestedBy requested_by;
				if( m_requested_by_quest_counter )
				{
					requested_by = PopupScenarioSkipConfirmation.RequestData.RequestedBy.QUEST_COUNTER;
				}
				else
				{
					requested_by = PopupScenarioSkipConfirmation.RequestData.RequestedBy.WORLDMAP;
				}

				PopupListManager.instance.Open<PopupScenarioSkipConfirmation>(new PopupScenarioSkipConfirmation.RequestData(m_quest_data,requested_by), null );
			}
		}
		else if ( m_quest_data is GameClass.WeaponQuestInfo.WeaponQuest )
		{
			Debug.Log ("enable_flag:   " + ( (GameClass.WeaponQuestInfo.WeaponQuest)m_quest_data ).enable_flag);
			// 挑戦可能な場合.
			if ( ( (GameClass.WeaponQuestInfo.WeaponQuest)m_quest_data ).enable_flag ) {
				if ( !PopupListManager.instance.hasOpenedPopup<PopupScenarioSkipConfirmation>() ) {
					PopupListManager.instance.Open<PopupScenarioSkipConfirmation>( new PopupScenarioSkipConfirmation.RequestData( m_quest_data, PopupScenarioSkipConfirmation.RequestData.RequestedBy.WEAPON_POWERUP ), null );
				}
			} else {
				// The error dialog appears only when this row's parent popup is the active one or
				// no popup is active; otherwise the click does nothing.
				if ( !PopupListManager.instance.IsActivePopupORNothingActivePopup( PopupListManager.FindParentPopup( transform ) ) ) {
					return ;
				}

				// エラーダイアログ.
				PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam( 
					PopupCommonWindow.eButtonType.OK_ONLY, 
					StaticTextLoader.GetCommonTextByKey( "EvolutionError_Title" ), 
					StaticTextLoader.GetCommonTextByKey( "EvolutionError_CannotPlayQuest" )
				);
				PopupListManager.instance.Open<PopupCommonWindow>( param, null );
			}
		}
	}
	
	/// <summary>
	/// Takes effect only for clicks after the call. The default of false reports WORLDMAP to the
	/// confirmation popup.
	/// </summary>
	public void SetRequestedByQuestCounter( bool _requested_by_quest_counter )
	{
		m_requested_by_quest_counter = _requested_by_quest_counter;
	}
}
