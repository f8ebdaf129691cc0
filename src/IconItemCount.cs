/*
 * Drives a plus/minus counter that picks how many of an item to use, showing the chosen number,
 * the number held and the sale price. SetData binds the item, locates the child buttons and labels
 * through ItemCounterObjects, and hooks AddUseNum and SubUseNum to the buttons; every other
 * instance member relies on that having happened. Each change to the use count goes through Draw,
 * which rewrites the count label. Draw enables the plus button only below the held count and the
 * minus button only above zero. Create instantiates the prefab fetched by Load.
 */
using UnityEngine;

using GameClass;

/// <summary>
/// アイテムの所持数、使用数を操るコンポーネント
/// </summary>
public class IconItemCount : GMonoBehaviour {

	#region Constant

	private const string PATH_BUTTON_PLUS   = "Buttons/Plus";              // ＋ボタンパス
	private const string PATH_BUTTON_MINUS  = "Buttons/Minus";             // −ボタンパス

	private const string PATH_LABEL_USE_COUNT = "Text/Lbl1_Sale";          // 売る個数パス
	private const string PATH_LABEL_MAX_COUNT = "Text/Lbl1_Possession";    // 所持個数パス
	private const string PATH_LABEL_SALE_COUNT = "Text/Lbl1_SaleCount";	   // 売値個数パス

	#endregion // Constant

	#region variable

	// 描画するUI
	private ItemCounterObjects m_item_counter_objects = null;

	// 個数管理
	private ItemInfo.ItemData m_item_data = null;  // 所持数管理( このデータの所持数を変更する )
	/// <summary>
	/// The button handlers keep this between 0 and the item's count, but the useNum setter does not
	/// clamp it.
	/// </summary>
	private int m_use_num = 0;

	#endregion // variable

	#region property

	public ItemInfo.ItemData itemData { get{return m_item_data;} }
	/// <summary>
	/// Assigning a value redraws at once, so the label and button states follow the new value.
	/// </summary>
	public int useNum { get{return m_use_num;} set {m_use_num = value; Draw ();} }

	#endregion // property

	#region function

	#region Initialize
	/// <summary>
	/// 所持数と売る個数表示オブジェクトを初期化する
	/// </summary>
	public void SetData( ItemInfo.ItemData _item_data ) {
		// A null item leaves m_item_counter_objects null, so nothing is bound.
		if( _item_data == null ) {
			return;
		}
		m_item_data = _item_data;

		// ItemCounter用 Objectの初期化
		m_item_counter_objects = new ItemCounterObjects( transform );
		// Callbacks registered later through SetPlusCallBack and SetMinusCallBack are added after
		// these handlers, so they run after the count has changed.
		m_item_counter_objects.plus_button.onClick.Add( new EventDelegate( AddUseNum ) );
		m_item_counter_objects.minus_button.onClick.Add( new EventDelegate( SubUseNum ) );

		// 個数表示
		m_item_counter_objects.label_use_count.text = m_use_num.ToString();
		m_item_counter_objects.label_max_count.text = m_item_data.count.ToString();
		// The "#,0" format adds thousands separators, so 12345 shows as "12,345".
		m_item_counter_objects.label_sale_count.text = m_item_data.sale_price.ToString("#,0");

		EnablePlusButton();
		EnableMinusButton();
	}

	public void DataUpdate(){
		// Re-reads the item from the cache by id so the held count and price reflect the latest
		// data. Button states are not refreshed here.
		m_item_data = ServerCache.cacheGameData.itemInfo.Find( m_item_data.item_id );
		//個数表示
		m_item_counter_objects.label_use_count.text = m_use_num.ToString();
		m_item_counter_objects.label_max_count.text = m_item_data.count.ToString();
		m_item_counter_objects.label_sale_count.text = m_item_data.sale_price.ToString("#,0");
	}

	#endregion //... Initialize

	#region control
	/// <summary>
	/// 個数変化プラスを登録する
	/// </summary>
	public void SetPlusCallBack( EventDelegate _callback ) {
		m_item_counter_objects.plus_button.onClick.Add( _callback );
	}

	/// <summary>
	/// 個数変化マイナスを登録する
	/// </summary>
	public void SetMinusCallBack( EventDelegate _callback ) {
		m_item_counter_objects.minus_button.onClick.Add( _callback );
	}


	/// <summary>
	/// －ボタン処理
	/// </summary>
	public void SubUseNum() {
		// Clamped at 0, so a press at 0 stays 0; the sound still plays.
		m_use_num--;
		if( m_use_num < 0 ) {
			m_use_num = 0;
		}
		Draw();
		SoundUtil.PlaySE_NegativeButton();
	}

	/// <summary>
	/// ＋ボタン処理
	/// </summary>
	public void AddUseNum() {
		m_use_num++;
		// With 3 held and 3 chosen, a press gives 4, which is clamped back to 3.
		if( m_use_num > m_item_data.count ) {
			m_use_num = m_item_data.count;
		}
		Draw();
		SoundUtil.PlaySE_PositiveButton();
	}

	/// <summary>
	/// 使用数をリセットする
	/// </summary>
	public void ResetUseNum() {
		m_use_num = 0;
		Draw();
	}

	#endregion //... control

	#region draw
	/// <summary>
	/// ボタンを操作可能かセットし、売値なども更新する
	/// </summary>
	private void Draw() {
		// ボタン処理
		m_item_counter_objects.label_use_count.text = m_use_num.ToString();
		EnablePlusButton();
		EnableMinusButton();
	}

	/// <summary>
	/// プラスボタンを操作可能かセットする
	/// </summary>
	private void EnablePlusButton() {
		// True only while fewer than all held items are chosen, for example 2 of 3.
		bool flag = m_item_data.count > m_use_num;

		// Nothing happens when the state is unchanged. On a change, the object is deactivated and
		// reactivated, which re-runs its enable handling so the button picks up the new collider
		// state.
		if( m_item_counter_objects.plus_button_collider.enabled != flag ) {
			m_item_counter_objects.plus_button_collider.enabled = flag;
			m_item_counter_objects.plus_button.gameObject.SetActive( false );
			m_item_counter_objects.plus_button.gameObject.SetActive( true );
		}
	}

	/// <summary>
	/// マイナスボタンを操作可能かセットする
	/// </summary>
	private void EnableMinusButton() {
		bool flag = 0 < m_use_num;

		if( m_item_counter_objects.minus_button_collider.enabled != flag ) {
			m_item_counter_objects.minus_button_collider.enabled = flag;
			m_item_counter_objects.minus_button.gameObject.SetActive( false );
			m_item_counter_objects.minus_button.gameObject.SetActive( true );
		}
	}
	#endregion // draw

	#region ItemCounterObjects
	/// <summary>
	/// ItemCounterObjects的
	/// </summary>
	private class ItemCounterObjects {

		public UIButton plus_button = null;    // ＋ボタン
		public UIButton minus_button = null;   // ー瓶戸

		public BoxCollider plus_button_collider = null;    // ＋ボタン処理制御用
		public BoxCollider minus_button_collider = null;   // ー瓶戸処理制御用

		public UILabel label_use_count = null;   // 売却個数描画要素
		public UILabel label_max_count = null;   // 所持個数描画要素
		public UILabel label_sale_count = null;  // 売却価格個数描画要素

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ItemCounterObjects( Transform _parent ) {

			// Paths are relative to the counter root. A missing child makes this constructor throw
			// at GetComponent.
			plus_button = _parent.transform.FindChild( PATH_BUTTON_PLUS ).GetComponent<UIButton>();
			minus_button = _parent.transform.FindChild( PATH_BUTTON_MINUS ).GetComponent<UIButton>();
			plus_button_collider = plus_button.GetComponent<BoxCollider>();
			minus_button_collider = minus_button.GetComponent<BoxCollider>();
			label_use_count = _parent.transform.FindChild( PATH_LABEL_USE_COUNT ).GetComponent<UILabel>();
			label_max_count = _parent.transform.FindChild( PATH_LABEL_MAX_COUNT ).GetComponent<UILabel>();
			label_sale_count = _parent.transform.FindChild( PATH_LABEL_SALE_COUNT ).GetComponent<UILabel>();
		}
	}
	#endregion //... ItemCounterObjects


#region static interface
	/// <summary>
	/// 個数表示オブジェクトをロードする
	/// </summary>
	static public void Load() {
		ResourceABLoadList.GetLoadObject<GameObject>( OKUtility.PATH_ASSET_ITEM_ICON_PATH , OKUtility.PATH_ASSET_ITEM_COUNT_OBJECT );
	}

	/// <summary>
	/// 個数表示オブジェクトをアンロードする
	/// </summary>
    static public void Unload() {
		ResourceABLoadList.UnloadObject( OKUtility.PATH_ASSET_ITEM_ICON_PATH , OKUtility.PATH_ASSET_ITEM_COUNT_OBJECT );
    }

	/// <summary>
	/// 個数表示オブジェクトを生成する静的メソッド
	/// </summary>
	static public IconItemCount Create( Transform _parent ) {

		GameObject set_obj = ResourceABLoadList.GetLoadObject<GameObject>( OKUtility.PATH_ASSET_ITEM_ICON_PATH , OKUtility.PATH_ASSET_ITEM_COUNT_OBJECT );
		GameObject add_obj = GameObject.Instantiate( set_obj ) as GameObject;

		// Local position, rotation and scale are reset so the widget sits exactly on the attach
		// point.
		add_obj.transform.SetParent( _parent );
		add_obj.transform.localPosition = Vector3.zero;
		add_obj.transform.localRotation = Quaternion.identity;
		add_obj.transform.localScale = Vector3.one;

		add_obj.name = "ItemCount";
		add_obj.SetActive( true );

		IconItemCount retval = add_obj.GetComponent<IconItemCount>();
		// The prefab may lack the component, so one is added to keep the return value non-null.
		if( retval == null ) {
			retval = add_obj.AddComponent<IconItemCount>();
		}
		return retval;
	}
#endregion
	#endregion // function
}
