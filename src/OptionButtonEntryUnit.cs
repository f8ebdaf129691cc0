/*
 * Drives one unit button's look through three states. It stays in LOADING until the town manager
 * reports loaded, then moves to INACTIVE, then to ACTIVE. The sprites and the label are found by
 * child name on first use and cached. SetState swaps which sprites are visible, and ResetCoolTime
 * sends the button back to INACTIVE.
 */
using UnityEngine;
public class OptionButtonEntryUnit : GMonoBehaviour
{
	private eState m_state = eState.LOADING;

	private UISprite  m_active_sprite   = null;
	private UISprite  m_inactive_sprite = null;
	private UISprite  m_mask_sprite   = null;
	private UILabel  m_need_mana_label = null;

	private float m_cool_time = 0f;

	private UISprite activeSprite
	{
		get
		{
			if ( m_active_sprite == null )
			{
				// A child with this name must exist under this transform. The lookup runs only
				// until the field is set.
				m_active_sprite = transform.FindChild("UnitButtonActive").GetComponent<UISprite>();
			}

			return m_active_sprite;
		}
	}

	private UISprite inactiveSprite
	{
		get
		{
			if ( m_inactive_sprite == null )
			{
				m_inactive_sprite = transform.FindChild("UnitButtonInactive").GetComponent<UISprite>();
			}

			return m_inactive_sprite;
		}
	}
	
	private UISprite maskSprite
	{
		get
		{
			if ( m_mask_sprite == null )
			{
				m_mask_sprite = transform.FindChild("UnitButtonMask").GetComponent<UISprite>();
			}
			
			return m_mask_sprite;
		}
	}
	
	private UILabel needManaLabel
	{
		get
		{
			if ( m_need_mana_label == null )
			{
				m_need_mana_label = transform.FindChild("LabelNeedMana").GetComponent<UILabel>();
			}
			
			return m_need_mana_label;
		}
	}

	public void Init( int _unitId )
	{
		// Ids are zero-padded to five digits, so 12 gives Unit00012_ButtonOn and
		// Unit00012_ButtonOff. The mask reuses the off sprite.
		string resource = _unitId.ToString("D5");
		activeSprite.spriteName = "Unit" + resource + "_ButtonOn";
		inactiveSprite.spriteName = "Unit" + resource + "_ButtonOff";
		maskSprite.spriteName = "Unit" + resource + "_ButtonOff";
		m_cool_time = 0f;
	}

	private void OnClick()
	{
		if( m_state == eState.INACTIVE )
		{
			return;
		}
	}

	enum eState
	{
		LOADING,
		INACTIVE,
		ACTIVE,
	}

	void Update()
	{
		switch( m_state )
		{
		case eState.LOADING:
			{
				// Stays in LOADING, touching no sprites, until the town reports loaded.
				if( TownManager.instance.isLoaded )
				{
					SetState( eState.INACTIVE );
				}
			}
			break;

		case eState.INACTIVE:
			{
				UpdateInactive();
			}
			break;

		case eState.ACTIVE:
			{
				UpdateAtive();
			}
			break;

		default:
			{
				Debug.LogError("ButtonEntryUnit：ありえないステート");
			}
			break;
		}
	}

	private void SetState( eState _new_state )
	{
		m_state = _new_state;

		// LOADING has no case here, so it leaves the sprites as they are.
		switch( m_state )
		{
		case eState.INACTIVE:
			{
				maskSprite.gameObject.SetActive( true );
				inactiveSprite.gameObject.SetActive( true );
				activeSprite.gameObject.SetActive( false );
			}
			break;
		case eState.ACTIVE:
			{
				maskSprite.gameObject.SetActive( false );
				inactiveSprite.gameObject.SetActive( false );
				activeSprite.gameObject.SetActive( true );
			}
			break;
		}
	}
	
	private void UpdateAtive()
	{

	}

	private void UpdateInactive()
	{
		// In this class m_cool_time is only ever set to 0, counted down, or clamped to 0. An
		// INACTIVE button therefore turns ACTIVE on its next update.
		m_cool_time -= Time.deltaTime;

		if( m_cool_time <= 0 )
		{
			m_cool_time = 0;
		}

		if( m_cool_time <= 0 )
		{
			SetState( eState.ACTIVE );
		}
	}

	public void ResetCoolTime()
	{
		SetState( eState.INACTIVE );
	}
}
