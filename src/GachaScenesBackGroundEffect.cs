using UnityEngine;

/// <summary>
/// Background of the gacha effect and result: the magic circle effect and the illustration of
/// the drawn character.
/// </summary>
public class GachaScenesBackGroundEffect : MonoBehaviour
{
	[SerializeField] private GameObject m_magic_effect = null;

	[SerializeField] private GachaCharacterIllust m_gacha_character_illust = null;

	public GachaCharacterIllust GachaCharacterIllust
	{
		get { return m_gacha_character_illust; }
	}

	public void SetActive_MagicEffect( bool _flag )
	{
		m_magic_effect.SetActive( _flag );
	}
}
