/*
 * Builds the town memory popup, which has three tabbed pages: a medal page with one icon per town
 * unit, a quest log sorted by quest id, and a photo album of screenshots read from persistent
 * storage. IsFinishLoad builds all three pages and loads the two confirmation popups. After that,
 * the tap handlers drive the UI. Each tap handler does nothing unless m_town_memory_state is
 * UPDATE. Tapping a photo starts a small state machine that Update polls every frame while the
 * view, share and delete confirmation popups are in use. Album pages are built from
 * m_screen_shot_data_list and rebuilt whenever a photo is deleted.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GameDataEnum.Town;

public class PopupTownMemory : PopupController
{
    /// <summary>
    /// Prefab paths loaded locally by MakePopup. The components found on them are kept so that
    /// confirmation popup instances can be opened later.
    /// </summary>
    private const string PREFAB_POPUP_TOWN_PHOTO_CONFIMATION = "Popup/PopupTownPhotoConfimation";
    private const string PREFAB_POPUP_TOWN_DELETE_CONFIMATION = "Popup/PopupTownDeleteConfimation";

    private const string GO_BUTTON_SELECT = "Select";

    private const string ANIME_PHOTO_CLOSE = "PhotoClose";

    private const string PATH_ATLAS_PREFAB = "IconUnit/Hero/NAtlas";

    //ユニットアイコン用のパス
    private const string PATH_HERO_SPRITE = "Hero/Sprite";

    //ユニットアイコン
    private const string GO_ICON_HERO = "IconHero";

    /// <summary>
    /// These names are joined with "/" to form child paths inside each hero icon, such as
    /// "TownInfo/Medal/Gold/On" for the gold medal marker.
    /// </summary>
    private const string GO_TOWN_INFO = "TownInfo";
    private const string GO_MEDAL = "Medal";
    private const string GO_BRONZ = "Bronz";
    private const string GO_SILVER = "Silver";
    private const string GO_GOLD = "Gold";
    private const string GO_MEDAL_ON = "On";
    private const string GO_MEDAL_OFF = "Off";
    private const string GO_SELECT_UNIT = "Select";
    private const string GO_MEDAL_OBJECT_SET = "CheckMark";
    private const string GO_NEW_ICON = "TownInfo/NewIcon";

    /// <summary>
    /// Close buttons for the three pages. SetButtonEnabledFlag disables them together with the tab
    /// buttons while a page transition is playing.
    /// </summary>
    [SerializeField]
    private UIButton m_button_medal_close;
    [SerializeField]
    private UIButton m_button_quest_close;
    [SerializeField]
    private UIButton m_button_album_close;

    /// <summary>
    /// Tab buttons for the medal, quest and album pages. Each has a "Select" child that _ChangePage
    /// shows only on the active tab.
    /// </summary>
    [SerializeField]
    private UIButton m_button_medal;
    [SerializeField]
    private UIButton m_button_town_quest;
    [SerializeField]
    private UIButton m_button_album;

    /// <summary>
    /// Album navigation buttons. UpdatePageButtonEnable sets whether each is enabled from
    /// m_album_page_now and m_album_page_max, and the Tap*Page handlers then override some of them.
    /// </summary>
    [SerializeField]
    private UIButton m_button_photo_next_page;
    [SerializeField]
    private UIButton m_button_photo_prev_page;
    [SerializeField]
    private UIButton m_button_photo_first_page;
    [SerializeField]
    private UIButton m_button_photo_last_page;

    /// <summary>
    /// 「装飾物を解禁！」ボタン
    /// </summary>
    [SerializeField]
    private UIButton m_button_release_object;

    //ポップアップの各内容
    [SerializeField]
    private GameObject m_go_medal_page;
    [SerializeField]
    private GameObject m_go_quest_page;
    [SerializeField]
    private GameObject m_go_album_page;

    [SerializeField]
    private GameObject m_go_header;

    [SerializeField]
    private GameObject m_go_grid_unit_icon;

    /// <summary>
    /// 選択中ユニットについて、「全メダル取得」のアイコン
    /// </summary>
    [SerializeField]
    private GameObject m_go_medal_complete;

        /// <summary>
        /// Large medal markers for the currently selected unit. SetSelectInfo turns all three off
        /// and then turns on one for each medal type the unit holds.
        /// </summary>
        [SerializeField]
    private GameObject m_go_selectinfo_unit_medal_bronz_on;
    [SerializeField]
    private GameObject m_go_selectinfo_unit_medal_silver_on;
    [SerializeField]
    private GameObject m_go_selectinfo_unit_medal_gold_on;
    [SerializeField]
    private GameObject m_go_grid_town_quest;

    [SerializeField]
    private UILabel m_label_unit_name;

    /// <summary>
    /// Label pair showing the number of stored photos against
    /// OKUtility.TOWN_CAMERA_SCREENSHOT_NUM_MAX.
    /// </summary>
    [SerializeField]
    private UILabel m_label_photo_count;
    [SerializeField]
    private UILabel m_label_photo_max;

    [SerializeField]
    private UILabel m_label_photo_page_count;
    [SerializeField]
    private UILabel m_label_photo_page_max;

    [SerializeField]
    private UIScrollView m_scroll_view;

    /// <summary>
    /// One entry per instantiated hero icon. SetSelectInfo searches it to map a unit id back to its
    /// icon, and OnDestroy destroys every icon in it.
    /// </summary>
    private List<UnitMedal> m_unit_medal_list = new List<UnitMedal>();

    //画面に収まる最大の数
    private const int DRAW_SCREENSHOT_NUM_PER_PAGE_16_9 = 10;
    /// <summary>
    /// Photos per album page. SetupFromAspectRatio copies one of these two values into
    /// m_ss_num_per_page.
    /// </summary>
    private const int DRAW_SCREENSHOT_NUM_PER_PAGE_4_3 = 8;

    // アスペクト比
    private const float ASPECT_RATIO_16_9 = (float)16 / (float)9;
    /// <summary>
    /// Reference ratios. SetupFromAspectRatio picks the layout whose ratio is closest to the
    /// screen's.
    /// </summary>
    private const float ASPECT_RATIO_4_3 = (float)4 / (float)3;

    /// <summary>
    /// The L set of grid, template page and scroll view is used for 16:9 screens, and the S set for
    /// 4:3 screens. Only one set is active at a time.
    /// </summary>
    [SerializeField]
    private UIGrid m_grid_pageL;
    [SerializeField]
    private PopupMemoryAlbumPage m_original_pageL;
    [SerializeField]
    private UIScrollView m_scroll_albumL;

    [SerializeField]
    private UIGrid m_grid_pageS;
    [SerializeField]
    private PopupMemoryAlbumPage m_original_pageS;
    [SerializeField]
    private UIScrollView m_scroll_albumS;

    /// <summary>
    /// Grid, template page and scroll view of whichever layout SetupFromAspectRatio chose. All
    /// album drawing and scrolling goes through these three fields.
    /// </summary>
    private UIGrid m_target_grid_page;

    private PopupMemoryAlbumPage m_target_original_page;

    private UIScrollView m_target_scroll_album;

    /// <summary>
    /// Screenshots found on disk, sorted by descending file_id. Each album page shows a consecutive
    /// slice of m_ss_num_per_page entries from this list.
    /// </summary>
    private List<ScreenShotData> m_screen_shot_data_list = new List<ScreenShotData>();

    /// <summary>
    /// Page objects cloned from m_target_original_page. DeleteAllScreenShotObject empties this list
    /// before every redraw.
    /// </summary>
    private List<PopupMemoryAlbumPage> m_go_page_list = new List<PopupMemoryAlbumPage>();

    //何番目のアルバムを表示しているか
    private int m_album_page_now;
    //アルバムのページ数 = ScreenShot画像の数 / ページ数最大数
    private int m_album_page_max;

    //ScreenShot画像の数
    private int m_screen_shot_data_num;

    /// <summary>
    /// GameObject of the confirmation popup that is currently open, as returned by
    /// OpenByChildAndGetInstance. The CheckPopup* methods read its state each frame.
    /// </summary>
    private GameObject m_active_component;
    /// <summary>
    /// Path, file name and date text of the last tapped photo. These are kept so the share and
    /// delete steps, and reopening the view popup after "no", can use the same photo.
    /// </summary>
    private string m_select_texture_path = string.Empty;
    private string m_select_texture_name = string.Empty;
    private string m_select_label_day = string.Empty;

    /// <summary>
    /// Components taken from the loaded prefabs, not from open instances. Each
    /// OpenByChildAndGetInstance call on them returns a new popup GameObject.
    /// </summary>
    private PopupTownPhotoConfimation m_town_photo_confimation;
    private PopupTownDeleteConfimation m_town_delete_confimation;

    /// <summary>
    /// UPDATE means no confirmation popup is open and taps are accepted. The other states name the
    /// popup that Update should poll.
    /// </summary>
    private enum e_State { UPDATE, OPEN_POPUP_CONFIMATION, OPEN_POPUP_SHARE_CONFIMATION, OPEN_POPUP_DELETE_CONFIMATION, }

    private e_State m_town_memory_state;

    public int select_medal_unit_id { get { return m_select_medal_unit_id; } }
    /// <summary>
    /// Unit id last applied by SetSelectInfo. It stays 0 if no unit was ever selected.
    /// </summary>
    private int m_select_medal_unit_id;

    /// <summary>
    /// Scroll step for one album page. SetupAlbumPage replaces this default with 0.7 × the grid's
    /// cellWidth, so a cellWidth of 1280 gives 896.
    /// </summary>
    float m_gridIntervalX = 1280.0f;

    // GridPageに表示する(PopupMemoryAlbumPage)数
    private int m_ss_num_per_page = DRAW_SCREENSHOT_NUM_PER_PAGE_16_9;

    /// <summary>
    /// Folder that CheckPopupShareConfimation joins with m_select_texture_name to build the shared
    /// file's path.
    /// </summary>
    private string m_town_SS_save_path = string.Empty;

    /// <summary>
    /// DrawScreenShotにて使用するキャッシュ : Transform m_target_grid_pageに常に同じオブジェクトをつっこんでGetComponentするのがダサい。のでキャッシュを行う
    /// </summary>
    private Transform m_cache_page_grid_trans;

    /// <summary>
    /// Set after the album's first grid reposition, so that later album tab changes keep the scroll
    /// position.
    /// </summary>
    bool m_init_resposition = false;

    public PopupTownMemory()
    {
    }

    /// <summary>
    /// Calls the base check but ignores its result and always returns true once every page is
    /// built. It first shows the header and the medal tab's select marker, since the medal page is
    /// the starting page.
    /// </summary>
    protected override bool IsFinishLoad()
    {
        base.IsFinishLoad();

        //header
        m_go_header.SetActive(true);
        m_button_medal.transform.Find(GO_BUTTON_SELECT).gameObject.SetActive(true);

        //ユニットメダル画面セットアップ
        SetupUnitMedalPage();

        //冒険の記録画面セットアップ
        SetupTownQuestPage();

        //記念撮影画面セットアップ
        SetupAlbumPage();

        //小画面ポップアップのセットアップ
        MakePopup();

        return true;
    }

    //----------------------------------------------------------------------------------------------------
    //-----基本処理-----
    //----------------------------------------------------------------------------------------------------
    public override void Update()
    {
        // Idle in UPDATE. In each popup state, one CheckPopup* call per frame decides whether to
        // move to the next state.
        base.Update();
        switch (m_town_memory_state)
        {
            case e_State.UPDATE:
                break;
            case e_State.OPEN_POPUP_CONFIMATION:
                CheckPopupConfimation();
                break;
            case e_State.OPEN_POPUP_SHARE_CONFIMATION:
                CheckPopupShareConfimation();
                break;
            case e_State.OPEN_POPUP_DELETE_CONFIMATION:
                CheckPopupDeleteConfimation();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Hero icons are destroyed explicitly before the list is cleared, and then a garbage
    /// collection is requested through GlobalObject.
    /// </summary>
    void OnDestroy()
    {
        // ユニットアイコンの破棄処理
        m_unit_medal_list.ForEach(unit_medal =>
            {
                if (unit_medal.go_unit_icon != null)
                {
                    Destroy(unit_medal.go_unit_icon);
                }
            });
        m_unit_medal_list.Clear();
        GlobalObject.RequestGC();
    }

    //----------------------------------------------------------------------------------------------------
    //-----ユニットメダル画面セットアップ-----
    //----------------------------------------------------------------------------------------------------
    private void SetupUnitMedalPage()
    {
        // ユニットアイコンのアセットの準備
        if (!ResourceManager.IsOpenAB(OKUtility.PATH_ASSET_HERO_ICON_PATH))
        {
            // Opens the hero icon asset bundle only if it is not already open, then loads the icon
            // prefab from it.
            ResourceManager.OpenAB(OKUtility.PATH_ASSET_HERO_ICON_PATH);
        }
        GameObject hero_icon_prefab = ResourceManager.LoadToAB<GameObject>(OKUtility.PATH_ASSET_HERO_ICON_PATH, GO_ICON_HERO, true);

        // Child paths to each medal's "On" marker inside a hero icon, built once and reused for
        // every unit.
        string medal_gold = GO_TOWN_INFO + "/" + GO_MEDAL + "/" + GO_GOLD + "/" + GO_MEDAL_ON;
        string medal_silver = GO_TOWN_INFO + "/" + GO_MEDAL + "/" + GO_SILVER + "/" + GO_MEDAL_ON;
        string medal_bronz = GO_TOWN_INFO + "/" + GO_MEDAL + "/" + GO_BRONZ + "/" + GO_MEDAL_ON;

        // ユニット一覧を作成
        GlobalObject.Instance.serverTownUserChache.user_town_units.ForEach(unit =>
        {
            // Each icon is parented under the unit grid with zeroed position and unit scale. The
            // grid's Reposition call further down lays the icons out.
            GameObject icon_go = Instantiate(hero_icon_prefab) as GameObject;
            icon_go.transform.parent = m_go_grid_unit_icon.transform;
            icon_go.transform.localPosition = Vector3.zero;
            icon_go.transform.localScale = Vector3.one;
            // TapUnitIcon parses this name back with int.Parse to find which unit was tapped, so
            // it must stay the bare unit id.
            icon_go.name = unit.unit_id.ToString();
            m_unit_medal_list.Add(new UnitMedal(icon_go, unit));

            // ユニットアイコンSprite設定
            SetupUnitIconSprite(icon_go.transform.Find(PATH_HERO_SPRITE).GetComponent<UISprite>(), unit);

            //layer変更
            OKUtility.SetLayerRecursive(icon_go.gameObject, "Popup2D");

            // Shows the icon's medal area, then turns on one marker for each medal type the unit
            // holds. Unknown medal types are ignored.
            icon_go.transform.Find(GO_TOWN_INFO).gameObject.SetActive(true);
            List<int> medal_list = TownUtility.GetHasMedalTypeList(unit.unit_id);
            medal_list.ForEach(medal_type =>
            {
                switch (medal_type)
                {
                    case (int)OKDataUtil.TownMedalType.GOLD:
                        icon_go.transform.FindChild(medal_gold).gameObject.SetActive(true);
                        break;
                    case (int)OKDataUtil.TownMedalType.SILVER:
                        icon_go.transform.FindChild(medal_silver).gameObject.SetActive(true);
                        break;
                    case (int)OKDataUtil.TownMedalType.BRONZ:
                        icon_go.transform.FindChild(medal_bronz).gameObject.SetActive(true);
                        break;
                    default:
                        break;
                }
            });

            // Every icon's button calls TapUnitIcon through a name-based EventDelegate.
            UIButton button = icon_go.GetComponent<UIButton>();
            EventDelegate.Add(button.onClick, new EventDelegate(this, "TapUnitIcon"));

            // 謎のメダルの描画チェック
            if (medal_list.Count >= 3)
            {
                // The check mark can only show when the unit holds three or more medal types, and
                // then only if TownUtility reports the unit's object as set. In all other cases it
                // is hidden.
                Common.GoSetActive(Common.GoFindChild(icon_go, "TownInfo/CheckMark"), TownUtility.GetUnitObjectIsSet(unit.unit_id));
            }
            else
            {
                Common.GoSetActive(Common.GoFindChild(icon_go, "TownInfo/CheckMark"), false);
            }

            // NEWアイコン
            GameClass.WeaponParams params_weapon = System.Array.Find(ServerCache.cacheGameData.userWeapons, u => u.unit_id == unit.unit_id && u.id != 0);
            // The NEW icon follows the first user weapon of this unit with a nonzero id. It is
            // shown while is_checked_town is false. If no such weapon exists, the icon is left as
            // it is in the prefab.
            if (params_weapon != null)
            {
                Common.GoSetActive(Common.GoFindChild(icon_go, GO_NEW_ICON), !params_weapon.is_checked_town);
            }
        });

        // 20170105 デフォルトで選択しているユニットを、選ばれていたユニットにする(タウンのベッドルームから来たはず)
        if (MemoriesHouse.Instance.set_def_select_unit_id <= 0)
        {
            // 未設定の場合、先頭のやつにする
            if (m_unit_medal_list.Count > 0)
            {
                // No unit was preselected, so the first created icon is selected. If the unit list
                // is empty, nothing is selected.
                SetSelectInfo(m_unit_medal_list[0].user_unit.unit_id, m_unit_medal_list[0].go_unit_icon);
            }
        }
        else
        {
            // A unit was preselected through MemoriesHouse. It is selected only if an icon exists
            // for it.
            UnitMedal unit_medal = m_unit_medal_list.Find(u => u.user_unit.unit_id == MemoriesHouse.Instance.set_def_select_unit_id);

            if (unit_medal != null)
            {
                SetSelectInfo(MemoriesHouse.Instance.set_def_select_unit_id, unit_medal.go_unit_icon);
            }

            // Cleared in both cases, so the preselection is used only once and a later open falls
            // back to the first unit.
            MemoriesHouse.Instance.set_def_select_unit_id = 0;
        }

        // ページ位置調整
        m_go_grid_unit_icon.GetComponent<UIGrid>().Reposition();

        // The scroll reset is run as a coroutine because it spreads its steps over the next two
        // frames.
        StartCoroutine(ResetScrollPositoinCoroutine(m_scroll_view));

        // Destroys the prefab object after every icon has been instantiated from it. The instances
        // are separate objects and remain.
        Destroy(hero_icon_prefab);
    }

    /// <summary>
    /// Resets the scroll view, waits a frame, stops its spring and recomputes the scrollbars, waits
    /// another frame, then resets again. A null view ends the coroutine at once.
    /// </summary>
    private IEnumerator ResetScrollPositoinCoroutine(UIScrollView _ui_scroll_view)
    {
        if (_ui_scroll_view == null)
        {
            yield break;
        }

        _ui_scroll_view.ResetPosition();
        yield return null;

        _ui_scroll_view.DisableSpring();
        _ui_scroll_view.UpdateScrollbars(true);
        yield return null;

        _ui_scroll_view.ResetPosition();
    }

    private void SetupUnitIconSprite(UISprite _sprite, GameClass.UserTownUnit _user_unit)
    {
        // ユニットアイコンのアトラスをナマで突っ込んでくるので、そのままじゃ無理でこねくり変えす
        // speci01_NBIconMery
        //SubstringからInsert形式に変更
        string oldString = _user_unit.PREAB_AB_NAME;
        // Turns the bundle name into the atlas name by inserting "Icon" after the fourth character
        // and dropping the last three characters. For example, "abcdefgh" becomes "abcdIconefgh"
        // and then "abcdIcone". The name needs at least four characters for Insert to succeed.
        string newString = oldString.Insert(4, "Icon");
        newString = newString.Substring(0, newString.Length - 3);
        string path = PATH_ATLAS_PREFAB + "/" + newString;

        // AB オープン確認
        if (!ResourceManager.IsOpenAB(path))
        {
            // The atlas bundle is named PATH_ATLAS_PREFAB/<atlas name>, and the asset inside it
            // has the same atlas name.
            ResourceManager.OpenAB(path);
        }

        // If the atlas cannot be loaded, a warning is logged and the sprite keeps its current
        // atlas and sprite name.
        UIAtlas atlas_prefab = ResourceManager.LoadToAB<UIAtlas>(path, newString, true);
        if (atlas_prefab == null)
        {
            Debug.LogWarning("atlasデータが読み込めてない : " + newString);
            return;
        }

        _sprite.atlas = atlas_prefab;
        _sprite.spriteName = newString;
    }

    /// <summary>
    /// SetSelectInfo時必要な情報を引数でもらうようにしました。
    /// </summary>
    private void SetSelectInfo(int _unit_id, GameObject icon_obj)
    {
        // 目的のユニット情報を探索
        UnitMedal select_data = m_unit_medal_list.Find(
            unit_medal => (unit_medal.user_unit.unit_id == _unit_id)
        );

        // null ならば、情報が見つからなかったので戻る
        if (select_data == null)
        {
            // An unknown unit id leaves the whole selection panel and m_select_medal_unit_id
            // unchanged.
            return;
        }

        // ユニット名設定
        m_label_unit_name.text = select_data.user_unit.name;

        // 選択解除
        m_unit_medal_list.ForEach(
            unit_medal =>
            {
                // Shows the "Select" marker only on the chosen unit's icon and hides it on all the
                // others.
                unit_medal.go_unit_icon.transform.FindChild(GO_SELECT_UNIT).gameObject.SetActive(unit_medal == select_data);
            }
        );

        // ユニットのメダル設定
        m_go_selectinfo_unit_medal_gold_on.SetActive(false);
        // All three big markers are cleared first so that markers from the previously selected
        // unit do not carry over.
        m_go_selectinfo_unit_medal_silver_on.SetActive(false);
        m_go_selectinfo_unit_medal_bronz_on.SetActive(false);

        // 20170105ユニットのNEWアイコン
        GameObject new_icon_go = Common.GoFindChild(icon_obj, GO_NEW_ICON);
        // Only an icon whose NEW badge is visible triggers the server call, so tapping the same
        // unit again does not send a second request.
        if (new_icon_go != null && new_icon_go.activeSelf == true)
        {
            GameClass.WeaponParams params_weapon = System.Array.Find(ServerCache.cacheGameData.userWeapons, u => u.unit_id == _unit_id && u.id != 0);
            if (params_weapon != null)
            {
                // Marks the weapon as checked on the server and also in the cached weapon data.
                // This way, rebuilding the medal page in the same session hides the badge without
                // a reload.
                ServerManager.WeaponNewChecked.Request(params_weapon.weapon_id, ServerManager.WeaponNewChecked.eTarget.TOWN);
                // 自分のセッションに反映する
                params_weapon.is_checked_town = true;
            }
            // アイコンは消しとく
            Common.GoSetActive(new_icon_go, false);
        }

        // The medal type list is fetched again here rather than taken from setup, so the panel
        // reflects TownUtility's current data.
        List<int> medal_list = TownUtility.GetHasMedalTypeList(select_data.user_unit.unit_id);

        // 所持メダルの情報
        medal_list.ForEach(
            medal_type =>
            {
                // Each held medal marker is shown and its Icon sprite is given the unit's atlas
                // sprite. The return in the default case only skips that one unknown entry.
                UISprite icon_sprite = null;
                switch (medal_type)
                {
                    case (int)OKDataUtil.TownMedalType.GOLD:
                        m_go_selectinfo_unit_medal_gold_on.SetActive(true);
                        icon_sprite = m_go_selectinfo_unit_medal_gold_on.transform.Find("Icon").GetComponent<UISprite>();
                        break;
                    case (int)OKDataUtil.TownMedalType.SILVER:
                        m_go_selectinfo_unit_medal_silver_on.SetActive(true);
                        icon_sprite = m_go_selectinfo_unit_medal_silver_on.transform.Find("Icon").GetComponent<UISprite>();
                        break;
                    case (int)OKDataUtil.TownMedalType.BRONZ:
                        m_go_selectinfo_unit_medal_bronz_on.SetActive(true);
                        icon_sprite = m_go_selectinfo_unit_medal_bronz_on.transform.Find("Icon").GetComponent<UISprite>();
                        break;
                    default:
                        return;
                }

                // ユニットアイコンSprite設定
                SetupUnitIconSprite(icon_sprite, select_data.user_unit);
            }
        );

        // The three descriptions are set whether or not the unit holds each medal. Gold uses
        // medal_desc_1, silver medal_desc_2 and bronze medal_desc_3.
        m_go_selectinfo_unit_medal_gold_on.transform.parent.GetComponent<MemoryUnitMedal>().SetDescription((int)OKDataUtil.TownMedalType.GOLD, select_data.user_unit.medal_desc_1);
        m_go_selectinfo_unit_medal_silver_on.transform.parent.GetComponent<MemoryUnitMedal>().SetDescription((int)OKDataUtil.TownMedalType.SILVER, select_data.user_unit.medal_desc_2);
        m_go_selectinfo_unit_medal_bronz_on.transform.parent.GetComponent<MemoryUnitMedal>().SetDescription((int)OKDataUtil.TownMedalType.BRONZ, select_data.user_unit.medal_desc_3);

        // 決められた数のメダルを持っていたら、同じメダルを持っていることにする
        if (medal_list.Count == 3)
        {
            // With exactly three medal types, the complete icon is shown. The release button is
            // shown and enabled only if the unit's object is set. Otherwise, both are hidden and
            // the button is disabled.
            Common.GoSetActive(m_go_medal_complete, true);

            // 装飾オブジェクトは、出現している場合のみActiveにする
            bool is_print_object = TownUtility.GetUnitObjectIsSet(_unit_id);
            Common.GoSetActive(m_button_release_object.gameObject, is_print_object);
            m_button_release_object.isEnabled = is_print_object;
        }
        else
        {
            Common.GoSetActive(m_go_medal_complete, false);
            Common.GoSetActive(m_button_release_object.gameObject, false);
            m_button_release_object.isEnabled = false;
        }

        // Stored last, so select_medal_unit_id changes only after a successful lookup.
        m_select_medal_unit_id = _unit_id;
    }

    //----------------------------------------------------------------------------------------------------
    //-----冒険の記録画面-----
    //----------------------------------------------------------------------------------------------------
    private void SetupTownQuestPage()
    {
        // "Item1" in the quest grid is the row template. It is cloned once per quest and then
        // hidden.
        GameObject go_original = m_go_grid_town_quest.transform.Find("Item1").gameObject;

        // Copies the cached quest list before sorting, so the cache's own order is left unchanged.
        List<GameClass.UserTownQuest> list = new List<GameClass.UserTownQuest>();
        list.AddRange(GlobalObject.Instance.serverTownUserChache.user_town_quests);

        // クエストIDの小さい順にソートする
        list.Sort(
            (a, b) =>
            {
                // Sorts by ascending quest_id. For example, ids 12, 3 and 7 are listed as 3, 7,
                // 12.
                return a.quest_id - b.quest_id;
            }
        );

        list.ForEach(
            quest =>
            {
                // Each clone goes under the quest grid with zeroed position and unit scale, and
                // the grid's Reposition call afterwards lays the rows out.
                GameObject go = Instantiate(go_original) as GameObject;
                go.transform.parent = m_go_grid_town_quest.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;

                UILabel label = go.transform.Find("Lbl1_Number").GetComponent<UILabel>();
                // The "D3" format pads the id to three digits, so 7 is shown as "007".
                label.text = quest.quest_id.ToString("D3");

                label = go.transform.Find("Lbl1_Name").GetComponent<UILabel>();
                label.text = quest.unit_name;

                label = go.transform.Find("Lbl1_QuestName").GetComponent<UILabel>();
                label.text = quest.quest_name;

                // The Clear marker is only ever switched on. Uncleared rows keep the template's
                // marker state.
                if (quest.quest_clear_flag == true)
                {
                    go.transform.Find("Clear").gameObject.SetActive(true);
                }
            });

        // The template is hidden after cloning so that the clones copy its active state, and the
        // grid is then repositioned without it.
        go_original.SetActive(false);
        m_go_grid_town_quest.GetComponent<UIGrid>().Reposition();
    }

    //----------------------------------------------------------------------------------------------------
    //-----小画面ポップアップのセットアップ-----
    //----------------------------------------------------------------------------------------------------
    private void MakePopup()
    {
        // Both prefabs are loaded up front. TapPhotoIcon and the CheckPopup* methods open
        // instances from them later.
        GameObject prefab = ResourceManager.LoadToLocal<GameObject>(PREFAB_POPUP_TOWN_PHOTO_CONFIMATION);
        m_town_photo_confimation = prefab.GetComponent<PopupTownPhotoConfimation>();

        prefab = ResourceManager.LoadToLocal<GameObject>(PREFAB_POPUP_TOWN_DELETE_CONFIMATION);
        m_town_delete_confimation = prefab.GetComponent<PopupTownDeleteConfimation>();
    }

    //ポップアップの表示OFF
    private void SetViewPopup(bool _flag)
    {
        // Shows or hides the header and the medal page together.
        Common.GoSetActive(m_go_header, _flag);
        Common.GoSetActive(m_go_medal_page, _flag);
    }

    //戻るボタンの有効化を変更
    private void SetButtonEnabledFlag(bool _is_enable)
    {
        // Switches the close buttons, tab buttons and release button all together. _ChangePage
        // uses this to block input while a transition animation plays.
        m_button_medal_close.isEnabled = _is_enable;
        m_button_quest_close.isEnabled = _is_enable;
        m_button_album_close.isEnabled = _is_enable;
        m_button_medal.isEnabled = _is_enable;
        m_button_town_quest.isEnabled = _is_enable;
        m_button_album.isEnabled = _is_enable;
        m_button_release_object.isEnabled = _is_enable;
    }

    //----------------------------------------------------------------------------------------------------
    //-----タウンメモリ基礎-----
    //----------------------------------------------------------------------------------------------------
    public void TapClose()
    {
        // Ignored while a confirmation popup is open. Otherwise, the popup closes, a sound plays
        // and the header plays its PhotoClose animation.
        if (m_town_memory_state != e_State.UPDATE)
        {
            return;
        }
        Close();
        SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_FACILITY_CLOSE);

        Animator animator = m_go_header.GetComponent<Animator>();
        animator.Play(ANIME_PHOTO_CLOSE, 0, 0.0f);
    }

    public override bool OnPushBackButton()
    {
        // Returns false, so the back press is not consumed, when this popup is not open or a
        // confirmation popup is being handled.
        if (!IsOpened())
        {
            return false;
        }

        if (m_town_memory_state != e_State.UPDATE)
        {
            return false;
        }

        TapClose();
        return true;
    }

    public void TapMedalPage()
    {
        // Ignored while a confirmation popup is open. The click sound plays even when the page is
        // already shown, and in that case nothing else happens.
        if (m_town_memory_state != e_State.UPDATE)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        // Tapping the tab of the page already on screen does not replay the transition.
        if (m_go_medal_page.activeSelf)
        {
            return;
        }
        StartCoroutine(_ChangePage(m_go_medal_page, m_button_medal));
    }
    public void TapTownQuestPage()
    {
        if (m_town_memory_state != e_State.UPDATE)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        if (m_go_quest_page.activeSelf)
        {
            return;
        }
        StartCoroutine(_ChangePage(m_go_quest_page, m_button_town_quest));
    }
    public void TapAlbumPage()
    {
        if (m_town_memory_state != e_State.UPDATE)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        if (m_go_album_page.activeSelf)
        {
            return;
        }
        StartCoroutine(_ChangePage(m_go_album_page, m_button_album));
    }

    /// <summary>
    /// ユニットアイコンがタップされたか
    /// </summary>
    public void TapUnitIcon()
    {
        // Ignored while a confirmation popup is open. The unit is identified from the tapped
        // icon's name, which SetupUnitMedalPage set to the unit id.
        if (m_town_memory_state != e_State.UPDATE)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        // ワークの情報から、ユニット情報を検索する作戦
        int unit_id = int.Parse(UIButton.current.gameObject.name);
        // The tapped icon is passed along so that SetSelectInfo can clear that icon's NEW badge.
        SetSelectInfo(unit_id, UIButton.current.gameObject);
    }

    /// <summary>
    /// Closes the current page with an animation, swaps the visible page and tab marker, then plays
    /// the open animation. All buttons stay disabled from start to finish.
    /// </summary>
    private IEnumerator _ChangePage(GameObject _go_page, UIButton _button)
    {
        SetButtonEnabledFlag(false);

        // Uses the Animator on this popup's own GameObject, which must have TransformClose and
        // TransformOpen states on layer 0.
        Animator animator = this.gameObject.GetComponent<Animator>();
        animator.Play("TransformClose", 0, 0.0f);

        //次のものを表示
        //「TransformClose」にステートが切り替わるまでFlag更新して待つ。
        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
        // Play only takes effect on a later frame, so the coroutine first waits for the state name
        // to match. It then waits until normalizedTime reaches 1, which is when the clip has
        // played once.
        while (!info.IsName("TransformClose"))
        {
            yield return null;
            info = animator.GetCurrentAnimatorStateInfo(0);
        }
        //終了するまでFlag更新して待つ。
        while (info.normalizedTime < 1.0f)
        {
            yield return null;
            info = animator.GetCurrentAnimatorStateInfo(0);
        }

        //すべてOFF
        m_button_medal.transform.Find(GO_BUTTON_SELECT).gameObject.SetActive(false);
        // Every page and tab marker is turned off before the chosen one is turned on, so exactly
        // one page is visible afterwards.
        m_button_town_quest.transform.Find(GO_BUTTON_SELECT).gameObject.SetActive(false);
        m_button_album.transform.Find(GO_BUTTON_SELECT).gameObject.SetActive(false);
        m_go_medal_page.SetActive(false);
        m_go_quest_page.SetActive(false);
        m_go_album_page.SetActive(false);

        // Switched while the close animation has finished and the open animation has not yet
        // started.
        _go_page.SetActive(true);
        _button.transform.Find(GO_BUTTON_SELECT).gameObject.SetActive(true);

        // ここで、表示をリセットする処理を入れる
        if (_go_page == m_go_medal_page)
        {
            // The medal grid is laid out again each time its page is shown. The album is only
            // reset on its first showing, through ResetAlbumScrollPosOnChange.
            m_go_grid_unit_icon.GetComponent<UIGrid>().Reposition();
        }
        else if (_go_page == m_go_album_page)
        {
            ResetAlbumScrollPosOnChange();
        }

        // The open animation is waited for in the same two steps as the close animation. Buttons
        // are re-enabled only after it finishes.
        animator.Play("TransformOpen", 0, 0.0f);
        info = animator.GetCurrentAnimatorStateInfo(0);

        //「TransformOpen」にステートが切り替わるまでFlag更新して待つ。
        while (!info.IsName("TransformOpen"))
        {
            yield return null;
            info = animator.GetCurrentAnimatorStateInfo(0);
        }
        //終了するまでFlag更新して待つ。
        while (info.normalizedTime < 1.0f)
        {
            yield return null;
            info = animator.GetCurrentAnimatorStateInfo(0);
        }

        SetButtonEnabledFlag(true);
    }

    //----------------------------------------------------------------------------------------------------
    //-----記念撮影記録画面-----
    //----------------------------------------------------------------------------------------------------

    //解像度に応じてページ生成オブジェクトをそろえる
    void SetupFromAspectRatio()
    {

        // Chooses the album layout by whichever reference ratio is closer to the screen's ratio.
        // For example, 1920×1080 gives about 1.778, which matches 16:9, while 1024×768 gives about
        // 1.333, which matches 4:3. An exact tie goes to 16:9.
        float ratio = (float)Screen.width / (float)Screen.height;

        if (Mathf.Abs(ASPECT_RATIO_16_9 - ratio) > Mathf.Abs(ASPECT_RATIO_4_3 - ratio))
        {// 4:3
            // 4:3 layout with 8 photos per page. The L objects are hidden, and the S objects are
            // shown and become the targets.
            m_ss_num_per_page = DRAW_SCREENSHOT_NUM_PER_PAGE_4_3;

            m_grid_pageL.gameObject.SetActive(false);
            m_original_pageL.gameObject.SetActive(false);
            m_scroll_albumL.gameObject.SetActive(false);

            m_grid_pageS.gameObject.SetActive(true);
            m_original_pageS.gameObject.SetActive(true);
            m_scroll_albumS.gameObject.SetActive(true);

            m_target_grid_page = m_grid_pageS;
            m_target_original_page = m_original_pageS;
            m_target_scroll_album = m_scroll_albumS;
        }
        else
        {// 16:9
            // 16:9 layout with 10 photos per page. The S objects are hidden, and the L objects are
            // shown and become the targets.
            m_ss_num_per_page = DRAW_SCREENSHOT_NUM_PER_PAGE_16_9;

            m_grid_pageL.gameObject.SetActive(true);
            m_original_pageL.gameObject.SetActive(true);
            m_scroll_albumL.gameObject.SetActive(true);

            m_grid_pageS.gameObject.SetActive(false);
            m_original_pageS.gameObject.SetActive(false);
            m_scroll_albumS.gameObject.SetActive(false);

            m_target_grid_page = m_grid_pageL;
            m_target_original_page = m_original_pageL;
            m_target_scroll_album = m_scroll_albumL;

        }
    }

    //画像の一覧画面セットアップ
    private void SetupAlbumPage()
    {
        //解像度に応じて各オブジェクトをセット
        SetupFromAspectRatio();

        // Only top-level .png files whose full path contains OKUtility.SCREEN_SHOT_NAME are added
        // to the album.
        string folderPath = Application.persistentDataPath + "/" + OKUtility.PATH_TOWN_CAMERA_SCREEN_SHOT_FOLDER;
        DirectoryInfo di = new DirectoryInfo(folderPath);

        FileInfo[] fileInfos = di.GetFiles("*.png", SearchOption.TopDirectoryOnly);
        foreach (FileInfo f in fileInfos)
        {
            if (f.FullName.IndexOf(OKUtility.SCREEN_SHOT_NAME) > -1)
            {
                m_screen_shot_data_list.Add(new ScreenShotData(f.FullName));
            }
        }

        // Sorts by file_id string comparison in descending order, so the largest id is shown first
        // on page 1.
        if (m_screen_shot_data_list.Count > 0)
        {
            m_screen_shot_data_list.Sort(
                (a, b) =>
                {
                    return b.file_id.CompareTo(a.file_id);
                }
            );
        }

        // The stored count and the photo count label reflect the list after filtering.
        m_screen_shot_data_num = m_screen_shot_data_list.Count;

        m_label_photo_count.text = m_screen_shot_data_num.ToString();
        m_label_photo_max.text = OKUtility.TOWN_CAMERA_SCREENSHOT_NUM_MAX.ToString();

        // Builds the page objects and resets the page counter to 1.
        SetupScreenShotPageNumber();

        // If the grid has a UICenterOnChild, each time a page settles in the center the page
        // counter and navigation buttons are updated through OnDragFinished.
        UICenterOnChild centerOnChild = m_target_grid_page.GetComponent<UICenterOnChild>();
                                              if (centerOnChild != null)
        {
            centerOnChild.onCenter += OnDragFinished;
        }

        // Holds the same folder that was scanned above, for use when building share paths.
        m_town_SS_save_path = Application.persistentDataPath + "/" + OKUtility.PATH_TOWN_CAMERA_SCREEN_SHOT_FOLDER;
        // One page step is 0.7 of a grid cell's width. Next, Prev, First and Last all scroll in
        // multiples of it.
        m_gridIntervalX = m_target_grid_page.cellWidth * 0.7f;
    }

    private void OnDragFinished(GameObject centeredObject)
    {
        if (centeredObject != null)
        {
            // pageIdx is zero-based, so the displayed page number is pageIdx + 1.
            PopupMemoryAlbumPage page = centeredObject.GetComponent<PopupMemoryAlbumPage>();
            if (page != null)
            {
                UpdateAlbumPageNow(page.pageIdx + 1);
                UpdatePageButtonEnable();
            }
        }
    }

    //表示／更新ボタンのイベントを記述しながら、画像表示を行う
    private void DrawScreenShot()
    {
        // The grid transform is cached once and reused on every redraw.
        if (m_cache_page_grid_trans == null)
        {
            m_cache_page_grid_trans = m_target_grid_page.transform;
        }

        // All previous page objects are destroyed first, so a redraw after a deletion starts from
        // an empty grid.
        DeleteAllScreenShotObject();

        // Page count is the ceiling of photos divided by per-page count. For example, 23 photos at
        // 10 per page gives 23/10 = 2, and the remainder 3 adds one page, for 3 pages in total.
        m_album_page_max = m_screen_shot_data_list.Count / m_ss_num_per_page;
        if (m_screen_shot_data_list.Count % m_ss_num_per_page > 0)
        {
            m_album_page_max += 1;
        }

        // 20170106 アルバム用のページを表示するObjectを生成する
        if (m_target_original_page != null)
        {
            // The template is activated while it is being cloned so the clones start active, and
            // it is hidden again afterwards so only the clones show in the grid.
            m_target_original_page.gameObject.SetActive(true);
            Transform parent_translate = null;
            for (int i = 0; i < m_album_page_max; i++)
            {
                GameObject go_page_object = Instantiate(m_target_original_page.gameObject);
                parent_translate = go_page_object.transform;
                // Passing false to SetParent keeps the clone's local position, rotation and scale
                // as they are under the new parent.
                parent_translate.SetParent(m_cache_page_grid_trans, false);
                m_go_page_list.Add(go_page_object.GetComponent<PopupMemoryAlbumPage>());
            }

            // スクショを押した時の処理をデリゲートで登録。
            EventDelegate delegate_ss_picture = new EventDelegate(this, "TapPhotoIcon");
            // Every page gets the same TapPhotoIcon delegate. TapPhotoIcon tells the photos apart
            // by the tapped button's name.
            List<ScreenShotData> cache_screenShotData_range = null;
            for (int index = 0, size = m_go_page_list.Count; index < size; index++)
            {
                // The last page gets only the remaining photos. For example, with 23 photos the
                // third page takes Min(10, 23 − 20) = 3 photos, starting at index 20.
                int get_screen_shot_num = Mathf.Min(m_ss_num_per_page, m_screen_shot_data_list.Count - (index * m_ss_num_per_page));
                cache_screenShotData_range = m_screen_shot_data_list.GetRange(index * m_ss_num_per_page, get_screen_shot_num);
                m_go_page_list[index].Setup(index, cache_screenShotData_range, delegate_ss_picture);
            }
            m_target_original_page.gameObject.SetActive(false);

            // 位置情報リセット
            m_target_grid_page.Reposition();
            // The grid is laid out and the scroll view reset so the album opens on its first page.
            m_target_scroll_album.ResetPosition();
        }
    }

    private void ResetAlbumScrollPosOnChange()
    {
        // This runs only once, the first time the album tab is shown after setup.
        if (m_init_resposition == false)
        {
            m_target_grid_page.Reposition();
            m_target_scroll_album.ResetPosition();

            m_init_resposition = true;
        }
    }

    //スクリーンショット削除処理
    private void DeleteSelectingScreenShot()
    {
        // Removes every entry whose path equals the selected photo's path from the in-memory list.
        // The count label and all album pages are then rebuilt from that list.
        m_screen_shot_data_list.RemoveAll(ssd => ssd.file_path == m_select_texture_path);

        //データと表示を更新
        m_label_photo_count.text = m_screen_shot_data_list.Count.ToString();

        //ページ数を整理しておく
        SetupScreenShotPageNumber();
    }

    /// <summary>
    /// 全てのスクリーンショットの表示オブジェクトを破棄する
    /// </summary>
    private void DeleteAllScreenShotObject()
    {
        // Release is called on each page before it is detached and destroyed, so the page can free
        // what it holds.
        foreach (var go_page in m_go_page_list)
        {
            go_page.Release();
            go_page.transform.SetParent(null);
            Destroy(go_page.gameObject);
        }

        m_go_page_list.Clear();
    }

    //ページ数に反映する処理
    private void SetupScreenShotPageNumber()
    {
        //生成したページの合計　＝　ページ数
        m_album_page_max = 1;

        //スクリーンショット画像があったら、画像生成
        if (m_screen_shot_data_list.Count > 0)
        {
            // With photos present, the "None" placeholder is hidden and the pages are drawn.
            // DrawScreenShot recomputes m_album_page_max from the photo count.
            m_go_album_page.transform.Find("None").gameObject.SetActive(false);
            DrawScreenShot();
        }
        else
        {
            // With no photos, any old pages are destroyed and the placeholder is shown.
            // m_album_page_max stays at 1, so the label reads 1 and every navigation button is
            // disabled.
            DeleteAllScreenShotObject();
            m_go_album_page.transform.Find("None").gameObject.SetActive(true);
        }

        // Always returns to page 1 after a rebuild. The label is written only if the page number
        // changes; the first call changes it from 0 to 1.
        m_label_photo_page_max.text = m_album_page_max.ToString();
        UpdateAlbumPageNow(1);
        UpdatePageButtonEnable();
    }

    /// <summary>
    /// Runs each frame while the view popup is open. A null popup reference returns the state to
    /// UPDATE. SHARE closes the popup and moves to the share state. DELETE closes it and opens the
    /// delete popup for the same photo.
    /// </summary>
    private void CheckPopupConfimation()
    {
        if (m_active_component == null)
        {
            m_town_memory_state = e_State.UPDATE;
            return;
        }

        PopupTownPhotoConfimation confimation = m_active_component.GetComponent<PopupTownPhotoConfimation>();

        if (confimation.stateTownPhotoConfimation == PopupTownPhotoConfimation.eTownPhotoConfimation.SHARE)
        {
            confimation.Close();
            m_town_memory_state = e_State.OPEN_POPUP_SHARE_CONFIMATION;
        }
        else if (confimation.stateTownPhotoConfimation == PopupTownPhotoConfimation.eTownPhotoConfimation.DELETE)
        {
            confimation.Close();
            // The delete popup instance replaces the view popup as m_active_component. It is given
            // the selected photo's path through textureDataName.
            m_active_component = m_town_delete_confimation.OpenByChildAndGetInstance();
            PopupTownDeleteConfimation delete = m_active_component.GetComponent<PopupTownDeleteConfimation>();
            delete.textureDataName = m_select_texture_path;
            m_town_memory_state = e_State.OPEN_POPUP_DELETE_CONFIMATION;
        }
    }

    /// <summary>
    /// Shares the selected file from the screenshot folder through sns.Share, with two empty
    /// strings for the first two arguments. It then goes straight back to polling the view popup,
    /// so this runs once per SHARE result.
    /// </summary>
    private void CheckPopupShareConfimation()
    {
        // 画像の共有
        sns.Share(string.Empty, string.Empty, string.Format("{0}/{1}", m_town_SS_save_path, m_select_texture_name));
        m_town_memory_state = e_State.OPEN_POPUP_CONFIMATION;
    }

    /// <summary>
    /// Runs each frame while the delete popup is open. A null popup reference returns the state to
    /// UPDATE.
    /// </summary>
    private void CheckPopupDeleteConfimation()
    {
        if (m_active_component == null)
        {
            m_town_memory_state = e_State.UPDATE;
            return;
        }

        PopupTownDeleteConfimation confimation = m_active_component.GetComponent<PopupTownDeleteConfimation>();

        if (confimation.stateTownDeleteConfimation == PopupTownDeleteConfimation.eTownDeleteConfimation.YES)
        {
            confimation.Close();
            // On YES, the selected photo is removed from the list and the album is rebuilt before
            // input is accepted again.
            DeleteSelectingScreenShot();
            m_town_memory_state = e_State.UPDATE;
        }
        else if (confimation.stateTownDeleteConfimation == PopupTownDeleteConfimation.eTownDeleteConfimation.NO)
        {
            confimation.Close();
            // On NO, the view popup is reopened with the same path and date text, so the user goes
            // back to the photo they were viewing.
            m_active_component = m_town_photo_confimation.OpenByChildAndGetInstance();
            PopupTownPhotoConfimation keppector = m_active_component.GetComponent<PopupTownPhotoConfimation>();
            keppector.texturePath = m_select_texture_path;
            keppector.labelDay = m_select_label_day;
            m_town_memory_state = e_State.OPEN_POPUP_CONFIMATION;
        }
    }

    //現在表示しているアルバムのページ数を切り替える
    private void UpdateAlbumPageNow(int num)
    {
        // The label is only written when the number changes.
        if (m_album_page_now == num)
        {
            return;
        }

        m_album_page_now = num;
        m_label_photo_page_count.text = m_album_page_now.ToString();
    }

    /// <summary>
    /// Navigation buttons start disabled and are enabled only when there is more than one page.
    /// Next and Last are enabled when the current page is below the maximum, and Prev and First
    /// when it is above 1. For example, with 3 pages and page 1 shown, Next and Last are enabled
    /// and Prev and First are disabled.
    /// </summary>
    private void UpdatePageButtonEnable()
    {
        bool enablePrev = false;
        bool enableNext = false;
        bool enableFirst = false;
        bool enableLast = false;

        if (m_album_page_max > 1)
        {
            if (m_album_page_now < m_album_page_max)
            {
                enableNext = enableLast = true;
            }
            if (m_album_page_now > 1)
            {
                enablePrev = enableFirst = true;
            }
        }
        // ボタン操作を更新
        m_button_photo_prev_page.isEnabled = enablePrev;
        m_button_photo_next_page.isEnabled = enableNext;
        m_button_photo_first_page.isEnabled = enableFirst;
        m_button_photo_last_page.isEnabled = enableLast;
    }

    //次のページへ送ります
    public void TapAlbumNextPage()
    {
        if (m_town_memory_state != e_State.UPDATE) return;

        // Reads the page count back from its label, which SetupScreenShotPageNumber set to
        // m_album_page_max.
        int page_max = int.Parse(m_label_photo_page_max.text);

        if (m_album_page_now + 1 > page_max)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        UpdateAlbumPageNow(m_album_page_now + 1);
        // A negative step moves the album content left by one page interval, which brings the next
        // page into view.
        UpdateScrollPos(-m_gridIntervalX, false);
        UpdatePageButtonEnable();

        //prevボタンを有効に
        m_button_photo_prev_page.isEnabled = m_button_photo_first_page.isEnabled = true;

        //最終ページだったら、nextボタンをenableにする。
        if (page_max == m_album_page_now)
        {
            // After the general update, the buttons are forced again: Prev and First are enabled,
            // and Next and Last are disabled when the new page is the last.
            m_button_photo_next_page.isEnabled = m_button_photo_last_page.isEnabled = false;
        }
    }

    //前のページへ戻ります
    public void TapAlbumPrevPage()
    {
        if (m_town_memory_state != e_State.UPDATE) return;

        // Does nothing on page 1. Otherwise, the page counter drops by one and the content moves
        // right by one interval.
        if (m_album_page_now - 1 < 1)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();
        UpdateAlbumPageNow(m_album_page_now - 1);
        UpdateScrollPos(m_gridIntervalX, false);
        UpdatePageButtonEnable();

        //最初ページだったら、prevボタンをenableにする。
        if (m_album_page_now == 0)
        {
            m_button_photo_first_page.isEnabled = m_button_photo_prev_page.isEnabled = false;
        }

        //nextボタンを有効に
        m_button_photo_next_page.isEnabled = m_button_photo_last_page.isEnabled = true;
    }

    public void TapAlbumFirstPage()
    {
        if (m_town_memory_state != e_State.UPDATE) return;

        SoundUtil.PlaySE_PositiveButton();
        // Jumps back by one interval for each page currently shown, then sets the counter to page
        // 1 and forces Next and Last on and Prev and First off.
        UpdateScrollPos(m_gridIntervalX * m_album_page_now, true);
        UpdateAlbumPageNow(1);
        UpdatePageButtonEnable();
        m_button_photo_next_page.isEnabled = m_button_photo_last_page.isEnabled = true;
        m_button_photo_prev_page.isEnabled = m_button_photo_first_page.isEnabled = false;
    }

    public void TapAlbumLastPage()
    {
        if (m_town_memory_state != e_State.UPDATE) return;

        SoundUtil.PlaySE_PositiveButton();
        // Jumps forward by one interval for each page remaining after the current one, then sets
        // the counter to the last page and forces the button states the other way.
        UpdateScrollPos(-m_gridIntervalX * (m_album_page_max - m_album_page_now), true);
        UpdateAlbumPageNow(m_album_page_max);
        UpdatePageButtonEnable();
        m_button_photo_prev_page.isEnabled = m_button_photo_first_page.isEnabled = true;
        m_button_photo_next_page.isEnabled = m_button_photo_last_page.isEnabled = false;
    }

    /// <summary>
    /// For a jump, the negated value is passed to SetDragAmount as the horizontal amount. For a
    /// step, the content moves relatively by targetX. In both cases the grid is then recentered,
    /// which triggers OnDragFinished if a page settles in the center.
    /// </summary>
    private void UpdateScrollPos(float targetX, bool isJump)
    {
        if (isJump)
        {
            m_target_scroll_album.SetDragAmount(-targetX, 0.0f, true);
        }
        else
        {
            m_target_scroll_album.MoveRelative(new Vector3(targetX, 0.0f));
        }

        var centerOnChild = m_target_grid_page.GetComponent<UICenterOnChild>();
        if (centerOnChild != null)
        {
            centerOnChild.Recenter();
        }
    }

    //記念画像がタッチされた時にポップアップを呼び出す
    public void TapPhotoIcon()
    {
        // Ignored while a popup is open. The tapped button's name must equal a photo's file_id; if
        // none matches, no sound plays and nothing opens.
        if (m_town_memory_state != e_State.UPDATE)
        {
            return;
        }
        ScreenShotData cache_screenshot_data = m_screen_shot_data_list.Find(ssd => ssd.file_id == UIButton.current.name);
        if (cache_screenshot_data == null)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();
        m_select_texture_path = cache_screenshot_data.file_path;
        m_select_texture_name = cache_screenshot_data.file_name;
        m_select_label_day = cache_screenshot_data.dayText;
        // The selection is stored before the view popup opens, because the share, delete and
        // reopen steps all read it from the fields later.
        m_active_component = m_town_photo_confimation.OpenByChildAndGetInstance();
        PopupTownPhotoConfimation popup_photo_confimation = m_active_component.GetComponent<PopupTownPhotoConfimation>();
        popup_photo_confimation.texturePath = m_select_texture_path;
        popup_photo_confimation.labelDay = m_select_label_day;
        m_town_memory_state = e_State.OPEN_POPUP_CONFIMATION;
    }

    /// <summary>
    /// Pairs each hero icon GameObject with the server unit it was built from.
    /// </summary>
    private class UnitMedal
    {
        public GameObject go_unit_icon;
        public GameClass.UserTownUnit user_unit;

        public UnitMedal(GameObject _go, GameClass.UserTownUnit _user_unit)
        {
            go_unit_icon = _go;
            user_unit = _user_unit;
        }
    }

    /// <summary>
    /// Describes one screenshot file and parses its name from the full path.
    /// </summary>
    public class ScreenShotData
    {
        public string file_path;
        public string file_name;
        public string file_id;
        const string FILE_EXTENTION = ".png";
        /// <summary>
        /// Stays "invalid" when the path does not contain SCREEN_SHOT_NAME. In that case file_name
        /// and file_id also stay null.
        /// </summary>
        private string m_day_text = "invalid";

        public ScreenShotData(string _file_path)
        {
            file_path = _file_path;

            // Everything from the first occurrence of SCREEN_SHOT_NAME to the end of the path is
            // taken as the file name.
            int find_idx = file_path.IndexOf(OKUtility.SCREEN_SHOT_NAME);

            if (find_idx == -1)
            {
                return;
            }

            file_name = file_path.Substring(find_idx);
            // file_id is the text between SCREEN_SHOT_NAME and the ".png" extension. For example,
            // "<SCREEN_SHOT_NAME>12345678.png" gives "12345678".
            file_id = file_name.Substring(OKUtility.SCREEN_SHOT_NAME.Length);
            file_id = file_id.Remove(file_id.Length - FILE_EXTENTION.Length);

            // The first eight characters of the id become date text split 4/2/2, so "12345678"
            // becomes "1234/56/78". The id must have at least eight characters.
            m_day_text = file_id.Substring(0, 4) + "/" + file_id.Substring(4, 2) + "/" + file_id.Substring(6, 2);
        }

        /// <summary>
        /// The date text shown by the view popup for this photo.
        /// </summary>
        public string dayText
        {
            get
            {
                return m_day_text;
            }
        }
    }
}
