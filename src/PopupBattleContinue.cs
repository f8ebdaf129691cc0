/*
 * Offers the choice to continue or give up during a battle, and shows the player's jewels, the
 * gold earned, the continue cost and the drops collected so far. Awake loads the gold and silver
 * treasure prefabs, which Init, called from Load, later instantiates into the item grid. Continue
 * checks jewels locally, then blocks input and polls a server request from a coroutine. Success
 * restarts the battle with revival and closes the popup; failure leads to a shop prompt or a
 * server error popup with retry. Give up tells the battle manager and closes.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class PopupBattleContinue : PopupController
{
    /// <summary>
    /// ゴールド宝箱プレハブ生成用データファイルパス
    /// </summary>
    private const string DATA_GOLD_TREASURE_ICON = "Ui/BattleUi/Prefab/BattlePauseItem";

    /// <summary>
    /// シルバー宝箱プレハブ生成用データファイルパス
    /// </summary>
    private const string DATA_SILVER_TREASURE_ICON = "Ui/BattleUi/Prefab/BattlePauseItemSilver";

    [SerializeField]
    private UIButton m_button_yes;
    [SerializeField]
    private UIButton m_button_no;
    [SerializeField]
    private GameObject m_obj_item;
    [SerializeField]
    private UIGrid m_parent_item;

    /// <summary>
    /// Looks up BattleManager through a cache configured with the name "Battle". Every battle read
    /// and command in this popup goes through Cache.
    /// </summary>
    private CacheComponent<BattleManager> m_battle_manager = new CacheComponent<BattleManager>("Battle", FindType.Find, null);

    /// <summary>
    /// ゴールド宝箱アイコン
    /// </summary>
    GameObject m_gold_tresure_icon;
    /// <summary>
    /// シルバー宝箱アイコン
    /// </summary>
    GameObject m_silver_tresure_icon;
    /// <summary>
    /// 宝箱のリスト
    /// </summary>
    List<TreasureBox> m_treasure_list;
    
	#region protected function
    /// <summary>
    /// CreateTreasureIcon instantiates these two prefabs, so they need to be loaded before Init
    /// builds the drop icons.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        //アイコンプレハブ生成
        m_gold_tresure_icon = ResourceManager.LoadToLocal<GameObject>(DATA_GOLD_TREASURE_ICON);
        m_silver_tresure_icon = ResourceManager.LoadToLocal<GameObject>(DATA_SILVER_TREASURE_ICON);
    }

    protected override void Load()
    {
        base.Load();
        
        Init();
    }
	#endregion

	#region private function
	/// <summary>
	/// 初期化
	/// </summary>
	private void Init()
	{
		//イベント登録
		EventDelegate.Add(m_button_yes.onClick, new EventDelegate(this, "OnClickContinue"));
		// Both buttons are bound by method name, so renaming OnClickContinue or OnClickGiveup
		// breaks the binding.
		EventDelegate.Add(m_button_no.onClick, new EventDelegate(this, "OnClickGiveup"));
		RefreshJewelCount();

        // Gold is the battle manager's running total at the moment the popup loads; nothing shown
        // here refreshes it afterwards.
        transform.Find("TransformObject/Coin/Lbl1_Coin").GetComponent<UILabel>().text = string.Empty + m_battle_manager.Cache.goldTotal;
		
        m_button_yes.transform.Find("Lbl1_Count").GetComponentInChildren<UILabel>(true).text = string.Empty + ServerCache.battleStartData.continue_cost;
		
		CreateDropItem();
		
        m_parent_item.enabled = true;
	}

	/// <summary>
	/// Also serves as the orb shop's close callback, so the jewel count catches up after a
	/// purchase.
	/// </summary>
	private void RefreshJewelCount()
	{
		transform.Find("TransformObject/Orb/Lbl1_Orb").GetComponent<UILabel>().text = ServerCache.cacheUserData.jewel.ToString();
	}

	/// <summary>
	/// クリックイベント：コンティニュー
	/// </summary>
	public void OnClickContinue()
	{
		SoundUtil.PlaySE_PositiveButton();
		
		// Local pre-check: a cost of 5 with 4 jewels goes straight to the shortage prompt without
		// any request, while 5 against 5 proceeds. The server result in ContinueServerAccess can
		// still reject it.
		if( ServerCache.battleStartData.continue_cost > ServerCache.cacheUserData.jewel )
		{
			ContinueFailed();
			return;
		}
		
		ContinueRequest();
	}
	public void ContinueExecute()
	{
		// Revival is flagged on the battle manager before the popup closes.
		m_battle_manager.Cache.SetRestartRevival();
		Close();
	}
	public void ContinueFailed()
	{
		// 仕様変更。直接オーブショップを開かせずに、しおりの船に飛んでもらう
		PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam(
			PopupCommonWindow.eButtonType.OK_CANCEL,
			StaticTextLoader.GetCommonTextByKey("GachaNotEnoughShioriPopupTitle"),
			StaticTextLoader.GetCommonTextByKey("GachaNotEnoughShioriPopupContents")
			);
		
		GameObject popupObject = ResourceManager.LoadToLocal<PopupCommonWindow>("Popup/PopupCommonWindow").OpenByChildAndGetInstance();
		PopupCommonWindow popup = popupObject.GetComponent<PopupCommonWindow>();
		popup.SetData(param);
		
		// OK is bound by name to OpenPopupShioriShip, which opens the orb shop.
		popup.SetOkButtonEvent(this, "OpenPopupShioriShip");
	}

	public void OpenPopupShioriShip()
	{
		GameObject popupObject = ResourceManager.LoadToLocal<PopupOrbShop>("Popup/PopupOrbShop").OpenByChildAndGetInstance();
		PopupOrbShop popup = popupObject.GetComponent<PopupOrbShop>();
		
		// When the shop closes, only the jewel label is reread. The continue is not retried, so
		// the player presses continue again.
		EventDelegate ed = new EventDelegate(this.RefreshJewelCount);
		
		popup.SetCloseEvent(ed);
	}
	
	/// <summary>
	/// クリックイベント:ギブアップ
	/// </summary>
	public void OnClickGiveup()
	{
		SoundUtil.PlaySE_NegativeButton();
		
		// Giving up only flags the battle manager and closes; no server call is made from this
		// popup.
		m_battle_manager.Cache.SetGiveup();
		Close();
	}

    /// <summary>
    /// ドロップアイテムの生成
    /// </summary>
    void CreateDropItem()
    {
        // With no drop list, no icons are built and m_treasure_list is left as it was.
        if (m_battle_manager.Cache.dropItemList == null) return;

        m_treasure_list = new List<TreasureBox>();

        // どうしてもtreasure_boxの値でソートしたいから
        List<DropItemInfo> sortedList = new List<DropItemInfo>(m_battle_manager.Cache.dropItemList);
        sortedList.Sort((a, b) =>
        {
            return a.treasure_box.CompareTo(b.treasure_box);
        });

        foreach (var data in sortedList)
        {
            if (data.treasure_box == 1)
            {
                TreasureBox icon = CreateTreasureIcon(m_parent_item.transform, data, "Treasure" + data.item_id, true);
                m_treasure_list.Add(icon);
            }
            else if (data.treasure_box == 2)
            {
                TreasureBox icon = CreateTreasureIcon(m_parent_item.transform, data, "Treasure" + data.item_id, false);
                m_treasure_list.Add(icon);
            }
            else
            {
                // Any treasure_box value other than 1 or 2 becomes a plain item icon with its
                // count, and it is not added to m_treasure_list.
                CreateDropItemIcon(m_parent_item.transform, data, "DropItem" + data.item_id);
            }
        }

        m_parent_item.Reposition();
    }
    /// <summary>
    /// 宝箱のアイコンを生成
    /// </summary>
    /// <param name="_parent"></param>
    /// <param name="_item_data"></param>
    TreasureBox CreateTreasureIcon(Transform _parent, DropItemInfo _item_data, string _name,bool is_gold =true)
    {
        GameObject work = null;
        if (is_gold == true)
        {
            work = GameObject.Instantiate(m_gold_tresure_icon) as GameObject;
        }
        else
        {
            work = GameObject.Instantiate(m_silver_tresure_icon) as GameObject;
        }

        // Assigning parent keeps the world transform, so local position, rotation and scale are
        // reset afterwards, letting the grid's Reposition lay the icon out.
        work.transform.parent = _parent;
        work.transform.localPosition = Vector3.zero;
        work.transform.localRotation = Quaternion.identity;
        work.transform.localScale = Vector3.one;
        work.name = _name;

        // A prefab without TreasureBox gets one added, so the caller always receives a component
        // to register.
        TreasureBox temp = work.GetComponent<TreasureBox>();

        if (temp == null)
        {
            temp = work.AddComponent<TreasureBox>();
        }

        temp.SetDropItemData(_item_data);

        return temp;
    }
    /// <summary>
    /// ドロップアイテムを生成
    /// </summary>
    /// <param name="_parent"></param>
    /// <param name="_item_data"></param>
    void CreateDropItemIcon(Transform _parent, DropItemInfo _item_data, string _name)
    {
        IconItem icon = IconItem.Create(_parent, _name);
        icon.SetData(_item_data);
        icon.SetActive_Count(true, _item_data.get_count);
        // Sets the layer on the icon and all of its children. The pause screen uses Main2D for the
        // same icons.
        OKUtility.SetLayerRecursive(icon.gameObject, "Popup2D");
        // ドロップをタッチで情報を見れるように作ったから
        GameClass.ItemInfo.ItemData item = ServerCache.cacheGameData.itemInfo.Find(_item_data.item_id);
        icon.SetButtonEvent(this, "OpenPopupItemInfo", item);
        EventDelegate longPressEventDelegate = new EventDelegate(this, "OpenPopupItemInfo");
        // The delegate built by name has its first parameter set to the item, so OpenPopupItemInfo
        // receives it when the long press fires.
        longPressEventDelegate.parameters[0].value = item;
        icon.SetLongPress(longPressEventDelegate);
    }

    /// <summary>
    /// ポップアップアイテムインフォを開く
    /// </summary>
    /// <param name="_item"></param>
    void OpenPopupItemInfo(GameClass.ItemInfo.ItemData _item)
    {
        // なんかポップアップが開く時にバグるから
        if (!PopupListManager.instance.hasOpenedPopup<PopupItemInfo>())
        {
            // Reached only when no item info popup is already open, so repeated taps, or a tap
            // followed by a long press, open just one.
            SoundUtil.PlaySE_PositiveButton();
            PopupListManager.instance.Open<PopupItemInfo>(_item);
        }
    }
	#endregion

	#region protected function
	public void ContinueRequest()
	{
		// Input stays blocked for the whole request and is released at the end of
		// ContinueServerAccess in every outcome. A retry calls this method again and blocks input
		// anew.
		GlobalObject.Instance.blinderPanel.SetInputStealer(true);

		StartCoroutine(this.ContinueServerAccess());
	}
	private System.Collections.IEnumerator ContinueServerAccess()
	{
		ServerManager.BattleContinue.instance.RequestDontAnim(GlobalObject.Instance.user_guid);
		// Polls once per frame until the request reports that it has finished.
		while( !ServerManager.BattleContinue.instance.IsFinished() )
		{
			yield return null;
		}

		if(ServerManager.BattleContinue.instance.isSuccess)
		{
			// Reflection applies the server result. A false return leads to the same shortage
			// prompt as the local jewel check.
			bool ok = ServerManager.BattleContinue.instance.Reflection();
			if(ok)
			{
				this.ContinueExecute();
			}
			else // ベリー不足
			{
				ContinueFailed();
			}
		}
		else
		{//エラー処理
			// A failed request opens an error popup whose retry is wired to ContinueRequest, so
			// the whole request runs again from the start.
			ServerErrorManager.Setup(
				ServerManager.BattleContinue.instance.GetErrorData(),
				ServerErrorManager.eButtonType.RETRY,
				new PopupServerError.RetryMethod(this.ContinueRequest),
				null
			);
		}

		GlobalObject.Instance.blinderPanel.SetInputStealer(false);
	}
	#endregion
	
	#region public function
	/// <summary>
	/// Returns true without continuing, giving up or closing; leaving this popup takes one of its
	/// two buttons.
	/// </summary>
	public override bool OnPushBackButton() 
	{
		return true;
	}
	#endregion
}
