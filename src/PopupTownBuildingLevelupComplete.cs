/*
 * Announces a finished building level-up by showing the level, and one stat, before and after.
 * Init or the setters supply the building id and level-up type before loading finishes.
 * InitParameter then reads the building's levels and shows the level read minus one as "before"
 * and the level itself as "after", for the stat the type selects. OK or the back key sets the
 * state to OK and closes. It then asks the field manager to start a grade-change quest when the
 * building's grade check passes.
 */
using UnityEngine;

/// <summary>
/// 建物のレベルアップ完了を通知するポップアップコントローラ.
/// </summary>
public class PopupTownBuildingLevelupComplete : PopupController
{
	// ////////////////////////////////////////////////////////////
	
	const string LABEL_ITEM_COUNT 		= "TransformObject/Item/Lbl1_Count";
	
	const string LABEL_LEVEL_NUM 		= "TransformObject/Level/Lbl1_Count";
	const string LABEL_LEVEL_NEXT_NUM 	= "TransformObject/Level/Lbl1_Next";
	
	const string LABEL_RECEIPT_NUM 		= "TransformObject/ImportWarehouseCount/Lbl1_Count";
	const string LABEL_RECEIPT_NEXT_NUM = "TransformObject/ImportWarehouseCount/Lbl1_Next";
	
	const string LABEL_PRODUCTION_COUNT_NUM 		= "TransformObject/ProductionCount/Lbl1_Count";
	const string LABEL_PRODUCTION_COUNT_NEXT_NUM 	= "TransformObject/ProductionCount/Lbl1_Next";
	
	const string LABEL_PRODUCTION_SPEED_NUM 		= "TransformObject/ProductionSpeed/Lbl1_Count";
	const string LABEL_PRODUCTION_SPEED_NEXT_NUM 	= "TransformObject/ProductionSpeed/Lbl1_Next";
	
	// ////////////////////////////////////////////////////////////
	// - インスペクタ参照
	
	[SerializeField]
	GameObject m_go_production_speed;
	
	[SerializeField]
	GameObject m_go_production_count;
	
	[SerializeField]
	GameObject m_go_import_warehouse_count;
	
	[SerializeField]
	GameObject m_go_production_flower;
	
	[SerializeField]
	UIButton m_button_ok;
	
	[SerializeField]
	UILabel m_label_level_now;
	
	[SerializeField]
	UILabel m_label_level_next;
	
	[SerializeField]
	UILabel m_label_production_speed_now;
	
	[SerializeField]
	UILabel m_label_production_speed_next;
	
	[SerializeField]
	UILabel m_label_production_count_now;
	
	[SerializeField]
	UILabel m_label_production_count_next;
	
	[SerializeField]
	UILabel m_label_warehouse_count_now;
	
	[SerializeField]
	UILabel m_label_warehouse_count_next;
	
	[SerializeField]
	UILabel m_label_flower_production_speed_now;
	
	[SerializeField]
	UILabel m_label_flower_production_speed_next;
	
	[SerializeField]
	UILabel m_label_flower_production_count_now;
	
	[SerializeField]
	UILabel m_label_flower_production_count_next;
	
	
	// ////////////////////////////////////////////////////////////
	
	
	// ////////////////////////////////////////////////////////////
	// private - 内部処理に使用するメンバ

	/// <summary>
	/// 施設IDプロパティ.
	/// </summary>
	int m_building_id = 0;

	/// <summary>
	/// 施設レベルアップ完了ポップアップの状態を表す列挙体.
	/// </summary>
	public enum eLevelupComplete
	{
		/// <summary>
		/// The state is OPEN until TapOk; OK is the only other state, and nothing in this class
		/// clears it.
		/// </summary>
		OPEN = 0,
		OK,
	}
	
	/// <summary>
	/// 施設レベルアップ完了ポップアップの状態.
	/// </summary>
	eLevelupComplete m_levelup_complete_state = eLevelupComplete.OPEN;
	
	/// <summary>
	/// 施設のレベルアップタイプ.
	/// </summary>
	TownUtility.eLevelupType m_levelup_type;

	// ////////////////////////////////////////////////////////////
	// public - プロパティ

	/// <summary>
	/// 建物レベルアップ完了ポップアップの状態を参照するプロパティ.
	/// </summary>
	public eLevelupComplete townBuildingLevelupCompleteState
	{
		get { return m_levelup_complete_state; }
	}

	/// <summary>
	/// 建物のレベルアップタイプを設定するプロパティ.
	/// </summary>
	public TownUtility.eLevelupType townLevelupType
	{
		set { m_levelup_type = value; }
	}

	/// <summary>
	/// 建物のIDを設定するプロパティ.
	/// </summary>
	public int buildingId
	{
		// The write-only setters mirror Init, so callers can set the id and type one at a time
		// before loading.
		set { m_building_id = value; }
	}

	/// <summary>
	/// ポップアップの初期化を行います.
	/// </summary>
	/// <param name="_levelup_type">レベルアップを行った建物のタイプ.</param>
	/// <param name="_building_id">レベルアップを行った建物のID.</param>
	public void Init(TownUtility.eLevelupType _levelup_type, int _building_id)
	{
		m_levelup_type = _levelup_type;
		m_building_id = _building_id;
	}

	// ////////////////////////////////////////////////////////////
	// private - 内部処理実装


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
		// The base result is ignored; returning true marks loading done right after InitParameter
		// fills the labels.
		bool is_load = base.IsFinishLoad();
		
		InitParameter();
		
		return true;
	}
	
	/// <summary>
	///  ポップアップを開いた直後に呼ばれます.
	/// </summary>
	public override void OnPopupOpenBegin()
	{
		SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_LEVEL_UP);
		
		base.OnPopupOpenBegin();
	}

	/// <summary>
	/// 建物の内部プロパティの初期化を行います.
	/// </summary>
	private void InitParameter()
	{
		// All three levels are read for every type, but each branch uses only the level its stat
		// depends on.
		int cap_type = TownUtility.GetCreateNumLevel(m_building_id);
		int cap_speed = TownUtility.GetCreateTownItemSpeedLevel(m_building_id);

		int cap = TownUtility.GetBuildingReceiptLevel(m_building_id);
		
		if(m_levelup_type == TownUtility.eLevelupType.CREATE_NUM)
		{
			m_label_level_now.text = (cap_type - 1).ToString();	// 現在のifは0から入っているので
			m_label_level_next.text = cap_type.ToString();

			int now 	= TownUtility.GetCreateTownItemNum(m_building_id, cap_type - 1);
			// Level 0 reads the current count level, cap_type, as the info popup does; for
			// example, with cap_type 3 the now value is read at level 2 and the next at 3.
			int next 	= TownUtility.GetCreateTownItemNum(m_building_id, 0);

			m_label_production_count_now.text 	= now.ToString();
			m_label_production_count_next.text 	= next.ToString();
			
			// Each branch activates only its own section; the other sections stay as the prefab
			// has them.
			m_go_production_count.SetActive(true);
		}
		else if((int)m_levelup_type == (int)TownUtility.eLevelupType.SPEED)
		{
			// For example, speed level 4 shows 3 and 4, with coefficients read at levels 3 and 4.
			m_label_level_now.text = (cap_speed - 1).ToString();	// 現在のifは0から入っているので
			m_label_level_next.text = cap_speed.ToString();
			
			float now 	= TownUtility.GetCreateSpeedCoefficient(m_building_id, cap_speed - 1);
			float next 	= TownUtility.GetCreateSpeedCoefficient(m_building_id, cap_speed);
			
			m_label_production_speed_now.text 	= now.ToString();
			m_label_production_speed_next.text 	= next.ToString();
			
			m_go_production_speed.SetActive(true);
		}
		else if(m_levelup_type == TownUtility.eLevelupType.SPEED_AND_CREATE)
		{
			m_label_level_now.text = (cap_type - 1).ToString();	// 現在のifは0から入っているので
			m_label_level_next.text = cap_type.ToString();
			
			int now_count 	= TownUtility.GetCreateTownItemNum(m_building_id, cap_type - 1);
			int next_count 	= TownUtility.GetCreateTownItemNum(m_building_id, 0);

			m_label_flower_production_count_now.text 	= now_count.ToString();
			m_label_flower_production_count_next.text 	= next_count.ToString();	
			
			// Here the speed coefficients are indexed by the count level, cap_type, not by
			// cap_speed.
			float now_speed 	= TownUtility.GetCreateSpeedCoefficient(m_building_id, cap_type - 1);
			float next_speed 	= TownUtility.GetCreateSpeedCoefficient(m_building_id, cap_type);
			
			m_label_flower_production_speed_now.text 	= now_speed.ToString();
			m_label_flower_production_speed_next.text 	= next_speed.ToString();
			
			m_go_production_flower.gameObject.SetActive(true);
		}
		else
		{
			// Any type not matched above, RECEIPT_NUM included, falls to the warehouse receipt
			// display, which uses the receipt level.
			m_label_level_now.text = (cap - 1).ToString();	// 現在のifは0から入っているので
			m_label_level_next.text = cap.ToString();
			
			int now = TownUtility.GetReceiptNum(m_building_id, (cap - 1));
			int next = TownUtility.GetReceiptNum(m_building_id, cap);
			
			m_label_warehouse_count_now.text 	= now.ToString();
			m_label_warehouse_count_next.text 	= next.ToString();
			
			m_go_import_warehouse_count.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// The state is set before Close, so anything reading townBuildingLevelupCompleteState after
	/// closing sees OK.
	/// </summary>
	public void TapOk()
	{
		SoundUtil.PlaySE_PositiveButton();
		
		// 強制的にOKに見せる.
		m_levelup_complete_state = eLevelupComplete.OK;
		
		// CheckGradeup runs after Close is called and returns without ordering a quest when the
		// grade check fails.
		Close(false);
		
		CheckGradeup();
	}

	/// <summary>
	///  BackKeyが押された時の挙動.
	/// </summary>
	/// <returns>ポップアップを閉じた場合はTure。</returns>
	public override bool OnPushBackButton()
	{
		// 開いていない場合は無視.
		if (!IsOpened())
		{
			return false;
		}
		
		// The back key acts as OK, so it also runs the grade check.
		TapOk();
		
		return true;
	}
	
	void CheckGradeup()
	{
		if(!TownUtility.CheckBuildingGrade(m_building_id, m_levelup_type))
		{
			return;
		}
		
		TownFieldManager.instance.OrderTownQuestChangeGradeBuilding(m_building_id);
	}
}
