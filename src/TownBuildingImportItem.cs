/*
 * Runs the import shop building, which has a closed phase and an open phase. While closed, taps
 * either pass to a town unit's quest or show a billboard popup. A "Closing" object under the
 * current grade is shown. Once open, taps open the import menu. A three-state machine then binds
 * the menu, waits in STAND_BY and tracks when the menu closes. While waiting, it raises the badge
 * and character icon once the server time reaches the shop's register time.
 */
using UnityEngine;

public class TownBuildingImportItem : TownBuildingBase
{
	private const string	PATH_PREFAB_MENU = "Ui/TownUi/Prefab/ImportProduct";
	private const string	PATH_CLOSING_OBJECT = "Body/Grade{0}/Building/Closing";

	private GameObject m_go_menu;
	private ImportItemMenu m_import_item_menu;

	private enum eState
	{
		INIT,
		STAND_BY,
		OPEN_MENU,
	}
	/// <summary>
	/// Built lazily by stateMachine, so Update works whenever it first runs.
	/// </summary>
	private StateMachine<eState> m_sm = null;

	private bool m_is_shop_close = false;	//< 開店前 true


	private StateMachine<eState> stateMachine
	{
		get {
			if( m_sm == null ) {
				m_sm = new StateMachine<eState>( eState.INIT );

				m_sm.Add( eState.INIT,				StmInitUpdate );
				m_sm.Add( eState.STAND_BY,			StmStandByUpdate );
				m_sm.Add( eState.OPEN_MENU,			StmOpenMenuUpdate );
			}
			return m_sm;
		}
	}


	public bool isShopClose
	{
		get { return m_is_shop_close; }
	}

	// Townスプライトを初期化
	public override void Init (GameClass.UserTownBuilding _user_building, GameClass.TownBuilding _static_building)	
	{
		base.Init( _user_building, _static_building );
		// The shop counts as closed when there is no user building record.
		m_is_shop_close = ( _user_building == null );
		_SetCloseEnable( m_is_shop_close );
	}

	/// <summary>
	/// バッジの表示
	/// </summary>
	public void SetBadge()
	{
		SetBadge( true );
	}

	/// <summary>
	/// バッジを閉じる
	/// </summary>
	public void CloseBadge()
	{
		SetBadge( false );
	}

	/// <summary>
	/// キャラチェンジアイコンの表示切替
	/// </summary>
	public void ChangeCharaIcon( bool sw )
	{
		// While the shop is closed the character icon is always kept off.
		if( m_is_shop_close ) sw = false;
		if( townUnit != null ) townUnit.SetAttentionIconActivate( sw );
	}

	/// <summary>
	/// リビルド時の処理
	/// </summary>
	public override void Rebuild()
	{
		// Rebuilding opens a closed shop. Calling it on an open shop changes nothing.
		CloseToOpen();
	}

	/// <summary>
	/// ショップがクローズからオープンへ
	/// </summary>
	private void CloseToOpen()
	{
		if( m_is_shop_close == true ) {
			m_is_shop_close = false;
			_SetCloseEnable( m_is_shop_close );
		}
	}

	/// <summary>
	/// クローズ物オブジェクトの表示切替
	/// </summary>
	private void _SetCloseEnable( bool _enable )
	{
		// Finds the Closing object under the current grade. Grade 2 gives
		// "Body/Grade2/Building/Closing".
		string path = string.Format( PATH_CLOSING_OBJECT, buildingGrade );
		Transform tr = transform.Find( path );
		if( tr != null ) tr.gameObject.SetActive( _enable );
	}

	/// <summary>
	/// レベルアップ時の処理
	/// </summary>
	public override void SendEventLevelup()
	{
		base.SendEventLevelup();
		// A level-up changes the grade, so the closing state is reapplied under the new grade's
		// path.
		_SetCloseEnable( m_is_shop_close );
	}

	/// <summary>
	/// 生成
	/// </summary>
	void Start()
	{
		GameObject prefab = ResourceManager.LoadToLocal<GameObject>( PATH_PREFAB_MENU );

		prefab = Instantiate( prefab );
		m_go_menu = OKUtility.SetupGameObject( prefab, TownManager.instance.facilityUI );
		m_import_item_menu = m_go_menu.GetComponent<ImportItemMenu>();
	}
	
	// Update is called once per frame
	void Update () {
		stateMachine.ExecUpdate();
	}


	/// <summary>
	/// タッチした際の処理
	/// </summary>
	public override void OnTouch( TouchController child, bool _isPlayAnim )
	{
		base.OnTouch( child, _isPlayAnim );

		if( m_is_shop_close == true ) {

			// If the town unit with id 1004 exists and has a quest, the tap goes to that unit.
			// Otherwise the building's billboard text is shown in an OK-only popup.
			TownUnitBase town_unit = TownUnitManager.instance.GetTownUnit( 1004 );
			if( town_unit != null && town_unit.unitAction.quest_id != 0 ) {
				// 村人さんのクエストが存在する
				town_unit.OnTouch( null );
			}
			else {
				s_town_billboard.Record param = StaticTextLoader.GetTownBillBoardText( m_static_building.id );
				if( param != null ) {
					PopupCommonWindow.CommonWindowParam create_param = new PopupCommonWindow.CommonWindowParam(
						PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty
					);
					// Trailing whitespace is trimmed, and literal backslash-n sequences in the
					// text become real line breaks.
					create_param.title		= param.title.TrimEnd().Replace( "\\n", "\n" );
					create_param.comment	= param.description.TrimEnd().Replace( "\\n", "\n" );

					PopupListManager.instance.Open<PopupCommonWindow>( create_param );
					SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_FACILITY_OPEN );
				}	
			}
			// A closed shop never opens the menu.
			return;
		}

		UITutorialManager.Setup( Tutorial.eFlags.TOWN_MATERIALSHOP );

		// Opening the menu clears the badge and character icon before showing the menu.
		SetBadge( false );
		ChangeCharaIcon( false );

		TownCamera.instance.SetCameraWPos( trans.position, -200f );
		m_import_item_menu.Open();	
		stateMachine.ChangeStateImmediate( eState.OPEN_MENU );
	}


	/// <summary>
	/// Sm ハンドラ Init 
	/// </summary>
	private void StmInitUpdate()
	{
		if( buildingId == 0 ) return;

		m_import_item_menu.SetBuilding( this );

		stateMachine.ChangeState( eState.STAND_BY );
	}

	/// <summary>
	/// Sm ハンドラ StandBy
	/// </summary>
	private void StmStandByUpdate()
	{
		// The icon is switched off every frame, and _CheckUpdateList turns it back on when the
		// refresh time has passed.
		ChangeCharaIcon( false );
		_CheckUpdateList();
	}

	/// <summary>
	/// Sm ハンドラ OpenMenu
	/// </summary>
	private void StmOpenMenuUpdate()
	{
		if( m_import_item_menu.isOpening == false ) {
			stateMachine.ChangeState( eState.STAND_BY );
		}
	}

	/// <summary>
	/// リストの更新判定
	/// </summary>
	private void _CheckUpdateList()
	{
		int register_time = GlobalObject.Instance.serverTownUserChache.user_town.shop_register_time_sec;
		// A register time of 0 means no refresh is pending, so no badge is raised.
		if( register_time == 0 ) return;

		int st_time = TownUtility.GetServerTimeSec();
		// With a register time of 1000, a server time of 999 shows nothing. A server time of 1000
		// or later raises the badge and icon.
		if( st_time >= register_time ) {
			SetBadge( true );
			ChangeCharaIcon( true );
		}
	}

}
