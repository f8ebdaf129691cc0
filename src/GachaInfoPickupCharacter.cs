/*
 * Fills one pick-up row from the cached weapon data for a weapon id; if the cache has no weapon
 * for the id, the row keeps whatever it showed before.
 */
using UnityEngine;

public class GachaInfoPickupCharacter : MonoBehaviour
{
    [SerializeField]
    private UISprite m_class_sprite;
    [SerializeField]
    private UILabel m_rarity_label;
    [SerializeField]
    private UISprite m_element_sprite;
    [SerializeField]
    private UILabel m_name_label;

    [SerializeField]
    private UILabel m_none_element_label;


    [SerializeField]
    private UILabel m_bar_label;
    

    public void SetData(int _weapon_id, bool _is_last)
    {
        GameClass.WeaponParams weapon = ServerCache.GetWeapon(_weapon_id);
        if (null == weapon)
        {
            return;
        }

        m_class_sprite.spriteName = OKUtility.WEAPON_TYPE_GROUP_SPRITE_NAME_BATTLE[weapon.job_type];
        m_rarity_label.text = weapon.totalRarity.ToString();
        m_name_label.text = weapon.unitData.name;
        m_element_sprite.spriteName = OKUtility.WEAPON_ELEMENT_SPRITE_NAME_BATTLE[weapon.atk_element_type];
        // The sprite is shown only for element type 2 or more; below that the no-element label
        // takes its place, because the label follows the sprite's own active flag.
        m_element_sprite.gameObject.SetActive(weapon.atk_element_type >= 2);
        m_none_element_label.gameObject.SetActive(!m_element_sprite.gameObject.activeSelf);

        m_bar_label.gameObject.SetActive(_is_last);
    }
}
