/*
 * One row of the capsule shop lineup. SetData fills labels, icon and period text from an
 * ExchangePrize and keeps that prize. OnClickExchange stores the prize as the manager's selection,
 * then opens either a period alert or the exchange confirmation. Icon taps and long presses reach
 * the private popup methods through EventDelegate by their name strings, so renaming those methods
 * breaks the taps.
 */
using UnityEngine;

public class CapsuleShopExchangeItem : MonoBehaviour
{
	[SerializeField] private UILabel     m_item_name;
	[SerializeField] private UILabel     m_item_value;
	[SerializeField] private UILabel     m_item_value_unit;
	[SerializeField] private UILabel     m_exchange_period;
	[SerializeField] private UISprite    m_require_item_sprite;
	[SerializeField] private UILabel     m_require_item_value;
	[SerializeField] private UILabel     m_exchange_count;
	[SerializeField] private GameObject  m_exchange_count_parent;
	[SerializeField] private Transform   m_icon_attach;
	[SerializeField] private GameObject  m_accept_object;
	private CapsuleShopManager.ExchangePrize m_exchange_item = null;

	private void SetRequireItemIcon(int _payment_type, int _payment_item_id)
	{
		// Payment type 3 uses the jewel sprite, and 4 uses the sprite of the item found by
		// _payment_item_id. Type 2 and any other value leave the sprite unchanged.
		switch (_payment_type) {
			// jewel
			case 3:
				m_require_item_sprite.spriteName = Constants.ICON_JEWEL_NAME;
				break;
			// NORMAL_FIESTA_POINT
			case 2:
				break;
			// item
			case 4:
				GameClass.ItemInfo.ItemData itemData = ServerCache.cacheGameData.itemInfo.Find(_payment_item_id);
				m_require_item_sprite.spriteName = itemData.sprite_name;
				break;
		}
	}

	public void SetData(CapsuleShopManager.ExchangePrize _exchange_item)
	{
		m_exchange_item = _exchange_item;

		// Item-like types look up target_id in the item master and show the granted count. WEAPON
		// searches the user's weapons and hides the count. Other product types leave name, count
		// and icon untouched.
		switch (_exchange_item.product_type) {
			// アイテム
			case GameClass.eAssetType.ITEM:
			case GameClass.eAssetType.TOWN_ITEM:
			case GameClass.eAssetType.JEWELRY_BOX:
			case GameClass.eAssetType.CARD_PACK: {
					GameClass.ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.Find(_exchange_item.target_id);
					m_item_name.text = item_data.name;
					m_item_value.gameObject.SetActive(true);
					m_item_value_unit.gameObject.SetActive(true);
					m_item_value.text = _exchange_item.value.ToString();

					var icon_item = IconItem.Create(m_icon_attach, "ItemIcon");
					icon_item.SetData(item_data);
					icon_item.SetButtonEvent(this, "OpenPopupItemInfo", item_data);
					// The long press gets its own delegate carrying the same item, so a tap and a
					// long press both open the item popup.
					EventDelegate eventDelegate = new EventDelegate(this, "OpenPopupItemInfo");
					eventDelegate.parameters[0].value = item_data;
					icon_item.SetLongPress(eventDelegate);
					break;
				}
			// キャラ
			case GameClass.eAssetType.WEAPON: {
					GameClass.WeaponParams weapon_data = System.Array.Find(ServerCache.cacheGameData.userWeapons, x => x.weapon_id == _exchange_item.target_id);
					m_item_name.text = weapon_data.fullName;
					m_item_value.gameObject.SetActive(false);
					m_item_value_unit.gameObject.SetActive(false);

					var icon_weapon = IconWeapon.Create(m_icon_attach, "WeaponIcon");
					icon_weapon.SetData(weapon_data, null);
					icon_weapon.SetButtonEvent(this, "OpenPopupWeaponInfo", _exchange_item.target_id);
					EventDelegate eventDelegate = new EventDelegate(this, "OpenPopupWeaponInfo");
					eventDelegate.parameters[0].value = _exchange_item.target_id;
					icon_weapon.SetLongPress(eventDelegate);
					break;
				}
		}

		// 終了日時が指定されてない場合は無期限
		m_exchange_period.text = string.IsNullOrEmpty(_exchange_item.end_date) ? StaticTextLoader.GetCommonTextByKey("ExchangeLimit_Free")
			: _exchange_item.end_date;

		// The free-period text set above stays only when end_date is empty. Otherwise both dates
		// are parsed, formatted with the CapsuleShop_Date pattern and put into the
		// CapsuleShop_LimitDateTxt template as start and end.
		if (!string.IsNullOrEmpty(_exchange_item.end_date)) {
			var limitStartDate = System.DateTime.Parse(_exchange_item.start_date);
			var limitEndDate = System.DateTime.Parse(_exchange_item.end_date);
			var limitDate = StaticTextLoader.GetCommonTextByKey("CapsuleShop_Date");
			var limitStartDateText = limitStartDate.ToString(limitDate);
			var limitEndDateText = limitEndDate.ToString(limitDate);
			var limitDateText = string.Format(StaticTextLoader.GetCommonTextByKey("CapsuleShop_LimitDateTxt"),
				limitStartDateText, limitEndDateText);
			m_exchange_period.text = limitDateText;
		}

		SetRequireItemIcon(_exchange_item.payment_type, _exchange_item.payment_item_id);

		m_require_item_value.text = _exchange_item.price.ToString();

		// A completed prize shows the accepted mark and a count of 0, and leaves the count parent
		// as it is. Otherwise the parent shows only for a positive count: 3 shows it, 0 hides it.
		if (_exchange_item.complete) {
			m_accept_object.SetActive(true);
			m_exchange_count.text = "0";
		} else {
			m_exchange_count.text = _exchange_item.exchange_count.ToString();
			m_exchange_count_parent.SetActive(_exchange_item.exchange_count > 0);
		}
	}

	public void OnClickExchange()
	{
		SoundUtil.PlaySE_PositiveButton();
		// 終了日時が指定されてない場合は無期限.
		var isStartDate = !string.IsNullOrEmpty(m_exchange_item.end_date);
		// 開始日時までの経過時間
		var startRemainTime = TownUtility.GetRemainTimeSec(m_exchange_item.start_date);
		// 終了日時までの経過時間
		var myRemainTime = TownUtility.GetRemainTimeSec(m_exchange_item.end_date);
		// Stored before any popup opens, so ServerAccessExchangePrize later sends this row's id.
		CapsuleShopManager.selectExchangeItem = m_exchange_item;
		// The period alert shows only when an end date is set and both remaining times are at or
		// below zero. Its open popup then stops the confirmation below from opening.
		if (isStartDate && startRemainTime <= 0 && myRemainTime <= 0) {
			// 交換受付期間外のアラートを表示してメニュー画面に遷移
			var commonParam = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty);
			var windowText = StaticTextLoader.GetWindowText("CautionPassedExchangePeriod");
			if (windowText != null) {
				commonParam.title = windowText.title;
				commonParam.comment = windowText.contents;
			}
			var popup = PopupListManager.instance.Open<PopupCommonWindow>(commonParam);
			popup.SetOkButtonEvent(this, "PassedExchangePeriod");
		}
		if (!PopupListManager.instance.isOpen) {
			PopupListManager.instance.Open<PopupCapsuleShopConfirmation>();
		}
	}

	private void OpenPopupItemInfo(GameClass.ItemInfo.ItemData _item)
	{
		// The open check stops a tap plus a long press, or repeated taps, from stacking a second
		// item popup. The weapon method below applies the same rule to the hero info popup.
		if (!PopupListManager.instance.hasOpenedPopup<PopupItemInfo>()) {
			SoundUtil.PlaySE_PositiveButton();

			PopupListManager.instance.Open<PopupItemInfo>(_item);
		}
	}

	private void OpenPopupWeaponInfo(int _weapon)
	{
		if (!PopupListManager.instance.hasOpenedPopup<PopupHeroInfo>()) {
			SoundUtil.PlaySE_PositiveButton();

			PopupListManager.instance.Open<PopupHeroInfo>(new PopupHeroInfo.ViewData(PopupHeroInfo.ViewData.Mode.DefaultParams, PopupHeroInfo.ViewData.UseMode.WeaponID, _weapon));
		}
	}

	/// <summary>
	/// 交換受付期間外かのポップ表示後に、カプセル交換画面に遷移.
	/// </summary>
	private void PassedExchangePeriod()
	{
		// Runs from the alert's OK button, which OnClickExchange names by string, and reboots the
		// capsule shop scene.
		BootLoader.SceneBoot(BootLoader.Scenes.CapsuleShop);
	}
}
