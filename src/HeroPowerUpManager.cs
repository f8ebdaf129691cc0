/*
 * Hero power-up scene controller, with one instance registered in Awake. After the base LoadWait
 * it builds one icon per owned unit. Tapping an icon stores that unit's id and opens
 * PopupHeroPowerUpSelect. selectUnitData looks the id up in ServerCache on every read, so it
 * returns the cached record as it stands after server results are applied. The selected option and
 * frame id are held here for HeroPowerUpServerControl.SetOption, and the Request methods start
 * those coroutines on this component.
 */
using System.Collections.Generic;

public class HeroPowerUpManager : AbstractPartyManager
{
	private static HeroPowerUpManager m_instance = null;

	public static HeroPowerUpManager instance
	{
		get { return m_instance; }
	}

	[UnityEngine.SerializeField]
	protected UIGrid m_grid = null;
	[UnityEngine.SerializeField]
	protected UnityEngine.GameObject m_narrow_check_mark = null;
	[UnityEngine.SerializeField]
	protected UILabel m_sort_button_label = null;

	protected List<IconBase> icon_unit_list = new List<IconBase>();

	private GameClass.UnitOptionData m_select_option_data = null;
	private int m_select_user_unit_id = 0;
	private UnitOptionId m_select_frame_id = null;

	public GameClass.UserUnit selectUnitData
	{
		get
		{
			int select_user_unit_id = m_select_user_unit_id;
			// The id is copied to a local for the lambda. The lookup returns null when no cached
			// unit has that id.
			return System.Array.Find( ServerCache.cacheGameData.userUnits, ( GameClass.UserUnit w ) => { return w.id == select_user_unit_id; } ) ;
		}

		set
		{
			// Assigning null is ignored, so the previous selection is kept.
			if( value != null ) m_select_user_unit_id = value.id;
		}
	}

	public GameClass.UnitOptionData selectOptionData
	{
		get{ return m_select_option_data; }
		set{ m_select_option_data = value; }
	}

	public UnitOptionId selectFrameId
	{
		get { return m_select_frame_id; }
		set { m_select_frame_id = value; }
	}

	void Awake( )
	{
		m_instance = this;
	}

	protected override void LoadWait()
	{
		base.LoadWait();
		CreateIcon( );
	}

	public void RequestHeroLevelLimitBreak( )
	{
		StartCoroutine( HeroPowerUpServerControl.HeroLevelLimitBreak( ) );
	}

	public void RequestSetOption( )
	{
		StartCoroutine( HeroPowerUpServerControl.SetOption( ) );
	}

	public void ClearOptionData( )
	{
		m_select_frame_id = null;
		m_select_option_data = null;
	}

	private void CreateIcon( )
	{
		// Existing grid children are destroyed before the rebuild.
		NGUITools.DestroyChildren( m_grid.transform );

		GameClass.UserUnit[] user_units = ServerCache.GetHasPlayerUnits( );
		for( int i = 0; i < user_units.Length; i++ )
		{
			GameClass.UserUnit data = user_units[ i ];

			// Icons are named by index: UnitIcon0, UnitIcon1 and so on.
			IconUnit icon = IconUnit.Create( m_grid.transform, "UnitIcon" + i );
			icon.SetData( data );

			icon_unit_list.Add( icon as IconBase );
			icon.SetButtonEvent( new EventDelegate( ( ) =>
			{
				// Taps are ignored while any popup is open.
				if ( PopupListManager.instance.isOpen == false )
				{
					// The id is read from the icon's unitData when tapped, not from the loop
					// variable.
					m_select_user_unit_id = icon.unitData.id;
					PopupListManager.instance.Open<PopupHeroPowerUpSelect>( null, null );
				}
			} ) );
		}

		OKUtility.SetLayerRecursive( m_grid.gameObject, m_grid.gameObject.layer );
		// The grid is repositioned after all icons exist, so they are laid out together.
		m_grid.Reposition( );
	}
}
