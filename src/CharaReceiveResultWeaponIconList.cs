/*
 * Builds the row of weapon result icons for a drawn weapon. It makes one clone of a hidden
 * template per base weapon of the drawn unit and places each in a grid. The clones are tracked so
 * Dispose can destroy them all and leave the list empty for the next Init.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;
using static ServerManager;
using System.Linq;

public class CharaReceiveResultWeaponIconList : MonoBehaviour
{
    [SerializeField] private UIGrid m_grid = null;
    [SerializeField] private CharaReceiveResultWeaponIcon m_present_weapon_icon_base = null;

    private List<CharaReceiveResultWeaponIcon> m_present_weapon_icon_list = new List<CharaReceiveResultWeaponIcon>();

    public void Init(GameClass.WeaponParams _draw_weapon)
    {
        // Keeping the template inactive makes each clone start inactive until the SetActive(true)
        // below, which runs after SetIcon.
        m_present_weapon_icon_base.gameObject.SetActive(false);

        foreach (var item in _draw_weapon.unitData.baseWeapons.Select((value, index) => new { value, index }))
        {
            CharaReceiveResultWeaponIcon chara_present_icon = Instantiate(m_present_weapon_icon_base);
            chara_present_icon.transform.SetParent(m_grid.transform);
            chara_present_icon.transform.localPosition = Vector3.zero;
            chara_present_icon.transform.localScale = Vector3.one;

            // Names count from one: the first base weapon becomes icon1.
            chara_present_icon.name = "icon" + ( item.index + 1 );

            chara_present_icon.SetIcon(item.value);

            chara_present_icon.SetNewIcon(_draw_weapon.base_id == item.value.base_id);

            chara_present_icon.gameObject.SetActive(true);

            // クラスアップ時はレアリティアップ演出を表示する
            if (item.value.base_id == _draw_weapon.base_id
                && ServerManagerSingleton<ReceivePresent>.instance.IsRarityUpHaveSameSeriesWeapon(_draw_weapon.id))
            {
                var animator = chara_present_icon.GetComponent<Animator>();
                animator.Play("Result_Icon_ClassUp", 0, 0f);
            }

            m_present_weapon_icon_list.Add(chara_present_icon);
        }

        m_grid.Reposition();
    }

    public void Dispose() {
        foreach (CharaReceiveResultWeaponIcon icon in m_present_weapon_icon_list) {
            icon.Dispose();
            // Unparenting takes the icon out of the grid at once, since Destroy only removes the
            // object at the end of the frame.
            icon.transform.SetParent( null );
            Destroy( icon.gameObject );
        }
        m_present_weapon_icon_list.Clear();
    }
}
