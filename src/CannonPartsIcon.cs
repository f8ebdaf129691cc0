/*
 * Represents one part icon in the cannon dock, used both as a fixed parameter icon and as a
 * pressable choice. SetParts stores the item id and copies atlas and sprite name from the part
 * data, and a press reports that id through the stored callback. The owner marks the selected icon
 * and clears the atlas before its atlases are destroyed.
 */
using UnityEngine;

/// <summary>
/// 大砲ドックに表示する大砲のアイコンクラス.
/// </summary>
public class CannonPartsIcon : MonoBehaviour
{
    #region Serialize.

    [SerializeField] Transform m_selected = null;
    [SerializeField] UIDragScrollView m_drag_scrollview = null;
    [SerializeField] UISprite m_sprite = null;

    #endregion Serialize.

    /// <summary>
    /// Set by AssignActionOnPress; stays null for parameter icons, so their presses do nothing.
    /// </summary>
    private System.Action<int> m_action_on_press;

    /// <summary>アイテムデータ.</summary>
    private int m_parts_item_id = 1;

    /// <summary>
    /// Compared by the owner with the selected id to place the check mark.
    /// </summary>
    public int PartsItemId { get { return this.m_parts_item_id; } }

    /// <summary>
    /// スクロールビュー.
    /// </summary>
    /// <param name="scroll_view"></param>
    public void AssignScrollView(UIScrollView scroll_view)
    {
        this.m_drag_scrollview.scrollView = scroll_view;
    }

    /// <summary>
    /// アイコン内にあるボタン操作を可能か. 
    /// </summary>
    /// <param name="active"></param>
    public void SetActiveButton(bool active)
    {
        // Includes inactive children, so colliders on hidden objects are switched too.
        Collider[] colliders = GetComponentsInChildren<Collider>(true);
        foreach (var col in colliders)
        {
            col.enabled = active;
        }
    }

    /// <summary>
    /// 表示するパーツを設定する.
    /// </summary>
    /// <param name="partsData"></param>
    public void SetParts(CannonDockManager.PartsData partsData)
    {
        this.m_parts_item_id = partsData.ItemId;

        // Expects part data with a non-null SpriteData; the atlas is copied as it is at call time,
        // so it must be assigned before this.
        this.m_sprite.atlas = partsData.SpriteData.Atlas;
        this.m_sprite.spriteName = partsData.SpriteData.SpriteName;
        this.m_sprite.MakePixelPerfect();
    }

    /// <summary>
    /// 選択用のチェックマークを表示できるようにする.
    /// </summary>
    /// <param name="selected"></param>
    public void SetActiveSelected(bool selected)
    {
        this.m_selected.gameObject.SetActive(selected);
    }

    /// <summary>
    /// アイコンが押された時のアクションを置いておく.
    /// </summary>
    /// <param name="on_press"></param>
    public void AssignActionOnPress(System.Action<int> on_press)
    {
        this.m_action_on_press = on_press;
    }

    /// <summary>
    /// アイコン押下処理.
    /// </summary>
    public void OnPressIcon()
    {
        if (this.m_action_on_press != null)
        {
            // Sends the id set by the last SetParts call.
            this.m_action_on_press(this.m_parts_item_id);
        }
    }

    /// <summary>
    /// アトラスの割り当てを解除する
    /// </summary>
    public void UnAssignAtlas()
    {
        // Only the atlas reference is cleared; the sprite name and item id stay.
        this.m_sprite.atlas = null;
    }
}
