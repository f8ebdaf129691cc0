/*
 * Drives the cannon dock screen, where the player swaps the body, tank, generator and head parts
 * that set the selected cannon's look, then saves the choice to the server. Load builds the
 * per-type table of owned parts and loads each distinct icon atlas bundle, and LoadWait then
 * assigns those atlases, spawns two cannon models and four parameter icons, and records the
 * starting selection twice, as before and after. Part presses update m_cannon and m_new_selected
 * together, and IsChanged compares the after selection with the before one. Leaving the screen
 * sends a server update only when something changed, then releases the atlases and closes their
 * bundles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 大砲ドックマネージャクラス.
/// </summary>
public class CannonDockManager : AbstractPartyManager
{
    /// <summary>部品種類.</summary>
    private enum PartsType
    {
        /// <summary>
        /// The order matters: UpdateCannonParamIcons casts icon indexes 0 to 3 to this enum, so
        /// icon 0 is Body, 1 Tank, 2 Generator and 3 Head, and None marks that no part type is
        /// open.
        /// </summary>
        Body,
        Tank,
        Generator,
        Head,
        None
    }

    /// <summary>本体アイテムID開始ID.</summary>
    private const int BODY_START_ITEM_ID = 1000;

    /// <summary>タンクアイテムID開始ID.</summary>
    private const int TANK_START_ITEM_ID = 1200;

    /// <summary>発生器アイテムID開始ID.</summary>
    private const int GENERATOR_START_ITEM_ID = 1400;

    /// <summary>ヘッドアイテムID開始ID.</summary>
    private const int HEAD_START_ITEM_ID = 1600;

    /// <summary>カスタム用バンドルパス.</summary>
    private const string ASSET_BUNDLE_PATH = "IconItem/NAtlas/";

    /// <summary>
    /// Root handed to UIParameterInfoCannon in LoadWait to show the selected cannon's level
    /// parameters.
    /// </summary>
    [SerializeField]
    private Transform m_before_param = null;

    /// <summary>
    /// Parent for m_current_cannon, the model shown on the parameter screen.
    /// </summary>
    [SerializeField]
    private Transform m_before_cannon_attach = null;

    /// <summary>
    /// Parent for m_custom_cannon, the model that follows each part press on the parts screen.
    /// </summary>
    [SerializeField]
    private Transform m_custom_cannon_attach = null;

    /// <summary>
    /// Root of the parameter screen; it and m_parts_select are toggled as a pair, so only one of
    /// them is active at a time.
    /// </summary>
    [SerializeField]
    private Transform m_param_select = null;

    /// <summary>
    /// Root of the parts screen; OnPushBackButton reads its activeSelf to decide whether Back
    /// returns to the parameter screen or leaves the scene.
    /// </summary>
    [SerializeField]
    private Transform m_parts_select = null;

    /// <summary>部品選択肢生成プレハブ.</summary>
    [SerializeField]
    private GameObject m_parts_icon_prefab = null;

    /// <summary>
    /// Grid holding the four parameter icons created in LoadWait.
    /// </summary>
    [SerializeField]
    private UIGrid m_param_select_grid = null;

    /// <summary>
    /// Grid whose children are destroyed and rebuilt each time UpdatePartsSelectList runs.
    /// </summary>
    [SerializeField]
    private UIGrid m_parts_select_grid = null;

    /// <summary>
    /// Scroll view for the choices; UpdatePartsSelectList turns it on only when the grid is wider
    /// than the view.
    /// </summary>
    [SerializeField]
    private UIScrollView m_parts_select_scroll_view = null;

    /// <summary>
    /// Shown while no part type is open (mode None) and hidden when a type button is pressed.
    /// </summary>
    [SerializeField]
    private GameObject m_parts_select_mode_none = null;

    /// <summary>部品選択モード.</summary>
    [SerializeField]
    private PartsType m_parts_select_mode = PartsType.None;

    /// <summary>
    /// Set while the Custom Done coroutine runs so repeated presses start no second coroutine;
    /// every exit path of that coroutine clears it, the popup path only when OK is pressed.
    /// </summary>
    private bool m_on_press_custom = false;

    /// <summary>
    /// Model on the parameter screen; it is refreshed from m_cannon only when returning from the
    /// parts screen.
    /// </summary>
    private CannonShip m_current_cannon = null;

    /// <summary>
    /// Model on the parts screen; it is refreshed from m_cannon on each part change.
    /// </summary>
    private CannonShip m_custom_cannon = null;

    /// <summary>パラメータ部品アイコンリスト.</summary>
    private List<CannonPartsIcon> m_param_parts_icon_list = new List<CannonPartsIcon>();

    /// <summary>部品選択アイコンリスト.</summary>
    private List<CannonPartsIcon> m_parts_select_icon_list = new List<CannonPartsIcon>();

    /// <summary>更新中.</summary>
    private bool m_updating_list = false;

    /// <summary>保有大砲.</summary>
    private GameClass.UserCannon m_cannon = new GameClass.UserCannon();

    /// <summary>使用可パーツリスト.</summary>
    private Dictionary<PartsType, List<PartsData>> m_enable_parts_table = new Dictionary<PartsType, List<PartsData>>();

    /// <summary>変更前の外見装備.</summary>
    private PartsSelectedData m_prev_selected = new PartsSelectedData();

    /// <summary>変更後の外見装備.</summary>
    private PartsSelectedData m_new_selected = new PartsSelectedData();

    /// <summary>ロード中のアトラステーブル.</summary>
    private Dictionary<string, LoadedAtlas> m_atlas_table = new Dictionary<string, LoadedAtlas>();

    /// <summary>
    /// ロード済みアトラスデータ.
    /// </summary>
    private class LoadedAtlas
    {
        /// <summary>アトラスオブジェクト.</summary>
        private GameObject obj = null;

        /// <summary>アトラスが含まれているコンポーネント.</summary>
        private UIAtlas atlas = null;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="_obj">アトラスオブジェクト.</param>
        public LoadedAtlas(GameObject _obj)
        {
            // The UIAtlas component is read once here, and the Atlas property hands out that
            // cached reference.
            this.obj = _obj;
            this.atlas = this.obj.GetComponent<UIAtlas>();
        }

        /// <summary>
        /// アトラスオブジェクト.
        /// </summary>
        /// <value></value>
        public GameObject Obj
        {
            get
            {
                return this.obj;
            }
        }

        /// <summary>
        /// アトラスコンポーネント.
        /// </summary>
        /// <value></value>
        public UIAtlas Atlas
        {
            get
            {
                return this.atlas;
            }
        }

        /// <summary>
        /// 破棄処理.
        /// </summary>
        public void OnDelete()
        {
            this.atlas = null;
            // The atlas object is destroyed here; closing its asset bundle is left to
            // UnloadResources, which calls this first.
            Destroy(this.obj);
            this.obj = null;
        }
    }

    /// <summary>
    /// スプライトデータ.
    /// </summary>
    public class SpriteData
    {
        /// <summary>アトラスへの参照.</summary>
        private UIAtlas atlas = null;

        /// <summary>バンドルパス.</summary>
        private string bundle_path = string.Empty;

        /// <summary>バンドル名.</summary>
        private string bundle_name = string.Empty;

        /// <summary>スプライト名.</summary>
        private string sprite_name = string.Empty;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="_bundle_path">参照するバンドルパス.</param>
        /// <param name="_bundle_name">参照するバンドル名.</param>
        /// <param name="_sprite_name">参照するスプライト名.</param>
        public SpriteData(string _bundle_path, string _bundle_name, string _sprite_name)
        {
            // The atlas is not set here; it stays null until AssignAtlas links it to a loaded
            // atlas matching BundlePath.
            this.bundle_path = _bundle_path;
            this.bundle_name = _bundle_name;
            this.sprite_name = _sprite_name;
        }

        /// <summary>
        /// バンドルパス名.
        /// </summary>
        /// <value></value>
        public string BundlePath
        {
            get
            {
                return this.bundle_path;
            }
        }

        /// <summary>
        /// バンドル名.
        /// </summary>
        /// <value></value>
        public string BundleName
        {
            get
            {
                return this.bundle_name;
            }
        }

        /// <summary>
        /// スプライト名.
        /// </summary>
        /// <value></value>
        public string SpriteName
        {
            get
            {
                return this.sprite_name;
            }
        }

        /// <summary>
        /// アトラス.
        /// </summary>
        /// <value></value>
        public UIAtlas Atlas
        {
            get
            {
                return this.atlas;
            }
        }

        /// <summary>
        /// コピーを作る.
        /// </summary>
        /// <returns></returns>
        public SpriteData Copy()
        {
            SpriteData copied_data = new SpriteData(BundlePath, BundleName, SpriteName);
            this.atlas = copied_data.Atlas;
            return copied_data;
        }

        /// <summary>
        /// アトラスを割り当てる.
        /// </summary>
        /// <param name="_atlas"></param>
        public void AssignAtlas(UIAtlas _atlas)
        {
            this.atlas = _atlas;
        }

        /// <summary>
        /// アトラス参照を消去する.
        /// </summary>
        public void UnassignAtlas()
        {
            this.atlas = null;
        }

        /// <summary>
        /// 同一データか比較する.
        /// </summary>
        /// <param name="anotherData"></param>
        /// <returns></returns>
        public bool IsEqual(SpriteData anotherData)
        {
            // Equality uses only the three strings, so two instances with different atlas
            // references still count as equal.
            if (anotherData == null) return false;

            bool is_equal_bundle_path = this.BundlePath == anotherData.BundlePath;
            bool is_equal_bundle_name = this.BundleName == anotherData.BundleName;
            bool is_equal_sprite_name = this.SpriteName == anotherData.SpriteName;

            return is_equal_bundle_path && is_equal_bundle_name && is_equal_sprite_name;
        }
    }

    /// <summary>
    /// パーツデータ.
    /// </summary>
    public class PartsData
    {
        private int item_id;
        private SpriteData sprite_data = null;

        /// <summary>
        /// Builds the display data for one owned item by looking it up in the static cannon view
        /// table.
        /// </summary>
        public PartsData(int _item_id)
        {
            this.item_id = _item_id;

            // The first record whose item_id matches is used; with no match, SpriteData stays
            // null, and the atlas loops in the manager skip that part.
            s_cannon_ship_view.Record record = StaticTextLoader.CannonShipView.records.Find(a => a.item_id == item_id);
            if (record != null)
            {
                // The record's bundle path is prefixed with ASSET_BUNDLE_PATH, and this full path
                // is the key of m_atlas_table.
                this.sprite_data = new SpriteData(ASSET_BUNDLE_PATH + record.icon_bundle_path, record.icon_bundle_name, record.edit_icon_name);
            }
        }

        /// <summary>
        /// ItemId.
        /// </summary>
        /// <value></value>
        public int ItemId { get { return this.item_id; } }

        /// <summary>
        /// SpriteData.
        /// </summary>
        /// <value></value>
        public SpriteData SpriteData { get { return this.sprite_data; } }
    }

    /// <summary>
    /// パーツセレクトデータ.
    /// </summary>
    private class PartsSelectedData
    {
        /// <summary>パーツステータスデータテーブル.</summary>
        private Dictionary<PartsType, PartsData> m_parts_table = new Dictionary<PartsType, PartsData>();

        public PartsSelectedData()
        {
        }

        /// <summary>
        /// 選択中パーツを設定する.
        /// </summary>
        /// <param name="type">パーツ種類.</param>
        /// <param name="list">候補リスト.</param>
        /// <param name="item_id">設定したいパーツId.</param>
        public void SetPartsByItemId(PartsType type, List<PartsData> list, int item_id)
        {
            // The loop does not break, so if the list holds the same item_id twice, the last match
            // wins.
            PartsData target_parts = null;

            foreach (var data in list)
            {
                if (data.ItemId == item_id)
                {
                    target_parts = data;
                }
            }

            // An id absent from the owned list is replaced by the type's start id, e.g. Tank with
            // 1203 not owned stores new PartsData(1200); for None no case matches and null is
            // stored.
            if (target_parts == null)
            {
                switch (type)
                {
                    case PartsType.Body:
                        target_parts = new PartsData(BODY_START_ITEM_ID);
                        break;
                    case PartsType.Tank:
                        target_parts = new PartsData(TANK_START_ITEM_ID);
                        break;
                    case PartsType.Generator:
                        target_parts = new PartsData(GENERATOR_START_ITEM_ID);
                        break;
                    case PartsType.Head:
                        target_parts = new PartsData(HEAD_START_ITEM_ID);
                        break;
                }
            }

            // Overwrites the entry when the type is already present, so each type maps to at most
            // one part.
            if (this.m_parts_table.ContainsKey(type))
            {
                this.m_parts_table[type] = target_parts;
            }
            else
            {
                this.m_parts_table.Add(type, target_parts);
            }
        }

        /// <summary>
        /// 選択中部品アイテムIdを取得する.
        /// </summary>
        /// <param name="type">取得したいタイプ.</param>
        /// <returns></returns>
        public int GetPartsItemId(PartsType type)
        {
            // Returns 0 for a type never set, which matches no part made from the start ids.
            if (this.m_parts_table.ContainsKey(type))
            {
                return this.m_parts_table[type].ItemId;
            }

            return 0;
        }

        /// <summary>
        /// このデータと比較する.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool IsEqual(PartsSelectedData data)
        {
            // Only the keys of this instance are checked: a key missing from data makes the result
            // false, while keys found only in data are ignored. Both selections get all four types
            // in InitializeSelectedData, so in that state the check compares the four item ids.
            bool is_all_equal = true;

            foreach (PartsType type in this.m_parts_table.Keys)
            {
                if (data.m_parts_table.ContainsKey(type))
                {
                    PartsData anotherData = data.m_parts_table[type];
                    PartsData thisData = this.m_parts_table[type];
                    is_all_equal &= (anotherData.ItemId == thisData.ItemId);
                }
                else
                {
                    is_all_equal = false;
                }
            }

            return is_all_equal;
        }
    }

    /// <summary>
    /// 変更チェック.
    /// </summary>
    public bool IsChanged { get { return !this.m_new_selected.IsEqual(this.m_prev_selected); } }

    /// <summary>
    /// データすべてロード.
    /// </summary>
    override protected void Load()
    {
        // The owned parts table must exist before LoadAtlas, because LoadAtlas collects bundle
        // paths from it.
        base.Load();

        InitializeEneblePartsTable();

        LoadAtlas();
    }

    /// <summary>
    /// 全てのデータがロードされるまで待つ.
    /// </summary>
    override protected void LoadWait()
    {
        // Atlases loaded in Load are linked to the part sprites first, because the icons built
        // below copy SpriteData.Atlas when SetParts runs.
        base.LoadWait();

        // アトラスを割り当てる.
        AssignAtlas();

        // BGM再生.
        SoundUtil.PlayBGM((int)SoundInfo.eBGMId.BGM_ID_WORLD_MAP);

        // The screen opens on the parameter view with the parts view hidden.
        this.m_param_select.gameObject.SetActive(true);
        this.m_parts_select.gameObject.SetActive(false);

        // model展開.
        {
            // The cached selected cannon gives the level parameters shown in the m_before_param
            // panel.
            GameClass.UserCannon userCannon = ServerCache.cacheGameData.userCannonList.selectCannonShip;
            GameClass.CannonShipLevel cannonShipLevel = userCannon.cannonShipLevel;
            UIParameterInfoCannon statusUi = new UIParameterInfoCannon(this.m_before_param);
            statusUi.SetParam(cannonShipLevel, null);
        }

        {
            GameClass.UserCannon userCannon = ServerCache.cacheGameData.userCannonList.selectCannonShip;
            {
                // The four view levels are copied into the separate m_cannon, so part presses
                // change this copy and not the cached cannon until the server update is reflected.
                this.m_cannon.view_level_air_generator = userCannon.view_level_air_generator;
                this.m_cannon.view_level_air_tank = userCannon.view_level_air_tank;
                this.m_cannon.view_level_body = userCannon.view_level_body;
                this.m_cannon.view_level_cannon = userCannon.view_level_cannon;
            }
            {
                // Both models start from the same copied view levels, and only the parameter
                // screen model starts its idle animation here.
                this.m_current_cannon = new CannonShip(this.m_before_cannon_attach, userCannon.cannonShip, false);
                this.m_current_cannon.SetFigure(this.m_cannon);
                this.m_current_cannon.PlayAnimation(CannonShip.eAnimationType.IDLE);
            }
            {
                this.m_custom_cannon = new CannonShip(this.m_custom_cannon_attach, userCannon.cannonShip, false);
                this.m_custom_cannon.SetFigure(this.m_cannon);
            }
        }

        // One icon per part type; UpdateCannonParamIcons relies on this list order and count to
        // map icon i to PartsType i.
        for (int i = 0; i < 4; ++i)
        {
            GameObject inst = (GameObject)Instantiate(this.m_parts_icon_prefab);
            // D2 gives two-digit names such as Icon00 to Icon03.
            inst.name = "Icon" + i.ToString("D2");
            inst.transform.SetParent(this.m_param_select_grid.transform);
            inst.transform.localPosition = Vector3.zero;
            inst.transform.localScale = Vector3.one;
            CannonPartsIcon icon = inst.GetComponent<CannonPartsIcon>();
            this.m_param_parts_icon_list.Add(icon);
        }

        // パラメータ部品アイコンを更新する.
        UpdateCannonParamIcons();

        // The grid is repositioned after all four icons are parented so the layout includes every
        // icon.
        this.m_param_select_grid.Reposition();

        // 選択中データを設定する.
        InitializeSelectedData();
    }

    /// <summary>
    /// 装備用パーツ表を作る.
    /// </summary>
    private void InitializeEneblePartsTable()
    {
        // アイテムリストを取得する.
        var body_items = ServerCache.cacheGameData.itemInfo.GetUserItems(GameClass.ItemInfo.eItemType.SHIP_BODY);
        // Each item type fills one table entry; Add throws on a duplicate key, so this must run
        // once per manager.
        var tank_items = ServerCache.cacheGameData.itemInfo.GetUserItems(GameClass.ItemInfo.eItemType.SHIP_AIR_TANK);
        var head_items = ServerCache.cacheGameData.itemInfo.GetUserItems(GameClass.ItemInfo.eItemType.SHIP_CANNON);
        var generator_items = ServerCache.cacheGameData.itemInfo.GetUserItems(GameClass.ItemInfo.eItemType.SHIP_GENERATOR);

        {
            List<PartsData> body_parts = new List<PartsData>();
            foreach (var item in body_items)
            {
                body_parts.Add(new PartsData(item.item_id));
            }

            // A type with no owned items still gets an empty list, so later lookups by type do not
            // throw KeyNotFoundException.
            m_enable_parts_table.Add(PartsType.Body, body_parts);
        }

        {
            List<PartsData> tank_parts = new List<PartsData>();
            foreach (var item in tank_items)
            {
                tank_parts.Add(new PartsData(item.item_id));
            }

            m_enable_parts_table.Add(PartsType.Tank, tank_parts);
        }

        {
            List<PartsData> head_parts = new List<PartsData>();
            foreach (var item in head_items)
            {
                head_parts.Add(new PartsData(item.item_id));
            }

            m_enable_parts_table.Add(PartsType.Head, head_parts);
        }

        {
            List<PartsData> generator_parts = new List<PartsData>();
            foreach (var item in generator_items)
            {
                generator_parts.Add(new PartsData(item.item_id));
            }

            m_enable_parts_table.Add(PartsType.Generator, generator_parts);
        }
    }

    /// <summary>
    /// Atlasをロードする.
    /// </summary>
    private void LoadAtlas()
    {
        // RequireAtlasのロード.
        List<SpriteData> require_atlas_list = new List<SpriteData>();
        // 適応可能パーツのアトラスを検索する.

        foreach (KeyValuePair<PartsType, List<PartsData>> pair in this.m_enable_parts_table)
        {
            // Collects one SpriteData per distinct bundle path, so parts sharing an atlas bundle
            // load it only once; bundle name is taken from the first part seen with that path.
            foreach (PartsData data in pair.Value)
            {
                if (data.SpriteData == null) continue;
                // 見つかるか
                SpriteData found = require_atlas_list.Find(a => a.BundlePath == data.SpriteData.BundlePath);
                if (found == null)// 無ければ新規登録する.
                {
                    require_atlas_list.Add(data.SpriteData.Copy());
                }
            }
        }

        // 検索したものから対象をすべて読み込む.
        foreach (SpriteData data in require_atlas_list)
        {
            // The bundle is opened and then loaded from; it stays open until UnloadResources
            // closes it by the same path.
            ResourceManager.OpenAB(data.BundlePath);
            GameObject inst = ResourceManager.LoadToAB<GameObject>(data.BundlePath, data.BundleName, true);
            inst.transform.SetParent(this.gameObject.transform);
            // The atlas object is parented under the manager and kept inactive, since it serves
            // only as an atlas source for sprites.
            inst.SetActive(false);
            LoadedAtlas loaded_atlas = new LoadedAtlas(inst);
            // Keyed by bundle path, the same key AssignAtlas and UnloadResources use.
            this.m_atlas_table.Add(data.BundlePath, loaded_atlas);
        }
    }

    /// <summary>
    /// Atlasを割り当てる.
    /// </summary>
    private void AssignAtlas()
    {
        foreach (KeyValuePair<PartsType, List<PartsData>> pair in this.m_enable_parts_table)
        {
            foreach (PartsData data in pair.Value)
            {
                // Parts without a view record have no sprite and get no atlas.
                if (data.SpriteData == null) continue;

                string bundle_path = data.SpriteData.BundlePath;

                // Each part's sprite gets the atlas loaded for its bundle path; a path not in the
                // table leaves the atlas null.
                if (m_atlas_table.ContainsKey(bundle_path))
                {
                    LoadedAtlas loaded_atlas = m_atlas_table[bundle_path];
                    data.SpriteData.AssignAtlas(loaded_atlas.Atlas);
                }
            }
        }
    }

    /// <summary>
    /// 選択中データを初期化する.
    /// </summary>
    private void InitializeSelectedData()
    {
        {
            // Before and after get the same values here, so IsChanged is false until a part press
            // changes m_new_selected.
            var body_list = this.m_enable_parts_table[PartsType.Body];
            m_prev_selected.SetPartsByItemId(PartsType.Body, body_list, this.m_cannon.view_level_body);
            m_new_selected.SetPartsByItemId(PartsType.Body, body_list, this.m_cannon.view_level_body);
        }

        {
            var tank_list = this.m_enable_parts_table[PartsType.Tank];
            m_prev_selected.SetPartsByItemId(PartsType.Tank, tank_list, this.m_cannon.view_level_air_tank);
            m_new_selected.SetPartsByItemId(PartsType.Tank, tank_list, this.m_cannon.view_level_air_tank);
        }

        {
            var generator_list = this.m_enable_parts_table[PartsType.Generator];
            m_prev_selected.SetPartsByItemId(PartsType.Generator, generator_list, this.m_cannon.view_level_air_generator);
            m_new_selected.SetPartsByItemId(PartsType.Generator, generator_list, this.m_cannon.view_level_air_generator);
        }

        {
            var cannon_list = this.m_enable_parts_table[PartsType.Head];
            m_prev_selected.SetPartsByItemId(PartsType.Head, cannon_list, this.m_cannon.view_level_cannon);
            m_new_selected.SetPartsByItemId(PartsType.Head, cannon_list, this.m_cannon.view_level_cannon);
        }
    }

    /// <summary>
    /// カスタマイズパラメータ条件アイコンを更新する.
    /// </summary>
    private void UpdateCannonParamIcons()
    {
        // The icon index doubles as the part type, so this relies on four icons in enum order.
        int count = this.m_param_parts_icon_list.Count;
        for (int i = 0; i < count; ++i)
        {
            PartsType type = (PartsType)i;
            CannonPartsIcon icon = this.m_param_parts_icon_list[i];

            // The default 1 remains only for a type with no case; the four real types overwrite it
            // with the current view level.
            int parts_id = 1;

            switch (type)
            {
                case PartsType.Body:
                    {
                        parts_id = this.m_cannon.view_level_body;
                        break;
                    }

                case PartsType.Tank:
                    {
                        parts_id = this.m_cannon.view_level_air_tank;
                        break;
                    }

                case PartsType.Generator:
                    {
                        parts_id = this.m_cannon.view_level_air_generator;
                        break;
                    }

                case PartsType.Head:
                    {
                        parts_id = this.m_cannon.view_level_cannon;
                        break;
                    }
            }

            // An icon whose level is not among the owned parts keeps its previous sprite, because
            // SetParts runs only on a match.
            PartsData match_data = this.m_enable_parts_table[type].Find(a => a.ItemId == parts_id);

            if (match_data != null)
            {
                icon.SetParts(match_data);
            }
        }
    }

    /// <summary>
    /// [戻る]ボタンを押した場合の処理.
    /// </summary>
    public void OnPressBack()
    {
        // ポップアップ表示中などは操作させない
        if (PopupListManager.instance.isOpen) return;

        // Back with no open popup returns to the content selection scene without saving part
        // changes.
        SoundUtil.PlaySE_NegativeButton();
        BootLoader.SceneBoot(BootLoader.Scenes.SelectContent);
    }

    /// <summary>
    /// [カスタム完了]を押した場合の処理.
    /// </summary>
    public void OnPressCustomDone()
    {
        if (m_on_press_custom) return;
        // The sound plays and the flag is set before the coroutine starts, so a second press in
        // the same frame is already blocked.
        SoundUtil.PlaySE_PositiveButton();

        m_on_press_custom = true;
        StartCoroutine(OnPressCustomDoneCoroutine());
    }

    /// <summary>
    /// [カスタム完了]を押した場合の処理(非同期).
    /// </summary>
    private IEnumerator OnPressCustomDoneCoroutine()
    {
        // Without changes no request is sent and the flow continues straight to the popup check
        // and the scene change.
        if (this.IsChanged)
        {
            // サーバーから情報を取得するまで待機.
            yield return StartCoroutine(ServerAccessCannonViewUpdate());
            // A failed update leaves m_scene_change false, re-enables the button and stops here.
            // The retry popup handles the rest.
            if (this.m_scene_change == false)
            {
                m_on_press_custom = false;
                yield break;
            }
        }

        // 自己より子供に別ポップアップがあるか.
        bool isOtherPopupOpened = !PopupListManager.instance.IsActivePopupORNothingActivePopup(PopupListManager.FindParentPopup(this.transform));
        // If a popup other than this screen's parent popup is active, the flag is reset and the
        // flow stops with no scene change.
        if (isOtherPopupOpened)
        {
            m_on_press_custom = false;
            yield break;
        }

        // Picks the first world map stage with the CANNON category.
        GameClass.Stage cannonStage = System.Array.Find(ServerCache.cacheGameData.worldMapQuestInfo.stages, (GameClass.Stage stage) => stage.category == GameClass.Stage.eCategory.CANNON);

        // When the cannon quest is playable in common mode, the quest is selected first and the
        // scene then changes to WorldMap with a blind animation.
        if (cannonStage.IsPlayable(GameClass.Quest.eBattleDifficultyMode.COMMON, false))
        {
            // 大砲パートクエストを選択したことにして、ワールドマップシーンに遷移
            yield return WorldMapSelectQuest.ChangeCoroutine(cannonStage, new WorldMapDataGetter(), GameClass.Quest.eBattleDifficultyMode.COMMON, null);

            var scene_manager = SceneManager.Search();
            if (scene_manager != null)
            {
                // The third argument is an empty string.
                scene_manager.ChangeSceneWithAnimation("WorldMap", BlinderPanel.eBlindType.BLIND, string.Empty);
            }
            else
            {
                Debug.LogWarning("シーンマネージャーが見つかりませんでした。");
            }
        }
        else
        {
            // クエストプレイ不可の場合はエラーポップアップを表示する.
            string require_stage_name = string.Empty;
            // The message names the first prerequisite stage of the cannon stage.
            require_stage_name += cannonStage.prev_stages[0].name;

            PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam(
                PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty);

            // Without this window text record, the popup opens with the empty title and comment
            // from the constructor.
            s_window_text.Record record = StaticTextLoader.GetWindowText("ConfirmCantPlayCannonQuest");

            if (record != null)
            {
                param.title = record.title;
                param.comment = string.Format(record.contents, require_stage_name);
            }

            PopupCommonWindow popup = PopupListManager.instance.Open<PopupCommonWindow>(param, null);
            // The button flag is reset only when OK is pressed, so the Custom Done button stays
            // blocked while the popup is open.
            popup.SetOkButtonEvent(new EventDelegate(() =>
            {
                m_on_press_custom = false;
            }));
        }
    }

    /// <summary>
    /// [改造]を押した場合の処理.
    /// </summary>
    public void OnPressRebuild()
    {
        // Ignored while any popup is open.
        if (PopupListManager.instance.isOpen) return;
        SoundUtil.PlaySE_PositiveButton();

        // Switches to the parts screen and refreshes the customizing model from m_cannon, which
        // holds any part changes made earlier on this screen.
        this.m_param_select.gameObject.SetActive(false);
        this.m_parts_select.gameObject.SetActive(true);

        this.m_custom_cannon.SetFigure(this.m_cannon);

        this.m_custom_cannon.PlayAnimation(CannonShip.eAnimationType.IDLE);
    }

    /// <summary>
    /// [載せ替え完了]を押した場合の処理.
    /// </summary>
    public void OnPressBackToParamSelect()
    {
        // Ignored while the choice list is being rebuilt, so a rebuild already running is not
        // interrupted.
        if (this.m_updating_list) return;
        SoundUtil.PlaySE_NegativeButton();

        // Setting mode None before the rebuild makes UpdatePartsSelectList only clear the grid and
        // stop.
        this.m_parts_select_mode = PartsType.None;
        this.m_parts_select_mode_none.SetActive(true);
        StartCoroutine(UpdatePartsSelectList());

        this.m_param_select.gameObject.SetActive(true);
        this.m_parts_select.gameObject.SetActive(false);

        // The parameter screen model and icons now show the parts picked, but they are not saved
        // until the server update.
        this.m_current_cannon.SetFigure(this.m_cannon);

        // パラメータ部品アイコンを更新する.
        UpdateCannonParamIcons();

        this.m_current_cannon.PlayAnimation(CannonShip.eAnimationType.IDLE);
    }

    /// <summary>
    /// [タンク変更]アイコンを押した場合の処理.
    /// </summary>
    public void OnPressSelectTank()
    {
        // Pressing the type already open does nothing, so the list is not rebuilt for no reason;
        // the same pattern holds for the other three type buttons.
        if (this.m_parts_select_mode == PartsType.Tank) return;
        if (this.m_updating_list) return;
        SoundUtil.PlaySE_PositiveButton();

        this.m_parts_select_mode = PartsType.Tank;
        // The mode is set before the rebuild starts, because the coroutine reads it to choose
        // which parts to list.
        StartCoroutine(UpdatePartsSelectList());
        this.m_parts_select_mode_none.SetActive(false);
    }

    /// <summary>
    /// [本体変更]アイコンを押した場合の処理.
    /// </summary>
    public void OnPressSelectBody()
    {
        if (this.m_parts_select_mode == PartsType.Body) return;
        if (this.m_updating_list) return;
        SoundUtil.PlaySE_PositiveButton();

        this.m_parts_select_mode = PartsType.Body;
        StartCoroutine(UpdatePartsSelectList());
        this.m_parts_select_mode_none.SetActive(false);
    }

    /// <summary>
    /// [大砲変更]アイコンを押した場合の処理.
    /// </summary>
    public void OnPressSelectHead()
    {
        if (this.m_parts_select_mode == PartsType.Head) return;
        if (this.m_updating_list) return;
        SoundUtil.PlaySE_PositiveButton();

        this.m_parts_select_mode = PartsType.Head;
        StartCoroutine(UpdatePartsSelectList());
        this.m_parts_select_mode_none.SetActive(false);
    }

    /// <summary>
    /// [発生器変更]アイコンを押した場合の処理.
    /// </summary>
    public void OnPressSelectGenerator()
    {
        if (this.m_parts_select_mode == PartsType.Generator) return;
        if (this.m_updating_list) return;
        SoundUtil.PlaySE_PositiveButton();

        this.m_parts_select_mode = PartsType.Generator;
        StartCoroutine(UpdatePartsSelectList());
        this.m_parts_select_mode_none.SetActive(false);
    }

    /// <summary>
    /// パーツを押した場合の処理.
    /// </summary>
    /// <param name="item_id">アイテムId.</param>
    private void OnPressParts(int item_id)
    {
        // Presses during a rebuild are ignored, so the icon list and the selection mark stay
        // consistent.
        if (this.m_updating_list) return;

        bool transited = false;

        // Mode is always a real type here, because icons only exist after a type button set it;
        // with mode None this lookup would throw.
        List<PartsData> list = this.m_enable_parts_table[m_parts_select_mode];
        // The selection is stored even when unchanged; SetPartsByItemId falls back to the type's
        // start id if the id is not owned.
        m_new_selected.SetPartsByItemId(m_parts_select_mode, list, item_id);

        switch (this.m_parts_select_mode)
        {
            case PartsType.Tank:
                // transited is true only when the id differs from the current view level, e.g.
                // tank 1201 pressed while 1201 is set gives false and nothing below runs.
                transited = this.m_cannon.view_level_air_tank != item_id;
                this.m_cannon.view_level_air_tank = item_id;
                break;

            case PartsType.Generator:
                transited = this.m_cannon.view_level_air_generator != item_id;
                this.m_cannon.view_level_air_generator = item_id;
                break;

            case PartsType.Head:
                transited = this.m_cannon.view_level_cannon != item_id;
                this.m_cannon.view_level_cannon = item_id;
                break;

            case PartsType.Body:
                transited = this.m_cannon.view_level_body != item_id;
                this.m_cannon.view_level_body = item_id;
                break;
        }

        if (transited)
        {
            // Only a real change plays the sound, redraws the customizing model and moves the
            // selection mark.
            SoundUtil.PlaySE(SoundInfo.eSeId.POWER_CHANGE_PARTS);
            this.m_custom_cannon.SetFigure(this.m_cannon);
            UpdateIconsSelected();
        }
    }

    /// <summary>
    /// 選択肢を更新する.
    /// </summary>
    /// <returns></returns>
    private IEnumerator UpdatePartsSelectList()
    {
        // The flag blocks type buttons, part presses and Back to parameters until the rebuild
        // finishes.
        this.m_updating_list = true;

        foreach (Transform node in this.m_parts_select_grid.transform)
        {
            // Destroy removes the old icons only at the end of the frame, which is why the next
            // yield waits a frame before adding new ones.
            Destroy(node.gameObject);
        }

        // Enabled first so ResetPosition works later; it is switched back off at the end when the
        // grid fits inside the view.
        this.m_parts_select_scroll_view.enabled = true;

        yield return null;

        if (this.m_parts_select_mode == PartsType.None)
        {
            this.m_updating_list = false;
            yield break;
        }

        // Old icon references are dropped here because their objects were destroyed above.
        this.m_parts_select_icon_list.Clear();

        // An empty list for a type gives an empty grid, and the final width check then turns
        // scrolling off.
        var parts = this.m_enable_parts_table[m_parts_select_mode];

        int count = parts.Count;
        for (int i = 0; i < count; ++i)
        {
            GameObject obj = (GameObject)Instantiate(this.m_parts_icon_prefab);
            obj.name = "Icon" + i.ToString("D2");
            obj.transform.SetParent(this.m_parts_select_grid.transform);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            CannonPartsIcon icon = obj.GetComponent<CannonPartsIcon>();
            icon.SetParts(parts[i]);
            icon.AssignScrollView(this.m_parts_select_scroll_view);
            icon.SetActiveButton(true);
            // Each icon sends its item id to OnPressParts, which applies it to the current mode.
            icon.AssignActionOnPress(OnPressParts);
            this.m_parts_select_icon_list.Add(icon);
        }

        // Marks the icon matching the stored selection for the current type.
        UpdateIconsSelected();

        this.m_parts_select_grid.Reposition();
        this.m_parts_select_scroll_view.ResetPosition();

        // Waits a frame so the grid layout is settled before its bounds are measured.
        yield return null;

        // 横幅の取得
        Vector2 scroll_size = m_parts_select_scroll_view.GetComponent<UIPanel>().GetViewSize();
        Bounds grid_bounds = NGUIMath.CalculateRelativeWidgetBounds(m_parts_select_grid.transform, false);
        // Grid width is scaled by the grid's x scale so it is comparable with the panel view size,
        // e.g. view 800 wide and grid 1200 turns scrolling and the scrollbar on, while 600 turns
        // both off.
        Vector2 grid_size = grid_bounds.size * m_parts_select_grid.transform.localScale.x;
        this.m_parts_select_scroll_view.enabled = (scroll_size.x < grid_size.x);
        this.m_parts_select_scroll_view.horizontalScrollBar.gameObject.SetActive(this.m_parts_select_scroll_view.enabled);

        this.m_updating_list = false;
    }

    /// <summary>
    /// 選択肢の表示を選択中のことに合わせて更新する.
    /// </summary>
    private void UpdateIconsSelected()
    {
        // Reads the after selection, not m_cannon, so the mark matches what will be sent to the
        // server.
        int item_id = m_new_selected.GetPartsItemId(m_parts_select_mode);

        foreach (CannonPartsIcon icon in this.m_parts_select_icon_list)
        {
            bool selected = item_id == icon.PartsItemId;
            icon.SetActiveSelected(selected);
        }
    }

    /// <summary>
    /// サーバーリクエスト.
    /// </summary>
    /// <returns>The access cannon view update.</returns>
    private IEnumerator ServerAccessCannonViewUpdate()
    {
        // The request always targets slot 1 and sends the four after-selection ids in Body, Tank,
        // Generator, Head order.
        int cannon_slot_id = 1;

        ServerManagerSingleton<ServerManager.CannonViewUpdate>.instance.Request(
            cannon_slot_id,
            m_new_selected.GetPartsItemId(PartsType.Body),
            m_new_selected.GetPartsItemId(PartsType.Tank),
            m_new_selected.GetPartsItemId(PartsType.Generator),
            m_new_selected.GetPartsItemId(PartsType.Head)
        );

        // Polls once per frame until the request reports finished.
        while (ServerManagerSingleton<ServerManager.CannonViewUpdate>.instance.IsFinished() == false)
        {
            yield return null;
        }

        // Only success sets m_scene_change and reflects the server response into cached data; on
        // failure the retry popup starts a new request.
        if (ServerManagerSingleton<ServerManager.CannonViewUpdate>.instance.isSuccess)
        {
            // シーン遷移可.
            this.m_scene_change = true;

            // サーバーデータを反映する.
            ServerManagerSingleton<ServerManager.CannonViewUpdate>.instance.Reflection();
        }
        else
        {
            //リトライ確認ポップアップ.
            ServerErrorManager.Setup(
                ServerManagerSingleton<ServerManager.CannonViewUpdate>.instance.GetErrorData(),
                ServerErrorManager.eButtonType.RETRY,
                () =>
                {
                    StartCoroutine(ServerAccessCannonViewUpdate());
                },
                null);
        }
    }

    /// <summary>
    /// シーンチェンジ時の処理.
    /// </summary>
    public override IEnumerator SceneChange()
    {
        // With changes, resources are released after the request whatever its result, and the
        // method stops early if the request did not allow a scene change.
        if (this.IsChanged)
        {
            // サーバーから情報を取得するまで待機.
            yield return StartCoroutine(ServerAccessCannonViewUpdate());
            UnloadResources();
            if (this.m_scene_change == false) yield break;
        }
        else
        {
            UnloadResources();
            // With no changes nothing is sent and the scene change is allowed right away.
            this.m_scene_change = true;
        }

        yield return 0;
    }

    /// <summary>
    /// リソース解放.
    /// </summary>
    private void UnloadResources()
    {
        //参照解除.
        foreach (KeyValuePair<PartsType, List<PartsData>> pair in this.m_enable_parts_table)
        {
            // Sprite data drops its atlas reference first, before the atlas objects are destroyed
            // below.
            foreach (PartsData data in pair.Value)
            {
                if (data.SpriteData == null) continue;

                data.SpriteData.UnassignAtlas();
            }
        }

        // Both icon lists clear their sprite atlas so no UISprite keeps pointing at an atlas that
        // is about to be destroyed.
        foreach (CannonPartsIcon icon in this.m_param_parts_icon_list)
        {
            icon.UnAssignAtlas();
        }

        foreach (CannonPartsIcon icon in this.m_parts_select_icon_list)
        {
            icon.UnAssignAtlas();
        }

        //アトラスをロードしたABを解放.
        List<string> list = m_atlas_table.Keys.ToList();
        // The keys are copied into a list first, and the table is cleared only after every atlas
        // is destroyed and its bundle closed.
        foreach (var bundle_path in list)
        {
            m_atlas_table[bundle_path].OnDelete();
            ResourceManager.CloseAB(bundle_path);
        }
        m_atlas_table.Clear();
    }

    /// <summary>
    /// Backボタンが押された時の処理.
    /// </summary>
    public override bool OnPushBackButton()
    {
        // Back is ignored during a blind fade and outside the STANDBY state.
        if (BlinderPanel.instance != null && BlinderPanel.instance.IsFade())
        {
            return false;
        }

        if (this.m_state != eState.STANDBY)
        {
            return false;
        }

        // On the parts screen, Back acts like the Back to parameters button and returns false;
        // otherwise it plays the sound, boots the content selection scene and returns true.
        if (this.m_parts_select.gameObject.activeSelf)
        {
            OnPressBackToParamSelect();
            return false;
        }
        else
        {
            SoundUtil.PlaySE_NegativeButton();
            BootLoader.SceneBoot(BootLoader.Scenes.SelectContent);
            return true;
        }
    }
}
