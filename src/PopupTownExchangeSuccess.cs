/*
 * Plays the result of a town item exchange: the NPC's item and the player's materials swap places,
 * then a success animation runs and the popup closes. exchangeIndex must be set before loading.
 * IsFinishLoad builds the NPC item icon, one cloned slot per required material, the favourite unit
 * icon and the player's name, then starts the animation coroutine. Each material clone goes into
 * m_attach_need_item_list, which the coroutine walks in order to stagger their animations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopupTownExchangeSuccess : PopupController
{

    // 定数
    // 素材が終了してから再生時間
    private const float WAIT_ANIME_SECOND = 0.5f;

    //================================
    // 引数として渡ってきている
    //================================
    // どこを交換しろ
    private int m_exchange_index = 0;
    /// <summary>
    /// Selects the exchange entry read by both item icon setup methods.
    /// </summary>
    public int exchangeIndex
    {
        set { m_exchange_index = value; }
    }

    //================================
    // インスペクタ参照
    //================================
    // 添付する場所
    [SerializeField]
    private GameObject m_attach_player_icon = null;
    [SerializeField]
    private GameObject m_attach_player_item = null;
    [SerializeField]
    private GameObject m_attach_npc_item = null;

    [SerializeField]
    private Animator m_animator_success = null;

    [SerializeField]
    private UILabel m_label_player_name = null;

	/// <summary>
	/// Filled by SetItemIconPlayer in exchange-list order; the coroutine reads index 0 and the last
	/// index, so at least one material is expected.
	/// </summary>
	List<GameObject> m_attach_need_item_list = new List<GameObject>();

    // ロード
    protected override void Load()
    {
        base.Load();
    }

    // ロード終わったら
    protected override bool IsFinishLoad()
    {
        base.IsFinishLoad();
		SetItemIconNpc ();
		SetItemIconPlayer ();
        SetPlayerIcon();
        m_label_player_name.text = ServerCache.cacheUserData.nickname;
        this.StartCoroutine( _PlayExchangeItemAction() );

        return true;
    }

	// 交換対象になっているアイテム設定
	void SetItemIconNpc()
	{
		GameClass.UserTownExchangeItem exchange_item = TownUtility.GetUserTownExchangeItem( m_exchange_index );
        GameClass.ItemInfo.ItemData need_item_data = ServerCache.cacheGameData.itemInfo.Find( exchange_item.item_id );

        Transform parent = m_attach_npc_item.transform;
        // Shows how many of the exchanged item the player currently holds rather than a fixed
        // count.
        need_item_data.count = TownUtility.GetItemNum( exchange_item.item_id );
        // The id is zero-padded to two digits, so id 5 gives the name IconItemTown05.
        IconItem icon = IconItem.Create( parent, "IconItemTown" + exchange_item.item_id.ToString("D2") );
        icon.SetLongPress( new EventDelegate( () =>
            {
                SoundUtil.PlaySE_PositiveButton();
                PopupListManager.instance.Open<PopupItemInfo>(need_item_data).SetView( PopupItemInfo.eViewType.DETAIL );
            }));
        icon.SetData(need_item_data);
        // Moves the icon and all its children to the Popup2D layer so it renders with the popup.
        OKUtility.SetLayerRecursive(icon.gameObject, "Popup2D");
    }

	// 交換する素材のアイテム設定
	void SetItemIconPlayer()
	{
		List<GameClass.UserTownExchangeItem> exchange_item_list = TownUtility.GetUserTownExchangeItemList (m_exchange_index );
		int anime_list_num = 1;
		foreach (GameClass.UserTownExchangeItem exchange_item in exchange_item_list) {
			
			// ゲームオブジェクトコピーして追加
			var need_item = GameObject.Instantiate ( m_attach_player_item );
			// Each clone copies the template's parent, position and scale; the template itself is
			// never added to the list or animated.
			need_item.transform.parent = m_attach_player_item.transform.parent;
			need_item.transform.localPosition = m_attach_player_item.transform.localPosition;
			need_item.transform.localScale = m_attach_player_item.transform.localScale;
			need_item.name = anime_list_num.ToString (); // 名前を数字にする

			m_attach_need_item_list.Add (need_item);

			GameClass.ItemInfo.ItemData need_item_data = ServerCache.cacheGameData.itemInfo.Find( exchange_item.need_item_id );
			// Displays the amount this exchange requires rather than the amount held.
			need_item_data.count = exchange_item.item_count;

            // The icon is placed under the clone's Attach child, so that child must exist in the
            // template.
            Transform parent = need_item.transform.FindChild("Attach");
            IconItem icon = IconItem.Create(parent, "IconItemTown" + exchange_item.need_item_id.ToString("D2"));
            icon.SetData( need_item_data );
            icon.SetLongPress( new EventDelegate( () =>
                {
                    SoundUtil.PlaySE_PositiveButton();
                    PopupListManager.instance.Open<PopupItemInfo>(need_item_data).SetView( PopupItemInfo.eViewType.DETAIL );
                } ) );
            OKUtility.SetLayerRecursive( icon.gameObject, "Popup2D" );
		}
	}

    void SetPlayerIcon()
    {
        // プレイヤーアイコン添付
        IconUnit icon = IconUnit.Create(m_attach_player_icon.transform, "UnitIcon");
        OKUtility.SetLayerRecursive(icon.gameObject, "Popup2D");
        GameClass.UserUnit unit = System.Array.Find<GameClass.UserUnit>(ServerCache.cacheGameData.userUnits,
            data =>
            {
                return data.id == ServerCache.cacheUserData.favorite_unit_id;
            });
        // If no unit matches the favourite id, the icon is created but left without data.
        if (unit != null)
        {
            icon.SetData(unit);
            icon.SetActiveSetDeck(false);
            icon.SetActiveFrame(false);
            icon.SetActiveStatusFrame(true);
        }
    }

    /// <summary>
    /// アイテム交換アニメーション
    /// </summary>
	IEnumerator _PlayExchangeItemAction()
	{
        Animator popup_animator = this.gameObject.GetComponent<Animator>();
        AnimatorStateInfo info = popup_animator.GetCurrentAnimatorStateInfo(0);
        // Waits for the popup's own animation on layer 0 to finish before any item moves.
        while( info.normalizedTime < 1.0f )
        {
            info = popup_animator.GetCurrentAnimatorStateInfo(0);
            yield return null;
        }

        Animator npc_item_animator = m_attach_npc_item.transform.parent.GetComponent<Animator>();
        npc_item_animator.Play("ToPlayer", 0, 0.0f);
        int list_count = 0;
        float anime_wait_time = 0.0f;

        // The first material starts together with the NPC item; the rest follow one by one.
        Animator player_item_animator = m_attach_need_item_list[list_count].transform.GetComponent<Animator>();
        player_item_animator.Play("ToNpc", 0, 0.0f);
        ++list_count;
        while (list_count < m_attach_need_item_list.Count)
        {
            // 0.5秒ごとに待つ
            anime_wait_time += UnityEngine.Time.deltaTime;
            // The timer resets to 0 instead of subtracting. At about 0.0167 s per frame (60 fps)
            // each next material starts after roughly 30 frames, so three materials start near 0,
            // 0.5 and 1.0 s.
            if (anime_wait_time >= WAIT_ANIME_SECOND)
            {
                player_item_animator = m_attach_need_item_list[list_count].transform.GetComponent<Animator>();
                player_item_animator.Play("ToNpc", 0, 0.0f);
                ++list_count;
                anime_wait_time = 0.0f;
            }

            yield return null;
        }

        // 最後の素材を待つ
        int last_anime_count = m_attach_need_item_list.Count - 1;
        // Only the last-started material is awaited, since every earlier one started before it.
        player_item_animator = m_attach_need_item_list[last_anime_count].transform.GetComponent<Animator>();
        info = player_item_animator.GetCurrentAnimatorStateInfo(0);
        while (info.normalizedTime < 1.0f)
        {
            info = player_item_animator.GetCurrentAnimatorStateInfo(0);
            yield return null;
        }

        // 時間の計算しない！
        m_animator_success.Play("Success", 0, 0.0f);
        // Update(0) applies the Play at once, so the state info read next belongs to Success
        // rather than the previous state.
        m_animator_success.Update(0.0f);
        info = m_animator_success.GetCurrentAnimatorStateInfo(0);
        while (info.normalizedTime < 1.0f)
        {
            info = m_animator_success.GetCurrentAnimatorStateInfo(0);
            yield return null;
        }

        // The popup closes only after the Success clip completes.
        Close();
    }
}
