/*
 * Loads the item-sale popups into two PopupList layers on Awake and ticks both layers every frame.
 * It exposes them through static properties that return null while no instance exists. The first
 * layer holds the sell-confirmation and sort popups, and the second holds the item warning.
 */
using UnityEngine;

public class ItemSalePopupControl : MonoBehaviour
{
	private static ItemSalePopupControl _instance = null;

	//アプリ中で唯一制御するPopupオブジェクトを返す
	public static PopupList popup1stList { get{ return (_instance != null) ? _instance.m_popup1st : null; } }
	public static PopupList popup2ndList { get{ return (_instance != null) ? _instance.m_popup2nd : null; } }

	private PopupList	m_popup1st;
	private PopupList	m_popup2nd;

	void Awake()
	{
		// Set before the lists are built and cleared in OnDestroy, so popup1stList and
		// popup2ndList are null outside this object's lifetime.
		_instance = this;

		//ポップアップ読み込み.
		m_popup1st = 
			new PopupList( 
				new System.Collections.Generic.Dictionary<PopupList.ePopup, PopupController>(){
					{ PopupList.ePopup.ITEM_SALE,	ResourceManager.LoadToLocal<PopupItemSellConfirmation>("Popup/PopupItemSellConfirmation") },
					{ PopupList.ePopup.SORT_ITEM,	ResourceManager.LoadToLocal<PopupSortItem>("Popup/PopupSortItem") },
				}
			);

		m_popup2nd = 
			new PopupList( 
				new System.Collections.Generic.Dictionary<PopupList.ePopup, PopupController>(){
					{ PopupList.ePopup.ITEM_WARNING,	ResourceManager.LoadToLocal<PopupItemWarning>("Popup/PopupItemWarning") },
				}
			);
	}

	/**
	 * デストラクタ相当.
	 */
	void OnDestroy()
	{
		_instance = null;

		GlobalObject.RequestGC();
	}

	/**
	 * Updateは1フレーム毎に1回呼び出されます.
	 */
	private void Update ()
	{
		m_popup1st.Update();
		m_popup2nd.Update();
	}
}
