/*
 * Draws an item icon made of artwork, a rarity frame and background, and optional overlays for
 * count, town level, rarity stars, mask, soul rarity and an attachable counter widget. The many
 * SetData overloads turn a game or town record into an item id and look it up in
 * ServerCache.cacheGameData.itemInfo. They then funnel into SetData(ItemData), which draws through
 * SetIconItem and keeps the data for the overlay methods. Those overlay methods read m_item_data,
 * so a successful SetData has to come first. LoadFrame must have loaded the prefab before Create
 * instantiates it through IconBase.Create.
 */
using UnityEngine;
using GameClass;

/// <summary>
/// アイテムアイコン
/// </summary>
public class IconItem : IconBase {

	#region Constant

	public const string ICON_OBJECT_NAME = "ItemIcon";    //オブジェクト名

	#endregion // Constant

	#region variable

	// 描画するUI
	[SerializeField] private UILabel m_count;             //個数表示テキスト
	[SerializeField] private UILabel m_town_level;        //必要な街レベル表示
	[SerializeField] private Transform m_rarity;          //星レア
	[SerializeField] private UISprite m_frame;			  //レア枠
	[SerializeField] private UISprite m_frame_background; //レア背景
	[SerializeField] private GameObject m_select;        //未使用
	/// <summary>
	/// Parent transform under which AppendItemCounter places the counter widget.
	/// </summary>
	[SerializeField] private Transform m_item_count_attach;

	[SerializeField] private GameObject m_item_mask;			// アイテムのマスク(Label_Countの裏)
	[SerializeField] private GameObject m_soul_rarerity;		// ソウルのレアリティアイコン


	// ImageData data
	private ItemInfo.ItemData m_item_data = null;

	/// <summary>
	/// Set once by AppendItemCounter and null until then.
	/// </summary>
	private IconItemCount m_item_counter = null;
	#endregion // variable

	#region property

	public ItemInfo.ItemData itemData { get { return m_item_data; } }
	public IconItemCount itemCounter { get { return m_item_counter; } }

	#endregion // property

	#region function

	#region Initialize
	/// <summary>
	/// 設定処理
	/// </summary>
	//アイテムデータ
	public void SetData( ItemInfo.ItemData _item_data ) {
        // A null item, such as a failed Find from the overloads below, leaves the icon and the
        // stored data untouched.
        if(_item_data != null){
            this.SetIconItem(_item_data.sprite_name, _item_data.rarity); 
            m_item_data = _item_data;
			// Looks up the soul rarity child by its path, so SetActive_RaritySoulIcon can run even
			// when the serialized field was left empty.
			m_soul_rarerity = transform.FindChild("Pivot/ItemInfo/RaritySoul").gameObject;
        }
	}

	//データ設定_変動アイテム
	public void SetData( ServerCache.VariableItem _item_data ) {
		ItemInfo.ItemData item_data_base = ServerCache.cacheGameData.itemInfo.Find(_item_data.id);

		if(item_data_base != null){
			// The count from the record is written on the Clone() result, not on the entry that
			// Find returned.
			ItemInfo.ItemData item_data = item_data_base.Clone();
			item_data.count = _item_data.count;

			this.SetData(item_data);
		}
	}
	//データ設定_ゲットアイテム
	public void SetData( DropItemInfo _drop_item ) {
		ItemInfo.ItemData item_data_base = ServerCache.cacheGameData.itemInfo.Find(_drop_item.item_id);

		if(item_data_base != null){
			ItemInfo.ItemData item_data = item_data_base.Clone();
			item_data.count = _drop_item.get_count;
			this.SetData(item_data );
		}
	}
	/// <summary>
	/// 交易データで設定する
	/// </summary>
	public void SetData( UserTownExchangeItem town_exchange_item , bool need_item_flag ) {
		// need_item_flag picks the item required for the trade instead of the item obtained.
		int item_id = need_item_flag ? town_exchange_item.need_item_id : town_exchange_item.item_id;
		SetData( ServerCache.cacheGameData.itemInfo.Find( item_id ) );
	}

	/// <summary>
	/// ショップデータで設定する
	/// </summary>
	public void SetData( UserTownImportItem town_import_item , bool need_item_flag ) {
		// As in the trade overload, the flag chooses need_item_id over item_id.
		int item_id = need_item_flag ? town_import_item.need_item_id : town_import_item.item_id;
		SetData( ServerCache.cacheGameData.itemInfo.Find( item_id ) );
	}

	/// <summary>
	/// クエストで設定する
	/// </summary>
	public void SetData( TownQuestNeedItem town_quest_need_item ) {
		SetData( ServerCache.cacheGameData.itemInfo.Find( town_quest_need_item.need_item_id ) );
	}

	/// <summary>
	/// 倉庫で設定する
	/// </summary>
	public void SetData( UserTownStorageItem town_warehouse_item ) {
		SetData( ServerCache.cacheGameData.itemInfo.Find( town_warehouse_item.item_id ) );
	}

	/// <summary>
	/// 加工屋 入手素材
	/// </summary>
	public void SetData( UserTownProcessedItem user_town_processed_goods ){
		SetData( ServerCache.cacheGameData.itemInfo.Find( user_town_processed_goods.item_id ) );
	}

	/// <summary>
	/// 加工屋で設定する
	/// </summary>
	public void SetData( TownProcessedItem _town_processed_goods ) {
		SetData( ServerCache.cacheGameData.itemInfo.Find( _town_processed_goods.item_id ) );
	}

	/// <summary>
	/// 加工屋 作成するもの
	/// </summary>
	public void SetData( HighGradeMaterialMenu.CreatingItemData _creating_item_data ){
		SetData( ServerCache.cacheGameData.itemInfo.Find( _creating_item_data.creatingItemId ) );
	}

	/// <summary>
	/// 加工屋で設定する
	/// </summary>
	public void SetData( TownProcessedGoodsNeedItem _town_processed_goods_need_item ) {
		SetData( ServerCache.cacheGameData.itemInfo.Find( _town_processed_goods_need_item.item_id ) );
	}
	//ステータス変動
	public void SetData( string _sprite_name , int _rarity ){
		// Draws only the artwork and frame. m_item_data is not set here, so overlay methods that
		// fall back to it keep using whatever item was set earlier.
		SetIconItem(_sprite_name, _rarity); 
	}

	/// <summary>
	/// 個数表示オブジェクト生成処理
	/// </summary>
	public IconItemCount AppendItemCounter() {
		// A second call returns null instead of making another counter, so callers must keep the
		// first result or read itemCounter.
		if( m_item_counter != null ) {
			return null;
		}
		m_item_counter = IconItemCount.Create( m_item_count_attach );
		// Passes the stored item, whose count and sale price the counter displays. With no item
		// set, the counter skips its setup.
		m_item_counter.SetData( m_item_data );
		return m_item_counter;
	}

	#endregion //... Initialize

	/// <summary>
	/// 個数未指定時は初期データを参照して表示する
	/// </summary>
	public void SetActive_Count( bool _flag , int? _count = null ) {
		// GR_EXP items never show or update a count.
		if( m_item_data.item_type == ItemInfo.eItemType.GR_EXP ) {
			return;
		}

		// These three types keep their current count display unless a count is passed explicitly.
		if( ( m_item_data.item_type == ItemInfo.eItemType.RAINBOW_SHIORI ) ||
		    ( m_item_data.item_type == ItemInfo.eItemType.MEMORIAL_CAPSILE ) ||
		    ( m_item_data.item_type == ItemInfo.eItemType.COIN )
			) {
			if( _count == null ) {
				return;
			}
		}

		if( m_count ) { 
			// With no count passed and an item count of 5, the label reads "5". The label's parent
			// object is what gets shown or hidden.
			m_count.text = _count.HasValue ? _count.Value.ToString() : m_item_data.count.ToString();
			m_count.transform.parent.gameObject.SetActive( _flag );
		}
	}

	/// <summary>
	/// 個数表示色変更
	/// </summary>
	public void Set_CountColor( Color _color ) {
		if( m_count ) { 
			m_count.color = _color;
		}
	}

	/// <summary>
	/// 個数未指定時は初期データを参照して表示する
	/// </summary>
	public void SetActive_TownLevel( bool _flag , int? _count = null ) {
		if( m_town_level ) { 
			// Without a count, the existing text stays and only visibility changes.
			if( _count != null ) {
				m_town_level.text = _count.Value.ToString();
			}
			m_town_level.transform.parent.gameObject.SetActive( _flag );
		}
	}
    /// <summary>
    /// アイテムレアリティ星
    /// </summary>
	/// <param name="_flag">描画するかどうか</param>
    public void SetActive_Rarity( bool _flag , int _rarity = 0) {
		if( m_rarity != null ) {
			UnitInfoObjectController.ItemRarityStar itemRarityStar = new UnitInfoObjectController.ItemRarityStar(m_rarity);
		    // A rarity of 0 or less falls back to the stored item's rarity. For example, _rarity 0
		    // with an item rarity of 4 passes 4.
		    itemRarityStar.SetActive_Rarity(0 < _rarity ? _rarity : m_item_data.rarity);
			m_rarity.gameObject.SetActive( _flag );
		}
    }

    /// <summary>
    /// 未使用
    /// </summary>
    public void SetActive_Select( bool _flag ) {
        if( m_select ) { 
            m_select.SetActive( _flag );
        }
    }

    /// <summary>
    /// アイテム数を下地と合わせる為の非表示用マスク
    /// </summary>
    public void SetActive_Mask( bool _flag ) {
        if( m_item_mask ) { 
            m_item_mask.SetActive( _flag );
        }
    }

    /// <summary>
    /// レアリティソウルの表示
    /// </summary>
    public void SetActive_RaritySoulIcon( bool _flag , int _rarity = 0) {
        // Runs only once the soul object is known. The child is named "Rare" plus the rarity, so
        // rarity 3 toggles "Rare3", and a 0 argument uses the stored item's rarity.
        if( m_soul_rarerity ) { 
			m_soul_rarerity = transform.FindChild( "Pivot/ItemInfo/RaritySoul" ).gameObject;
			m_soul_rarerity.transform.FindChild ("Rare" + ( 0 < _rarity ? _rarity : m_item_data.rarity)).gameObject.SetActive (_flag);
        }
    }


	/// <summary>
	/// Hides every overlay except the selection marker. It goes through SetActive_Count, which
	/// reads m_item_data, so data must also be set before this call.
	/// </summary>
	public void HideInfo() {
		SetActive_Count( false );
		SetActive_TownLevel( false );
		SetActive_Rarity( false );
		SetActive_Mask( false );
		SetActive_RaritySoulIcon( false );
	}


	#region private
	//レアリティーに伴う枠表示
    private static readonly string[] ICON_FRAME_SPRITE_NAMES = new string[] {
        string.Empty,
        "ItemIcon_Common_Rare1",
        "ItemIcon_Common_Rare2",
        "ItemIcon_Common_Rare3",
        "ItemIcon_Common_Rare4",
        "ItemIcon_Common_Rare5",
		"ItemIcon_Common_Rare6",
		"ItemIcon_Common_Rare7",
        "ItemIcon_Common_Rare8",
		"ItemIcon_Common_Rare9",
		"ItemIcon_Common_Rare10",
    };

    /// <summary>
    /// Index-aligned with ICON_FRAME_SPRITE_NAMES, so both arrays must keep the same length and
    /// order.
    /// </summary>
    private static readonly string[] ICON_FRAME_BACKGROUND_SPRITE_NAMES = new string[] {
        string.Empty,
        "ItemIcon_Common_Rare1_Bg",
        "ItemIcon_Common_Rare2_Bg",
        "ItemIcon_Common_Rare3_Bg",
        "ItemIcon_Common_Rare4_Bg",
        "ItemIcon_Common_Rare5_Bg",
        "ItemIcon_Common_Rare6_Bg",
        "ItemIcon_Common_Rare7_Bg",
        "ItemIcon_Common_Rare8_Bg",
        "ItemIcon_Common_Rare9_Bg",
        "ItemIcon_Common_Rare10_Bg",
    };

	/// <summary>
	/// 描画を行う
	/// </summary>
	private void SetIconItem( string _image_source , int _rarity ) {
		//描画をする為の情報をセットする
		UIContentsMaker.ImagePathData img_path_data = new UIContentsMaker.ImagePathData(_image_source);
		// Artwork is set only when the source string resolves to a data path, which is then looked
		// up under IconItem/NAtlas/.
		if(img_path_data.canReadDataPath){
			this.SetIcon("IconItem/NAtlas/" + img_path_data.dataPath, img_path_data.dataName, img_path_data.spriteName);
		}

		//レアリティフレームの表示
		if( _rarity < ICON_FRAME_SPRITE_NAMES.Length ) {
			m_frame.spriteName = ICON_FRAME_SPRITE_NAMES[_rarity];
			// The background sprite is optional on the prefab, while the frame is used without a
			// check.
			if( m_frame_background ) {
				m_frame_background.spriteName = ICON_FRAME_BACKGROUND_SPRITE_NAMES[_rarity];
			}
		}
	}
	#endregion //... private



	#region static event
	#region Initialize
	/// <summary>
	/// フレームをロードする
	/// </summary>
	static public void LoadFrame() {
		// Must run before Create, which reads the same prefab entry.
		ResourceABLoadList.GetLoadObject<GameObject>( OKUtility.PATH_ASSET_ITEM_ICON_PATH , OKUtility.PATH_ASSET_ITEM_ICON_OBJECT );
	}

	/// <summary>
	/// フレームをアンロードする
	/// </summary>
	static public void UnloadFrame() {
		ResourceABLoadList.UnloadObject( OKUtility.PATH_ASSET_ITEM_ICON_PATH , OKUtility.PATH_ASSET_ITEM_ICON_OBJECT );
	}

	/// <summary>
	/// 生成処理
	/// </summary>
	static public IconItem Create( Transform _parent , string _name = ICON_OBJECT_NAME , Vector3? _position = null ) {

		GameObject obj = ResourceABLoadList.GetLoadObject<GameObject>( OKUtility.PATH_ASSET_ITEM_ICON_PATH , OKUtility.PATH_ASSET_ITEM_ICON_OBJECT );
		return IconBase.Create<IconItem>( obj , _parent , _name , _position );
	}
	#endregion //... static public
	#endregion // static event

	#endregion // function
}
