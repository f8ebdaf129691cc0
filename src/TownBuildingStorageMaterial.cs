/*
 * Runs a material storage building. Start builds the LowGradeWareHouseMenu under the facility UI
 * and keeps the max-count label from the town material panel. Update steps a three-state machine,
 * whose INIT state binds the menu once buildingId is known, and rewrites that label every frame. A
 * tap outside tutorials focuses the camera and calls Init on the menu.
 */
using UnityEngine;


[DisallowMultipleComponent]
public class TownBuildingStorageMaterial : TownBuildingBase
{
	/*----------------------------------------------------------*/
	//!< 定数定義
	/*----------------------------------------------------------*/
	private const string PATH_PREFAB_MENU = "Ui/TownUi/Prefab/LowGradeWarehouse";			//!< PrefabPath：メニュー

	[SerializeField]
	private GameObject
		m_go_menu;																			//!< メニューObj

	private LowGradeWareHouseMenu
		m_warehouse_menu;																		//!< 作成アイテム情報

	/*----------------------------------------------------------*/
	//!< State
	/*----------------------------------------------------------*/
	enum eState
	{
		INIT,
		STAND_BY,
		OPEN_MENU
	}
	StateMachine<eState> m_sm;
	StateMachine<eState> stateMachine
	{
		get
		{
			if (m_sm == null)
			{
				m_sm = new StateMachine<eState>(eState.INIT);
				m_sm.Add(eState.INIT, StmInitUpdate);
				m_sm.Add(eState.STAND_BY, StmStandByUpdate);
				m_sm.Add(eState.OPEN_MENU, StmOpenMenuUpdate);
			}
			return m_sm;
		}
	}

	//!< メンバ変数
	UILabel m_receipt;// 最大数

	/*----------------------------------------------------------*/
	//!< メソッドリスト
	/*----------------------------------------------------------*/

	void Start()
	{
		//!< メニュー作成
		var obj = ResourceManager.LoadToLocal<GameObject>(PATH_PREFAB_MENU);
		obj = GameObject.Instantiate(obj) as GameObject;
		m_go_menu = OKUtility.SetupGameObject(obj, TownManager.instance.facilityUI);
		m_warehouse_menu = m_go_menu.GetComponent<LowGradeWareHouseMenu>();

		m_receipt = TownManager.instance.townMaterial.Find("Grid/MaxCount/Lbl1_Count").GetComponent<UILabel>();	
	}

	void Update()
	{
		stateMachine.ExecUpdate();

		// Rewritten every frame from GetBuildingReceipt for this buildingId at index 0, so the
		// label follows changes without a separate refresh.
		m_receipt.text = TownUtility.GetBuildingReceipt(buildingId, 0).ToString();

	}

	public override void OnTouch(TouchController child, bool _isPlayAnim)
	{
		base.OnTouch(child, _isPlayAnim);

		// During a tutorial, the base touch handling still runs but no menu opens.
		if (UITutorialManager.IsPlaying())
			return;

		TownCamera.instance.SetCameraWPos(trans.position, 0f);

		//!< 倉庫メニュー開く
		m_warehouse_menu.Init();

		stateMachine.ChangeState(eState.STAND_BY);
	}

	private void StmInitUpdate()
	{
		// Waits for a nonzero buildingId before binding the menu.
		if (buildingId == 0)
			return;

		m_warehouse_menu.SetBuilding(this);
		stateMachine.ChangeState(eState.STAND_BY);
	}

	private void StmStandByUpdate()
	{
	}

	private void StmOpenMenuUpdate()
	{
		//!< 初期ステートに戻す
		if (!m_warehouse_menu.isOpened)
		{
			stateMachine.ChangeState(eState.STAND_BY);
		}
	}
}
