/*
 * Shows the cached reward-receipt confirmation: each present in it becomes an icon in a single or
 * multi layout, and a message names the receipt date. When overflow_sale_value is above zero, the
 * overflow button with its formatted value replaces the normal button. Load reads everything from
 * ServerCache and closes at once when the confirmation or its present list is missing. It then
 * sends a confirm request, and OnDestroy clears the cached confirmation.
 */
using UnityEngine;
using GameClass;

public class PopupErrorRewardRecieve : PopupController
{

	[SerializeField]
	private UILabel m_contents_label;

	[SerializeField]
	private GameObject m_parent_single_obj;

	[SerializeField]
	private GameObject m_parent_multi_obj;

	[SerializeField]
	private UIGrid m_single_grid_obj;

	[SerializeField]
	private UIGrid m_multi_grid_obj;

	[SerializeField]
	private GameObject m_overflow_item_btn;

	[SerializeField]
	private UILabel m_overflow_sale_value;

	[SerializeField]
	protected GameObject m_normal_btn_obj;

	Transform m_item_attach;

	bool m_is_multi;

	protected override void Load()
	{
		base.Load();

		if(ServerCache.cacheGameData.receive_confirm == null)
		{
			this.Close(false);
			return;
		}

		// マルチチェック.
		if(ServerCache.cacheGameData.receive_confirm.present_data == null)
		{
			this.Close(false);
			return;
		}

		// More than one present picks the multi layout; exactly one present, or an empty array,
		// picks the single layout.
		m_is_multi = ServerCache.cacheGameData.receive_confirm.present_data.Length > 1;

		Common.GoSetActive(m_parent_single_obj, !m_is_multi);
		Common.GoSetActive(m_parent_multi_obj, m_is_multi);

		if(m_is_multi){
			m_item_attach = m_multi_grid_obj.transform;
			UIPanel panel = this.m_parent_multi_obj.GetComponentInChildren<UIPanel>(true);
			UIPanel this_panel = this.GetComponent<UIPanel>();
			if(this_panel != null && panel != null){
				// The multi layout's inner panel is put one depth above this popup's panel, so
				// NGUI draws its contents on top.
				panel.depth = this_panel.depth + 1;
			}
		}else{
			m_item_attach = m_single_grid_obj.transform;
		}

		m_contents_label.text = string.Empty;

		// SetIcon overwrites the message for each present, so with several presents the text comes
		// from the last one that sets it. A weapon not found in the user's weapons leaves the
		// earlier text.
		foreach(PresentData present in ServerCache.cacheGameData.receive_confirm.present_data)
				SetIcon(present);
		if(m_is_multi){
			m_multi_grid_obj.Reposition();
		}
		Common.GoSetActive(m_normal_btn_obj, (ServerCache.cacheGameData.receive_confirm.overflow_sale_value <= 0));
		Common.GoSetActive(m_overflow_item_btn, (ServerCache.cacheGameData.receive_confirm.overflow_sale_value > 0));
		// The format #,0 adds group separators, so 12345 becomes 12,345 under a comma-grouping
		// culture.
		if(ServerCache.cacheGameData.receive_confirm.overflow_sale_value > 0)
			m_overflow_sale_value.text = ServerCache.cacheGameData.receive_confirm.overflow_sale_value.ToString("#,0");

		// 受取誤作動防止.
		ServerManager.RewardReceivedConfirm.Request();
	}

	void SetIcon(PresentData reward_present)
	{
		IconBase icon = IconBase.Create(m_item_attach, reward_present.content_type, reward_present.content_id);
		IconItem icon_item = icon.GetComponent<IconItem>();

		// The count badge and the long-press detail popup are set only for the listed stackable
		// types, and only when the icon has an IconItem. Every other type except WEAPON gets an
		// icon but no message.
		switch (reward_present.content_type) {
		case GameClass.eAssetType.MONEY:
		case GameClass.eAssetType.CAPSULE:
		case GameClass.eAssetType.JEWEL:
		case GameClass.eAssetType.ITEM:
		case GameClass.eAssetType.JEWELRY_BOX:
		case GameClass.eAssetType.CARD_PACK:
		case GameClass.eAssetType.RUNE_SET:
		case GameClass.eAssetType.ELEMENTAL_SET:

			if(icon_item != null){
				icon_item.SetActive_Count(true, reward_present.content_value);
				icon_item.SetLongPress(new EventDelegate( () => {
					PopupItemInfo template = PopupListManager.instance.Open<PopupItemInfo>(icon_item.itemData);
					template.SetView (PopupItemInfo.eViewType.DETAIL);
				}));
			}
				
			// 受取完了しました.
			m_contents_label.text = string.Format(StaticTextLoader.GetCommonTextByKey("ConfirmRecieveRewardMessage"),  ServerCache.cacheGameData.receive_confirm.receive_date);
			break;
			
		case GameClass.eAssetType.WEAPON:
			WeaponParams ws = System.Array.Find(ServerCache.cacheGameData.userWeapons, w=>w.weapon_id == reward_present.content_id);
			if(ws != null)
				m_contents_label.text = string.Format( StaticTextLoader.GetCommonTextByKey( "ConfirmRecieveRewardMessage_SetName" ) , ServerCache.cacheGameData.receive_confirm.receive_date, ws.name);
			break;
		}

		// レイヤー設定.
		OKUtility.SetLayerRecursive( icon.gameObject , this.gameObject.layer );
	}

	void OnDestroy(){
		if(ServerCache.cacheGameData.receive_confirm != null)
			ServerCache.cacheGameData.receive_confirm = null;
	}
}
