/*
 * Opens town popups one at a time. AddTownPopup loads a prefab's controller and stores an optional
 * argument. Update then instantiates it once the field manager is on standby and the medal
 * controller has finished, and passes the argument to the instance. After that it waits for the
 * instance to be destroyed before returning to STANDBY.
 */
using UnityEngine;

public class TownPopupManager : GMonoBehaviour
{
	private enum eState
	{
		STANDBY = 0,
		OPEN_POPUP,
	}

	private static TownPopupManager m_Instance = null;
    public static TownPopupManager instance { get { return m_Instance; } }

    private GameObject m_open_menu_instance = null;
	private eState m_state;
    private PopupController m_popupCtrl;
	private object m_arg_data = null;

	private WareHouseGauge m_cache_warehouse_gauge = null;
	public WareHouseGauge warehouse_gauge
	{
		get
		{
			return m_cache_warehouse_gauge;
		}
	}

	private MedalSearch m_cache_medal_search = null;
	public MedalSearch medal_search
	{
		get
		{
			return m_cache_medal_search;
		}
	}

	void Start ()
	{
		m_state = eState.STANDBY;

		m_cache_warehouse_gauge = this.gameObject.GetComponentInChildren<WareHouseGauge>(true);
		m_cache_medal_search = this.gameObject.GetComponentInChildren<MedalSearch>(true);

		// Set in Start, so callers running before this Start see null.
		m_Instance = this;
	}

	void Update ()
	{
		switch(m_state)
		{
		case eState.STANDBY:		CheckPopupState()	; break;
            case eState.OPEN_POPUP:		CheckRankupPopup() ; break;
		}
	}

	private void CheckPopupState()
	{
		if (!TownFieldManager.instance.IsStandBy) return;

		if (TownUnitManager.instance.medalCtrl.IsEndState() == false)
		{
			return;
		}

		if (m_popupCtrl == null) return;

		//作成
		m_open_menu_instance = m_popupCtrl.OpenAndGetInstance();
		// From here m_popupCtrl refers to the opened instance, so it stays non-null for as long as
		// the popup is open.
		m_popupCtrl = m_open_menu_instance.GetComponent<PopupController>();
        
		//arg
		if (m_arg_data != null)
		{
			m_popupCtrl.SetData(m_arg_data);
			m_arg_data = null;
		}

		m_state = eState.OPEN_POPUP;
	}

    void CheckRankupPopup()
    {
		// Unity's overloaded null check is true once the instance has been destroyed, which frees
		// the manager for the next popup.
		if ( !m_open_menu_instance )
		{
			m_popupCtrl = null;
			m_state = eState.STANDBY;
		}
    }


    public void AddTownPopup<T>(string prefabPath) where T:PopupController
	{
		this.AddTownPopup<T>(prefabPath,null);
	}

	/// <summary>
	/// 街ポップアップ追加
	/// </summary>
	/// <param name="prefabPath">ポップアップのパス</param>
	public void AddTownPopup<T>(string prefabPath, object _arg) where T:PopupController
	{
		// While a popup is pending or open, new requests are dropped together with their argument.
		if (m_popupCtrl != null)
		{
			return;
		}

		//prefab呼び出し
		this.LoadPrefab<T>(prefabPath);
		m_arg_data = _arg;
	}

	/// <summary>
	/// prefabロード
	/// </summary>
	/// <param name="prefabPath"></param>
	private void LoadPrefab<T>(string prefabPath) where T:PopupController
	{
		if (string.IsNullOrEmpty(prefabPath))
		{
			return;
		}
		
		GameObject popup_prefab = ResourceManager.LoadToLocal<GameObject>(prefabPath);

		if (popup_prefab != null)
		{
			// The prefab must carry a component of type T; if it doesn't, or the load fails,
			// nothing gets queued.
			m_popupCtrl = popup_prefab.GetComponent<T>() as PopupController;
		}
	}
}
