/*
 * Base for quest-selection popups. It builds a scrollable list of quest rows, using a separate
 * prefab for each kind of quest. When a row is chosen, it fills a detail panel with missions or a
 * medal or event item, up to six enemy icons, the experience gained and a stamina notice.
 * Subclasses call CreateQuestList for each quest, optionally after SetLockQuestParent swaps in the
 * lock-stage list, and call DrawQuestDetail when a quest is pressed. Row creation, opening and
 * scroll locking all work through the shared m_scroll_view and m_table pair. OnDestroy finalizes
 * every created row and releases the enemy icon frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class AbstractPopupSelectQuest : PopupController
{
	protected const string QUEST_LIST_PATH = "Ui/QuestUi/Prefab/";
	protected const string QUEST_SCENARIO = "Ui/QuestUi/Prefab/ScenarioQuest";
	protected const string QUEST_BATTLE = "Ui/QuestUi/Prefab/BattleQuest";
	protected const string QUEST_EVENT = "Ui/QuestUi/Prefab/EventQuest";
	/// <summary>
	/// Width added to the detail background's X scale on each frame of ViewAnimation, so the
	/// slide-in takes about five frames.
	/// </summary>
	protected const float ADD_SCALE_X = 0.2f;
	/// <summary>
	/// Prefix of the enemy slot children, which DrawQuestDetail looks up as "Blank1/Attach" through
	/// "Blank6/Attach".
	/// </summary>
	protected const string PARENT_DETAIL_ENEMY = "Blank";
	protected const int ENEMY_ICON_COUNT = 6; // アイコンの総数
	protected const int LOCK_ICON_MAX = 3; // ロック表示マークの数

	[SerializeField]
	UIScrollView m_quest_scroll_view = null;
	[SerializeField]
	protected UITable m_quest_table = null;
	[SerializeField]
	private UIScrollView m_lock_quest_scroll_view = null;// lockステージ用.
	[SerializeField]
	protected UITable m_lock_quest_table = null; // lockステージ用.

	// 戦闘クエスト専用でクエスト詳細のレイアウトが違う部分
	[SerializeField]
	protected GameObject m_lock_quest_state = null; // lockステージ用.
	[SerializeField]
	protected GameObject m_stage_detail = null;
	[SerializeField]
	protected Transform m_stage_back_ground = null;
	[SerializeField]
	protected UIGrid m_enemy_icon_grid = null;
	[SerializeField]
	GameObject m_mission_root = null;
	[SerializeField]
	protected UIGrid m_mission_grid = null;
	[SerializeField]
	GameObject m_event_item_root = null;
	[SerializeField]
	Transform m_label_event_item_attach = null;
	[SerializeField]
	UILabel m_label_event_item_name = null;
	[SerializeField]
	UILabel m_label_get_exp = null;
	[SerializeField]
	protected UILabel m_label_stage_name = null;
	[SerializeField]
	protected UILabel m_quest_now = null;
	[SerializeField]
	protected UILabel m_quest_max = null;

	[SerializeField]
	protected UISprite m_lock_stage_icon = null; // lockステージ用.

	[SerializeField]
	GameObject m_conquest_root = null; // この階層はoff状態で読み込んでも表示されてしまったので.
	[SerializeField]
	UILabel m_label_conquest_count = null;

	[SerializeField]
	GameObject m_trial_stamina_root = null;

	/// <summary>
	/// Set while ViewAnimation runs, so a second call started before the first ends returns at
	/// once.
	/// </summary>
	bool m_animation_flag = false;
	QuestListBase m_quest_battle_prefab = null;
	QuestListBase m_quest_scenario_prefab = null;
	QuestListBase m_quest_event_prefab = null;
	/// <summary>
	/// Quest whose details are currently drawn; DrawQuestDetail compares by reference to skip
	/// redrawing the same quest.
	/// </summary>
	GameClass.QuestBase m_quest_num = null;

	//list_scroll用.
	protected UIScrollView m_scroll_view;
	protected UITable m_table;

	/// <summary>
	/// Battle and event rows only, used to move the selection highlight in DrawQuestDetail.
	/// </summary>
	private List<BattleQuest> m_battle_quest_list = new List<BattleQuest>();
	/// <summary>
	/// Every row made by CreateQuestList, including null entries when a quest is neither battle nor
	/// scenario; OnDestroy finalizes them.
	/// </summary>
	private List<QuestListBase> m_created_quests = new List<QuestListBase>();

	// アイコンアイテム.
	private IconItem m_icon_item = null;

	// アイコンアイテム画像の最終更新時間.
	private DateTime m_icon_created_time;


	protected override void Awake()
	{
		base.Awake();

		// Paired with IconEnemy.UnloadFrame in OnDestroy.
		IconEnemy.LoadFrame();
		m_quest_battle_prefab = ResourceManager.LoadToLocal<QuestListBase>( QUEST_BATTLE );
		m_quest_scenario_prefab = ResourceManager.LoadToLocal<QuestListBase>( QUEST_SCENARIO );
		m_quest_event_prefab = ResourceManager.LoadToLocal<QuestListBase>( QUEST_EVENT );
		// Starts the detail background collapsed to zero width so ViewAnimation can widen it from
		// nothing.
		m_stage_back_ground.localScale = new Vector3( 0f, 1f, 1f );

		m_scroll_view = m_quest_scroll_view;
		m_table = m_quest_table;
	}

	//lockステージ用.
	protected void SetLockQuestParent( GameClass.Stage _stage, int play_count )
	{
		if( m_lock_quest_scroll_view && m_lock_quest_table )
		{
			Common.GoSetActive( m_scroll_view.gameObject, false );

			m_scroll_view = m_lock_quest_scroll_view;
			m_table = m_lock_quest_table;
		
			for( int i = 1; i <= LOCK_ICON_MAX; i++ )
			{
				// Icon i is lit while at least i plays remain; for example, day_play_max 3 and
				// play_count 1 leave 2, so Icon1 and Icon2 turn on and Icon3 turns off.
				Common.GoSetActive( Common.GoFindChild( m_lock_quest_state, String.Format( "LockIcon/Icon{0}/On", i ) ), (_stage.day_play_max - play_count >= i ) );
			}
			Common.GoSetActive( m_lock_quest_state, true );

            // マップ解放クエストのロックアイコン
			if( _stage.category == GameClass.Stage.eCategory.BOSS_EVENT || _stage.category == GameClass.Stage.eCategory.LOCK )
			{
				// Assumes the data set holds an entry for this stage id, since iconData is read
				// without a null check.
				StageIconDatas stageIconDatas = GlobalObject.Instance.stageIconDataManager.GetData(1);
				StageIconData iconData = stageIconDatas.GetIconData(_stage.id);
				string iconSpriteName = iconData.IconSpriteName;

				if( m_lock_stage_icon != null ) { m_lock_stage_icon.spriteName = iconSpriteName; }
			}

			Common.GoSetActive( m_scroll_view.gameObject, true );
		}
	}

	/// <summary>
	/// Re-shows and lays out the table and scroll bar that CreateQuestList hid. This happens only
	/// on the first transition into OPEN_DONE and only when a scroll view is set, and it runs
	/// before the base class updates the state.
	/// </summary>
	public override void OnPopupOpenDone()
	{
		if( state != eState.OPEN_DONE && m_scroll_view )
		{
			m_table.gameObject.SetActive( true );
			m_table.Reposition();
			m_scroll_view.verticalScrollBar.gameObject.SetActive( true );
			m_scroll_view.ResetPosition();
			// Runs after ResetPosition so the measured row heights come from the freshly
			// repositioned table.
			UpdateScrollLock();
		}

		base.OnPopupOpenDone();
	}

	private void OnDestroy()
	{
		foreach( QuestListBase quest_list in m_created_quests )
		{
			FinalizeQuestList( quest_list );
		}
		m_created_quests.Clear();

		IconEnemy.UnloadFrame();
		GlobalObject.RequestGC();
	}

	//クエストリストを生成.
	protected QuestListBase CreateQuestList( GameClass.QuestBase _quest, bool _requested_by_quest_counter = false )
	{

		QuestListBase quest_base = null;

		if (_quest.isBattle)
		{
			GameClass.Quest quest_num = _quest as GameClass.Quest;
            bool is_banner_quest = false;
            if (quest_num != null)
            {
                // QuestUIが指定するバナー設定から該当するバナーを探索する.
                foreach (GameClass.InfoBanner banner in ServerCache.cacheGameData.worldMapQuestInfo.bannerInfo)
                {
                    if (quest_num.quest_ui_id == banner.quest_ui_id)
                    {
                        is_banner_quest = true;
                        break;
                    }
                }

                if (!is_banner_quest)
                {
                    // QuestUIにバナー設定が無い場合.
                    // 以降は後方互換の為に残しているロジック(event_time_idによるマッチング)
                    foreach (GameClass.InfoBanner banner in ServerCache.cacheGameData.worldMapQuestInfo.bannerInfo)
                    {
                        if (quest_num.event_time_id > 0 && banner.event_time_id == quest_num.event_time_id)
                        {
                            is_banner_quest = true;
                            break;
                        }
                    }
                }
                
                if (!is_banner_quest)
                {
                    // QuestUIキー名が無い場合
                    // QuestUIキー名が指定されていないが、バナー画像のパスが登録されている場合もバナークエストとする
                    is_banner_quest = !string.IsNullOrEmpty(quest_num.banner_path);
                }
                
                // 以下の３つの１つでも成立するならバナークエスト
                if(quest_num.event_time_id > 0 || is_banner_quest)
                {
                    quest_base = (QuestListBase)Instantiate(m_quest_event_prefab);
                }
                else
                {
                    quest_base = (QuestListBase)Instantiate(m_quest_battle_prefab);
                }
            }
            else
            {
                quest_base = (QuestListBase)Instantiate(m_quest_battle_prefab);
            }

            if (quest_base != null)
            {
                // Both the event and the battle prefab are cast to BattleQuest here, so each
                // prefab's QuestListBase component must be a BattleQuest.
                m_battle_quest_list.Add( (BattleQuest)quest_base );
            }
		}
		else if (_quest.isScenario)
		{
			quest_base = (QuestListBase)Instantiate(m_quest_scenario_prefab);
			var scenario_quest = quest_base.GetComponent<ScenarioQuest>();
			scenario_quest.SetRequestedByQuestCounter(_requested_by_quest_counter);
		}

		// 要素を追加した時に再度計算をし直すため非表示にして処理しているんだと思う
		m_table.gameObject.SetActive( false );
		m_scroll_view.verticalScrollBar.gameObject.SetActive( false );

		//登録完了.
		if( quest_base )
		{
			quest_base.name = _quest.displayId;
			quest_base.Init( m_table.transform, _quest );
		}

		m_created_quests.Add( quest_base );

		return quest_base;
	}

	//スライドインの様に中心部分が出てくるアニメーション.
	protected IEnumerator ViewAnimation()
	{
		//アニメーション中なら再生しない.
		if( m_animation_flag )
		{
			yield break;
		}
		m_animation_flag = true;

		//一旦横幅を0にする.
		float scale_x = 0f;
		m_stage_detail.SetActive( true );
		//scaleの横幅を1になるまで拡大.
		while( scale_x < 1f )
		{
			scale_x += ADD_SCALE_X;
			m_stage_back_ground.localScale = new Vector3( scale_x, 1f, 1f );
			yield return null;
		}
		m_animation_flag = false;
		scale_x = 1f;
		m_stage_back_ground.localScale = new Vector3( scale_x, 1f, 1f );
	}

	//クエストを押した時にクエストの情報を表示する.
	protected void DrawQuestDetail( GameClass.QuestBase _quest_data )
	{
		//同じクエストなら回避.
		if( m_quest_num == _quest_data )
		{
			return;
		}
		m_quest_num = _quest_data;

		//全てのバトルクエストの選択オブジェを非表示にする.
		foreach( var battle_quest in m_battle_quest_list )
		{
			battle_quest.SetActiveSelectObj( false );
		}
		//押したクエストだけオブジェを表示.
		BattleQuest obj = m_battle_quest_list.Find( battle_quest => battle_quest.questData == m_quest_num );
		if( obj )
		{
			obj.SetActiveSelectObj( true );
		}

		//表示アニメーション.
		StartCoroutine( ViewAnimation() );
		//scaleアニメーションが終わる前に表示する.
		m_mission_root.SetActive( true );
		if (m_event_item_root != null)
		{
			m_event_item_root.SetActive(false);
		}

		//ミッション欄.
		if( _quest_data.mission1_id > 0 && _quest_data.mission2_id > 0 && _quest_data.mission3_id > 0 )
		{
			//ミッションが3つがあるなら.
			//ミッション欄の親を取得する.
			Transform mission1 = m_mission_grid.transform.FindChild( "Mission1" );
			Transform mission2 = m_mission_grid.transform.FindChild( "Mission2" );
			Transform mission3 = m_mission_grid.transform.FindChild( "Mission3" );
			if( mission1 && mission2 && mission3 )
			{
				Common.GoSetActive( m_mission_grid.gameObject, true );
				Common.GoSetActive( Common.GoFindChild( m_mission_grid.transform.parent.gameObject, "None" ), false );
				
				//ミッションが３つあるなら.
				mission1.FindChild( "Lbl1_Content" ).GetComponent<UILabel>().text = MissionTextLoader.GetMissionTextByMissionType(_quest_data.mission1_id, _quest_data.mission1_param);
				mission1.FindChild( "Icon/Icon_Clear" ).gameObject.SetActive( m_quest_num.is_cleared_mission1 );

				mission2.FindChild( "Lbl1_Content" ).GetComponent<UILabel>().text = MissionTextLoader.GetMissionTextByMissionType(_quest_data.mission2_id, _quest_data.mission2_param);
				mission2.FindChild( "Icon/Icon_Clear" ).gameObject.SetActive( m_quest_num.is_cleared_mission2 );

				// ミッション3は達成を確認できてから、見ることができる.
				if( m_quest_num.is_cleared_mission3 )
				{
					mission3.FindChild( "Lbl1_Content" ).GetComponent<UILabel>().text = MissionTextLoader.GetMissionTextByMissionType(_quest_data.mission3_id, _quest_data.mission3_param);
				}
				else
				{
					mission3.FindChild( "Lbl1_Content" ).GetComponent<UILabel>().text = "???????";
				}

				mission3.FindChild( "Icon/Icon_Clear" ).gameObject.SetActive( m_quest_num.is_cleared_mission3 );
			}
		}
		else if (m_quest_num.is_dorp_medal)
		{
			m_mission_root.SetActive(false);
			m_event_item_root.SetActive(true);
			this.CreateMedalItemIcon();
		}
        else if(m_quest_num.worldmap_ui_info!= null)
        {
            // Fills one entry per child of the mission grid, so item_text and item_icon_type need
            // at least as many elements as the grid has children.
            UIGrid grid = m_mission_grid.GetComponent<UIGrid>();
            for (int i = 0; i < grid.transform.childCount; i++)
            {
                Transform t = grid.transform.GetChild(i);               

                m_mission_root.SetActive(false);
                m_event_item_root.SetActive(true);

                // Falls back to the shared event item label when the child has no "Title" node.
                UILabel label = m_label_event_item_name;
                UISprite icon = null;
                Transform iconitem_attach = null;
                ////子要素もすべて更新.
                foreach (Transform t_child in t.GetComponentsInChildren<Transform>())
                {
                    switch (t_child.name)
                    {
                        case "Title": label = t_child.GetComponent<UILabel>(); break;
                        case "Icon": icon = t_child.GetComponent<UISprite>(); break;  
                        case "IconItemAttach": iconitem_attach = t_child; break; 
                    }                    
                }

                if (label != null && icon != null)
                {
                    label.text = m_quest_num.worldmap_ui_info.item_text[i];
                    // Values below 21 select the ITEM icon set and all others select ORB; the same
                    // value is then passed to FindPath.
                    IconList.eIconType item_icon_type = m_quest_num.worldmap_ui_info.item_icon_type[i] < 21 ? IconList.eIconType.ITEM : IconList.eIconType.ORB; 
                    // アイテム回復アイコンは存在したので登録、救いの鍵はなかった

                    icon.spriteName = IconList.FindPath(item_icon_type, m_quest_num.worldmap_ui_info.item_icon_type[i]);                  
                }
                else if (iconitem_attach != null)
                {
                    IconItem.Create(iconitem_attach,"QuestItemIcon");
                }
            }
        }
		else
		{
			//ミッションが４つ以上あるなら.
			//ミッションがなかったら(ミッション不可防衛戦クエストなど).
			m_mission_root.SetActive( false );
			m_event_item_root.SetActive(true);

			CreateMedalItemIcon();
		}

		// 敵アイコン欄.
		GameClass.StageEnemyInfo[] stage_enemies = m_quest_num.stage_enemy;
		for (int i = 0; i < ENEMY_ICON_COUNT; i++)
		{
			// Slot children are one-based, so i = 0 looks up "Blank1/Attach".
			Transform enemy_icon_parent = m_enemy_icon_grid.transform.FindChild(PARENT_DETAIL_ENEMY + (i + 1) + "/Attach");
			if( enemy_icon_parent )
			{
				// アイコンが以前の物であるかもしれないので破壊.
				NGUITools.DestroyChildren( enemy_icon_parent );
				//敵が存在する時だけアイコンを生成.
				if( i < stage_enemies.Length )
				{
					//アイコンプレハブ生成.
					int enemy_icon_number = i;//これをしないと同じものを常に取得してしまう.
					// Slots past the number of stage enemies stay empty after their old children
					// are destroyed.
					IconEnemy icon = IconEnemy.Create( enemy_icon_parent, "EnemyIcon" + i, Vector3.zero );
					icon.SetData( stage_enemies[i] );
					// The long press opens enemy details only when this popup is the active one,
					// or when no popup is active, and only after the open animation has finished.
					icon.SetLongPress( new EventDelegate( () => {
						if (PopupListManager.instance.IsActivePopupORNothingActivePopup(this))
						{
							//レコードのアニメーションが終わってなかったら、開かない.
							if (state != eState.OPEN_DONE)
							{
								return;
							}

							SoundUtil.PlaySE_PositiveButton();
							GameClass.StageEnemyInfo enemy_info = stage_enemies[enemy_icon_number];
							PopupListManager.instance.Open<PopupEnemyInfo>(enemy_info);
						}
					} ) );
				}
			}
		}

      
        
      

        // 入手経験値.
        m_label_get_exp.text = m_quest_num.add_unit_exp.ToString();
       
       


        // シオリ不足メッセージポップアップ用制圧数を描画.
        if( m_conquest_root != null && m_label_conquest_count != null )
        {
            // stage stays null for quests that are not GameClass.Quest, so only the trial check or
            // the hidden case can apply to them.
            GameClass.Quest _quest = m_quest_num as GameClass.Quest;
            GameClass.Stage stage = _quest != null ? GameClass.WorldMapQuestInfo.FindStage(_quest.stage_id) : null;
            
            // The trial stamina notice takes priority. It shows for a quest that has never been
            // won and has a trial_stamina cost.
            if( _quest != null && _quest.win_play_count == 0 && _quest.trial_stamina > 0 )
            {
                // 初回突撃をしていない場合は、スタミナ算出方法がextra_stamina_rateと異なる為.
                m_conquest_root.SetActive( false );
                m_trial_stamina_root.SetActive( true );
			}
			else if (stage != null && !stage.IsPlayable(WorldMapManager.difficulty, false, true, true) && m_quest_num.extra_stamina_rate > 0)
			{
                m_conquest_root.SetActive(true);
                m_trial_stamina_root.SetActive( false );

				// Shows the rate divided by 100 with one decimal place; for example, 150 becomes
				// "1.5".
				m_label_conquest_count.text = String.Format("{0:F1}",( m_quest_num.extra_stamina_rate / 100f ));
            }
			else
			{
                m_conquest_root.SetActive(false);
                m_trial_stamina_root.SetActive( false );
			}
		}

		SoundUtil.PlaySE( SoundInfo.eSeId.UI_MENU_SLIDE );
	}

	//クエストリストを削除.
	protected void FinalizeQuestList( QuestListBase _quest_list )
	{
		if( _quest_list != null )
		{
			_quest_list.Final();
		}
	}



	// ×ボタン押下のタイミングで終了時間がきているメダルアイコンを再読込
	// その為に毎フレーム判定している.
	public override void Update()
	{
		base.Update();

		if (m_icon_item != null)
		{
			if( this.m_icon_created_time.Day != GlobalObject.Instance.serverTime.serverDateTime.Day ){
				this.CreateMedalItemIcon();
			}
		}
	}

	/// <summary>
	/// Skips opening when an item info popup is already open, so a tap followed by a long press
	/// opens only one.
	/// </summary>
	private void OpenPopupItemInfo( GameClass.ItemInfo.ItemData _item )
	{
		if( !PopupListManager.instance.hasOpenedPopup<PopupItemInfo>() )
		{
			PopupListManager.instance.Open<PopupItemInfo>( _item );
		}
	}

	/// ***********************************************************************************
	/// メダルアイコン読込
	/// ***********************************************************************************
	private void CreateMedalItemIcon()
	{
		GameClass.Quest _quest = m_quest_num as GameClass.Quest;
		if (_quest != null )
		{
			int medal_item_id = this.GetMedalItemId(_quest.event_time_id, _quest.medal_offset, _quest.quest_rank);
			GameClass.ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.Find(medal_item_id);

			if (item_data != null)
			{
				if ( this.m_icon_item != null )
				{
					Destroy( this.m_icon_item.gameObject );
				}
				// アイテム名.
				this.m_label_event_item_name.text = item_data.name;

				this.m_icon_item = IconItem.Create( this.m_label_event_item_attach, "ItemIcon" );
				this.m_icon_item.SetData( item_data );
				this.m_icon_item.SetButtonEvent( this, "OpenPopupItemInfo", item_data );
				EventDelegate _event = new EventDelegate( this, "OpenPopupItemInfo" );
				_event.parameters[0].value = item_data;
				this.m_icon_item.SetLongPress( _event );
			}
		}

		// 取得時点の日時.
		this.m_icon_created_time = GlobalObject.Instance.serverTime.serverDateTime;
	}

	/// ***********************************************************************************
	/// クエスト設定からメダル画像のIDを算出する.
	/// ***********************************************************************************
	public int GetMedalItemId(int event_time_id, int quest_offset, int quest_rank)
	{
		GameClass.EventTimes event_time = EventManager.GetEnableEventById( event_time_id );
		if (event_time == null)
		{
			return 0;
		}

		int first_weekday = 0;
		try
		{
			first_weekday = (int)DateTime.Parse(event_time.start_time).DayOfWeek;
		}
		catch{
		}
		int medal_type = ((quest_offset + first_weekday) % 7) + 1;

		// データベースに格納されていれば今日の曜日にてメダル画像を決定する.
		GameClass.MedalItemTable medal_item_table = Array.Find<GameClass.MedalItemTable>( ServerCache.cacheGameData.medalItemTable,
															 							  m => ( m.medal_type == medal_type && m.medal_rank == quest_rank ));
		if( medal_item_table != null )
		{
			return medal_item_table.item_id;
		}

		// 無ければ0 を返す
		Debug.LogError("メダルデータがありません。medal_type:"+medal_type + " quest_rank:"+ quest_rank);

		return 0;
	}

	/// ***********************************************************************************
	/// ミッション不可防衛クエストでない場合にスクロールする必要のない量のスクロールを制限.
	/// ***********************************************************************************
	void UpdateScrollLock()
	{
		int hight_value = 0;
		for (int i = 0; i < m_table.transform.childCount; i++)
		{
			Transform child = m_table.transform.GetChild(i);

			UISprite select_obj = child.GetComponent<UISprite>();
			if (select_obj != null)
			{
				hight_value += (select_obj.height + ((int)m_table.padding.y * 2));
			}
		}

		UIPanel scroll_panel = m_scroll_view.GetComponent<UIPanel>();
		if (scroll_panel != null)
		{
			if (hight_value <= scroll_panel.height)
			{
				m_scroll_view.movement = UIScrollView.Movement.Custom;
				m_scroll_view.customMovement = new Vector2(0, 0);
			}
		}
	}
}
