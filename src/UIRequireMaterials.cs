/*
 * Fills a material-requirement panel: coin labels get a value and an optional color, and
 * SetRequireItems creates one icon per required item under an attach container and fills the
 * matching pre-placed row of a count container with required and owned amounts. Each widget is
 * looked up by path under the parent and skipped when absent. The created icons are kept in
 * iconList.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIRequireMaterials : UIGameObjectParser {
	private const string PATH_REQUIRE_COIN		= "Coin/Lbl1_Count";
	/// <summary>
	/// Same path as PATH_REQUIRE_COIN, so SetRequireCoin and SetCurrentCoin write one label, and
	/// whichever runs last decides its text and color.
	/// </summary>
	private const string PATH_COIN_CURRENT		= "Coin/Lbl1_Count";
	private const string PATH_COIN_AFTER		= "Coin/Lbl1_After";
	private const string PATH_REQUIRE_ITEMS_ATTACH	= "Items/ItemAttach";
	private const string PATH_REQUIRE_ITEMS_COUNT	= "Items/ItemCount";
	private const string PATH_ITEMS_REQ_COUNT = "Count/Lbl1_Consumption";
	private const string PATH_ITEMS_HAS_COUNT = "Count/Lbl1_Count";

	List<IconItem> m_icon_list = new List<IconItem>();

	public List<IconItem> iconList { get { return m_icon_list; } }
	
	public UIRequireMaterials(Transform _parent) : base(_parent) {
	}
	
	public void SetRequireCoin(object _value, Color? _color = null) {
		UILabel obj = ParseObject<UILabel>(PATH_REQUIRE_COIN);
		if( obj ) {
			obj.text = _value.ToString();
			if( _color != null ) obj.color = _color.Value;
		}
	}
	public void SetCurrentCoin(object _value, Color? _color = null) {
		UILabel obj = ParseObject<UILabel>(PATH_COIN_CURRENT);
		if( obj ) {
			obj.text = _value.ToString();
			if( _color != null ) obj.color = _color.Value;
		}
	}
	public void SetAfterCoin( object _value, Color? _color = null ) {
		UILabel obj = ParseObject<UILabel>(PATH_COIN_AFTER);
		if( obj ) {
			obj.text = _value.ToString();
			if( _color != null ) obj.color = _color.Value;
		}
	}
	/// <summary>
	/// 必要素材の設定。1素材につき1枚のIconがビューに追加される
	/// </summary>
	public void SetRequireItems(ServerCache.VariableItem[] _req_items) {
		Transform attach = ParseObject<Transform>(PATH_REQUIRE_ITEMS_ATTACH);
		Transform count = ParseObject<Transform>(PATH_REQUIRE_ITEMS_COUNT);
		if( attach && count &&_req_items!=null ) {
			for( int i = 0; i < _req_items.Length; i++ ) {
				ServerCache.VariableItem item = _req_items[i];
				IconItem obj = IconItem.Create(attach, "ItemIcon" + i );
				obj.SetData(item);
				
				// Rows are matched to items by child index: item i uses the i-th child of the
				// count container, which is switched on further down.
				Transform item_c = count.GetChild(i);
				Transform req_count = item_c ? item_c.FindChild(PATH_ITEMS_REQ_COUNT) : null;
				Transform has_count = item_c ? item_c.FindChild(PATH_ITEMS_HAS_COUNT) : null;
				if( req_count && has_count ) {
					UILabel obj_req = req_count.GetComponent<UILabel>();
					UILabel obj_has = has_count.GetComponent<UILabel>();
					if( obj_req && obj_has ) {
						obj_req.text = item.count.ToString();
						obj_has.text = ServerCache.cacheGameData.itemInfo.CountItem( item.id ).ToString();
						
						// When Exists reports false for the item, the owned amount is shown in
						// COLOR_PARAM_DOWN; otherwise its color is left as it was.
						if( ServerCache.cacheGameData.itemInfo.Exists( item ) == false ) {
							obj_has.color = OKUtility.COLOR_PARAM_DOWN;
						}
					}
				}
				item_c.gameObject.SetActive( true );
				m_icon_list.Add( obj );
			}
			
			// Runs after all icons are created so that each new icon under attach gets the
			// container's own layer.
			OKUtility.SetLayerRecursive( attach.gameObject, attach.gameObject.layer );
		}
	}
}
