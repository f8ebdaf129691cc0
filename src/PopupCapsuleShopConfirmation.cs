/*
 * Fills and drives the confirmation popup for the exchange chosen in
 * CapsuleShopManager.selectExchangeItem; every method reads that static value instead of keeping a
 * copy. Start shows the product's name, icon and confirmation text, plus the payment currency
 * icon, the player's current balance and the price. OnClickDone checks in order whether the item's
 * event has ended, whether the unsellable-item check intervenes, and whether jewels are short. It
 * then either hands off to another popup or calls StartExchange, which checks the balance and
 * either asks CapsuleShopManager to exchange or shows a shortage error.
 */
using UnityEngine;

public class PopupCapsuleShopConfirmation : PopupController {

	[SerializeField]
	UILabel m_item_name;
	[SerializeField]
	Transform m_icon_attach;
	[SerializeField]
	UISprite m_require_item_sprite;
	[SerializeField]
	UISprite m_require_item_sprite_in_button;
	[SerializeField]
	UILabel m_require_item_value;
	[SerializeField]
	UILabel m_require_item_value_in_button;
	[SerializeField]
	UILabel m_contents_label;

	void Start () {
		var exchange_item = CapsuleShopManager.selectExchangeItem;
		// With no selection, nothing is filled in and the popup keeps its prefab defaults.
		if (exchange_item != null) {
			var payment_item_data = ServerCache.cacheGameData.itemInfo.Find(exchange_item.payment_item_id);
			// The item-like product types share one branch that looks up item data by target_id,
			// while WEAPON searches the user's weapons by weapon_id. Any other type leaves the
			// name, contents and icon unset, but the payment icon and price below are still shown.
			switch (exchange_item.product_type) {
			case GameClass.eAssetType.ITEM:
            case GameClass.eAssetType.TOWN_ITEM:
            case GameClass.eAssetType.JEWELRY_BOX:
            case GameClass.eAssetType.CARD_PACK:
				var item_data = ServerCache.cacheGameData.itemInfo.Find(exchange_item.target_id);
				m_item_name.text = item_data.name;
				// The format receives the payment item's name, or "Error" when it is not found,
				// followed by the product's name, amount and counter suffix.
				m_contents_label.text = string.Format (StaticTextLoader.GetCommonTextByKey ("CapsuleShopConfirmation"), (payment_item_data != null) ? payment_item_data.name : "Error", item_data.name + " " + exchange_item.value + "個");
				IconItem item_icon = IconItem.Create(m_icon_attach , "ItemIcon");
				item_icon.SetData(item_data);
				OKUtility.SetLayerRecursive(item_icon.gameObject , m_icon_attach.gameObject.layer);
				// Tap and long press both open the item info popup for this item.
				item_icon.SetButtonEvent(this,"OpenPopupItemInfo",item_data);
				EventDelegate temp = new EventDelegate(this,"OpenPopupItemInfo");
				temp.parameters[0].value = item_data;
				item_icon.SetLongPress(temp);
				break;
			case GameClass.eAssetType.WEAPON:
				var weapon_data = System.Array.Find(ServerCache.cacheGameData.userWeapons, (GameClass.WeaponParams w) => {
					return (w.weapon_id == exchange_item.target_id);
				});
				m_item_name.text = weapon_data.fullName;
				m_contents_label.text = string.Format (StaticTextLoader.GetCommonTextByKey ("CapsuleShopConfirmation"), (payment_item_data != null) ? payment_item_data.name : "Error",m_item_name.text);
				IconWeapon weapon_icon = IconWeapon.Create(m_icon_attach , "WeaponIcon");
				weapon_icon.SetData(weapon_data, null);
				OKUtility.SetLayerRecursive(weapon_icon.gameObject , m_icon_attach.gameObject.layer);
				// Weapon icons open the hero info popup with target_id on both tap and long press.
				weapon_icon.SetButtonEvent(this, "OpenPopupHeroInfo", exchange_item.target_id);
				EventDelegate temp2 = new EventDelegate(this,"OpenPopupHeroInfo");
				temp2.parameters[0].value = exchange_item.target_id;
				weapon_icon.SetLongPress(temp2);
				break;
			}
			SetRequireItemIcon(exchange_item.payment_type , exchange_item.payment_item_id);
			m_require_item_value_in_button.text = exchange_item.price.ToString();
		}
	}
		
	/// <summary>
	/// Opens only when no item info popup is already open, so repeated presses do not stack copies.
	/// </summary>
	void OpenPopupItemInfo(GameClass.ItemInfo.ItemData _item){
		if(!PopupListManager.instance.hasOpenedPopup<PopupItemInfo>()){
			SoundUtil.PlaySE_PositiveButton();
			PopupListManager.instance.Open<PopupItemInfo>(_item);
		}
	}

	void OpenPopupHeroInfo(int _weapon_id)
	{
		if(!PopupListManager.instance.hasOpenedPopup<PopupHeroInfo>()){
			SoundUtil.PlaySE_PositiveButton();
			PopupListManager.instance.Open<PopupHeroInfo>(_weapon_id);
		}
	}

	/***
	  * 支払いタイプから情報を設定。
	  **/
	void SetRequireItemIcon(int _payment_type , int _payment_item_id)
	{
		// Sets both sprites to the payment currency and shows the held amount. Type 3 uses the
		// jewel balance, type 2 the ring balance with the capsule icon, and type 4 the count of
		// item _payment_item_id. Other types leave the sprites and amount unchanged.
		switch (_payment_type) {
		case 3:
			m_require_item_sprite.spriteName = m_require_item_sprite_in_button.spriteName = Constants.ICON_JEWEL_NAME;
			m_require_item_value.text = ServerCache.cacheUserData.jewel.ToString ();
			break;
		case 2:
			m_require_item_sprite.spriteName = m_require_item_sprite_in_button.spriteName = Constants.ICON_CAPSULE_NAME;
			m_require_item_value.text = ServerCache.cacheUserData.ring.ToString ();
			break;
		case 4:
			var data = ServerCache.cacheGameData.itemInfo.Find (_payment_item_id);
			m_require_item_sprite.spriteName = m_require_item_sprite_in_button.spriteName = data.sprite_name;
			m_require_item_value.text = data.count.ToString ();
			break;
		}
	}

	/***
	  * 交換するのに必要なアイテムがあるかどうかチェックする。
	  **/
	bool IsCheckRequireItem ()
	{
		var item = CapsuleShopManager.selectExchangeItem;
		// Compares the balance for the payment type against price; for example, price 50 with 30
		// jewels gives false. Every type other than 3 and 2 falls to the item count, which also
		// needs payment_item_id above zero or the answer is false.
		switch (item.payment_type) {
		case 3:
			return ServerCache.cacheUserData.jewel >= item.price;
		case 2:
			return ServerCache.cacheUserData.ring >= item.price;
		default:
			if (0 < item.payment_item_id) {
				var data = ServerCache.cacheGameData.itemInfo.Find (item.payment_item_id);
				return data.count >= item.price;
			}
			break;
		}
		return false;
	}

	/***
	  * エラー用のポップアップデータを作成
	  **/
	PopupCommonWindow.CommonWindowParam makePopupErrorParam ()
	{
		string title = StaticTextLoader.GetCommonTextByKey ("ExchangeFailue_Title");
		string desc = StaticTextLoader.GetCommonTextByKey ("ExchangeShortageItem_Desc");
		var item = CapsuleShopManager.selectExchangeItem;
		var data = ServerCache.cacheGameData.itemInfo.Find (item.payment_item_id);
		//ありえないエラー
		if (0 >= item.payment_item_id) {
			desc = string.Format (desc , "Error" , "Error" , "Error");
			return new PopupCommonWindow.CommonWindowParam (PopupCommonWindow.eButtonType.OK_ONLY, title, desc);
		}

		// Fills the shortage text with the payment item name, the price and the held amount,
		// taking the held amount from jewels, rings or the item count according to payment_type.
		switch (item.payment_type) {
		case 3:
			desc = string.Format (desc , data.name , item.price , ServerCache.cacheUserData.jewel );
			break;
		case 2:
			desc = string.Format (desc , data.name , item.price , ServerCache.cacheUserData.ring);
			break;
		default:
			desc = string.Format (desc , data.name , item.price , data.count );
			break;
		}
		return new PopupCommonWindow.CommonWindowParam (PopupCommonWindow.eButtonType.OK_ONLY, title, desc );
	}
		
	public void OnClickDone()
	{		
		SoundUtil.PlaySE_PositiveButton();
		var chose_item = CapsuleShopManager.selectExchangeItem;

		// 交換ボタンを押してから他端末でバージョンアップなどの情報操作を行い、緊急メンテを入れて抜けるの可能性が無いともいえないので、そのパターンの対処
		if((0 < chose_item.event_time_id) && (false == EventManager.IsEnableEventById(chose_item.event_time_id))){
			// This error goes through ServerErrorManager with an app-restart button rather than
			// closing this popup.
			var error_data = new ServerErrorManager.ErrorData("LIMIT_OVER",StaticTextLoader.GetCommonTextByKey("DefLimitOver_Tilte"),StaticTextLoader.GetCommonTextByKey("DefLimitOver_Desc"));
			ServerErrorManager.Setup(error_data,ServerErrorManager.eButtonType.APP_RESTART);
			return;
		}
		
		// For items, the unsellable-item check may open its own popup. With a null follow-up the
		// exchange is abandoned and this popup closes.
		if(GameClass.eAssetType.ITEM == chose_item.product_type
			&& CannotSellItemCheck.CheckAndOpenPopup(chose_item.target_id, chose_item.value, null)
		){
			Close();
			return ;
		}

		//交換に必要なアイテムが宝石であり、足りなかったらその場から宝石を購入できるようにサポート
		if(3 == chose_item.payment_type
			&& ServerCache.cacheUserData.jewel < chose_item.price
		){
			// A jewel shortage is handled here rather than in StartExchange, and this popup stays
			// open. OK opens the orb shop unless it is already open, and the shop's callback
			// refreshes the jewel balance shown here.
			var popup = PopupListManager.instance.Open<PopupCommonWindow>(
				new PopupCommonWindow.CommonWindowParam (
				PopupCommonWindow.eButtonType.OK_CANCEL,
				StaticTextLoader.GetCommonTextByKey ("GachaNotEnoughShioriPopupTitle"),
				StaticTextLoader.GetCommonTextByKey ("GachaNotEnoughShioriPopupContents"))
			);
			popup.SetOkButtonEvent(new EventDelegate(()=>{
				if(!PopupListManager.instance.hasOpenedPopup<PopupOrbShop>()){
					PopupListManager.instance.Open<PopupOrbShop>(null , new EventDelegate(()=>{
						m_require_item_value.text = ServerCache.cacheUserData.jewel.ToString ();
					}));
				}
			}));
			return ;
		}

		// StartExchange runs before Close, so a ring or item shortage error opens as this popup
		// closes.
		StartExchange ();
		Close ();
	}

	void StartExchange ()
	{
		// The balance is checked against the price at press time. Only when it suffices does the
		// request go out; otherwise the shortage window built by makePopupErrorParam opens.
		if (IsCheckRequireItem ()) {
			CapsuleShopManager.ServerExchangePrize ();
		} else {
			PopupListManager.instance.Open<PopupCommonWindow>(makePopupErrorParam());
		}
	}

	public void OnClickCancel(){
		SoundUtil.PlaySE_NegativeButton();
		Close ();
	}
}
