/*
 * Capsule exchange screen. Load takes the lineup cached by the lineup request singleton or fetches
 * it, and DrawLineupItems clones a row template for each visible prize into a grid.
 * ServerExchangePrize sends the exchange for the prize stored through selectExchangeItem. A static
 * _instance set in Awake lets rows reach the live manager; with no manager, the static accessors
 * return null or do nothing. After a successful exchange the returned lineup replaces the array
 * and the grid is redrawn, unless a weapon reward jumps to the character receive scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// カプセル交換HOME.
/// </summary>
public class CapsuleShopManager : AbstractGachaManager
{
	/// <summary>交換アイテム.</summary>
	public class ExchangePrize
	{
		public int					id;						// 交換アイテムの管理番号
		public GameClass.eAssetType	product_type = GameClass.eAssetType.ITEM;			// 交換アイテムの種別
		public int					target_id;				// 交換アイテムの管理番号
		public int					value;					// 交換アイテムの取得数
		public int					payment_type;			// 支払い方法の他種別
		public int					payment_item_id;		// 支払い方法のアイテム管理番号
		public int					price;					// 支払い方法の消費数
		public int					exchange_count;			// 交換可能数
		public string				start_date = string.Empty;				// 開始日時 YYYY/MM/DD hh:mm:ss.
		public string 				end_date = string.Empty;				// コンテンツが見られなくなる終了日時 YYYY/MM/DD hh:mm:ss.
		public bool					complete;				// 交換回数が最大か
		public int 					event_time_id = 0;		// 期間制限イベントの場合、イベントIDがセットされる。
	}

	private static CapsuleShopManager      _instance = null;
	[SerializeField] private UIGrid       m_grid;
	[SerializeField] private CapsuleShopExchangeItem       m_item_original;
	private List<CapsuleShopExchangeItem>  m_exchange_prize_list = new List<CapsuleShopExchangeItem>();
	private ExchangePrize[]                m_exchange_prizes;
	private ExchangePrize                  m_select_exchange_item;
	
	public static ExchangePrize selectExchangeItem
	{
		get { return _instance ? _instance.m_select_exchange_item : null ; }
		set
		{
			if (_instance) {
				_instance.m_select_exchange_item = value;
			}
		}
	}


	private void Awake()
	{
		_instance = this;
	}

	protected override void Load()
	{
		if (!GlobalObject.Instance.isStandby)	{
			return;
		}
		// Fetches when the cached array is null or empty, or when IsNeedReload for CAPSULE_SHOP
		// returns false. Otherwise it draws the cache and finishes loading at once. Both paths
		// call base.Load for the footer.
		m_exchange_prizes = ServerManagerSingleton<ServerManager.GetExchangeShopLineupItem>.instance.GetExchangeItems;
		//取引可能交換アイテムがない場合などは、通信を行う
		if (m_exchange_prizes == null || m_exchange_prizes.Length <= 0
			|| !GlobalObject.Instance.serverDataReloadManager.IsNeedReload(ServerDataReloadManager.ePlace.CAPSULE_SHOP))
        {
            StartCoroutine(GetExchangeShopInfo());
			base.Load();
		}
		else {
			DrawLineupItems();
			base.Load();
			base.LoadWait();
		}
	}

	/// <summary>
	/// Empty, so a virtual LoadWait call does nothing. The base step runs where this class calls
	/// base.LoadWait explicitly, after the lineup is drawn.
	/// </summary>
	protected override void LoadWait()
	{
	}

	private IEnumerator GetExchangeShopInfo()
	{
		ServerManagerSingleton<ServerManager.GetExchangeShopLineupItem>.instance.AnimationType = ConnectingPanel.eType.OUT_SIDE;
		ServerManagerSingleton<ServerManager.GetExchangeShopLineupItem>.instance.Request(GlobalObject.Instance.user_guid);
        // Polls once per frame until the request ends. On failure, the YES_RETRY dialog's callback
        // starts a fresh coroutine from the top.
        while (!ServerManagerSingleton<ServerManager.GetExchangeShopLineupItem>.instance.IsFinished())
        {
            yield return null;
        }
		if (ServerManagerSingleton<ServerManager.GetExchangeShopLineupItem>.instance.isSuccess ) 
		{
			// Reflection runs before GetExchangeItems is read. The fetch's server time is stored
			// before base.LoadWait ends loading.
			ServerManagerSingleton<ServerManager.GetExchangeShopLineupItem>.instance.Reflection();
			m_exchange_prizes = ServerManagerSingleton<ServerManager.GetExchangeShopLineupItem>.instance.GetExchangeItems;
			DrawLineupItems();
			GlobalObject.Instance.serverDataReloadManager.capsule_shop_get_data = GlobalObject.Instance.serverTime.serverDateTime;
			base.LoadWait();
		}
		else {
			ServerErrorManager.Setup(
                ServerManagerSingleton<ServerManager.GetExchangeShopLineupItem>.instance.GetErrorData(),
                ServerErrorManager.eButtonType.YES_RETRY,
                () => 
                {
                    StartCoroutine(GetExchangeShopInfo());
                });
		}
	}

	private IEnumerator ServerAccessExchangePrize()
	{
		// Sends the id of the prize stored through selectExchangeItem, which OnClickExchange sets.
		ServerManagerSingleton<ServerManager.ExchangePrize>.instance.Request(selectExchangeItem.id);
		while (!ServerManagerSingleton<ServerManager.ExchangePrize>.instance.IsFinished())
		{
			yield return null;
		}
		// 通信成功
		if (ServerManagerSingleton<ServerManager.ExchangePrize>.instance.isSuccess) {
			ServerManagerSingleton<ServerManager.ExchangePrize>.instance.Reflection();
			m_exchange_prizes = ServerManagerSingleton<ServerManager.ExchangePrize>.instance.GetExchangeItems();
			GameClass.ReceiveReward rewardData = ServerManagerSingleton<ServerManager.ExchangePrize>.instance.GetReceiveDatas();
			//キャラゲット演出へ
			if (rewardData.origine_content_type == GameClass.eAssetType.WEAPON) {
				CharacterReceiveManager.SetData(BootLoader.Scenes.CapsuleShop, rewardData.overlap_weapons[0]);
				BootLoader.SceneBoot(BootLoader.Scenes.CharacterReceive);
				yield break;
			}
			DrawLineupItems();
			PopupListManager.instance.Open<PopupCommonRewardRecieve>(ServerManagerSingleton<ServerManager.ExchangePrize>.instance.GetReceiveDatas());
		}
		else {
			ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.ExchangePrize>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY,
				() =>
				{
					StartCoroutine(ServerAccessExchangePrize());
				});
		}
	}

	private void DrawLineupItems()
	{
		m_item_original.gameObject.SetActive(false);
		foreach (var item in m_exchange_prize_list) {
			// Unparenting takes the rows out of the grid at once. Destroy only removes them at the
			// end of the frame, so Reposition below would otherwise still lay them out.
			item.transform.SetParent(null);
			Object.Destroy(item.gameObject);
		}
		m_exchange_prize_list.Clear();
		// The index is the position in the full array, counted before any skip, so names can have
		// gaps: showing prizes 0 and 2 gives ExchangeItem0 and ExchangeItem2.
		foreach (var item in System.Linq.Enumerable.Select(m_exchange_prizes, (value, index) => new { value, index })) {
			// A prize with event_time_id above 0 is hidden while its event is disabled; 0 skips
			// this check.
			if (item.value.event_time_id > 0 && !EventManager.IsEnableEventById(item.value.event_time_id)) {
				continue;
			}
			// 終了日時が指定されてない場合は無期限.
			var isStartDate = !string.IsNullOrEmpty(item.value.end_date);
			// 開始日時までの経過時間
			var startRemainTime = TownUtility.GetRemainTimeSec(item.value.start_date);
			// 終了日時までの経過時間
			var myRemainTime = TownUtility.GetRemainTimeSec(item.value.end_date);
			// Only prizes with an end_date are filtered by time. A start value at or above 0, or
			// an end value at or below 0, hides them. Prizes without end_date show whatever their
			// start_date.
			if (isStartDate && (startRemainTime >= 0 || myRemainTime <= 0)) {
				continue;
			}
			CapsuleShopExchangeItem exchangeItem = GameObject.Instantiate(m_item_original);
			exchangeItem.name = "ExchangeItem" + item.index;
			exchangeItem.transform.SetParent(m_grid.transform);
			exchangeItem.transform.localPosition = Vector3.zero;
			exchangeItem.transform.localRotation = Quaternion.identity;
			exchangeItem.transform.localScale    = Vector3.one;
			exchangeItem.gameObject.SetActive(true);
			exchangeItem.SetData(item.value);

			OKUtility.SetLayerRecursive(exchangeItem.gameObject, m_grid.gameObject.layer);
			m_exchange_prize_list.Add(exchangeItem);
		}
		m_grid.Reposition();
	}

	public static void ServerExchangePrize()
	{
        // With no live manager the call is ignored and no request is sent.
        if ( _instance ) {
			_instance.StartCoroutine(_instance.ServerAccessExchangePrize());
		}
	}
}
