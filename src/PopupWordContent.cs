/*
 * Builds and runs an expandable list of word entries. Init loads word records from an asset
 * bundle, keeps those whose stage is unlocked, reduces each id to one record, and clones an
 * OtherHelpContentItem for each record into a grid. While the popup is in SCENE_USE, Update drives
 * a small state machine. Tapping a closed item collapses every item, scrolls toward the tapped one
 * and then opens it, while tapping an open item just closes it. Taps that arrive while the machine
 * is not IDLE are refused with a negative sound, and the back actions boot the OtherSelect scene
 * once.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class PopupWordContent : PopupController
{
	private const string ASSET_BUNDLE_DEFAULT_DATA_PATH      = "ABGameData/text_datas";
	private const int    SCREEN_BOTTOM_ITEMS                 = 7;

	/// <summary>
	/// These are the steps of the collapse, scroll and expand sequence; SceneUse advances at most
	/// one step per frame.
	/// </summary>
	private enum STATE{
		IDLE = 0,
		CLOSE,
		WAIT_CLOSE_ONLY,
		WAIT_CLOSE,
		WAIT_MOVE,
		WAIT_MOVE_BOTTOM_ITEM,
		OPEN,
		WAIT_OPEN,
		OPEN_BOTTOM_ITEM,
	}
	private STATE m_use_scene_state = STATE.IDLE;

	[SerializeField]
	private GameObject m_close_button;
	[SerializeField]
	private GameObject m_back_button;
	[SerializeField]
	private UIScrollView m_scroll_view;

	[SerializeField]
	private UIScrollBar m_scroll_bar;
	[SerializeField]
	private float m_lerp_value = 0.4f;

	private float m_scroll_bar_target                 = 0;

	private GameObject m_select_item                  = null;

	s_words mWordTextDatas                            = null;
	/// <summary>
	/// The data is loaded on first access and cached, and a null load result is retried on the next
	/// access.
	/// </summary>
	private s_words s_word_text_datas
	{
		get {
			if (mWordTextDatas == null) {
				mWordTextDatas = ABLoader.Load<s_words>( ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_words");
			}
			return mWordTextDatas;
		}
	}
	private List<OtherHelpContentItem> m_content_item_lists;

	private bool m_changing_scene = false;

	//ソート用
	int CompareByPriority( s_words.Record a, s_words.Record b ){
		// This sorts by descending priority, so the first record after sorting has the highest
		// priority.
		return b.priority - a.priority;
	}

	public override void Update()
	{
		base.Update();

		switch (state) {
		//シーン移行時処理
		case eState.SCENE_USE:
			SceneUse();
			break;
		default:
			break;
		}
	}

	// シーン起動時処理
	void SceneUse(){
		switch (m_use_scene_state) {
		//通常処理
		case STATE.IDLE:
			if (m_scroll_view != null) {
				m_scroll_view.UpdateScrollbars();
			}

			break;
		//子要素の縮小
		case STATE.CLOSE:
			// Every item is told to close, so the list is fully collapsed before the scroll target
			// is computed.
			foreach (OtherHelpContentItem it in m_content_item_lists) {
				it.Close();
			}

			m_use_scene_state = STATE.WAIT_CLOSE;
			break;

		//縮小のみ
		case STATE.WAIT_CLOSE_ONLY:
			if( !IsMovingChildren() ) {
				m_use_scene_state = STATE.IDLE;
			}
			break;

		case STATE.WAIT_CLOSE:
			if( !IsMovingChildren() ) {

				int count = m_content_item_lists.Count;

				//リストの下の方が選択された場合は
				if (GetSelectObjectIndex() > count - SCREEN_BOTTOM_ITEMS) {
					m_select_item.GetComponent<OtherHelpContentItem>().Open();
					m_use_scene_state = STATE.WAIT_MOVE_BOTTOM_ITEM;
				}
				else {
					m_scroll_view.UpdateScrollbars();
					m_use_scene_state = STATE.WAIT_MOVE;
				}
			}
			break;

		//移動
		case STATE.WAIT_MOVE:
			if( m_select_item ){
				int count = m_content_item_lists.Count;
				// The target puts the item at the top of the view. For example, with 20 items,
				// index 5 gives 5 × 1/13 ≈ 0.385, capped at 1. The bar closes m_lerp_value of the
				// remaining gap each frame and counts as arrived within 0.001.
				m_scroll_bar_target = GetSelectObjectIndex() * (1.0f / (count-SCREEN_BOTTOM_ITEMS));
				m_scroll_bar_target = Mathf.Min( m_scroll_bar_target, 1.0f );
				m_scroll_bar.value  = Mathf.Lerp( m_scroll_bar.value, m_scroll_bar_target, m_lerp_value );

				if( Mathf.Abs( m_scroll_bar.value - m_scroll_bar_target ) < 0.001f ){
					m_use_scene_state = STATE.OPEN;
				}
			}
			else {
				m_use_scene_state = STATE.OPEN;
			}

			break;

		//下の方が選ばれた場合の巻き戻し処理
		case STATE.WAIT_MOVE_BOTTOM_ITEM:
			m_scroll_view.UpdateScrollbars();

			int         contentCount        = m_content_item_lists.Count;
			// The header and body sprite heights estimate how many rows the expanded item adds.
			// For example, a back of 300 and a top of 62 give 300 × 1.02 / 60 = 5.1 rows, which
			// are added to the item count.
			UISprite    sprite_top          = m_select_item.transform.Find("State/Top/Sprite").GetComponent<UISprite>();
			int         topHeight           = sprite_top.height - 2;
			UISprite    sprite_back         = m_select_item.transform.Find("Back").GetComponent<UISprite>();
			float       targetHeight        = sprite_back.height * 1.02f;
			float       targetCellCount     = targetHeight / Mathf.FloorToInt(topHeight);
			int         target_result       = GetSelectObjectIndex();

			// The target is clamped at 0 and approached at half the normal rate. The sequence ends
			// once no item is moving and the bar is within 0.001 of the target or has reached 1.
			m_scroll_bar_target = target_result * (1.0f / (contentCount + targetCellCount - SCREEN_BOTTOM_ITEMS));
			m_scroll_bar_target = Mathf.Max( m_scroll_bar_target, 0.0f );
			m_scroll_bar.value  = Mathf.Lerp( m_scroll_bar.value, m_scroll_bar_target, m_lerp_value / 2);

			if( !IsMovingChildren() ) {
				if( Mathf.Abs( m_scroll_bar.value - m_scroll_bar_target ) < 0.001f || (1.0f <= m_scroll_bar.value) ){
					m_use_scene_state = STATE.IDLE;
				}
			}

			break;

		//開く
		case STATE.OPEN:
			// The selected item opens only after the scroll has settled.
			m_select_item.GetComponent<OtherHelpContentItem>().Open();
			m_use_scene_state = STATE.WAIT_OPEN;

			break;

		//開く間の待機
		case STATE.WAIT_OPEN:
			if( !IsMovingChildren() ) {
				m_use_scene_state = STATE.IDLE;
			}
			break;

		case STATE.OPEN_BOTTOM_ITEM:
		default:
			break;
		}
	}

	/// <summary>
	/// This is true if any item is still animating, and every item is checked.
	/// </summary>
	bool IsMovingChildren()
	{
		bool flag = false;

		foreach( OtherHelpContentItem it in m_content_item_lists ) {
			if( it.isMoving ) {
				flag = true;
			}
	    }

		return flag;
	}

	/// <summary>
	/// This finds the selected item's index, or -1 when nothing matches, including before any
	/// selection.
	/// </summary>
	int GetSelectObjectIndex()
	{
		int result = -1;

		for( int i = 0;i<m_content_item_lists.Count;i++ ) {
			if( m_select_item == m_content_item_lists[i].gameObject ){
				result = i;
			}
		}

		return result;
	}

	public void OnChildButton( GameObject _childObject )
	{
		if (m_use_scene_state == STATE.IDLE) {
			SoundUtil.PlaySE_PositiveButton();
			// An open item is just closed and the selection is left as it is; a closed item
			// becomes the selection and starts the full sequence.
			if (_childObject.GetComponent<OtherHelpContentItem>().isOpen) {
				_childObject.GetComponent<OtherHelpContentItem>().Close();
				m_use_scene_state = STATE.WAIT_CLOSE_ONLY;
			}
			else {
				m_select_item = _childObject;
				m_use_scene_state = STATE.CLOSE;
			}
		}
		else {
			SoundUtil.PlaySE_NegativeButton();
		}
	}

	private List<s_words.Record> GetValidWordDatas()
	{
		List<s_words.Record> records = new List<s_words.Record>();

		if (s_word_text_datas != null) {
            // A record is kept when is_playable is 0, or when it names a stage that exists and is
            // playable on NORMAL difficulty.
            List<s_words.Record> result = s_word_text_datas.records.FindAll(
				data => data.is_playable == 0 || (GameClass.WorldMapQuestInfo.FindStage(data.is_playable) != null &&
				GameClass.WorldMapQuestInfo.FindStage(data.is_playable).IsPlayable(GameClass.Quest.eBattleDifficultyMode.NORMAL, false, true, true)));

			int workId = -1;
			foreach (var record in result) {
                if (workId == record.id)
                {
					continue;
                }
				workId = record.id;
				// When a record's id differs from the one just handled, every kept record with
				// that id is gathered and the highest-priority one is added. For example, ids 3
				// (priority 1), 3 (priority 5) and 4 yield 3 (priority 5), then 4.
				List<s_words.Record> works = result.FindAll(data => data.id == record.id);
				if (works.Count > 1) {
                    works.Sort(CompareByPriority);
					records.Add(works[0]);
				} else {
					records.Add(record);
				}
            }
        }

		return records;
	}

	public void Init()
	{
		List<s_words.Record> records = GetValidWordDatas();

		// コンテンツ部分
		GameObject itemObject        = Common.GoFindChild( gameObject,"TransformObject/ScrollView/Grid/Content1" );
		UIGrid itemGrid              = Common.ComponentFindChild<UIGrid>( gameObject,"TransformObject/ScrollView/Grid" );

		Transform copyAnchor         = null;

		int     cnt                  = 1;

		m_content_item_lists = new List<OtherHelpContentItem>();

		//生成した要素をGridに格納
		foreach( s_words.Record it in records ){
			GameObject workContent = UnityEngine.Object.Instantiate(itemObject);
			
			//画像の形状をセット
			OtherHelpContentItem.eItemType workType = OtherHelpContentItem.eItemType.CENTER;
			
			//一番上
			if (cnt == 1) {
				// The first item is TOP, the last is BOTTOM and the rest are CENTER; with a single
				// record, the TOP branch wins.
				workType = OtherHelpContentItem.eItemType.TOP;
			}
			//一番下
			else if (cnt == records.Count) {
				workType = OtherHelpContentItem.eItemType.BOTTOM;
			}

			//中身を充てる
			OtherHelpContentItem workItem = workContent.GetComponent<OtherHelpContentItem>();
			// Each item gets the Back transform of the item before it as its anchor, and the first
			// item gets null.
			workItem.SetParam( this, it.title, it.text, copyAnchor, workType );
			m_content_item_lists.Add( workItem );
			
			//Gridに登録
			Common.GoSetParent( workContent,itemGrid.gameObject );

			//アンカーの更新
			copyAnchor = Common.ComponentFindChild<Transform>( workContent,"Back" );
			
			//要素の整備
			workContent.name = "Content"+cnt.ToString("D4");
			workContent.SetActive( true );

			cnt += 1;
		}

		itemGrid.Reposition();
	}

	public void OnPressBack()
	{
        if (m_changing_scene)
        {
            return;
        }
		SoundUtil.PlaySE_NegativeButton();
		// The flag stops a second press from booting the scene again while the change is under
		// way.
		m_changing_scene = true;
		BootLoader.SceneBoot(BootLoader.Scenes.OtherSelect);
	}

	public override bool OnPushBackButton()
	{
		if (!IsOpened()) {
			return false;
		}

        if (m_changing_scene)
        {
            // While the scene is changing, the back press is left unconsumed.
            return false;
        }

		OnPressBack();
		return true;
	}

	// ヘルプ経由で呼ばれる場合は、戻るボタンは不要で出さないようにする設定.
	public void SetBackButtonActive( bool _is_active )
	{
		if (m_back_button != null) {
			m_back_button.SetActive( _is_active );
		}
	}

	// ヘルプ経由で呼ばれる場合は、閉じるボタンも不要で出さないようにする設定.
	public void SetCloseButtonActive( bool _is_active )
	{
		if (m_close_button != null) {
			m_close_button.SetActive( _is_active );
		}
	}
}
