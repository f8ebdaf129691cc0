/*
 * Holds the magic background effect that callers switch on or off, and exposes the character
 * illustration assigned to the background.
 */
using UnityEngine;

public class CharacterReceiveBackGroundEffect : MonoBehaviour
{
    [SerializeField] private GameObject m_magic_effect = null;

    [SerializeField] private CharacterReceiveResultCharaIllust m_receive_character_illust = null;

    public CharacterReceiveResultCharaIllust receiveCharacterIllust
    {
        get { return m_receive_character_illust; }
    }

    public void SetActive_MagicEffect(bool _flag)
    {
        m_magic_effect.SetActive(_flag);
    }
}
