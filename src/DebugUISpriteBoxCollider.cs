/*
 * Debug helper that sizes and places a UISprite on this object to match the BoxCollider on its
 * parent, so the collider's area can be seen. Each Update runs any pending reset, then re-fits to
 * the parent collider, then swaps the sprite if the chosen name differs from the one last applied.
 * Losing the parent collider raises a reset request that takes effect on the next frame.
 */
using UnityEngine;

public class DebugUISpriteBoxCollider : GMonoBehaviour
{
	private CacheComponent<UISprite>	m_ui_sprite;
	private Vector3						m_collider_center;
	private Vector3						m_collider_size;
	private BoxCollider					m_parent_box_collider;
	/// <summary>
	/// Last sprite choice that SetSpriteName applied; it starts at NONE, so the PLATE default
	/// differs and is applied on the first Update.
	/// </summary>
	private eSpriteName					m_sprite_name_old;
	
	[SerializeField] private bool					is_reset_request = true;
	[SerializeField] private eSpriteName			m_sprite_name_cur = eSpriteName.PLATE;

	public	enum eSpriteName : int
	{
	        NONE = 0,
		    CHECKER,
		    FRAME1,
		    FRAME2,
		    PLATE,
	}

	/*===================================================================================================*/
	private void Awake()
	{
		m_ui_sprite = new CacheComponent<UISprite>(transform);
	}


	/*===================================================================================================*/
	private void Update()
	{
		if( is_reset_request ){
			Reset ();
		}
		
		if( transform.parent )
			Init( transform.parent.GetComponent <BoxCollider>() );
		
		if( m_sprite_name_cur != m_sprite_name_old ){
			SetSpriteName( m_sprite_name_cur );
		}
	}

	/*===================================================================================================*/
	private void Init( BoxCollider colli )
	{
		if( colli ){
			// Re-fits only when a different collider object is found, so later changes to the same
			// collider's size are not picked up until a reset.
			if( m_parent_box_collider != colli )
			{
				m_collider_center = colli.center;
				m_collider_size   = colli.size;
				transformex.localPositionX = m_collider_center.x;
				transformex.localPositionY = m_collider_center.y;
				transform.localRotation = Quaternion.identity;
				transform.localScale = Vector3.one;
				
				// The int cast truncates, e.g. a collider 120.7 wide gives a sprite width of 120.
				m_ui_sprite.Cache.width = (int)m_collider_size.x;
				m_ui_sprite.Cache.height = (int)m_collider_size.y;
				
				m_parent_box_collider = colli;
			}
		}
		else {
			// The collider is gone after one was fitted, so a reset is flagged rather than run
			// now; Update runs it on the next frame.
			if( m_parent_box_collider ){
				is_reset_request = true;
			}
		}
	}

	/*===================================================================================================*/
	private void Reset()
	{
		m_collider_center = Vector3.zero;
		m_collider_size   = Vector3.zero;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		
		m_ui_sprite.Cache.width = (int)m_collider_size.x;
		m_ui_sprite.Cache.height = (int)m_collider_size.y;

		m_parent_box_collider = null;
		
		is_reset_request = false;
	}

	/*===================================================================================================*/
	private void SetSpriteName( eSpriteName name )
	{
		string sprite_name = string.Empty;

		switch( name ){
		case eSpriteName.CHECKER:
			sprite_name = "checker";
			break;
		case eSpriteName.FRAME1:
			sprite_name = "frame1";
			break;
		case eSpriteName.FRAME2:
			sprite_name = "frame2";
			break;
		case eSpriteName.PLATE:
			sprite_name = "plate";
			break;
		}
		
		// NONE maps to no name, so nothing is applied and m_sprite_name_old keeps its value;
		// Update then calls this again each frame until another name is chosen.
		if( sprite_name != string.Empty ){
			m_sprite_name_old = m_sprite_name_cur;
			m_ui_sprite.Cache.spriteName = sprite_name;
			// The two frame sprites are drawn sliced and the others as simple images.
			if( name == eSpriteName.FRAME1 || name == eSpriteName.FRAME2 ){
				m_ui_sprite.Cache.type = UISprite.Type.Sliced;
			}else{
				m_ui_sprite.Cache.type = UISprite.Type.Simple;
			}
		}
	}
}
