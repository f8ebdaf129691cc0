/*
 * Draws a non-negative integer as a row of digit sprites. SetupValue clamps the value, clones the
 * first child renderer when digits outnumber renderers, and lays the digits out by pitch according
 * to alignment. It picks each digit's sprite by its position in "0123456789", so m_sprite_objects
 * must hold the ten digit sprites in that order. Renderers are gathered lazily from all children,
 * inactive ones included.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleEffectPoints : GMonoBehaviour {
	[SerializeField]
	int m_cur_value								= 0;

	[TooltipAttribute( "描画で使うSprite" )]
	[SerializeField]
	Sprite[]				m_sprite_objects;

	List<SpriteRenderer>	m_points			= null;

	[TooltipAttribute( "縦属性" )]
	[SerializeField]
	GL3Enum.TextAlign		m_sprite_align		= GL3Enum.TextAlign.Right;

	[TooltipAttribute( "ピッチ" )]
	[SerializeField]
	float					m_sprite_pitch		= 0.34f;

	readonly string			m_characters		= "0123456789";

	public int Value {
		get { return m_cur_value; }
		set { m_cur_value = value; }
	}

	/// <summary>
	/// Renames the sprites to Font_{element}_{index}; only their names change.
	/// </summary>
	public void ReplaceSpriteObjectsName( UnitBase.eUnitElementType _element_type ) {
		string		element_name	= UnitBase.GetElementName( _element_type );
		int			cur	= 0;
		foreach( Sprite sprite in m_sprite_objects ) {
			string		element_name_ext	= string.Format( "Font_{0}_{1}", element_name, cur );
			m_sprite_objects[cur].name = element_name_ext;
			cur++;
		}
	}

	public enum eType { ATTACKER_PLAYER, ATTACKER_ENEMY, RECOVERY }
	public void Init( eType _type	) {
		m_points		= new List<SpriteRenderer>( GetComponentsInChildren<SpriteRenderer>( true ) );

		if( m_points == null ) {
			Debug.LogError( "Error: m_points is null." );
		}
	}

	public void SetColor( Color c ) {
		if( m_points == null ) {
			m_points = new List<SpriteRenderer>( GetComponentsInChildren<SpriteRenderer>( true ) );
		}
		
		for( int i = 0; i < m_points.Count; i++ ) {
			m_points[i].color = c;
		}
	}

	public void SetupValue() {
		if( m_points == null ) {
			m_points = new List<SpriteRenderer>( GetComponentsInChildren<SpriteRenderer>( true ) );
		}

		m_cur_value	= Mathf.Clamp( m_cur_value, 0, int.MaxValue );
		string		vstr	= m_cur_value.ToString();
		int			cur		= 0;
		int			vlen	= vstr.Length;
		float		pitch	= Mathf.Abs( m_sprite_pitch );
		// Right alignment starts at -(n-1)*pitch so the last digit sits at 0. For 123 with pitch
		// 0.34 the digits sit at -0.68, -0.34 and 0; Center halves the offset to give -0.34, 0 and
		// 0.34; Left starts at 0.
		float		off		= ( ( ( vlen - 1 ) > 0 ? ( vlen - 1 ) : 0 ) * -pitch );
		switch( m_sprite_align ) {
		case GL3Enum.TextAlign.Left:
			off = 0.0f;
			break;
		case GL3Enum.TextAlign.Center:
			off /= 2.0f;
			break;
		}

		// Cloning needs at least one child SpriteRenderer; clones are never removed, so the list
		// only grows.
		int		add_length	= vlen - m_points.Count;

		if( 0 < add_length ) {
			GameObject		copy_src	= m_points[0].gameObject;
			for( int i = 0; i < add_length; i++ ) {
				GameObject		copy_to		= GameObject.Instantiate( copy_src ) as GameObject;
				copy_to.transform.SetParent( copy_src.transform.parent );
				copy_to.transform.localPosition	= copy_src.transform.localPosition;
				copy_to.transform.localScale = copy_src.transform.localScale;
				m_points.Add( copy_to.GetComponent<SpriteRenderer>() );
			}
		}

		foreach( SpriteRenderer point in m_points ) {
			// Every renderer is hidden first and only those with a digit at their index are shown,
			// so a shorter value hides the leftover renderers.
			point.gameObject.SetActive( false );
			if( cur < vstr.Length ) {
				char	c	= vstr[cur];
				if( m_characters.Contains( c.ToString() ) ) {
					point.sprite			= m_sprite_objects[m_characters.IndexOf( c )];
					point.gameObject.SetActive( true );
					GL3TransformEx		to		= new GL3TransformEx( point.gameObject );
					to.localPositionX	= off + ( cur * pitch );
				}
			}
			cur++;
		}
	}

}
