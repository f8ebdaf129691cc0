/*
 * Asks the player to confirm one kind of level-up for a town building and sends it to the server.
 * SetBuildingParam supplies the building, level and level-up type before loading. InitParameter
 * then shows the current and next values and the item needed and held. It shows the confirm panel,
 * or a shortage panel naming the required town level when a level cap blocks the next level. The
 * state goes OPEN to OK on Yes, then LEVEL_UP_COMPLETE when Update sees success, then the popup
 * closes and the state is reset to OPEN.
 */
using UnityEngine;

/// <summary>
/// 建物のレベルアップを確認するポップアップコントローラ.
/// </summary>
public class PopupTownBuildingLevelup : PopupController
{
	const string GO_PRODUCTION_COUNT 	= "ProductionCount";
	const string GO_PRODUCTION_SPEED 	= "ProductionSpeed";

	/// <summary>
	/// Label names looked up under the section InitParameter picks; LABEL_NOW holds the current
	/// value and LABEL_NEXT the next one.
	/// </summary>
	const string LABEL_NOW				= "Lbl1_Count";
	const string LABEL_NEXT 			= "Lbl1_Next";

	// ////////////////////////////////////////////////////////////
	// private -  テキストパス等
	
	[SerializeField]
	GameObject m_go_building_levelup;
	
	[SerializeField]
	GameObject m_go_shortage;
	
	[SerializeField]
	UILabel m_label_building_name;
	
	[SerializeField]
	UILabel m_label_level_name;
	
	[SerializeField]
	UILabel m_label_level_prev;
	
	[SerializeField]
	UILabel m_label_level_next;
	
	[SerializeField]
	GameObject m_go_have_material;
	
	[SerializeField]
	GameObject m_go_have_ether;
	
	[SerializeField]
	UILabel m_have_material_count;
	
	[SerializeField]
	UILabel m_have_ether_count;

	[SerializeField]
	GameObject m_go_have_funditem;
	
	[SerializeField]
	UILabel m_have_funditem_count;
	
	[SerializeField]
	UIButton m_button_yes;
	
	[SerializeField]
	UIButton m_button_no;
	
	[SerializeField]
	UILabel m_label_yes_material_need_count;
	
	[SerializeField]
	GameObject m_go_flower;
	
	[SerializeField]
	GameObject m_go_production_speed;
	
	[SerializeField]
	GameObject m_go_production_count;

	[SerializeField]
	GameObject m_go_warehouse_count;


	[SerializeField]
	GameObject m_go_production_flower;
	
	[SerializeField]
	GameObject m_go_icon_material;
	
	[SerializeField]
	GameObject m_go_icon_flower;
	
	[SerializeField]
	GameObject m_go_icon_funditem;
	
	[SerializeField]
	GameObject m_go_material_count;
	
	[SerializeField]
	GameObject m_go_aether_count;
	
	[SerializeField]
	UILabel m_label_shortage_building_name;
	
	[SerializeField]
	UILabel m_label_need_level;
	
	[SerializeField]
	UILabel m_label_need_level_label;
	
	[SerializeField]
	UILabel m_label_need_material_count;
	
	[SerializeField]
	UILabel m_label_need_aether_count;

	// ////////////////////////////////////////////////////////////
	// private - 内部処理に使用するメンバ

	/// <summary>
	/// 施設レベルアップ確認ポップアップの状態を表す列挙型.
	/// </summary>
	public enum eTownBuildingLevelup
	{
		/// <summary>
		/// OPEN is idle. OK means a request is in flight and is polled by Update. LEVEL_UP_COMPLETE
		/// lasts one frame before closing. CANCEL is set by No, the back key and the shortage
		/// button.
		/// </summary>
		OPEN = 0,
		OK,
		CANCEL,
		LEVEL_UP_COMPLETE,
	};
	
	/// <summary>
	/// 施設レベルアップ確認ポップアップの状態.
	/// </summary>
	eTownBuildingLevelup m_town_building_levelup_state = eTownBuildingLevelup.OPEN;

	/// <summary>
	/// 施設IDプロパティ.
	/// </summary>
	int m_building_id = 0;

	/// <summary>
	/// 施設のレベルプロパティ.
	/// </summary>
	int m_building_level = 0;

	/// <summary>
	/// 施設のレベルアップタイプ.
	/// </summary>
	TownUtility.eLevelupType m_levelup_type;

	/// <summary>
	/// 建物の種類.
	/// </summary>
	GameClass.eBuildingType m_building_kind;
	
	/// <summary>
	/// 施設改築サーバへのリクエストを管理するコントローラ.
	/// </summary>
	ServerConnectController m_connect_ctrl = null;

	// ////////////////////////////////////////////////////////////
	// public - プロパティ.


	/// <summary>
	/// 建物レベルアップポップアップの状態を参照するプロパティ.
	/// </summary>
	public eTownBuildingLevelup townBuildingLevelupState
	{
		get { return m_town_building_levelup_state; }
	}

	/// <summary>
	/// 建物のIDを参照するプロパティ.
	/// </summary>
	public int buildingId
	{
		get { return m_building_id; }
	}

	// ////////////////////////////////////////////////////////////
	// private -  実装

	/// <summary>
	/// ポップアップ表示の内部処理実装.
	/// </summary>
	protected override void Load()
	{
		// ロード開始時に状態を初期化
		m_town_building_levelup_state = eTownBuildingLevelup.OPEN;
		
		base.Load();
	}

	/// <summary>
	/// ロード完了をポーリングします.
	/// </summary>
	/// <returns>ロードが完了していればTrue.</returns>
	protected override bool IsFinishLoad()
	{
		bool is_load = base.IsFinishLoad();
		
		InitParameter();
		
		return true;
	}

	/// <summary>
	/// 毎フレーム呼び出される更新関数
	/// </summary>
	public override void Update()
	{
		base.Update();
		
		// Only OK and LEVEL_UP_COMPLETE do work here; OPEN and CANCEL wait for input or for
		// closing.
		switch( m_town_building_levelup_state )
		{
			case eTownBuildingLevelup.OK:
				if(IsEndConnect())
				{
					m_town_building_levelup_state = eTownBuildingLevelup.LEVEL_UP_COMPLETE;
				}
			break;
			// The close happens one frame after success is seen, and the state then returns to
			// OPEN.
			case eTownBuildingLevelup.LEVEL_UP_COMPLETE:
				Close(false);
				m_town_building_levelup_state = eTownBuildingLevelup.OPEN;
			break;
		}
	}

	/// <summary>
	/// 建物情報の更新を行います.
	/// </summary>
	/// <returns>成功ならtrue、通信中や失敗ならfalse</returns>
	private bool IsEndConnect()
	{
		// 未確保->通信中断したと判断
		if(m_connect_ctrl == null)
		{
			// A null controller, as when Request returned null, counts as not finished.
			return false;
		}

		// The controller is advanced here, once per frame while the state is OK.
		m_connect_ctrl.Update();

		// 通信中は待つ.
		if(m_connect_ctrl.isBusy == true)
		{
			return false;
		}
		
		// 改築サーバリクエスト成功
		if(m_connect_ctrl.isEndSuccess == true)
		{
			// On success the field refreshes its buildings before the controller is released. A
			// failed end returns false, and okFunc then sets the state back to OPEN so polling
			// stops.
			TownFieldManager.instance.UpdateBuildings();
			ServerConnectControllerUtil.ReleaseSafe (m_connect_ctrl);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// 建物の必要素材数/アイテム名/現在のレベルと消費材料数/次のレベルと消費材料数を初期化
	/// </summary>
	private void InitParameter()
	{
		m_building_kind = TownUtility.GetBuildingKind(buildingId);
		// The current level is looked up for the chosen level-up type, and the next label is one
		// more; for example, 2 shows 3.
		int now_level = TownUtility.GetBuildingLevel(buildingId, m_levelup_type);
		m_label_level_prev.text = now_level.ToString();
		m_label_level_next.text = (now_level+1).ToString();
		
		string building_name 			= TownUtility.GetBuildingName(buildingId);
		int total_material_count 		= TownUtility.GetTownItemTotalNum(GameClass.eProductionItemType.PRODUCTION_TYPE_MATERIAL);
		int total_flower_count 			= TownUtility.GetTownItemTotalNum(GameClass.eProductionItemType.PRODUCTION_TYPE_FLOWER);
		// need_item_num is the cost to go from now_level to the next level. It fills the Yes
		// button's label and is compared with whichever held count item_type selects below.
		int need_item_num 				= TownUtility.GetNeedLevelupItemNum(buildingId, m_building_kind, m_levelup_type ,now_level);
		
		m_label_yes_material_need_count.text = need_item_num.ToString();
		
		// cap keeps now_level for the cap checks and value lookups. level becomes the town level a
		// cap demands, and 0 means the next level is allowed.
		int total_item 	= 0;
		int cap 		= now_level;
		int level		= 0;
		
		TownUtility.eTownItemId item_type = TownUtility.eTownItemId.NONE;
		
		if(m_building_kind == GameClass.eBuildingType.CREATE_MATERIAL)
		{
			// ////////////////////
			// 生産レベルアップ
			
			// 高等生産場の場合
			if(m_levelup_type == TownUtility.eLevelupType.SPEED_AND_CREATE)
			{
				// The combined speed-and-count building pays in aether and shows the flower
				// section; building id 1 is the exception and pays in material.
				item_type = TownUtility.eTownItemId.AETHER;
				
				m_go_production_flower.SetActive(true);
				m_label_building_name.text = building_name;
				
				level = TownUtility.CheckLevelCapFlowerBuilding(m_building_id, cap+1);
				if(m_building_id == 1)
				{
					item_type = TownUtility.eTownItemId.MATERIAL;
				}
			}
			else
			{
				if((int)m_levelup_type == (int)TownUtility.eLevelupType.SPEED)
				{
					m_go_production_speed.SetActive(true);
				}
				else
				{
					m_go_production_count.SetActive(true);
				}
				
				item_type = TownUtility.eTownItemId.AETHER;
				
				// Single-stat material buildings show the row for their type and also pay in
				// aether; this cap check also takes the level-up type.
				level = TownUtility.CheckLevelCapMaterialBuilding(m_building_id, cap+1, m_levelup_type);
			}
		}
		else if(m_building_kind == GameClass.eBuildingType.ITEMBOX_JUNIOR)
		{
			item_type = TownUtility.eTownItemId.MATERIAL;
			level = TownUtility.CheckLevelCapWarehouse(m_building_id, cap+1, m_levelup_type);
		}
		else if(m_building_kind == GameClass.eBuildingType.ITEMBOX)
		{
			item_type = TownUtility.eTownItemId.MATERIAL;
			level = TownUtility.CheckLevelCapWarehouse(m_building_id, cap+1, m_levelup_type);
		}
		else if(m_building_kind == GameClass.eBuildingType.PROCESSED_ITEM)
		{
			// Processed-item buildings pay with the ring count and are never capped, since level
			// stays 0. A common text for Speed or Stock replaces the building name.
			string text = "Stock";
			if((int)m_levelup_type == (int)TownUtility.eLevelupType.SPEED)
			{
				text = "Speed";
			}
			
			building_name = StaticTextLoader.GetCommonTextByKey(text);
			
			item_type = TownUtility.eTownItemId.FUND_ITEM;
			level = 0;
		}
		
		// 所持数/アイテム名を格納.
		if(item_type == TownUtility.eTownItemId.AETHER)
		{
			// The held count for the chosen item goes into total_item. A kind matched by no branch
			// above keeps NONE and a total_item of 0, so its Yes button is always disabled below.
			m_go_have_ether.SetActive(true);
			m_go_icon_flower.SetActive(true);
			
			m_have_ether_count.text = total_flower_count.ToString();
			
			total_item = total_flower_count;
		}
		else if(item_type == TownUtility.eTownItemId.MATERIAL)
		{
			m_go_have_material.SetActive(true);
			m_go_icon_material.SetActive(true);
			
			m_have_material_count.text = total_material_count.ToString();
			
			total_item = total_material_count;
			
		}
		else if(item_type == TownUtility.eTownItemId.FUND_ITEM)
		{
			m_go_icon_funditem.SetActive(true);
			
			m_go_have_funditem.SetActive(true);
			m_have_funditem_count.text = ServerCache.cacheUserData.ring.ToString();
			
			total_item = ServerCache.cacheUserData.ring;
		}
		
		// 建物名を格納
		if(m_label_level_name != null)
		{
			m_label_level_name.text = building_name;
		}
		
		// レベル制限に掛からない場合は次レベルの情報を表示する。
		if(level == 0)
		{
			// Picks the section whose current and next values are shown; a level-up type outside
			// these four leaves bs null and shows no values.
			Transform bs = null;
			
			if((int)m_levelup_type == (int)TownUtility.eLevelupType.SPEED)
			{
				bs = m_go_production_speed.transform;
			}
			else if(m_levelup_type == TownUtility.eLevelupType.CREATE_NUM)
			{
				bs = m_go_production_count.transform;
			}
			else if(m_levelup_type == TownUtility.eLevelupType.RECEIPT_NUM)
			{
				bs = m_go_warehouse_count.transform;
			}
			else if(m_levelup_type == TownUtility.eLevelupType.SPEED_AND_CREATE)
			{
				bs = m_go_production_flower.transform;
			}
			
			UILabel now = null;
			UILabel next = null;
			
			if(bs != null)
			{
				bs.gameObject.SetActive(true);
				
				// The flower section fills both its speed and count rows from cap and cap + 1; the
				// other sections hold one pair of labels directly.
				if(m_levelup_type == TownUtility.eLevelupType.SPEED_AND_CREATE)
				{
					// 高等生産場
					now = bs.FindChild("ProductionSpeed/Lbl1_Count").GetComponent<UILabel>();
					next = bs.FindChild("ProductionSpeed/Lbl1_Next").GetComponent<UILabel>();
					
					float now_speed = TownUtility.GetCreateSpeedCoefficient(buildingId, cap);
					float next_speed = TownUtility.GetCreateSpeedCoefficient(buildingId, cap + 1);
					
					now.text = now_speed.ToString();
					next.text = next_speed.ToString();
					
					now = bs.FindChild("ProductionCount/Lbl1_Count").GetComponent<UILabel>();
					next = bs.FindChild("ProductionCount/Lbl1_Next").GetComponent<UILabel>();
					
					int now_num = TownUtility.GetCreateTownItemNum(buildingId, cap);
					int next_num = TownUtility.GetCreateTownItemNum(buildingId, cap + 1);
					
					now.text = now_num.ToString();
					next.text = next_num.ToString();
					
				}
				else
				{
					// 高等生産場以外
					now = bs.FindChild(LABEL_NOW).GetComponent<UILabel>();
					next = bs.FindChild(LABEL_NEXT).GetComponent<UILabel>();
					
					if((int)m_levelup_type == (int)TownUtility.eLevelupType.SPEED)
					{
						float now_speed = TownUtility.GetCreateSpeedCoefficient(buildingId, cap);
						float next_speed = TownUtility.GetCreateSpeedCoefficient(buildingId, cap + 1);
						
						now.text = now_speed.ToString();
						next.text = next_speed.ToString();
					}
					else if(m_levelup_type == TownUtility.eLevelupType.CREATE_NUM)
					{
						int now_num = TownUtility.GetCreateTownItemNum(buildingId, cap);
						int next_num = TownUtility.GetCreateTownItemNum(buildingId, cap + 1);
						
						now.text = now_num.ToString();
						next.text = next_num.ToString();
					}
					else if(m_levelup_type == TownUtility.eLevelupType.RECEIPT_NUM)
					{
						int now_num = TownUtility.GetBuildingReceipt(buildingId, cap);
						int next_num = TownUtility.GetBuildingReceipt(buildingId, cap + 1);
						
						now.text = now_num.ToString();
						next.text = next_num.ToString();
					}
				}
			}
			
			// Yes is disabled when nothing is needed or the held count is short, but only a
			// shortfall turns the count red. For example, needing 30 with 20 held does both, while
			// needing 0 only disables.
			if(need_item_num <= 0 || need_item_num > total_item)
			{
				m_button_yes.isEnabled = false;
			}
			
			// 資材数が足りない場合はテキストを赤くする。
			if(need_item_num > total_item)
			{
				m_label_yes_material_need_count.color = TownUtility.TEXT_COLOR_ON_RUCK_MATERIAL;
			}
		}
		else
		{
			// 現在レベルがキャップに引っかかってる場合
			m_go_building_levelup.SetActive(false);
			// In the cap case the confirm panel is swapped for the shortage panel. It shows the
			// required town level, in red when that level is above the user's town level, such as
			// 5 needed at level 4.
			m_go_shortage.SetActive(true);
			
			m_label_shortage_building_name.text = TownUtility.GetBuildingName(buildingId);
			
			m_label_need_level_label.text = m_label_need_level.text = level.ToString();
			
			if(level > GlobalObject.Instance.serverTownUserChache.user_town.level)
			{
				m_label_need_level_label.color = TownUtility.TEXT_COLOR_ON_RUCK_MATERIAL;
			}
			
			
			// Only capped kinds reach this branch, and they pay in material or aether, so the else
			// branch shows the aether cost against the flower count.
			if(item_type == TownUtility.eTownItemId.MATERIAL)
			{
				m_go_material_count.SetActive(true);
				
				m_label_need_material_count.text = need_item_num.ToString();
				
				if(need_item_num > total_material_count)
				{
					m_label_need_material_count.color = TownUtility.TEXT_COLOR_ON_RUCK_MATERIAL;
				}
			}
			else
			{
				m_go_aether_count.SetActive(true);
				
				m_label_need_aether_count.text = need_item_num.ToString();
				
				if(need_item_num > total_flower_count)
				{
					m_label_need_aether_count.color = TownUtility.TEXT_COLOR_ON_RUCK_MATERIAL;
				}
			}
		}
	}

	/// <summary>
	/// ポップアップの初期化を行います.
	/// </summary>
	/// <param name="_id">施設の建物ID.</param>
	/// <param name="_lv">施設のレベル.</param>
	public void SetBuildingParam(int _id, int _lv, TownUtility.eLevelupType _levelupType)
	{
		// These must be set before loading finishes, because InitParameter reads them then; _lv is
		// sent with the request as given.
		m_building_id = _id;
		m_building_level = _lv;
		m_levelup_type = _levelupType;
	}

	/// <summary>
	/// Yesボタンが押された時のコールバック関数.
	/// </summary>
	public void TapOk()
	{
		SoundUtil.PlaySE_PositiveButton();
		
		// The state goes to OK before the request is made, so Update starts polling on the next
		// frame.
		m_town_building_levelup_state = eTownBuildingLevelup.OK;


        // cap_type is 1 for CREATE_NUM and 0 for every other type, and is sent along with the id
        // and level.
        int cap_type = 0;
        if (m_levelup_type == TownUtility.eLevelupType.CREATE_NUM)
        {
            cap_type = 1;
        }

		// 建物レベルアップサーバ接続
		m_connect_ctrl = ServerManager.TownLevelupBuilding.instance.
			Request(GlobalObject.Instance.user_guid,
			        buildingId, 
			        m_building_level,
            cap_type);
		if (m_connect_ctrl != null)
		{
			m_connect_ctrl.errorButtonType 	= ServerErrorManager.eButtonType.RETRY;
			// Failure resets the state to OPEN so Update stops polling; retry runs TapOk again,
			// which replaces m_connect_ctrl with a new request.
			m_connect_ctrl.okFunc 			= ()=>
			{
				// 失敗
				m_town_building_levelup_state = eTownBuildingLevelup.OPEN;
			};
			m_connect_ctrl.retryFunc 		= ()=>
			{
				// リトライ押下時
				TapOk ();
			};
		}
	}

	/// <summary>
	/// 材料不足Yesボタンが押された時のコールバック関数.
	/// </summary>
	public void TapShortageOK()
	{
		SoundUtil.PlaySE_PositiveButton();
		
		// 強制的にキャンセルに見せる
		m_town_building_levelup_state = eTownBuildingLevelup.CANCEL;
		
		Close(false);
	}

	/// <summary>
	/// Noボタンが押された時のコールバック関数.
	/// </summary>
	public void TapCancel()
	{
		SoundUtil.PlaySE_NegativeButton();
		
		m_town_building_levelup_state = eTownBuildingLevelup.CANCEL;
		
		Close(false);
	}
	
	/// <summary>
	/// BackKeyが押された時の挙動.
	/// </summary>
	/// <returns>ポップアップを閉じた場合はTure。</returns>
	public override bool OnPushBackButton()
	{
		// 開いていない場合は無視.
		if (!IsOpened())
		{
			return false;
		}
		
		// The back key acts like No. When the popup is not open, false is returned and nothing
		// changes.
		TapCancel();
		return true;
	}
}
