using UnityEngine;

/// <summary>
/// Loads the illustration of the drawn character hidden and reveals it with an animation on Draw.
/// </summary>
public class GachaCharacterIllust : MonoBehaviour
{
	private Animator m_animator;
	private UIHeroIllust m_hero_illust;

	void Start()
	{
		m_animator = this.GetComponent<Animator>();
	}

	public void Init( GachaScenesManager.DrawCharacter _draw_character )
	{
		m_hero_illust = new UIHeroIllust( this.transform, _draw_character.weaponData, false );
		m_hero_illust.Load();

		// Kept hidden until Draw, which plays the appearance animation.
		this.gameObject.SetActive( false );
	}

	public void Dispose()
	{
		if( m_hero_illust != null ) {
			m_hero_illust.Unload();
			m_hero_illust = null;
		}
	}

	public void Draw()
	{
		this.gameObject.SetActive( true );
		if( m_animator == null ) {
			m_animator = this.GetComponent<Animator>();
		}
		if( m_animator != null ) {
			m_animator.Play( "Appearance", 0, 0f );
		}
	}
}
