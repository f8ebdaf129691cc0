/*
 * Lists the player's presents ten per page, lets the player receive a present and opens the delete
 * confirmation for received ones. Awake stores the instance in a static field, so other popups can
 * read presentInfo and call DrawOrder to redraw it. SetData supplies the PresentInfo, and
 * IsFinishLoad waits for it, then computes the page count and draws the first page. Each draw
 * rebuilds the grid rows, wires receive, weapon and item handlers, and enables the delete button
 * when any received present exists. Taps go through CanOpenPopup, and receiving runs a server
 * coroutine that may first show a cannot-sell or overflow warning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopupPresentBox : PopupController
{
	/// <summary>
	/// Finds a present row's labels, button, icon slot and received marker by fixed child paths
	/// under a row clone.
	/// </summary>
	private class ParameterInfo
	{
		public global::UILabel label_title;

		public global::UILabel label_contents;

		public global::UILabel label_count;

		public global::UILabel label_expire;

		public global::UILabel label_present_day;

		public global::UIButton button;

		public global::UnityEngine.Transform icon;

		public global::UnityEngine.GameObject accept;

		public ParameterInfo(global::UnityEngine.Transform _parent)
		{
			this.label_title = _parent.FindChild("Content/Lbl1_Title").GetComponent<global::UILabel>();
			this.label_contents = _parent.FindChild("Content/Lbl1_Content").GetComponent<global::UILabel>();
			this.label_count = _parent.FindChild("Content/Lbl1_Count").GetComponent<global::UILabel>();
			this.label_expire = _parent.FindChild("Content/Lbl1_Deadline").GetComponent<global::UILabel>();
			this.label_present_day = _parent.FindChild("Content/Lbl1_PresentDay").GetComponent<global::UILabel>();
			this.button = _parent.GetComponent<global::UIButton>();
			this.icon = _parent.FindChild("Icon");
			this.accept = _parent.FindChild("Accept").gameObject;
		}
	}

	/// <summary>
	/// Finds the current-page and page-count labels under the page info transform.
	/// </summary>
	private class Pagenation
	{
		public global::UILabel label_current;

		public global::UILabel label_max;

		public Pagenation(global::UnityEngine.Transform _parent)
		{
			this.label_current = _parent.FindChild("Lbl1_Count").GetComponent<global::UILabel>();
			this.label_max = _parent.FindChild("Lbl1_Max").GetComponent<global::UILabel>();
		}
	}

	/// <summary>
	/// Rows per page; the page math below uses the literal 10, which must stay equal to this value.
	/// </summary>
	private const int PRESENT_PAGE_MAX_COUNT = 10;

	/// <summary>
	/// Set in Awake and used by presentInfo and DrawOrder, so those reach the most recently
	/// awakened present box.
	/// </summary>
	private static global::PopupPresentBox _instance;

	[SerializeField]
	private global::UnityEngine.GameObject m_select_item_obj;

	[SerializeField]
	private global::UIGrid m_grid;

	[SerializeField]
	private global::UnityEngine.Transform m_page_info;

	[SerializeField]
	private global::UIButton m_received_present_delete;

	[SerializeField]
	private global::UIButton m_plus_button;

	[SerializeField]
	private global::UIButton m_minus_button;

	private global::GameClass.PresentInfo m_present_info;

	private List<int> m_present_ids;

	private global::PopupPresentBox.Pagenation m_pagenation;

	private int m_page_num;

	private int m_page_max;

	private bool m_is_recieved;

	private int m_select_present_id;

	private bool m_select_is_reparation;

	/// <summary>
	/// Null when no present box has awoken.
	/// </summary>
	public static global::GameClass.PresentInfo presentInfo
	{
		get
		{
			return (!(global::PopupPresentBox._instance != null)) ? null : global::PopupPresentBox._instance.m_present_info;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		global::PopupPresentBox._instance = this;
	}

	/// <summary>
	/// Releases the icon assets loaded in Load and asks for a garbage collection.
	/// </summary>
	private void OnDestroy()
	{
		global::IconCommon.Unload();
		GlobalObject.RequestGC();
	}

	public override void SetData(object _arg)
	{
		base.SetData(_arg);
		this.m_present_info = (global::GameClass.PresentInfo)_arg;
	}

	protected override void Load()
	{
		base.Load();
		global::IconCommon.Load();
		this.m_pagenation = new global::PopupPresentBox.Pagenation(this.m_page_info);
		this.m_select_item_obj.SetActive(false);
	}

	/// <summary>
	/// Returns false until SetData supplies the info. On the first true result the page count is
	/// set and page one is drawn.
	/// </summary>
	protected override bool IsFinishLoad()
	{
		bool flag = this.m_present_info != null;
		if (flag)
		{
			// The page count is allCount / 10 rounded up, so 23 presents give 3 pages and 0
			// presents give 0.
			this.m_page_max = (int)Mathf.Ceil((float)this.m_present_info.allCount / 10f);
			this.DrawPresent();
			this.DrawPagenation();
		}
		return flag;
	}

	public void OnClickClose()
	{
		if (!this.CanOpenPopup())
		{
			return;
		}
		global::SoundUtil.PlaySE_NegativeButton();
		base.Close(false, null);
	}

	public void OnClickReceivedPresenetDeleteConfirm()
	{
		if (!this.CanOpenPopup())
		{
			return;
		}
		global::SoundUtil.PlaySE_PositiveButton();
		global::PopupListManager.instance.Open<global::PopupPresentAllAccept>(null, null);
	}

	public void OnClickPagenationNext()
	{
		if (!this.CanOpenPopup())
		{
			return;
		}
		global::SoundUtil.PlaySE_PositiveButton();
		// Paging wraps forward: from the last page, index 2 of 3, the index becomes 3, which is
		// not below 3, so it returns to 0.
		this.m_page_num++;
		if (this.m_page_max <= this.m_page_num)
		{
			this.m_page_num = 0;
		}
		this.DrawPresent();
		this.DrawPagenation();
	}

	public void OnClickPagenationBack()
	{
		if (!this.CanOpenPopup())
		{
			return;
		}
		global::SoundUtil.PlaySE_PositiveButton();
		this.m_page_num--;
		// Paging wraps backward from page 0 to the last page.
		if (0 > this.m_page_num)
		{
			this.m_page_num = this.m_page_max - 1;
		}
		this.DrawPresent();
		this.DrawPagenation();
	}

	private void DrawPresent()
	{
		// Rebuilds the page from scratch: the id list and grid children are cleared and the scroll
		// panel is reset to its start.
		this.m_present_ids = new List<int>();
		NGUITools.DestroyChildren(this.m_grid.transform);
		this.m_grid.transform.parent.transform.localPosition = global::UnityEngine.Vector3.one;
		this.m_grid.transform.parent.GetComponent<global::UIPanel>().clipOffset = global::UnityEngine.Vector2.zero;
		this.m_is_recieved = false;
		if (this.m_present_info.hasPresent)
		{
			global::GameClass.PresentData[] presentData = this.m_present_info.presentData;
			int presentPageMaxCount = 10;
			for (int i = 0; i < presentPageMaxCount; i++)
			{
				// The slot maps to a present index, so page 1, slot 3 reads present 13; past the
				// end of the array a slot is left empty.
				int num = i + 10 * this.m_page_num;
				if (presentData.Length > num)
				{
					global::GameClass.PresentData presentData2 = presentData[num];
					// A present whose expiry is earlier than server time is skipped, so a page can
					// show fewer than ten rows. No expiry means it never expires.
					if (presentData2.expire_date == null || !(System.DateTime.Parse(presentData2.expire_date) < GlobalObject.Instance.serverTime.serverDateTime))
					{
						GameObject gameObject = NGUITools.AddChild(this.m_grid.gameObject, this.m_select_item_obj);
						gameObject.transform.localScale = global::UnityEngine.Vector3.one;
						gameObject.SetActive(true);
						global::PopupPresentBox.ParameterInfo parameterInfo = new global::PopupPresentBox.ParameterInfo(gameObject.transform);
						parameterInfo.label_title.text = presentData2.title;
						parameterInfo.label_contents.text = presentData2.reason;
						parameterInfo.label_count.text = presentData2.content_value.ToString();
						// Dates are shown as year, unpadded month and day.
						parameterInfo.label_present_day.text = System.DateTime.Parse(presentData2.create_date).ToString("yyyy/M/d");
						if (presentData2.expire_date != null)
						{
							parameterInfo.label_expire.text = System.DateTime.Parse(presentData2.expire_date).ToString("yyyy/M/d");
						}
						else
						{
							parameterInfo.label_expire.text = " - ";
						}
						global::IconBase icon = global::IconBase.Create(parameterInfo.icon, presentData2.content_type, presentData2.content_id);
						global::OKUtility.SetLayerRecursive(icon.gameObject, base.gameObject.layer);
						global::IconItem iconItem = icon as global::IconItem;
						global::IconWeapon iconWeapon = icon as global::IconWeapon;
						if (presentData2.received)
						{
							// The received marker's panel depth is raised so it draws above the
							// row.
							parameterInfo.accept.GetComponent<global::UIPanel>().depth++;
							parameterInfo.accept.SetActive(true);
							this.m_is_recieved = true;
						}
						else
						{
							// Only unreceived rows get a tap handler, and the present id is bound
							// as its single parameter.
							EventDelegate item = new EventDelegate(this, "OnClickRecievePresent");
							item.parameters[0].value = presentData2.id;
							parameterInfo.button.onClick.Add(item);
							// Weapon icons open hero info on tap and long press. Item icons open
							// item info on both.
							if (iconWeapon != null && iconWeapon.weaponData != null)
							{
								iconWeapon.SetButtonEvent(this, "OpenPopupWeaponInfo", presentData2.content_id);
								EventDelegate item2 = new EventDelegate(this, "OpenPopupWeaponInfo");
								item2.parameters[0].value = presentData2.content_id;
								iconWeapon.SetLongPress(item2);
							}
							else if (iconItem != null && iconItem.itemData != null)
							{
								EventDelegate eventDelegate = new EventDelegate(this, "OnLongPressShowItemInfo");
								eventDelegate.parameters[0].value = iconItem.itemData;
								icon.SetButtonEvent(eventDelegate);
								icon.SetLongPress(eventDelegate);
							}
							// Collects the ids of unreceived rows shown on this page.
							this.m_present_ids.Add(presentData2.id);
						}
					}
				}
			}
			// If this page has no received row but the data spans more than one page, every
			// present is scanned, so the delete button also reflects received presents on other
			// pages.
			if (!this.m_is_recieved && presentData.Length > presentPageMaxCount)
			{
				global::GameClass.PresentData[] array = presentData;
				for (int j = 0; j < array.Length; j++)
				{
					global::GameClass.PresentData presentData3 = array[j];
					if (presentData3.received)
					{
						this.m_is_recieved = true;
						break;
					}
				}
			}
		}
		this.IsEnableReceivedDeleteBtn(this.m_is_recieved);
		this.m_grid.Reposition();
	}

	private void DrawPagenation()
	{
		// With zero pages the current page reads "0" rather than "1".
		this.m_pagenation.label_current.text = ((0 >= this.m_page_max) ? "0" : (this.m_page_num + 1).ToString());
		this.m_pagenation.label_max.text = this.m_page_max.ToString();
		this.UpdatePagenaionButton();
	}

	private void UpdatePagenaionButton()
	{
		// Paging buttons are enabled only when there are at least two pages.
		this.m_plus_button.isEnabled = (1 < this.m_page_max);
		this.m_minus_button.isEnabled = (1 < this.m_page_max);
	}

	private void IsEnableReceivedDeleteBtn(bool is_enable)
	{
		if (this.m_received_present_delete == null)
		{
			return;
		}
		this.m_received_present_delete.isEnabled = is_enable;
	}

	/// <summary>
	/// Does nothing when no instance exists. Passing true recomputes the page count and returns to
	/// the first page before redrawing.
	/// </summary>
	public static void DrawOrder(bool is_init = false)
	{
		if (global::PopupPresentBox._instance != null)
		{
			if (is_init)
			{
				global::PopupPresentBox._instance.m_page_max = (int)Mathf.Ceil((float)global::PopupPresentBox._instance.m_present_info.allCount / 10f);
				global::PopupPresentBox._instance.m_page_num = 0;
				global::PopupPresentBox._instance.DrawPagenation();
			}
			global::PopupPresentBox._instance.DrawPresent();
		}
	}

	public void OnClickRecievePresent(int _present_id)
	{
		if (!this.CanOpenPopup())
		{
			return;
		}
		global::SoundUtil.PlaySE_PositiveButton();
		global::GameClass.PresentData presentData = global::PopupPresentBox.presentInfo.Find(_present_id);
		// The id and reparation flag are stored for ServerAccess, which may run later from a
		// warning popup's callback.
		this.m_select_present_id = _present_id;
		this.m_select_is_reparation = presentData.is_reparation;
		// For items, if the cannot-sell check opens its popup, receiving stops here.
		if (presentData.content_type == global::GameClass.eAssetType.ITEM && global::CannotSellItemCheck.CheckAndOpenPopup(presentData.itemData, presentData.content_value, null))
		{
			return;
		}
		int num = global::ServerCache.cacheGameData.itemInfo.RecieveItemOverFlowValue(presentData.content_id, presentData.content_value);
		// A positive overflow amount opens a warning whose confirm calls ServerPresentReceive.
		// Otherwise the request starts at once.
		if (0 < num)
		{
			global::PopupListManager.instance.Open<global::PopupCommonRecieveWarning>(num, new EventDelegate(new EventDelegate.Callback(this.ServerPresentReceive)));
			return;
		}
		this.ServerPresentReceive();
	}

	public void OnLongPressShowItemInfo(global::GameClass.ItemInfo.ItemData _item_data)
	{
		if (_item_data == null)
		{
			return;
		}
		if (!this.CanOpenPopup())
		{
			return;
		}
		global::PopupItemInfo popupItemInfo = global::PopupListManager.instance.Open<global::PopupItemInfo>(_item_data, null);
		global::SoundUtil.PlaySE_PositiveButton();
		popupItemInfo.SetView(global::PopupItemInfo.eViewType.SIMPLE);
	}

	private void OpenPopupWeaponInfo(int _weapon)
	{
		// Ignored while a hero info popup is already open, so repeated taps open only one.
		if (global::PopupListManager.instance.hasOpenedPopup<global::PopupHeroInfo>())
		{
			return;
		}
		global::SoundUtil.PlaySE_PositiveButton();
		global::PopupListManager.instance.Open<global::PopupHeroInfo>(_weapon, null);
	}

	public void ServerPresentReceive()
	{
		base.StartCoroutine(this.ServerAccess());
	}

	private IEnumerator ServerAccess()
	{
		ServerManagerSingleton<ServerManager.ReceivePresent>.instance.Request(this.m_select_present_id, this.m_select_is_reparation);
		while (!ServerManagerSingleton<ServerManager.ReceivePresent>.instance.IsFinished())
		{
			yield return null;
		}
		if (ServerManagerSingleton<ServerManager.ReceivePresent>.instance.isSuccess)
		{
			// After success the current page is redrawn and the present badge on the world map is
			// updated.
			ServerManagerSingleton<ServerManager.ReceivePresent>.instance.Reflection();
			this.DrawPresent();
			global::WorldMapInformation.DrawBadgePresentBox();
			global::GameClass.ReceiveReward rewardData = ServerManagerSingleton<ServerManager.ReceivePresent>.instance.GetRewardData();
			if (rewardData.origine_content_type == global::GameClass.eAssetType.WEAPON)
			{
				global::CharacterReceiveManager.SetData(BootLoader.Scenes.WorldMap, rewardData.overlap_weapons[0]);
				BootLoader.SceneBoot(BootLoader.Scenes.CharacterReceive);
			}
			else
			{
				global::PopupListManager.instance.Open<global::PopupCommonRewardRecieve>(rewardData, null);
			}
		}
		else
		{
			// The retry button reruns ServerPresentReceive with the stored id and flag.
			ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.ReceivePresent>.instance.GetErrorData(), ServerErrorManager.eButtonType.YES_RETRY, new PopupServerError.RetryMethod(this.ServerPresentReceive), null);
		}
		yield break;
	}

	private bool CanOpenPopup()
	{
		// True only when this popup is fully opened and is the active popup, or when no popup is
		// active.
		return global::PopupListManager.instance.IsActivePopupORNothingActivePopup(this) && this.state == PopupController.eState.OPEN_DONE;
	}
}
