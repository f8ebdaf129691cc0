/*
 * Confirms granting the selected weapon its red star with the legend item. Load draws the weapon
 * before and after, and the item icon opens item info on tap or long press. It also shows the held
 * count and enables OK only when the count is above zero. OK sends the red star request without
 * closing, and cancel closes.
 */
using UnityEngine;

/// <summary>
/// クラスパワーアップのレジェンド確認ダイアログ.
/// </summary>
public class PopupLegendRareConfirmation : PopupController
{
	[SerializeField] private Transform m_before_class_icon = null;	// クラスアイコン.
	[SerializeField] private Transform m_after_class_icon;	// クラスアイコン.
	[SerializeField]
	private Transform m_item_icon_obj;		// レジェンドアイテムアイコン.
	[SerializeField]
	private UILabel m_item_count;			// レジェンドアイテム所持数.
	[SerializeField]
	private BoxCollider ok_button;	// 確認OKボタン.

	/// <summary>
	/// Load this instance.
	/// </summary>
	protected override void Load()
	{
		base.Load();

        GameClass.WeaponParams weapon_data = ClassSpecialPowerUpManager.instance.selectWeaponData;

		// Each part is drawn only if its serialized slot is assigned.
		if (m_before_class_icon) {
			IconWeapon class_icon = IconWeapon.Create (m_before_class_icon, "WeaponIcon");
			class_icon.SetData (weapon_data);
			// The same weapon data is drawn twice, once without the red star and once with it, to
			// show the change.
			class_icon.SetRedStar (false);
		}
		if (m_after_class_icon) {
			IconWeapon class_icon = IconWeapon.Create (m_after_class_icon, "WeaponIcon");
			class_icon.SetData (weapon_data);
			class_icon.SetRedStar (true);
		}

		// アイテムデータ取得.
		GameClass.ItemInfo.ItemData item = ServerCache.cacheGameData.itemInfo.FindItemType (GameClass.ItemInfo.eItemType.LEGEND_GEAR);
		if (m_item_icon_obj) {
			IconItem icon = IconItem.Create (m_item_icon_obj, "ItemIcon");
			icon.SetData (item);
			// ボタン設定.
			icon.SetButtonEvent (
				new EventDelegate (delegate() {
					SoundUtil.PlaySE_PositiveButton ();
					PopupListManager.instance.Open<PopupItemInfo> (item);
				}));
			// 長押し設定.
			icon.SetLongPress (
				new EventDelegate (delegate() {
					SoundUtil.PlaySE_PositiveButton ();
					PopupListManager.instance.Open<PopupItemInfo> (item);
				}));
		}

        if (m_item_count) {
            m_item_count.text = item.count.ToString ();
        }

        if (ok_button) {
            ok_button.enabled = (0 < item.count);
            // Toggling the object makes its components re-read the collider's enabled state.
            ok_button.gameObject.SetActive (false);
            ok_button.gameObject.SetActive (true);
        }
	}

	// OKボタンが押された.
	public void OnClickDone ()
	{
		SoundUtil.PlaySE_PositiveButton ();
		// 確定.
        ClassSpecialPowerUpManager.instance.RequestRedStar ();
	}
	// キャンセル.
	public void OnClickCancel()
	{
		SoundUtil.PlaySE_NegativeButton ();
		Close (false);
	}
}
