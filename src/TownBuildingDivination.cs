/*
 * Opens a fortune-telling menu when the building is tapped. A three-state machine binds the menu
 * once the building has an id, then waits in STAND_BY. While the menu is open it stays in
 * OPEN_MENU until the menu reports it has closed.
 */
using UnityEngine;

public class TownBuildingDivination : TownBuildingBase
{
	private const string	PATH_PREFAB_MENU = "Ui/TownUi/Prefab/TownArcanaDivination";

	private enum eState
	{
		INIT,
		STAND_BY,
		OPEN_MENU,
	}

	/// <summary>
	/// Created with the instance. Handlers are registered in Awake, before the first Update runs
	/// them.
	/// </summary>
	private StateMachine<eState> m_sm = new StateMachine<eState>( eState.INIT );
	private DivinationMenu		m_ui_menu;

	protected override void Awake ()
	{
		base.Awake ();

		m_sm.Add( eState.INIT,			StmInitUpdate );
		m_sm.Add( eState.STAND_BY,		StmStandByUpdate );
		m_sm.Add( eState.OPEN_MENU,		StmOpenMenuUpdate );
	}

	void OnDestroy()
	{
		// Releases the menu created in Start along with the building.
		if( m_ui_menu != null ) {
			m_ui_menu.Release();
			m_ui_menu = null;
		}
	}

	// @override
	public override void Init (GameClass.UserTownBuilding _user_building, GameClass.TownBuilding _static_building)	
	{
		base.Init( _user_building, _static_building );
	}


	// Use this for initialization
	void Start () {
		// The menu is instantiated under the town's facility UI root.
		GameObject prefab = ResourceManager.LoadToLocal<GameObject>( PATH_PREFAB_MENU );

		prefab = Instantiate( prefab );
		GameObject go = OKUtility.SetupGameObject( prefab, TownManager.instance.facilityUI );
		m_ui_menu = go.GetComponent<DivinationMenu>();
	}
	
	// Update is called once per frame
	void Update () {
		m_sm.ExecUpdate();
	}

	/// <summary>
	/// タッチした際の処理
	/// </summary>
	public override void OnTouch( TouchController child, bool _isPlayAnim )
	{
		base.OnTouch( child, _isPlayAnim );

		// Moves the camera to the building position with a -200 value, then opens the menu.
		TownCamera.instance.SetCameraWPos( trans.position, -200f );
		m_ui_menu.Open();	
		m_sm.ChangeStateImmediate( eState.OPEN_MENU );
	}


	/// <summary>
	/// Sm ハンドラ Init 
	/// </summary>
	private void StmInitUpdate()
	{
		// Waits until Init has given the building a nonzero id before binding the menu to it.
		if( buildingId == 0 ) return;

		m_ui_menu.SetBuilding( this );

		m_sm.ChangeState( eState.STAND_BY );
	}

	/// <summary>
	/// Sm ハンドラ StandBy
	/// </summary>
	private void StmStandByUpdate()
	{

	}

	/// <summary>
	/// Sm ハンドラ OpenMenu
	/// </summary>
	private void StmOpenMenuUpdate()
	{
		// Polls the menu each frame and returns to STAND_BY once it is no longer opening.
		if( m_ui_menu.isOpening == false ) {
			m_sm.ChangeState( eState.STAND_BY );
		}
	}


}
