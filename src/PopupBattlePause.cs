/*
 * Fills the in-battle pause menu with the quest name, up to three missions, wave progress, play
 * time, gold and the drops collected so far, and opens the give-up and option popups. Awake loads
 * the treasure prefabs and switches off the child pause button. Start writes the quest and wave
 * text once, while OnEnable rebuilds the gold and drop icons on every opening. All of these share
 * a battle manager that is found lazily by the SceneRoot tag, and the back key unpauses the
 * battle.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class PopupBattlePause : PopupController
{
    /// <summary>
    /// ゴールド宝箱プレハブ生成用データファイルパス
    /// </summary>
    private const string DATA_GOLD_TREASURE_ICON = "Ui/BattleUi/Prefab/BattlePauseItem";

    /// <summary>
    /// シルバー宝箱プレハブ生成用データファイルパス
    /// </summary>
    private const string DATA_SILVER_TREASURE_ICON = "Ui/BattleUi/Prefab/BattlePauseItemSilver";

	/// <summary>
	/// クエスト名
	/// </summary>
	[SerializeField]
	private UILabel	m_quest_name;

	/// <summary>
	/// ミッション1の名前
	/// </summary>
	[SerializeField]
	private UILabel	m_mission1_title;

	/// <summary>
	/// ミッション2の名前
	/// </summary>
	[SerializeField]
	private UILabel	m_mission2_title;

	/// <summary>
	/// ミッション3の名前
	/// </summary>
	[SerializeField]
	private UILabel	m_mission3_title;

	/// <summary>
	/// ミッション1クリア表示
	/// </summary>
	[SerializeField]
	private GameObject	m_mission1_clear;

	/// <summary>
	/// ミッション2クリア表示
	/// </summary>
	[SerializeField]
	private GameObject	m_mission2_clear;

	/// <summary>
	/// ミッション3クリア表示
	/// </summary>
	[SerializeField]
	private GameObject	m_mission3_clear;

	/// <summary>
	/// ゴールド数
	/// </summary>
	[SerializeField]
	private UILabel	m_get_gold;

	/// <summary>
	/// ウェーブ数（現在）
	/// </summary>
	[SerializeField]
	private UILabel	m_wave_count_now;

	/// <summary>
	/// ウェーブ数（最大）
	/// </summary>
	[SerializeField]
	private UILabel	m_wave_count_max;

	/// <summary>
	/// ドロップアイテムグリッド
	/// </summary>
	[SerializeField]
	private UIGrid	m_grid_treasure;

	/// <summary>
	/// ミッション位置管理トランスフォーム
	/// </summary>
    [SerializeField]
    private Transform m_trans_mission;

	/// <summary>
	/// ドロップアイテム位置管理トランスフォーム
	/// </summary>
    [SerializeField]
    private Transform m_trans_items;

	/// <summary>
	/// ミッション１
	/// </summary>
	[SerializeField]
	private GameObject	m_obj_mission1;

	/// <summary>
	/// ミッション２
	/// </summary>
	[SerializeField]
	private GameObject	m_obj_mission2;

	/// <summary>
	/// ミッション３
	/// </summary>
	[SerializeField]
	private GameObject	m_obj_mission3;

	/// <summary>
	/// プレイ時間
	/// </summary>
	[SerializeField]
	private UILabel	m_play_time;

    /// <summary>
    /// ゴールド宝箱アイコン
    /// </summary>
    GameObject m_gold_tresure_icon;
    /// <summary>
    /// シルバー宝箱アイコン
    /// </summary>
    GameObject m_silver_tresure_icon;
    /// <summary>
    /// 開く様の宝箱のリスト
    /// </summary>
    List<TreasureBox> m_treasure_list;

    /// <summary>
    /// バトルマネージャー
    /// </summary>
    BattleManager m_battle_manager;
    /// <summary>
    /// Found on first use from the object tagged SceneRoot and then cached. Unity runs OnEnable
    /// before Start, so both read through this property rather than the field to get a valid
    /// reference.
    /// </summary>
    BattleManager battleManager
    {
        get
        {
            if (m_battle_manager == null)
            {
                m_battle_manager = GameObject.FindGameObjectWithTag("SceneRoot").GetComponent<BattleManager>();
            }
            return m_battle_manager;
        }
    }

    #region protected function
    /// <summary>
    /// Unity calls Awake before the first OnEnable, so the prefabs are in place before
    /// CreateTreasureIcon instantiates them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        //アイコンプレハブ生成
        m_gold_tresure_icon = ResourceManager.LoadToLocal<GameObject>(DATA_GOLD_TREASURE_ICON);
        m_silver_tresure_icon = ResourceManager.LoadToLocal<GameObject>(DATA_SILVER_TREASURE_ICON);

		// マルチタッチ中のポーズを阻止
		ButtonPause	button_pause = this.GetComponentInChildren<ButtonPause>(true);
		if(button_pause != null)
		{
			button_pause.SetPauseOff();
		}
    }
    #endregion

    #region private function

	/// <summary>
	/// Start runs once per component lifetime, so the quest text, the mission text, the wave counts
	/// and the play time reflect the first opening only.
	/// </summary>
	void Start()
	{
		QuestBase quest_data = ServerCache.battleStartData.questData;
		// クエスト名
        m_quest_name.text = quest_data.name;
		// ミッション１
		if( quest_data.mission1_id > 0 )
		{
			// A mission id above 0 fills the row with its text and clear marker; any other id
			// hides the whole row.
			m_mission1_title.text = MissionTextLoader.GetMissionTextByMissionType(quest_data.mission1_id, quest_data.mission1_param);
			m_mission1_clear.SetActive(quest_data.is_cleared_mission1);
		}
		else
		{
			m_obj_mission1.SetActive(false);
		}
		// ミッション２
		if( quest_data.mission2_id > 0 )
		{
			m_mission2_title.text = MissionTextLoader.GetMissionTextByMissionType(quest_data.mission2_id, quest_data.mission2_param);
			m_mission2_clear.SetActive(quest_data.is_cleared_mission2);
		}
		else
		{
			m_obj_mission2.SetActive(false);
		}
		// ミッション３
		if( quest_data.mission3_id > 0 )
		{
			// Mission three's text is revealed only once it is cleared, while its clear marker
			// follows the flag either way.
			if( quest_data.is_cleared_mission3 == true )
			{
				m_mission3_title.text = MissionTextLoader.GetMissionTextByMissionType(quest_data.mission3_id, quest_data.mission3_param);
			}
			else
			{
				//　仕様変更:表示しない
				m_mission3_title.text = "???????";
			}
			m_mission3_clear.SetActive(quest_data.is_cleared_mission3);
		}
		else
		{
			m_obj_mission3.SetActive(false);
		}

		// ミッション位置調整
		if( quest_data.mission1_id == 0 && quest_data.mission2_id == 0 && quest_data.mission3_id == 0 )
		{
			// The mission block is hidden and the items moved to y 0 only when all three ids are
			// exactly 0. A negative id hides its own row but leaves the block and the item
			// position as they are.
			m_trans_mission.gameObject.SetActive(false);

			//　仕様変更:宝箱をポーズメニューの中段に表示する
			//	バトルリザルトではミッションの下に表示
			Vector3	pos = m_trans_items.localPosition;
			// Only y changes; x and z keep their values from the scene.
			pos.y		= 0.0f;
			m_trans_items.localPosition = pos;
		}

		m_wave_count_now.text = battleManager.currentWave.ToString();
		m_wave_count_max.text = battleManager.waveMax.ToString();

		// Play time comes from the static BattleActionManager.playTime and is shown as plain
		// number text, without formatting.
		m_play_time.text = BattleActionManager.playTime.ToString();
	}

    /// <summary>
    /// 開いた時に呼ばれる
    /// </summary>
    void OnEnable()
    {
        // Runs on every opening. Gold is refreshed, and old icons are destroyed before
        // CreateDropItem, so repeated pauses do not stack duplicate icons.
        m_get_gold.text = battleManager.goldTotal.ToString();
        NGUITools.DestroyChildren(m_grid_treasure.transform);
        CreateDropItem();
        
        m_grid_treasure.enabled = true;
    }

    /// <summary>
    /// ドロップアイテムの生成
    /// </summary>
    void CreateDropItem()
    {
        // With no drop list, the grid is left empty after the child cleanup above.
        if (battleManager.dropItemList == null) return;

        // A fresh list is made on each opening; references from the previous opening are dropped
        // along with their destroyed objects.
        m_treasure_list = new List<TreasureBox>();

        // どうしてもtreasure_boxの値でソートしたいから
        List<DropItemInfo> sortedList = new List<DropItemInfo>(battleManager.dropItemList);
        // The list is copied before sorting, so the manager's order is untouched. Ascending
        // treasure_box puts plain drops before gold boxes (1) and silver boxes (2), and the
        // unstable sort may shuffle drops that share a value.
        sortedList.Sort((a, b) =>
        {
            return a.treasure_box.CompareTo(b.treasure_box);
        });

        foreach (var data in sortedList)
        {
            if (data.treasure_box == 1)
            {
                TreasureBox icon = CreateTreasureIcon(m_grid_treasure.transform, data, "Treasure" + data.item_id, true);
                m_treasure_list.Add(icon);
            }
            else if (data.treasure_box == 2)
            {
                TreasureBox icon = CreateTreasureIcon(m_grid_treasure.transform, data, "Treasure" + data.item_id, false);
                m_treasure_list.Add(icon);
            }
            else
            {
                // Values other than 1 or 2 become a plain item icon with its count and are not
                // tracked in m_treasure_list.
                CreateDropItemIcon(m_grid_treasure.transform, data, "DropItem" + data.item_id);
            }
        }
        
        m_grid_treasure.Reposition();
    }

    #region アイコン生成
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

        // Assigning parent keeps the world placement, so the local transform is reset afterwards
        // for the grid to position.
        work.transform.parent = _parent;
        work.transform.localPosition = Vector3.zero;
        work.transform.localRotation = Quaternion.identity;
        work.transform.localScale = Vector3.one;
        work.name = _name;

        // A TreasureBox is added when the prefab lacks one, so SetDropItemData always has a
        // target.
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
        // Sets Main2D on the icon and its children, where the continue popup uses Popup2D.
        OKUtility.SetLayerRecursive(icon.gameObject, "Main2D");
        // ドロップをタッチで情報を見れるように作ったから
        GameClass.ItemInfo.ItemData item = ServerCache.cacheGameData.itemInfo.Find(_item_data.item_id);
        icon.SetButtonEvent(this, "OpenPopupItemInfo", item);
        EventDelegate longPressEventDelegate = new EventDelegate(this, "OpenPopupItemInfo");
        // Tap and long press both open the item info popup with the item that was looked up, which
        // is passed as the first parameter of the delegate built by name.
        longPressEventDelegate.parameters[0].value = item;
        icon.SetLongPress(longPressEventDelegate);
    }
    #endregion

    /// <summary>
    /// ポップアップアイテムインフォを開く
    /// </summary>
    /// <param name="_item"></param>
    void OpenPopupItemInfo(GameClass.ItemInfo.ItemData _item)
    {
        // なんかポップアップが開く時にバグるから
        if (!PopupListManager.instance.hasOpenedPopup<PopupItemInfo>())
        {
            // Reached only when no item info popup is open, so a single one is shown at a time.
            SoundUtil.PlaySE_PositiveButton();
            PopupListManager.instance.Open<PopupItemInfo>(_item);
        }
    }

	//----------------------------------------------------
	//（クリックイベント）リタイア
	public void OnPressGiveUp()
	{
		// There are two gates, the popup list check on the popup that contains this transform and
		// then the battle's pause flag. Failing either returns with no sound and no popup.
		if(!PopupListManager.instance.IsActivePopupORNothingActivePopup( PopupListManager.FindParentPopup(this.transform) ))
			return;
		
		if(!battleManager.isPaused)
		{
			return;
		}
		
		SoundUtil.PlaySE_PositiveButton();
		
		PopupListManager.instance.Open<PopupGiveUpConfirmation>();
	}
	//（クリックイベント）オプション
	public void OnPressOption()
	{
		// Uses the same two gates as give up, then opens the option popup.
		if(!PopupListManager.instance.IsActivePopupORNothingActivePopup( PopupListManager.FindParentPopup(this.transform) ))
			return;
		
		if(!battleManager.isPaused)
		{
			return;
		}
		
		SoundUtil.PlaySE_PositiveButton();
		
		PopupListManager.instance.Open<PopupOption>();
	}

    #endregion

    #region public function
    public override bool OnPushBackButton() 
	{
		// Returns false without touching the pause while this popup is not opened. Otherwise the
		// battle resumes through PauseOffSafe rather than by closing the popup here.
		if(!this.IsOpened())
		{
			return false;
		}

		battleManager.PauseOffSafe();
		return true;
    }
    #endregion
}
