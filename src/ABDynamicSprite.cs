/*
 * Swaps a SpriteRenderer's sprite for one the parent finds by name and always applies the parent's
 * material, using the current sprite's name when no name was set.
 */
using UnityEngine;

public class ABDynamicSprite : MonoBehaviour
{
	public string m_name = string.Empty;

	public void Setup( string name )
	{
		m_name = name;
	}

	// 親からスプライトとマテリアルを取得して差し替える.
	public void Link( TelvaTixBase parent )
	{
		SpriteRenderer sprite_renderer = GetComponent<SpriteRenderer>();
		if( m_name == string.Empty && sprite_renderer.sprite != null )
		{
			m_name = sprite_renderer.sprite.name;
		}

		Sprite weapon_sprite = parent.GetWeaponSprite( m_name );
		if( weapon_sprite != null )
		{
			sprite_renderer.sprite = weapon_sprite;
		}

		sprite_renderer.sharedMaterial = parent.GetMaterial();
	}
}
