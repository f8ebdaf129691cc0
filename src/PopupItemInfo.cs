/*
 * Popup that shows an item's name, description, type, rarity, owned count and cap, and the quests
 * that drop it. SetData decides which view the item allows: DETAIL only for ELEMENTAL, RUNE and
 * SOUL_SKILL. It draws the SIMPLE view at once, then starts LoadStageData, which fetches counter
 * data and any uncached drop quests before building quest rows and marking loading done. SetView
 * points the shared m_label_* fields at one of the two serialized label sets, so DrawInfo writes
 * into whichever layout is active. Each quest row is a DropQuestInfo clone of a template in a
 * grid, and clicking a row moves to the world map at that quest.
 */
using GameClass;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static ServerManager;

public class PopupItemInfo : PopupController
{
	public enum eViewType
	{
		DETAIL		= 0,
		SIMPLE		= 1,
	}

	[SerializeField]
	private GameObject			m_detailed_parent			= null;
	[SerializeField]
	private GameObject			m_siple_parent				= null;

	//  DETAILED
	[SerializeField]
	private Transform			m_item_icon_attach_detailed	= null;
	[SerializeField]
	private UILabel				m_label_item_name_detailed	= null;
	[SerializeField]
	private UILabel				m_label_item_desc_detailed	= null;
	[SerializeField]
	private UILabel				m_label_item_type_detailed	= null;
	[SerializeField]
	private UILabel				m_label_item_rarity_detailed	= null;
	[SerializeField]
	private UILabel				m_label_item_rarity_text_detailed	= null;
	[SerializeField]
	private UILabel				m_label_item_count_detailed	= null;
	[SerializeField]
	private UILabel				m_label_item_max_detailed	= null;
	[SerializeField]
	private Transform			m_original_quest_info = null;
	[SerializeField]
	private UIGrid				m_grid	= null;
	[SerializeField]
	private UISprite			m_map_info_frame = null;

	//  SIMPLE
	[SerializeField]
	private Transform			m_item_icon_attach_siple	= null;
	[SerializeField]
	private UILabel				m_label_item_name_siple	= null;
	[SerializeField]
	private UILabel				m_label_item_desc_siple	= null;
	[SerializeField]
	private UILabel				m_label_item_type_siple	= null;
	[SerializeField]
	private UILabel				m_label_item_rarity_siple	= null;
	[SerializeField]
	private UILabel				m_label_item_rarity_text_siple	= null;
	[SerializeField]
	private UILabel				m_label_item_count_siple	= null;
	[SerializeField]
	private UILabel				m_label_item_max_siple = null;

	const string ICON_KEY	= "ItemIcon";

	/// <summary>
	/// Working references that SetView reassigns to either the detailed or the simple set above;
	/// DrawInfo writes only through these.
	/// </summary>
	private Transform		m_item_icon_attach		= null;
	private UILabel			m_label_item_name		= null;
	private UILabel			m_label_item_desc		= null;
	private UILabel			m_label_item_type		= null;
	private UILabel			m_label_item_rarity		= null;
	private UILabel			m_label_item_rarity_text		= null;
	private UILabel			m_label_item_count		= null;
	private UILabel			m_label_item_max		= null;

	/// <summary>
	/// The richest view the current item allows; SetView can show DETAIL only when this is also
	/// DETAIL.
	/// </summary>
	eViewType				m_view_type				= eViewType.DETAIL;

	ItemInfo.ItemData							m_item					= null;
	/// <summary>
	/// Set true by the load callback created in SetData; IsFinishLoad reports false until then.
	/// </summary>
	private bool								m_ended_load			= false;
	/// <summary>
	/// Stops LoadStageData from running twice, and is polled by GetNotLoadedQuest, which stops
	/// waiting once it turns false.
	/// </summary>
	private bool								m_is_running_coroutine	= false;
	private Coroutine							m_running_coroutine		= null;
	/// <summary>
	/// Stage data from the counter getter; it stays null until that request calls back, and quest
	/// rows then fall back to the quest's own flags.
	/// </summary>
	private	Stage								m_counter_stage			= null;


	//--------------------------------------------------------------
	// コントローラー内で使用する汎用パラメータが読み込み完了しているかどうかの判定
	// 各コントローラー個別で行う
	//--------------------------------------------------------------
	protected override bool IsFinishLoad()
	{
		// The base controller counts the popup as loaded only when an item has been set and
		// LoadStageData has finished.
		if (m_item == null)	return false;

		return	m_ended_load;
	}
	public override void		SetData		( object _item )
	{
		base.SetData( _item );
		ReleaseScrollView();

		//  アイテムIDでどのパターンのポップアップを表示させるか決定して処理を振り分ける
		m_item					= (ItemInfo.ItemData)m_arg;
		switch( m_item.item_type )
		{
		case ItemInfo.eItemType.ELEMENTAL :
		case ItemInfo.eItemType.RUNE :
		case ItemInfo.eItemType.SOUL_SKILL :
			m_view_type			= eViewType.DETAIL;
			break;

		default :
			m_view_type			= eViewType.SIMPLE;
			break;
		}

		//  先にシンプルアイテム情報を表示させる
		SetView( eViewType.SIMPLE );
		// The handle is kept so OnDestroy can stop the coroutine; the callback builds the
		// drop-quest rows and only then marks loading finished.
		m_running_coroutine	= StartCoroutine( LoadStageData( m_item, new EventDelegate( ()=>{
			DrawDropQuestInfo();
			m_ended_load				= true;
		} ) ) );
	}

	private IEnumerator		LoadStageData	( ItemInfo.ItemData _item, EventDelegate _loaded_delegate )
	{
		// A second call made while one is running exits at once, so its callback never fires.
		if( m_is_running_coroutine )	yield break;
		m_is_running_coroutine			= true;

		// Waits for the common-difficulty counter request; its callback stores the stage used by
		// InitializeQuestInfo and SceneChangeWorldMap.
		yield return WorldMapQuestCounterDataGetter.Get( Quest.eBattleDifficultyMode.COMMON, null, ( Stage _stage )=>
			{
				m_counter_stage	= _stage;
			}
			, null );

		Quest	drop_quest1	= WorldMapQuestInfo.FindQuest( _item.drop_quest_id1 );
		Quest	drop_quest2	= WorldMapQuestInfo.FindQuest( _item.drop_quest_id2 );
		Quest	drop_quest3	= WorldMapQuestInfo.FindQuest( _item.drop_quest_id3 );

		List<int>	requestGetQuestIds	= new List<int>();
		// Only positive IDs missing from the local cache are requested: IDs 12, 0 and 40 with only
		// 12 cached request just [40].
		if( drop_quest1 == null && 0 < _item.drop_quest_id1 )	requestGetQuestIds.Add( _item.drop_quest_id1 );
		if( drop_quest2 == null && 0 < _item.drop_quest_id2 )	requestGetQuestIds.Add( _item.drop_quest_id2 );
		if( drop_quest3 == null && 0 < _item.drop_quest_id3 )	requestGetQuestIds.Add( _item.drop_quest_id3 );
		if( requestGetQuestIds.Count != 0 )
		{
			yield return GetNotLoadedQuest( requestGetQuestIds.ToArray() );
		}

		// The callback runs even after a failed quest request, so rows are drawn from whatever
		// quests are cached.
		if( _loaded_delegate != null && _loaded_delegate.isValid )
		{
			_loaded_delegate.Execute();
		}

		m_is_running_coroutine	= false;
	}


	public void		SetView		( eViewType _view_type = eViewType.SIMPLE )
	{
		// DETAIL is shown only when both the request and the item allow it, so SetView(DETAIL) for
		// an item outside the three detail types still shows SIMPLE.
		eViewType type	= (_view_type == eViewType.DETAIL && m_view_type == eViewType.DETAIL) ? eViewType.DETAIL : eViewType.SIMPLE;
		Common.GoSetActive( m_detailed_parent, type == eViewType.DETAIL );
		Common.GoSetActive( m_siple_parent, type == eViewType.SIMPLE );


		//  表示切り替え時に対象のパラメータを一緒に取得しておく
		if( type == eViewType.DETAIL )
		{
			m_item_icon_attach		= m_item_icon_attach_detailed;
			m_label_item_name		= m_label_item_name_detailed;
			m_label_item_desc		= m_label_item_desc_detailed;
			m_label_item_type		= m_label_item_type_detailed;
			m_label_item_rarity		= m_label_item_rarity_detailed;
			m_label_item_rarity_text	= m_label_item_rarity_text_detailed;
			m_label_item_count		= m_label_item_count_detailed;
			m_label_item_max		= m_label_item_max_detailed;
			// The template row is hidden whenever the detailed view is chosen, so only its clones
			// appear in the grid.
			if(m_original_quest_info != null)
			{
				m_original_quest_info.gameObject.SetActive(false);
			}
		}
		else
		{
			m_item_icon_attach		= m_item_icon_attach_siple;
			m_label_item_name		= m_label_item_name_siple;
			m_label_item_desc		= m_label_item_desc_siple;
			m_label_item_type		= m_label_item_type_siple;
			m_label_item_rarity		= m_label_item_rarity_siple;
			m_label_item_rarity_text	= m_label_item_rarity_text_siple;
			m_label_item_count		= m_label_item_count_siple;
			m_label_item_max		= m_label_item_max_siple;
		}


		// Redraws on every switch, rebuilding the icon under whichever attach point is now
		// current.
		DrawInfo();
	}


	// 描画
	private void		DrawInfo		()
	{
		//  名前、説明、種類
		m_label_item_name.text		= m_item.name;
		m_label_item_desc.text		= m_item.desc;
		m_label_item_type.text		= ParameterTextLoader.GetParameterText_ItemType( m_item.item_type );
		// The rarity labels may be absent from a layout, so each one is null-checked.
		if( m_label_item_rarity != null )
		{
			m_label_item_rarity.text	= m_item.rarity.ToString();
			m_label_item_rarity.color	= UIItemRarity.GetRarityColor( m_item.rarity );

		}
		if(m_label_item_rarity_text != null)
		{
			m_label_item_rarity_text.color	= UIItemRarity.GetRarityColor( m_item.rarity );
		}


		// Count and cap apply only to items outside GROUP_NONE and TOWN; for those two groups, the
		// parent rows holding both labels are hidden instead.
		if( m_item.item_group != ItemInfo.eITEM_GROUP.GROUP_NONE
		&&        m_item.item_group != ItemInfo.eITEM_GROUP.TOWN )
		{
			m_label_item_count	.text	= m_item.count.ToString();
			// If the cap lookup throws a SystemException, the cap label keeps its previous text
			// and the rest of the draw continues.
			try
			{
				m_label_item_max	.text	= ServerCache.cacheGameData.itemMaxData.getItemTypeMax( m_item.item_type ).ToString();
			}
			catch( System.SystemException )
			{
				//切断された時に、getItemTypeMax の中で参照しているリストがメモリから消えている
			}
		}
		else
		{
			m_label_item_count.transform.parent.gameObject.SetActive(false);
			m_label_item_max.transform.parent.gameObject.SetActive(false);
		}


		{
			// Old icons are cleared first, so repeated SetView calls leave a single icon under the
			// attach point.
			NGUITools.DestroyChildren( m_item_icon_attach );
			IconItem	item_icon	= IconItem.Create( m_item_icon_attach, ICON_KEY );
			item_icon.SetData( m_item );
			item_icon.buttonCollider	= false;


			// Hides the icon's Mask child and its count badge; the icon prefab must contain this
			// path or the next line throws.
			Transform trans	= item_icon.transform.FindChild( "Pivot/ItemInfo/Mask" );
			trans.gameObject.SetActive( false );
			item_icon.SetActive_Count( false );

			//  レアリティを表示させる
			item_icon.SetActive_Rarity( true );

			//  ソウルだったらソウルのマークをつける
			if( m_item.item_group == ItemInfo.eITEM_GROUP.SOUL )
			{
				item_icon.SetActive_RaritySoulIcon( true );
			}

            // レイヤー設定
            OKUtility.SetLayerRecursive(item_icon.gameObject, m_item_icon_attach.gameObject.layer);
		}
	}

	//  ドロップクエスト情報の描画
	private void DrawDropQuestInfo()
	{
		// Clears earlier rows but keeps the template child; Destroy only takes effect at frame
		// end, so indexing up to childCount stays valid during the loop.
		for(int i = 0; i<m_grid.transform.childCount; i++)
		{
			if(m_grid.transform.GetChild(i) == m_original_quest_info)continue;
			GameObject.Destroy(m_grid.transform.GetChild(i).gameObject);
		}

		if(m_original_quest_info == null)
		{
			return;
		}

		// Rows are tried in order and the chain stops at the first failure: if quest 1 has no ID
		// or is not cached, quests 2 and 3 are not tried.
		if(InitializeQuestInfo(m_item.drop_quest_id1))
		{
			if(InitializeQuestInfo(m_item.drop_quest_id2))
			{
				InitializeQuestInfo(m_item.drop_quest_id3);
			}
		}

		m_grid.Reposition();
	}

	private bool InitializeQuestInfo(int _quest_id)
	{
		// A zero or negative ID means there is no drop quest, so no row is made.
		if(_quest_id <= 0)return false;

		DropQuestInfo	info	= new DropQuestInfo(m_original_quest_info, m_grid);
		bool			rc		= info.SetQuest(_quest_id);

		// If the quest or its stage is missing from the cache, the new clone is discarded and
		// false ends the row chain in DrawDropQuestInfo.
		if(rc == false)
		{
			GameObject.Destroy(info.GetTransform().gameObject);
			info = null;
			return false;
		}

		info.SetQuestName();
		info.SetStageName();
		// When counter data enables this quest, playability is judged against the counter stage;
		// otherwise it comes from the quest's own flags.
		if( m_counter_stage != null && WorldMapQuestCounterDataGetter.IsEnableQuest( m_counter_stage, _quest_id ) )
		{
			info.SetPlayable( m_counter_stage );
		}
		else
		{
			info.SetPlayable();
		}

		info.SetStageIcon();
		info.SetStageMaskIcon();
		// Binds the handler by method name; SetButtonEvent fills the delegate's first parameter
		// with the row's Quest, so SceneChangeWorldMap receives it.
		info.SetButtonEvent(new EventDelegate(this, "SceneChangeWorldMap"));

		return true;
	}

	//  ワールドマップに移動して指定したステージへ誘導
	private void SceneChangeWorldMap( Quest _quest )
	{
		SoundUtil.PlaySE_PositiveButton();

		// An event quest (event_time_id of 0 or more) that is not playable with its stage but is
		// enabled by the counter data is opened with the second flag set.
		if( _quest.event_time_id >= 0 && !_quest.isPlayableIncludeStage && WorldMapQuestCounterDataGetter.IsEnableQuest( m_counter_stage, _quest.quest_ui_id ) )
		{
			//	集計対象イベント
			WorldMapSelectQuest.Change( _quest, true, true, false );
		}
		else
		{
			WorldMapSelectQuest.Change( _quest, true, false, false );
		}


		SceneManager manager = SceneManager.Search();

		GlobalObject.Instance.m_open_popup_count = 0;
		manager.ChangeSceneWithAnimation("WorldMap", BlinderPanel.eBlindType.BLIND, string.Empty);

	}



	public void		OnClickClose()	{ SoundUtil.PlaySE_NegativeButton(); Close(); }


	//--------------------------------------------------------------
	// リストに無いクエストを取得して付け足してデータを更新する処理
	//--------------------------------------------------------------
	private IEnumerator	GetNotLoadedQuest( int[] _quest_ids, EventDelegate _success_delegate = null, EventDelegate _error_delegate = null, EventDelegate _ended_delegate = null )
	{
		// Polls the shared request singleton every frame; clearing m_is_running_coroutine ends
		// this wait but does not cancel the request.
		ServerManagerSingleton<GetQuestDataById>.instance	.Request( GlobalObject.Instance.user_guid, _quest_ids );
		while( !ServerManagerSingleton<GetQuestDataById>.instance.IsFinished() )
		{
			if (!m_is_running_coroutine)
			{
				yield break;
			}
			yield return null;
		}

		if( ServerManagerSingleton<GetQuestDataById>.instance == null )	yield break;

		if( ServerManagerSingleton<GetQuestDataById>.instance.isSuccess )
		{
			// In the WorldMap scene, the result is applied, and the scene is rebooted if the
			// stage-data version changed; a first-ever load (stages null beforehand) does not
			// reboot.
			if(SceneRoot.GetSceneName() == "WorldMap")
			{
				//  ワールドマップシーンの場合はシーンの再ロードを行いたい

				int prevDataVersion	=	0;
				bool firstDataGet	=	false;
				// The version is read before Reflection so that a change made by applying this
				// response can be detected.
				prevDataVersion	=	ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version;
				if( ServerCache.cacheGameData.worldMapQuestInfo.stages == null )
				{
					firstDataGet	=	true;
				}

				ServerManagerSingleton<GetQuestDataById>.instance	.Reflection();

				//  ステージデータのバージョンが更新されていたらシーン再構築
				if(
					( !firstDataGet )
					&& ( prevDataVersion != ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version )
				)
				{
					SceneRoot worldmap_scene = ResourceManager.LoadToLocal<GameObject>("Scenes/WorldMap").GetComponent<SceneRoot>();
					worldmap_scene.Boot();
				}
				GlobalObject.RequestGC();
			}
			else
			{
				ServerManagerSingleton<GetQuestDataById>.instance	.Reflection();
			}

			if( _success_delegate != null ) _success_delegate.Execute();
		}
		else
		{
			// On failure, retrying from the error dialog closes this popup if it is fully open,
			// and reopens one for the same item in DETAIL, which starts loading again.
			PopupServerError.RetryMethod		retry_method		= new PopupServerError.RetryMethod( ()=>{
				if( this.state != eState.OPEN_DONE ) return;


				EventDelegate	reopen_delegate	= new EventDelegate( ()=>{

					//	コントローラーを再度開く
					PopupItemInfo	popup		= PopupListManager.instance.Open<PopupItemInfo>( m_item );
					popup.SetView( eViewType.DETAIL );
				});
				SetCompleteClosedEvent( reopen_delegate );


				Close();
			} );
			ServerErrorManager.Setup( ServerManagerSingleton<GetQuestDataById>.instance.GetErrorData(), ServerErrorManager.eButtonType.YES_RETRY, retry_method );

			if( _error_delegate != null ) _error_delegate.Execute();
		}

		// カテゴリーのリストを作り直し、重複を除外し取得したクエストが存在しないステージだったら取得する
		{
			// Collects each distinct stage of the requested quests (quests 40 and 41 on stage 7
			// give [7]), then loads each stage's quests one after another at the world map's
			// current difficulty.
			List<int>				stage_ids	= new List<int>();
			foreach ( int quest_id  in _quest_ids)
			{
				Quest	quest = WorldMapQuestInfo.FindQuest( quest_id );
				if ( quest != null)
				{
					if (!stage_ids.Contains(quest.stage_id))
					{
						stage_ids.Add(quest.stage_id);
					}
				}
				else
				{
					Debug.LogError("クエストが見つかりません." + quest_id);
				}
			}

			foreach ( int stage_id  in stage_ids)
			{
				WorldMapDataGetter dataGetter = new WorldMapDataGetter();
				dataGetter.RequestGetQuestDataByStage(stage_id, WorldMapManager.difficulty);

				// Each getter is pumped by hand every frame until it no longer needs to wait.
				while(dataGetter.IsNeedWait())
				{
					dataGetter.Update();
					yield return null;
				}
			}
		}

		if( _ended_delegate != null ) _ended_delegate.Execute();
	}

	private void OnDestroy()
	{
		// Stops the load if the popup is destroyed before it ends, so the callback does not run on
		// destroyed objects.
		if(m_is_running_coroutine)
		{
			StopCoroutine(m_running_coroutine);
		}
	}

	/// <summary>
	/// One drop-quest row: it clones the template into the grid and fills labels, icons, playable
	/// state and click event from a cached quest and its stage.
	/// </summary>
	private class DropQuestInfo
	{
		private Transform			m_gobj	= null;
		private Quest				m_quest	= null;
		private Stage				m_stage	= null;

		public DropQuestInfo(Transform _original, UIGrid _grid)
		{
			m_gobj					= GameObject.Instantiate(_original);
			m_gobj.SetParent(_grid.transform);
			m_gobj.localPosition	= Vector3.zero;
			m_gobj.localRotation	= Quaternion.identity;
			m_gobj.localScale		= Vector3.one;
			m_gobj.name				= "QuestInfo1";
			m_gobj.gameObject.SetActive(true);
		}

		public bool SetQuest(int _quest_id)
		{
			m_quest	= WorldMapQuestInfo.FindQuest(_quest_id);
			if(m_quest == null)return false;
			m_stage	= WorldMapQuestInfo.FindStage(m_quest.stage_id);
			// Succeeds only when both the quest and its stage are cached; the other setters rely
			// on both.
			return (m_stage != null);
		}

		public void SetStageName(string _stage_name = null)
		{
			Transform trans	= m_gobj.FindChild("Text/Lbl1_MapName");
			if(trans)
			{
				UILabel	label	= trans.GetComponent<UILabel>();
				if(label)
				{
					label.text	= string.IsNullOrEmpty(_stage_name) ? m_stage.name : _stage_name;
				}
			}
		}

		public void SetQuestName(string _quest_name = null)
		{
			Transform trans	= m_gobj.FindChild("Text/Lbl1_QuestName");
			if(trans)
			{
				UILabel	label	= trans.GetComponent<UILabel>();
				if(label)
				{
					label.text	= string.IsNullOrEmpty(_quest_name) ? m_quest.name : _quest_name;
				}
			}
		}

		public void SetPlayable(bool? _is_playable = null)
		{
			// An explicit value wins; null falls back to the quest being playable with its stage,
			// playable itself and having its event enabled.
			bool	is_playable	= _is_playable != null ? (bool)_is_playable : m_quest.isPlayableIncludeStage && m_quest.isPlayable && m_quest.isEnableEvent;
			if(is_playable)
			{
				Transform trans	= m_gobj.FindChild("Icon/Sprite");
				if(trans)
				{
					UISprite	sprite	= trans.GetComponent<UISprite>();
					if(sprite)
					{
						// Playable rows get the stage icon from the icon data at key 1; unplayable
						// rows instead have their button disabled and the Mask child shown.
						StageIconDatas data	= GlobalObject.Instance.stageIconDataManager.GetData(1);
						if(data != null)
						{
							StageIconData icon_data	= data.GetIconData(m_stage.id);
							sprite.spriteName		= icon_data.IconSpriteName;
						}
					}
				}
			}
			else
			{
				UIButton	button	= m_gobj.GetComponent<UIButton>();
				if(button != null)
				{
					button.isEnabled	= false;
				}

				//  マスクを表示
				Transform trans	= m_gobj.FindChild("Mask");
				if(trans)
				{
					trans.gameObject.SetActive(true);
				}
			}
		}

		public void	SetPlayable( Stage _stage )
		{
			// A null stage falls back to the quest's own flags; otherwise the stage's check for
			// the quest's difficulty is combined with the quest's flags.
			SetPlayable( _stage == null ? (bool?)null : _stage.IsPlayable( m_quest.battle_difficulty_mode, false ) && m_quest.isPlayable && m_quest.isEnableEvent );
		}

		public void SetStageIcon()
		{
			// Sets the same stage icon that SetPlayable sets for playable rows, so unplayable rows
			// get it as well.
			Transform trans	= m_gobj.FindChild("Icon/Sprite");
			if(trans)
			{
				UISprite	sprite	= trans.GetComponent<UISprite>();
				if(sprite)
				{
					StageIconDatas data	= GlobalObject.Instance.stageIconDataManager.GetData(1);
					StageIconData icon_data	= data.GetIconData(m_quest.stage_id);
					sprite.spriteName		= icon_data.IconSpriteName;
				}
			}
		}

		public void SetStageMaskIcon()
		{
			Transform trans	= m_gobj.FindChild("BackGround/Mask/IconMask");
			if(trans)
			{
				UISprite	sprite	= trans.GetComponent<UISprite>();
				if(sprite)
				{
					StageIconDatas data	= GlobalObject.Instance.stageIconDataManager.GetData(1);
					StageIconData icon_data	= data.GetIconData(m_quest.stage_id);
					sprite.spriteName		= icon_data.IconSpriteName;
				}
			}
		}

		public void SetButtonEvent(EventDelegate _click_event)
		{
			UIButton	button	= m_gobj.GetComponent<UIButton>();
			if(button)
			{
				//  EventDelegateの第一引数に渡したいので改変する
				_click_event.parameters[0].value	= m_quest;

				//  イベントの登録
				button.onClick.Add(_click_event);
			}
		}

		public Transform GetTransform()
		{
			return m_gobj;
		}
	}
}
