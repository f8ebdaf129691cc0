/*
 * Runs the import warehouse building. Start creates the menu prefab under the facility UI and adds
 * a WareHouseMenu, and Update only steps a lazily built three-state machine whose INIT state binds
 * the menu once buildingId is known. A tap depends on the town level: below the building's release
 * level it shows an info popup instead of the menu; otherwise it focuses the camera, rebuilds the
 * item list and opens the menu.
 */
using System;
using UnityEngine;


[DisallowMultipleComponent]
public class TownBuildingStorageWarehouse : TownBuildingBase
{
	/*----------------------------------------------------------*/
	//!< 定数定義
	/*----------------------------------------------------------*/
	private const string PATH_PREFAB_MENU		= "Ui/TownUi/Prefab/ImportWarehouse";			//!< PrefabPath：メニュー
	[SerializeField]
	private GameObject
		m_go_menu;																			//!< メニューObj

	private WareHouseMenu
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

	/*----------------------------------------------------------*/
	//!< メソッドリスト
	/*----------------------------------------------------------*/
	void Start()
	{
		//!< メニュー作成
		var obj = ResourceManager.LoadToLocal<GameObject>(PATH_PREFAB_MENU);
		obj = GameObject.Instantiate(obj) as GameObject;
		m_go_menu = OKUtility.SetupGameObject(obj, TownManager.instance.facilityUI);

		m_warehouse_menu = m_go_menu.AddComponent<WareHouseMenu>();
	}

	void Update()
	{
		stateMachine.ExecUpdate();
	}

	public override void OnTouch(TouchController child, bool _isPlayAnim)
	{		
		base.OnTouch(child, _isPlayAnim);

		// Below release_town_level, the popup text comes from the billboard record for this
		// building id; with no record nothing is shown, and in both cases the menu stays closed.
		if (GlobalObject.Instance.serverTownUserChache.user_town.level < m_static_building.release_town_level)
		{
			var record = StaticTextLoader.GetTownBillBoardText(m_static_building.id);
			if (record != null)
			{
				// Trailing whitespace is trimmed, and each stored backslash followed by n becomes
				// a real line break.
				var param = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY,string.Empty,string.Empty);
				//!< カラ文字を削除し、\nを改行に置き換え
				param.title = record.title.TrimEnd().Replace("\\n","\n");
				param.comment = record.description.TrimEnd().Replace("\\n", "\n");

				PopupListManager.instance.Open<PopupCommonWindow>(param);
				SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_FACILITY_OPEN);
			}

			return;
		}

		TownCamera.instance.SetCameraWPos(trans.position, -200f);

		//!< クエストで新規に必要になったアイテム一覧の再検索
		m_warehouse_menu.ResetItemList();

		m_warehouse_menu.Open();
	}

	private void StmInitUpdate()
	{
		//!< 自身のIndexが確定しない場合は処理しない
		if (buildingId == 0)
			return;

		// SetBuilding runs once, after buildingId is assigned.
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
