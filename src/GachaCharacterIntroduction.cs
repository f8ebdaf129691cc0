using UnityEngine;

/// <summary>
/// Introduces the pickup characters of the gacha on its top screen: shows one pickup character's
/// illustration at a time, and ChangeCharacter moves on to the next one in turn.
/// </summary>
public class GachaCharacterIntroduction : MonoBehaviour
{
	[SerializeField] private Transform m_illust_parent = null;
	[SerializeField] private GachaInfoPickupCharacter m_pickup_character = null;

	private int[] m_weapon_ids = new int[0];
	private int m_index = 0;
	private UIHeroIllust m_hero_illust = null;

	/// <summary>
	/// ピックアップキャラを設定し、最初のキャラを表示
	/// </summary>
	public void SetData( int[] _weapon_ids )
	{
		m_weapon_ids = _weapon_ids ?? new int[0];
		m_index = 0;
		Display();
	}

	/// <summary>
	/// 次のキャラへ（一人以下なら何もしない）
	/// </summary>
	public void ChangeCharacter()
	{
		if( m_weapon_ids.Length <= 1 ) return;
		m_index = ( m_index + 1 ) % m_weapon_ids.Length;
		Display();
	}

	/// <summary>
	/// The weapon id of the character shown (0 when the gacha has no pickup).
	/// </summary>
	public int GetDisplayUnitId()
	{
		return m_weapon_ids.Length == 0 ? 0 : m_weapon_ids[m_index];
	}

	void OnDestroy()
	{
		UnloadIllust();
	}

	private void UnloadIllust()
	{
		if( m_hero_illust != null ) {
			m_hero_illust.Unload();
			m_hero_illust = null;
		}
	}

	private void Display()
	{
		UnloadIllust();
		if( m_weapon_ids.Length == 0 ) return;

		int weapon_id = m_weapon_ids[m_index];
		GameClass.WeaponParams weapon = ServerCache.GetWeapon( weapon_id );
		if( weapon == null ) return;

		if( m_illust_parent != null ) {
			m_hero_illust = new UIHeroIllust( m_illust_parent, weapon, false );
			m_hero_illust.Load();
		}
		if( m_pickup_character != null ) {
			m_pickup_character.SetData( weapon_id, true );
		}
	}
}
