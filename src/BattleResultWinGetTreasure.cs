/*
 * Runs the treasure part of a battle win result. The owner calls Init once, then _Update every
 * frame until IsEnd returns true. Init makes one icon per drop under a grid: a gold box for
 * treasure_box 1, a silver box for 2, and a plain item icon otherwise. It hides them all and
 * disables their buttons. _Update then steps two coroutines in turn: the first reveals the icons
 * one at a time, and the second plays each box's open animation and waits on item popups for
 * first-time items. A tap during either sets a skip flag that both share; it jumps the remaining
 * boxes to their end. When the second finishes, the buttons are re-enabled and the state becomes
 * END.
 */
#region Usings

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

#endregion Usings

////////////////////////////////////////////////////////////////////////////////////////////////////

/// <summary>
/// バトルリザルトの宝箱の処理.
/// </summary>
public class BattleResultWinGetTreasure : BattleResultBehaviour
{
	#region Defines

	/// <summary>
	/// 金宝箱ドロップアイテムアイコンパス.
	/// </summary>
	const string DATA_GOLD_TREASURE_ICON	= "Ui/BattleUi/Prefab/Item1";

	/// <summary>
	/// 銀宝箱ドロップアイテムアイコンパス.
	/// </summary>
	const string DATA_SIHLVER_TREASURE_ICON	= "Ui/BattleUi/Prefab/Item2";

	/// <summary>
	/// 処理状態.
	/// </summary>
	enum eState
	{
		ITEM_SHOW,					// アイテム表示
		ITEM_GET_TREASURE_OPEN,		// 入手宝箱開封
		END
	}

	/// <summary>
	/// 宝箱開封後の待ち時間.
	/// </summary>
	const float WAIT_TIME_AFTER_TREASURE_OPEN	= 1.5f;

	#endregion Defines

	#region Fields & Properties

	/// <summary>
	/// ドロップ宝箱表示用グリッド.
	/// </summary>
	[SerializeField]
	private UIGrid m_get_treasure_grid;

	/// <summary>
	/// 金宝箱ドロップアイテム.
	/// </summary>
	private GameObject m_gold_tresure_icon;

	/// <summary>
	/// 銀宝箱ドロップアイテム.
	/// </summary>
	private GameObject m_silver_tresure_icon;
	
	/// <summary>
	/// 自分自身のアイコンオブジェクトリスト.
	/// </summary>
	private List<GameObject> m_icon_object_list = new List<GameObject>();

	/// <summary>
	/// 宝箱リスト.
	/// </summary>
	private List<TreasureBox> m_treasure_list;

	/// <summary>
	/// 処理用コルーチン.
	/// </summary>
	private IEnumerator m_routine;

	/// <summary>
	/// 状態.
	/// </summary>
	private eState m_state = eState.END;

	/// <summary>
	/// スキップフラグ
	/// </summary>
	private bool m_skip_flag;
	#endregion

	#region Event

	/// <summary>
	/// 初期化.
	/// </summary>
	public void Init()
	{
		// The prefab templates must be loaded before CreateDropItem instantiates copies of them.
		m_gold_tresure_icon		= ResourceManager.LoadToLocal<GameObject>(DATA_GOLD_TREASURE_ICON);
		m_silver_tresure_icon	= ResourceManager.LoadToLocal<GameObject>(DATA_SIHLVER_TREASURE_ICON);

		// ドロップアイテム用アイコン作成
		CreateDropItem();

		// アイテム表示コルーチンセット
		m_routine = RoutineItemShow();
		// m_state starts at END, so IsEnd stays true and _Update does nothing until Init runs.
		m_state = eState.ITEM_SHOW;

		// アイテム表示完了までボタン類の機能を殺しておく.
		SetActiveIconButtons(false);
	}
	
	/// <summary>
	/// 更新用.
	/// </summary>
	public void _Update()
	{
		// END has no case, so _Update becomes a no-op once it is reached.
		switch( m_state )
		{
		case eState.ITEM_SHOW:				ItemShow();					break;
		case eState.ITEM_GET_TREASURE_OPEN:	ItemGetTreasureOpen();		break;
		}
	}

	/// <summary>
	/// アイテム表示中処理.
	/// </summary>
	private void ItemShow()
	{
		if( m_routine != null )
		{
			// Each call advances one step. When MoveNext returns false, the reveal is done and the
			// open coroutine starts stepping on the next _Update.
			if( m_routine.MoveNext() == false )
			{
				// 宝箱開封コルーチンのセット
				m_routine = RoutineTreasureOpen();
				m_state = eState.ITEM_GET_TREASURE_OPEN;
			}
		}
	}
	/// <summary>
	///  アイテム表示生成用コルーチン.
	/// </summary>
	private IEnumerator RoutineItemShow()
	{
		// A coroutine local, so its value is kept across frames by the iterator.
		float wait_time	= 0.0f;

		// アイテムの表示(時間差で).
		if( m_icon_object_list.Count > 0 )
		{
			// アイテム表示SE再生
			SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_SHOW_DROPITEMS );
		}
		for( int i = 0; i < m_icon_object_list.Count; ++i )
		{
			GameObject obj = m_icon_object_list[i];
			// Each icon waits 0.03 s. For example, at 60 fps (deltaTime about 0.0167) that is two
			// frames per icon.
			wait_time = 0.03f;

			// Once skipped, the loop breaks before yielding, so every remaining icon appears in
			// the same frame.
			while( 0 < wait_time )
			{
				if( IsTapAnyKey() && m_skip_flag == false )
				{
					m_skip_flag = true;
				}

				if( m_skip_flag )
				{
					break;
				}
				wait_time -= Time.deltaTime;
				yield return null;
			}

			// アイコン表示.
			obj.SetActive( true );

			// 再配置.
			m_get_treasure_grid.Reposition();
		}

		// アイテム表示完了
		yield return null;
	}
	/// <summary>
	/// 宝箱開封処理中処理.
	/// </summary>
	private void ItemGetTreasureOpen()
	{
		if( m_routine != null )
		{
			if( m_routine.MoveNext() == false )
			{
				// Clearing the routine and setting END make later _Update calls no-ops.
				m_routine = null;
				// ここで一旦、
				// アイコン機能ON.
				SetActiveIconButtons(true);
				m_state = eState.END;
			}
		}
	}

	/// <summary>
	///  宝箱開封用コルーチン.
	/// </summary>
	private IEnumerator RoutineTreasureOpen()
	{
		// has_opened_all makes the batch SkipDirection pass run once. has_opened_first_popup
		// records a first-get popup on the last box, which replaces the closing wait.
		bool has_opened_all = false;
		bool has_opened_first_popup = false;
		for(int i = 0; i < m_treasure_list.Count; ++ i)
		{
			TreasureBox treasure = m_treasure_list[i];

			// 宝箱アニメーション開始
			if( m_skip_flag == false )
			{
				// Without skip, a box starts animating only when the loop reaches it, so the boxes
				// open one after another.
				StartTreasureOpenAnm( treasure );
			}
			else
			{
				if( has_opened_all == false )
				{
					has_opened_all = true;

					// Skip was set during the reveal: this box and every later one jump to their
					// end together.
					for(int j = i; j < m_treasure_list.Count; ++ j )
					{
						TreasureBox treasure_ = m_treasure_list[j];
						treasure_.SkipDirection();
					}
				}
			}

			// 宝箱アニメーション終了までループ.
			while( treasure.IsEndTreasureAnm() == false )
			{
				// A tap during an animation skips the current box and all boxes after it, from
				// index i on.
				if( IsTapAnyKey() && m_skip_flag == false )
				{
					m_skip_flag = true;
					has_opened_all = true;

					for(int j = i; j < m_treasure_list.Count; ++ j )
					{
						TreasureBox treasure_ = m_treasure_list[j];
						treasure_.SkipDirection();
					}
				}
				yield return null;
			}

			// ドロップアイテム情報
			GameClass.DropItemInfo drop_item = treasure.GetDropItemData();

			// For a first-time item, the coroutine yields each frame until the info popup is
			// closed, then goes on to the next box.
			if( drop_item.is_first_get )
			{
				// 強化素材名称ポップアップ表示.
				PopupListManager.instance.Open<PopupItemInfo>( ServerCache.cacheGameData.itemInfo.Find(drop_item.item_id), null );

				// Only a popup on the last box sets the flag, because that popup already paused
				// before the end.
				if(i + 1 == m_treasure_list.Count)
				{
					has_opened_first_popup = true;
				}

				// ポップアップが開ききるまでループ.
				while( PopupListManager.instance.isOpen )
				{
					yield return null;
				}
			}
		}
		yield return null;

		// There is no 1.5 s wait when there are no boxes or the last box showed a popup. At 60 fps
		// the wait is about 90 frames.
		if( !has_opened_first_popup && m_treasure_list.Count > 0 )
		{
			float wait_time = WAIT_TIME_AFTER_TREASURE_OPEN;

			while( 0 < wait_time )
			{
				wait_time -= Time.deltaTime;
				yield return null;
			}
		}

		yield return null;

	}

	#endregion Event

	#region Other

	/// <summary>
	/// ドロップアイテム作成.
	/// </summary>
	private void CreateDropItem()
	{
		// With no drop info the treasure list is left empty, so RoutineTreasureOpen opens nothing.
		if( battleResult.dropItemInfo == null )
		{
			m_treasure_list = new List<TreasureBox>();
			return;
		}

		m_treasure_list = new List<TreasureBox>();
		// The drop entries are copied into a new list before they are sorted by box type.
		List<GameClass.DropItemInfo> drop_item_list = new List<GameClass.DropItemInfo>( battleResult.dropItemInfo );

		foreach( GameClass.DropItemInfo itemInfo in drop_item_list )
		{
			// 分別
			switch( itemInfo.treasure_box )
			{
			// 金宝箱
			case 1:
				// The object name ends with item_id, so two drops of the same item get the same
				// name.
				TreasureBox icon = CreateTreasureIcon( m_get_treasure_grid.transform, itemInfo, "Treasure" + itemInfo.item_id);
				m_treasure_list.Add( icon );
				m_icon_object_list.Add( icon.gameObject );
				break;
			// 銀宝箱
			case 2:
				TreasureBox silver_icon = CreateTreasureIcon( m_get_treasure_grid.transform, itemInfo, "Treasure" + itemInfo.item_id, false);
				m_treasure_list.Add( silver_icon );
				m_icon_object_list.Add( silver_icon.gameObject );
				break;
			// ドロップアイテム
			default:
				// Plain items get no TreasureBox, so they are revealed but play no part in the
				// open sequence.
				IconItem item_icon = CreateDropItemIcon( m_get_treasure_grid.transform, itemInfo, "DropItem" + itemInfo.item_id );
				m_icon_object_list.Add( item_icon.gameObject );
				break;
			}
		}

		// 再配置
		m_get_treasure_grid.Reposition();

		// 全て非表示化
		foreach( GameObject obj in m_icon_object_list )
		{
			// Each icon stays hidden until RoutineItemShow shows it.
			obj.SetActive(false);
		}
	}

	#region ドロップアイテム作成

	/// <summary>
	///  宝箱アイコンの作成
	/// </summary>
	/// <param name="_parent">親オブジェクト</param>
	/// <param name="_item_data">ドロップアイテム情報</param>
	/// <param name="_name">アイテム名</param>
	/// <param name="is_gold">金宝箱かどうか</param>
	/// <returns>宝箱</returns>
	private TreasureBox CreateTreasureIcon( Transform _parent, GameClass.DropItemInfo _item_data, string _name, bool is_gold =true )
	{
		GameObject obj = null;

		if( is_gold ) 
		{
			obj	= Object.Instantiate<GameObject>( m_gold_tresure_icon );
		}
		//銀の宝箱を作成
		else
		{
			obj	= Object.Instantiate<GameObject>( m_silver_tresure_icon );
		}
		
		// After parenting, local position, rotation and scale are reset so the copy sits at the
		// grid origin at unit scale.
		obj.transform.SetParent( _parent );
		obj.transform.localPosition	= Vector3.zero;
		obj.transform.localRotation	= Quaternion.identity;
		obj.transform.localScale	= Vector3.one;
		obj.name					= _name;

		// If the prefab has no TreasureBox, one is added, so the method never returns null here.
		TreasureBox icon	= obj.GetComponent<TreasureBox>();
		if( icon == null )
		{
			icon	= obj.AddComponent<TreasureBox>();
		}

		// SetDropItemData also builds the item icon inside the box.
		icon.SetDropItemData( _item_data );

		return icon;
	}

	/// <summary>
	/// ドロップアイテムのアイコン生成メソッド
	/// </summary>
	/// <param name="_parent">親Transform</param>
	/// <param name="_item_data">ドロップアイテム情報</param>
	/// <param name="_name">ドロップアイテムのアイコン名前</param>
	/// <returns>ドロップアイテムのアイコン</returns>
	private IconItem CreateDropItemIcon( Transform _parent, GameClass.DropItemInfo _item_data, string _name )
	{
		IconItem icon = IconItem.Create( _parent, _name );
		icon.SetData( _item_data );
		icon.SetActive_Count(true, _item_data.get_count);
		OKUtility.SetLayerRecursive(icon.gameObject, "Main2D");

		// アイテムボタンの入力イベント追加
		var	item_data	= ServerCache.cacheGameData.itemInfo.Find( _item_data.item_id );
		// A tap and a long press both open the info popup for the same item data.
		icon.SetButtonEvent(this, "OpenPopupItemInfo", item_data );
		EventDelegate del = new EventDelegate(this, "OpenPopupItemInfo");
		// parameters[0] is the _item argument of OpenPopupItemInfo, which the delegate finds by
		// method name.
		del.parameters[0].value = item_data;
		icon.SetLongPress( del );

		return icon;
	}

	/// <summary>
	/// アイテム情報ポップアップ表示
	/// </summary>
	/// <param name="_item">アイテム情報</param>
	void OpenPopupItemInfo( GameClass.ItemInfo.ItemData _item )
	{
		// アイテム情報ポップアップ表示
		if (!PopupListManager.instance.hasOpenedPopup<PopupItemInfo>())
		{
			// Opens nothing while an item info popup is already shown.
			SoundUtil.PlaySE_PositiveButton();
			PopupListManager.instance.Open<PopupItemInfo>( _item, null );
		}
	}
	#endregion ドロップアイテム作成
	#region 演出

	/// <summary>
	///  宝箱開封アニメーション
	/// </summary>
	/// <param name="_treasure">宝箱</param>
	private void StartTreasureOpenAnm( TreasureBox _treasure, float _start_time = 0f )
	{
		// With the default start time of 0, Open plays from its first frame.
		_treasure.SetTreasureAnm( "Open", _start_time );
	}
	#endregion 演出

	#endregion Other

	/// <summary>
	/// アイコン内ボタンの動作をオンオフ
	/// </summary>
	/// <param name="active">有効にするかどうか</param>
	public void SetActiveIconButtons( bool active )
	{		
		// Passing true includes buttons on inactive icons, so hidden icons are switched too.
		UIButton[] button_list = m_get_treasure_grid.GetComponentsInChildren<UIButton>(true);
		foreach( UIButton button in button_list )
		{
			if( button != null )
			{
				button.enabled = active;
			}
		}
	}

	/// <summary>
	/// 処理完了
	/// </summary>
	/// <returns>処理が完了していればtrue</returns>
	public bool IsEnd()
	{
		return ( m_state == eState.END ) ? true : false;
	}
}
