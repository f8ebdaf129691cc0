/*
 * Builds the pick-up panel of a gacha notice: a heading sprite plus one cloned character row per
 * featured weapon id, laid out in a grid. Both SetData overloads destroy the rows made by the
 * previous call, hide the template, clone it once per id and reposition the grid, so the panel can
 * be refilled many times. The list of clones is the state that carries over from one call to the
 * next so the old rows can be removed.
 */
using System.Collections.Generic;
using UnityEngine;

public class GachaInfoPickUp : MonoBehaviour
{

    public static readonly string[] INFO_SPRITE_NAME =
    {
        "Icon_GameInfo11", "Icon_GameInfo09", "Icon_GameInfo08"
    };
    private static readonly string INFO_SPRITE_DETAIL_NAME = "Icon_GameInfo10";


    [SerializeField]
    private UISprite m_info_sprite;
    [SerializeField]
    private UIGrid m_character_grid;
    [SerializeField]
    private GachaInfoPickupCharacter m_original_character;
    

    /// <summary>
    /// Holds every clone made by the last SetData so ClearCharacters can destroy them; the
    /// serialized template is never added.
    /// </summary>
    private readonly List<GachaInfoPickupCharacter> m_character_list = new List<GachaInfoPickupCharacter>();


    public void SetData(GameClass.GachaInfo.Gacha _gacha, bool _is_detail = false)
    {
        ClearCharacters();

        m_info_sprite.spriteName = _is_detail? INFO_SPRITE_DETAIL_NAME : GetFeatureSpriteName(_gacha.feature_type);

        // Hiding the template first means each clone starts inactive and is switched on only after
        // its data is set.
        m_original_character.gameObject.SetActive(false);
        for (int i = 0; i < _gacha.feature_weapon_ids.Length; i++)
        {
            var w = Instantiate(m_original_character, m_character_grid.transform);
            // Only the final row gets true, which turns on its bar label; with ids {5, 8, 9} only
            // the row for 9 shows it.
            w.SetData(_gacha.feature_weapon_ids[i], i == _gacha.feature_weapon_ids.Length - 1);
            w.gameObject.SetActive(true);
            m_character_list.Add(w);
        }
        m_character_grid.Reposition();
    }

    public void SetData(int[] _feature_ids, int _feature_type)
    {
        ClearCharacters();

        // On null ids the old rows are already gone and the heading sprite keeps its previous
        // name.
        if (null == _feature_ids) { return; }

        m_info_sprite.spriteName = GetFeatureSpriteName(_feature_type);

        m_original_character.gameObject.SetActive(false);
        for (int i = 0; i < _feature_ids.Length; i++)
        {
            var w = Instantiate(m_original_character, m_character_grid.transform);
            w.SetData(_feature_ids[i], i == _feature_ids.Length - 1);
            w.gameObject.SetActive(true);
            m_character_list.Add(w);
        }
        m_character_grid.Reposition();
    }

    private void ClearCharacters()
    {
        foreach (var item in m_character_list)
        {
            // Destroy runs at the end of the frame, so detaching first keeps the dying rows out of
            // the grid's children when Reposition runs later in the same frame.
            item.transform.SetParent(null);
            Destroy(item.gameObject);
        }
        m_character_list.Clear();
    }

    private string GetFeatureSpriteName(int _feature_type)
    {
        // Type 0 uses the first name, 1 the third, and any other value, negative included, the
        // second; the detail view skips this and uses INFO_SPRITE_DETAIL_NAME.
        switch (_feature_type)
        {
            case 0: return INFO_SPRITE_NAME[0];
            case 1: return INFO_SPRITE_NAME[2];
            default: return INFO_SPRITE_NAME[1];
        }
    }
}
