/// <summary>
/// 交換できる素材
/// </summary>

using UnityEngine;


public class TownBuildingExchangeItem : TownBuildingBase
{
	private const string PATH_PREFAB_BOARD	= "Ui/TownUi/Prefab/ExchangeBoard";

	private int m_exchange_item_num;

	private ExchangeBoard m_menu;

	private ExchangeController m_exchange_ctrl;
	private ExchangePaperController m_paper_ctrl;

	private TownUnitAttention m_attention;
	private TownUnitAttention m_attention_receive;

	public override bool isLoaded {
		get {
			// The two attention components are added in Start, so Update does nothing before Start
			// and until both finish loading.
			if( m_attention == null || m_attention_receive == null ) return false;
			if( m_attention.isLoaded == false ) return false;
			if( m_attention_receive.isLoaded == false ) return false;
			return true;
		}
	}

	/// <summary>
	/// 生成
	/// </summary>
	void Start()
	{
		GameObject src = ResourceManager.LoadToLocal<GameObject>( PATH_PREFAB_BOARD );
		if( src != null ) {
			GameObject go = OKUtility.SetupGameObject( Instantiate( src ), TownManager.instance.facilityUI );
			m_menu = go.GetComponent<ExchangeBoard>();
			if( m_menu != null ) {
				m_menu.SetBuilding( this );
			}
		}

		// The number of exchange slots comes from the town parameters for the current town level.
		GameClass.TownParam town_param = TownUtility.GetTownParam( GlobalObject.Instance.serverTownUserChache.user_town.level );
		if( town_param != null ) {
			this.m_exchange_item_num = town_param.exchange_box_count;
		}

		m_exchange_ctrl = new ExchangeController( this );
		m_exchange_ctrl.Initialize();
		m_paper_ctrl = new ExchangePaperController( this );

		// Two markers are added, one for an exchange in progress and one for an arrival. Both
		// start hidden.
		m_attention = gameObject.AddComponent<TownUnitAttention>();
		m_attention.SetType( TownUnitAttention.eType.EXCHANGING );
		m_attention.Activate( false );
		m_attention_receive = gameObject.AddComponent<TownUnitAttention>();
		m_attention_receive.SetType( TownUnitAttention.eType.EXCHANG_ARRIVE );
		m_attention_receive.Activate( false );
	}

	void Update()
	{
		if( isLoaded == false ) return;

		m_exchange_ctrl.Update();
		m_paper_ctrl.Update();
	}

	/// <summary>
	/// タップ
	/// </summary>
	public override void OnTouch( TouchController child, bool _isPlayAnim )
	{
		// When an exchange has arrived or the building is idle, the building's tap animation is
		// suppressed.
		if( m_exchange_ctrl.isArrived || m_exchange_ctrl.isIdle ) {
			_isPlayAnim = false;
		}
		base.OnTouch( child, _isPlayAnim );

		// The exchange controller handles the tap first. The board opens only when the controller
		// does not take the tap.
		if( m_exchange_ctrl.OnTouch() == false ) {
			TownCamera.instance.SetCameraWPos( trans.position, -200f );
			m_menu.Open();
		}
	}

	/// <summary>
	/// 数のチェック
	/// </summary>
	private void CheckExchangeItemNum()
	{
		if( GlobalObject.Instance.serverTownUserChache.user_town == null ) return;
		GameClass.TownParam town_param = TownUtility.GetTownParam( GlobalObject.Instance.serverTownUserChache.user_town.level );
		if( town_param == null ) return;

		// The board and paper counts are refreshed only when the slot count for the new level
		// differs from the stored one.
		if( this.m_exchange_item_num != town_param.exchange_box_count ) {
			this.m_exchange_item_num = town_param.exchange_box_count;

			_StartUpdateExchangeItems();
		}
		
	}

	/// <summary>
	/// メニュー表示のアップデート開始
	/// </summary>
	private void _StartUpdateExchangeItems()
	{
		if( m_menu != null ) {
			m_menu.RequestUpdateDisplay();
		}

		m_paper_ctrl.UpdateItemNum();
	}

	/// <summary>
	/// 交換開始
	/// </summary>
	public void StartExchange( int _order_num )
	{
		m_exchange_ctrl.StartExchange( _order_num );
		// Shows the in-progress marker and hides the arrival marker.
		m_attention.Activate( true );
		m_attention_receive.Activate( false );
	}

	/// <summary>
	/// 交換中か
	/// </summary>
	public bool IsTrading()
	{
		return m_exchange_ctrl.isTrading;
	}

	/// <summary>
	/// 到着時間
	/// </summary>
	public void OnArrived()
	{
		// Pushes the collider 1500 units toward negative z while the arrival is pending.
		// OnArrivedEnd restores it.
		SetColliderOffsetZ( -1500f );
		m_attention.Activate( false );
		m_attention_receive.Activate( true );
	}

	/// <summary>
	/// 到着時間
	/// </summary>
	public void OnArrivedEnd()
	{
		ResetColliderOffsetZ();
	}

	public void ExchangeEnd()
	{
		// Refreshes the board and hides both markers once an exchange is complete.
		m_menu.RequestUpdateDisplay();
		m_attention.Activate( false );
		m_attention_receive.Activate( false );
	}

	public override string GetIconSpriteName()
	{
		return "Icon_TownBoardItem_01";
	}

	/// <summary>
	/// レベルアップ時の処理
	/// </summary>
	public override void SendEventLevelup()
	{
		base.SendEventLevelup();
		// A level-up can change the slot count, so it is rechecked here.
		CheckExchangeItemNum();
	}

}
