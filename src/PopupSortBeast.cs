/*
 * Lets the player pick the beast sort key from five buttons, each marking its selection with a
 * child named Select. Awake reads the saved key, maps each key to its marker, and wires clicks
 * that only change the local choice and redraw. OnPressSortButton then writes the choice into the
 * cached user config and closes.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupSortBeast : PopupController
{
    private const string SELECT_OBJECT_NAME = "Select";

    [SerializeField] private UIButton m_button_rarity;
    [SerializeField] private UIButton m_button_character_level;
    [SerializeField] private UIButton m_button_cost;
    [SerializeField] private UIButton m_button_hp;
    [SerializeField] private UIButton m_button_atk;
    [SerializeField] private UIButton m_button_def;

    private Dictionary<UnitItemReduction.eUnitParameter, GameObject> m_buttons_select;
    /// <summary>
    /// This initial RARITY is replaced in Awake by the saved value.
    /// </summary>
    private UnitItemReduction.eUnitParameter m_sort_param = UnitItemReduction.eUnitParameter.RARITY;

    protected override void Awake()
    {
        base.Awake();
        m_sort_param = ServerCache.cacheGameData.userConfig.sort_beast;
        // Each button's Select child is looked up once here; a button without that child makes
        // Awake throw.
        m_buttons_select = new Dictionary<UnitItemReduction.eUnitParameter, GameObject>()
        {
            {UnitItemReduction.eUnitParameter.RARITY,    m_button_rarity .transform.FindChild(SELECT_OBJECT_NAME).gameObject},
            {UnitItemReduction.eUnitParameter.COST,      m_button_cost   .transform.FindChild(SELECT_OBJECT_NAME).gameObject},
            {UnitItemReduction.eUnitParameter.HP,        m_button_hp     .transform.FindChild(SELECT_OBJECT_NAME).gameObject},
            {UnitItemReduction.eUnitParameter.ATK,       m_button_atk    .transform.FindChild(SELECT_OBJECT_NAME).gameObject},
            {UnitItemReduction.eUnitParameter.DEF,       m_button_def    .transform.FindChild(SELECT_OBJECT_NAME).gameObject},
        };
        m_button_rarity.onClick.Add(new EventDelegate(delegate()
        {
            m_sort_param = UnitItemReduction.eUnitParameter.RARITY;
            Draw();
        }));
        m_button_cost.onClick.Add(new EventDelegate(delegate()
        {
            m_sort_param = UnitItemReduction.eUnitParameter.COST;
            Draw();
        }));
        m_button_hp.onClick.Add(new EventDelegate(delegate()
        {
            m_sort_param = UnitItemReduction.eUnitParameter.HP;
            Draw();
        }));
        m_button_atk.onClick.Add(new EventDelegate(delegate()
        {
            m_sort_param = UnitItemReduction.eUnitParameter.ATK;
            Draw();
        }));
        m_button_def.onClick.Add(new EventDelegate(delegate()
        {
            m_sort_param = UnitItemReduction.eUnitParameter.DEF;
            Draw();
        }));
        Draw();
    }
    
    /// <summary>
    /// Hides every marker and shows the one for the current key. The key must be one of the five in
    /// the map, or the indexer throws KeyNotFoundException.
    /// </summary>
    private void Draw()
    {
        foreach (GameObject obj in m_buttons_select.Values)
        {
            obj.SetActive(false);
        }
        m_buttons_select[m_sort_param].SetActive(true);
    }

    public void OnPressSortButton()
    {
        // The choice reaches the cached config only here, so closing the popup any other way keeps
        // the previous sort key.
        ServerCache.cacheGameData.userConfig.sort_beast = m_sort_param;
        if (yg != null)
        {
            yg.Execute();
        }
        Close(false, null);
    }
}
