/*
 * Builds one page of a screenshot album inside a UIGrid by cloning a template item once for each
 * screenshot. Awake caches the grid transform, and Setup uses it as the parent for every clone.
 * Setup loads each PNG into the clone's texture, sets its day label, names it after the file id
 * and adds the shared tap delegate. Release destroys the clones, empties the list and drops the
 * cached grid transform, which Setup needs as the parent.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 1ページ
/// </summary>
[AddComponentMenu("Scripts/PopupMemoryPage")]
public class PopupMemoryAlbumPage : MonoBehaviour {

    [SerializeField]
    private UIGrid m_grid;
    [SerializeField]
    private GameObject m_go_original_item;

    /// <summary>
    /// ページ数(インデックス)
    /// </summary>
    private int m_page_idx;

    /// <summary>
    /// Gridキャッシュ用
    /// </summary>
    private Transform m_cache_grid_trans;

    /// <summary>
    /// Gridに生成したスクリーンショットのアイテムを格納
    /// </summary>
    private List<GameObject> m_go_screen_shot = new List<GameObject>();

    public int pageIdx {
        get { return this.m_page_idx; }
    }

    /// <summary>
    /// The grid transform is cached once here; Setup parents every clone under it.
    /// </summary>
    void Awake() {
        this.m_cache_grid_trans = this.m_grid.transform;
    }

    /// <summary>
    /// A null list returns at once and leaves the page index unchanged; an empty list still sets
    /// the index and repositions an empty grid.
    /// </summary>
    public void Setup(int pageIdx, List<PopupTownMemory.ScreenShotData> ssDataList, EventDelegate onTapIcon) {
        if (ssDataList == null) {
            return;
        }

        this.m_page_idx = pageIdx;
        // Clones copy the template's active state, so the template is switched on while cloning to
        // make the clones start active, then switched off again.
        m_go_original_item.SetActive(true);  // アイテム作成の為に一時的にOriginを表示する

        UITexture uiTexture     = null;
        UILabel dayText         = null;
        for(int i = 0, max = ssDataList.Count; i < max; i++) {
            GameObject t = UnityEngine.Object.Instantiate(this.m_go_original_item) as GameObject;
            // Passing false keeps the template's local position, rotation and scale relative to
            // the grid.
            t.transform.SetParent(this.m_cache_grid_trans, false);
            m_go_screen_shot.Add(t);  // スクリーンショットアイテムをリスト登録
            
            // テクスチャを上書きする
            uiTexture = t.GetComponentInChildren<UITexture>();
            if (uiTexture != null) {
                uiTexture.mainTexture = TownUtility.ReadPng(ssDataList[i].file_path);
            }

            // ラベルを上書きする
            dayText = t.GetComponentInChildren<UILabel>();
            if (dayText != null) {
                dayText.text = ssDataList[i].dayText;
            }

            // アイテムタップ時のイベント登録
            UIButton b = t.GetComponent<UIButton>();
            // Every clone receives the same onTapIcon delegate, so its name, the file id, is the
            // only per-item value set here.
            t.name = ssDataList[i].file_id;
            EventDelegate.Add(b.onClick, onTapIcon);
        }

        m_go_original_item.SetActive(false);  // アイテム生成後すぐにOriginを非表示に戻す

        // Lays out all the new clones in grid order after the loop has finished.
        this.m_grid.Reposition();
        return;
    }

    /// <summary>
    /// メモリアルページの解放
    /// </summary>
    public void Release() {
        // スクリーンショットアイテムの破棄
        foreach(GameObject go in m_go_screen_shot) {
            // Destruction happens later in the frame, so unparenting first takes each clone out of
            // the grid right away.
            go.transform.parent = null;
            UnityEngine.Object.DestroyObject(go);
        }
        m_go_screen_shot.Clear();

        // 参照を解放
        this.m_cache_grid_trans = null;
    }
}
