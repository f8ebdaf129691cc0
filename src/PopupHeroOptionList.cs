/*
 * Fills a grid with one copy of the template option per entry in the cached option list, for
 * viewing only; the close handler dismisses it.
 */
using UnityEngine;

// ステータスアップ一覧画面.
public class PopupHeroOptionList : PopupController
{
    [SerializeField]
    private GameObject m_grid_option;	// リストオプションの親.
    [SerializeField]
    private GameObject m_option;	    // 表示するオプション.

    protected override void Load()
    {
        base.Load();
    }

    protected override bool IsFinishLoad()
    {
        // 終了中は初期化しない.
        if (IsClosingPopup())
        {
            return false;
        }

        base.IsFinishLoad();

        Init();
        return true;
    }

    private void Init()
    {
        foreach (GameClass.UnitOptionData option_data in ServerCache.cacheGameData.unitOptions)
        {
            GameObject option        = Instantiate(m_option);
            // Reparenting keeps the world transform, so local position, rotation and scale are
            // reset to place the copy at the grid's origin.
            option.transform.parent  = m_grid_option.transform;
            option.transform.localPosition = Vector3.zero;
            option.transform.localRotation = Quaternion.identity;
            option.transform.localScale    = Vector3.one;
            option.SetActive(true);

            IconUnitOption unit_option = option.GetComponent<IconUnitOption>();
            unit_option.SetData(option_data);
        }

        UIGrid grid = m_grid_option.GetComponent<UIGrid>();
        // The grid is enabled only after every copy exists, so it lays them all out together.
        grid.enabled = true;
    }

    // 画面を閉じる.
    public void OnTapClose()
    {
        SoundUtil.PlaySE_NegativeButton();
        Close();
    }
}
