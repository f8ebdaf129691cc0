/*
 * Shows information about one town building, chosen by buildingId, which must be set before
 * loading finishes. When loading is polled, the close button and the background mask get the same
 * close handler. SetBuildingInfo then looks the building up in static data and turns on the
 * section for its type: exchange box count, production speed and count, or warehouse level and
 * capacity. Title, name and description are filled for any building found, and an unknown id
 * leaves every label as the prefab has it.
 */
using UnityEngine;

/// <summary>
/// 街内の建物情報表示ポップアップ.
/// </summary>
public class PopupTownBuildingInfo : PopupController
{
	/// <summary>
	/// 閉じるボタンのパス.
	/// </summary>
	const string PATH_BUTTON_CLOSE = "TransformObject/CloseButton";
	
	/// <summary>
	/// 背景のパス.
	/// </summary>
	const string PATH_MASK = "0mask";
	
	/// <summary>
	/// 交換アイテム情報のパス
	/// </summary>
	const string PATH_OBJECT_EXCHANGE_ITEM = "TransformObject/ExchangeItem";
	
	/// <summary>
	/// 生産物情報のパス
	/// </summary>
	const string PATH_OBJECT_ITEM_PRODUCTION = "TransformObject/HighGradeProduction";
	
	/// <summary>
	/// 倉庫保存数情報のパス
	/// </summary>
	const string PATH_OBJECT_WAREHOUSE_COUNT = "TransformObject/WarehouseCount";

	/// <summary>
	/// 村情報のパス
	/// </summary>
	const string PATH_OBJECT_TOWN_INFO = "TransformObject/TownInfo";
    
	/// <summary>
	/// タイトルラベル.
	/// </summary>
	const string LABEL_TITLE = "TransformObject/BackGround/Lbl1_Title";
	
	/// <summary>
	/// 建物名ラベル.
	/// </summary>
	const string LABEL_BUILDING_NAME = "TransformObject/BuildingName/Lbl1_Name";
	
	/// <summary>
	/// 建物説明文ラベル.
	/// </summary>
	const string LABEL_BUILDING_DESC = "TransformObject/Content/Lbl1_Content";
	
	/// <summary>
	/// アイテム交換数ラベル
	/// </summary>
	const string LABEL_EXCHANGE_ITEM_COUNT = "TransformObject/ExchangeItem/ItemCount/Lbl1_Count";
	
	/// <summary>
	/// 倉庫レベルラベル
	/// </summary>
	const string LABEL_WAREHOUSE_LEVEL = "Level/Lbl1_Count";
	
	/// <summary>
	/// 倉庫保存数ラベル
	/// </summary>
	const string LABEL_WAREHOUSE_COUNT = "Lbl1_Count";
	
	/// <summary>
	/// 生産速度パス名
	/// </summary>
	const string PATH_PRODUCTION_SPEED = "ProductionSpeed";
	
	/// <summary>
	/// 生産数パス名
	/// </summary>
	const string PATH_PRODUCTION_COUNT = "ProductionCount";
	
	/// <summary>
	/// 生産数ラベル
	/// </summary>
	const string LABEL_PRODUCTION_NOW = "Lbl1_Count";
	
	/// <summary>
	/// 生産レベルラベル
	/// </summary>
	const string LABEL_PRODCUTION_LEVEL_NOW = "Level/Lbl1_Count";

    /// <summary>
    /// 村データ  (街レベルラベル)
    /// </summary>
    const string LABEL_PATH_INFO_TOWNLEVEL = "TownLevel/Lbl1_Count";

    /// <summary>
    /// 村データ  (次の街レベルラベル)
    /// </summary>
    const string LABEL_PATH_INFO_NEXTLEVEL = "NextLevel/Lbl1_Count";

    /// <summary>
    /// 村データ  (人口数ラベル)
    /// </summary>
    const string LABEL_PATH_INFO_POPULATION = "Population/Lbl1_Count";

    /// <summary>
    /// 建物Id
    /// </summary>
    int m_building_id;

    /// <summary>
    /// 建物Idプロパティ
    /// </summary>
    public int buildingId
    {
        get { return m_building_id; }
        set { m_building_id = value; }
    }

	/// <summary>
	/// ポップアップ表示の内部処理実装.
	/// </summary>
    protected override void Load()
    {
        base.Load();
    }

	/// <summary>
	/// ロード完了をポーリングします.
	/// </summary>
	/// <returns>ロードが完了していればTrue.</returns>
    protected override bool IsFinishLoad()
    {
        // The result of base.IsFinishLoad is not used; returning true reports loading complete
        // right after the buttons and labels are set up.
        bool is_load = base.IsFinishLoad();

		InitButton();
		SetBuildingInfo();

        return true;
    }

	/// <summary>
	/// ボタンを初期化する.
	/// </summary>
	void InitButton()
	{
		// One delegate is shared by the close button and the mask, so a tap on either runs
		// TapClose.
		EventDelegate del0 = new EventDelegate(TapClose);

		Transform bt_close_t = transform;

		// The child at each path must exist; the null check covers only a child that has no
		// UIButton component.
		UIButton bt_close = bt_close_t.FindChild(PATH_BUTTON_CLOSE).gameObject.GetComponent<UIButton>();
		if(bt_close != null)
		{
			EventDelegate.Add(bt_close.onClick, del0);
		}

		// 背景の描画物にも処理を付ける

		bt_close = bt_close_t.FindChild(PATH_MASK).gameObject.GetComponent<UIButton>();
		if(bt_close != null)
		{
			EventDelegate.Add(bt_close.onClick, del0);
		}
	}

	/// <summary>
	/// 建物情報を設定する.
	/// </summary>
	void SetBuildingInfo()
	{
		GameClass.TownBuilding building = TownUtility.GetStaticBuilding(buildingId);
		if(building != null)
		{
            // 交換数のセット.
			if(building.type == GameClass.eBuildingType.EXCHANGE)
			{
                // 4 is shown when no TownParam exists for the user's current town level; otherwise
                // that level's exchange_box_count is shown, so a param with 6 boxes shows 6.
                int cnt = 4;    // 初期データ.
                GameClass.TownParam town_param = TownUtility.GetTownParam(GlobalObject.Instance.serverTownUserChache.user_town.level);
                if (town_param != null)
                {
                    cnt = town_param.exchange_box_count;
                }

				// The section and its count label are both found from the popup root; the label's
				// path lies inside the ExchangeItem section that is activated here.
				Transform exchange_t = transform.FindChild(PATH_OBJECT_EXCHANGE_ITEM);
				
				exchange_t.gameObject.SetActive(true);
				
				UILabel exchange_item_counts = transform.FindChild(LABEL_EXCHANGE_ITEM_COUNT).gameObject.GetComponent<UILabel>();
				
				exchange_item_counts.text = cnt.ToString();
			}
			// 高等生産場
			else if(building.type == GameClass.eBuildingType.CREATE_MATERIAL
			   ||  	building.type == GameClass.eBuildingType.PROCESSED_ITEM)
			{
				Transform productionItem_t = transform.FindChild(PATH_OBJECT_ITEM_PRODUCTION);
				productionItem_t.gameObject.SetActive(true);
				
				// The speed row shows the building's speed level together with the coefficient
				// TownUtility returns for that level.
				int level = TownUtility.GetCreateTownItemSpeedLevel(buildingId);
				
				UILabel createSpeedCount = productionItem_t.FindChild(PATH_PRODUCTION_SPEED+"/"+LABEL_PRODUCTION_NOW).gameObject.GetComponent<UILabel>();
				UILabel createSpeedLevel = productionItem_t.FindChild(PATH_PRODUCTION_SPEED+"/"+LABEL_PRODCUTION_LEVEL_NOW).gameObject.GetComponent<UILabel>();
				
				float speed = TownUtility.GetCreateSpeedCoefficient(buildingId, level);
				
				createSpeedCount.text = speed.ToString();
				createSpeedLevel.text = level.ToString();
				
				level = TownUtility.GetCreateNumLevel(buildingId);

                // Level 0 is passed here, which reads the current count level, the level shown
                // beside the count.
                int cnt = TownUtility.GetCreateTownItemNum(buildingId, 0);
				
				// Row labels are found by joining the row name and label name under the production
				// section; the count row reuses the speed row's label locals.
				createSpeedCount = productionItem_t.FindChild(PATH_PRODUCTION_COUNT+"/"+LABEL_PRODUCTION_NOW).gameObject.GetComponent<UILabel>();
				createSpeedLevel = productionItem_t.FindChild(PATH_PRODUCTION_COUNT+"/"+LABEL_PRODCUTION_LEVEL_NOW).gameObject.GetComponent<UILabel>();
				
				createSpeedCount.text = cnt.ToString();
				createSpeedLevel.text = level.ToString();
			}
			// 倉庫
            else if (building.type == GameClass.eBuildingType.ITEMBOX_JUNIOR
                || building.type == GameClass.eBuildingType.ITEMBOX)
            {
                // Finds the user's copy of the building by id to get its level, then the static
                // level parameters for that id and level to get the capacity. Both must exist,
                // because their fields are read with no null check.
                GameClass.UserTownBuilding user_building = GlobalObject.Instance.serverTownUserChache.user_town_buildings.Find(
					(GameClass.UserTownBuilding utb) => { return utb.building_id == building.id; } );

                GameClass.TownBuildingLevelParam level_param = GlobalObject.Instance.serverTownStaticChache.town_buildings_level_params.Find(
					(GameClass.TownBuildingLevelParam tblp) => { return tblp.building_id == building.id && tblp.level == user_building.level; } );
				
				GameObject warehouse_count_t = transform.FindChild(PATH_OBJECT_WAREHOUSE_COUNT).gameObject;
				
				// These paths are relative to the warehouse section; "Level/" plus the count label
				// name reaches the level label, and the bare name reaches the capacity label.
				UILabel cts = Common.ComponentFindChild<UILabel>(warehouse_count_t, "Level/"+LABEL_WAREHOUSE_COUNT);
				cts.text = user_building.level.ToString();
				
				cts = Common.ComponentFindChild<UILabel>(warehouse_count_t, LABEL_WAREHOUSE_COUNT);
				cts.text = level_param.capacity.ToString();

				Common.GoSetActive(warehouse_count_t, true);
			}

			// Runs for every building type found, including types with no extra section. The title
			// comes from common text, while the name and description come from the static
			// building.
			UILabel building_name = transform.FindChild(LABEL_TITLE).gameObject.GetComponent<UILabel>();
			building_name.text = StaticTextLoader.GetCommonTextByKey("Building_Info");

			building_name = transform.FindChild(LABEL_BUILDING_NAME).gameObject.GetComponent<UILabel>();
			building_name.text = building.name;
			
			UILabel building_desc = transform.FindChild(LABEL_BUILDING_DESC).gameObject.GetComponent<UILabel>();
			building_desc.text = building.description;
		}
	}

	/// <summary>
	/// Plays the negative sound and closes; both the close button and the mask lead here.
	/// </summary>
	void TapClose()
	{
		SoundUtil.PlaySE_NegativeButton();

		Close(false);
	}
	
}
