/*
 * Drives one exchange round at an exchange building through a five-state machine that Update
 * advances each frame. StartExchange sends the ship out, and when the ship controller reports its
 * phase ended the round waits for a tap. OnTouch then sends the exchange request to the server,
 * and a successful reply opens a reward popup whose closing returns the round to idle. Initialize
 * must run first: it looks up the ship and baggage scene objects and, if the cached user data
 * already holds a reserved exchange item, resumes straight in the tap-wait state. m_reserved_index
 * carries the chosen order number between these steps.
 */
using System.Collections.Generic;
using GameClass;
using UnityEngine;

public class ExchangeController
{
	private const int EXCHANGE_ITEM_NUM_MAX = 8;

	private StateMachine<eState> m_sm;
	private TownShipController m_ship_controller;
	private TownShipBaggage m_baggage;
	/// <summary>
	/// Order number of the item being exchanged, set by StartExchange or Initialize and sent to the
	/// server once the tap is handled.
	/// </summary>
	private int m_reserved_index;
	private ServerConnectController m_connect_ctrl;
	private uint m_icon_id;
	private UserTownExchangeItem m_cache_exchanged_item;
	private TownBuildingExchangeItem m_building;
	private PopupController m_open_popup_ctrl;
	private ReceiveReward m_receive_reward;

	public ExchangeController(TownBuildingExchangeItem _building)
	{
		m_building = _building;
		m_sm = new StateMachine<eState>(eState.IDLE);
		m_sm.Add(eState.IDLE, StmIdleUpdate);
		m_sm.Add(eState.MOVING_SHIP, StmMovingShipUpdate, null, null, StmMovingShipEnter);
		m_sm.Add(eState.TAP_WAIT_ON_BACK_SHIP, StmTapWaitOnBackShipUpdate, null, null, StmTapWaitOnBackShipEnter, StmTapWaitOnBackShipExit);
		m_sm.Add(eState.SERVER_TRADE_EXCHANGE, StmServerTradeReceiveUpdate, null, null, StmServerTradeReceiveEnter);
		m_sm.Add(eState.ACTION_TRADE, StmActionTradeUpdate, null, null, StmActionTradeEnter);
	}

	public bool isIdle { get { return m_sm.stateCur == eState.IDLE; } }
	public bool isTrading { get { return m_sm.stateCur != eState.IDLE; } }
	public bool isMovingShip { get { return m_sm.stateCur == eState.MOVING_SHIP; } }
	public bool isArrived { get { return m_sm.stateCur == eState.TAP_WAIT_ON_BACK_SHIP; } }

	public void Initialize()
	{
		var oCargo = TownFieldManager.instance.GetAdditionalObject("ship10");
		if (oCargo != null)
		{
			m_ship_controller = oCargo.GetComponent<TownShipController>();
		}

		var oBaggage = TownFieldManager.instance.GetAdditionalObject("Baggage01");
		if (oBaggage != null)
		{
			m_baggage = oBaggage.GetComponent<TownShipBaggage>();
			m_baggage.SetActivateImmediate(false);
		}

		// Only the first reserved entry found is resumed; later reserved entries in the list are
		// not consulted.
		List<UserTownExchangeItem> lst = GlobalObject.Instance.serverTownUserChache.user_town_exchange_items.FindAll(o => TownUtility.isReserved(o));
		if (lst != null && lst.Count > 0)
		{
			m_reserved_index = lst[0].order_num;
			// Entering tap-wait runs its enter step, so the baggage, search icon and building
			// arrival state come back after a reload without the ship moving again.
			m_sm.ChangeState(eState.TAP_WAIT_ON_BACK_SHIP);
			if (m_ship_controller != null)
			{
				m_ship_controller.HaveCargo();
			}
			return;
		}
		m_sm.ChangeState(eState.IDLE);
	}

	public void Update()
	{
		m_sm.ExecUpdate();
	}

	void StmIdleUpdate()
	{

	}

	void StmMovingShipEnter()
	{
		if (m_ship_controller != null)
		{
			m_ship_controller.StartMove();
		}
	}

	void StmMovingShipUpdate()
	{
		// With no ship controller this condition never holds, so the round stays in MOVING_SHIP.
		if (m_ship_controller != null && m_ship_controller.isPhaseEnd)
		{
			m_sm.ChangeState(eState.TAP_WAIT_ON_BACK_SHIP);
		}
	}

	void StmTapWaitOnBackShipEnter()
	{
		if (m_baggage != null)
		{
			m_baggage.SetActivate(true);
		}
		if (TownPopupManager.instance.medal_search != null)
		{
			m_icon_id = TownPopupManager.instance.medal_search.AddIcon(m_building);
		}
		m_building.OnArrived();
	}

	void StmTapWaitOnBackShipUpdate()
	{

	}

	/// <summary>
	/// Undoes the enter step; the stored icon id is reset only when the medal search popup exists.
	/// </summary>
	void StmTapWaitOnBackShipExit()
	{
		m_building.OnArrivedEnd();
		if (TownPopupManager.instance.medal_search != null)
		{
			TownPopupManager.instance.medal_search.RemoveIcon(m_icon_id);
			m_icon_id = 0;
		}
	}

	void StmServerTradeReceiveEnter()
	{
		// The item is read before the request so the reward popup can still show it after the
		// server has applied the exchange.
		m_cache_exchanged_item = TownUtility.GetUserTownExchangeItem(m_reserved_index);

		m_connect_ctrl = ServerManager.SetTownExchangeItem.instance.Request(
			GlobalObject.Instance.user_guid,
			m_reserved_index
		);
		m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
		m_connect_ctrl.okFunc = () =>
		{
			// This callback puts the round back in tap-wait, so a later tap sends the request
			// again.
			m_sm.ChangeState(eState.TAP_WAIT_ON_BACK_SHIP);
		};
		m_connect_ctrl.retryFunc = () =>
		{
			// Retry forces a re-entry of this same state, so the enter step builds a fresh request
			// for the same order number.
			m_sm.ChangeStateForce(eState.SERVER_TRADE_EXCHANGE, false);
		};
	}
	void StmServerTradeReceiveUpdate()
	{
		m_connect_ctrl.Update();
		// The round moves on only after a successful end; other outcomes are left to the
		// connection's callbacks set above.
		if (m_connect_ctrl.isEndSuccess)
		{
			SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_FINISH_EXCHANGE);
			ServerManager.SetTownExchangeItem.Result result = m_connect_ctrl.GetResult<ServerManager.SetTownExchangeItem.Result>();
			if (result != null)
			{
				m_receive_reward = result.reward_data;
			}
			m_sm.ChangeState(eState.ACTION_TRADE);
		}
	}

	void StmActionTradeEnter()
	{
		PopupTownRewardRecieve pop = PopupListManager.instance.Open<PopupTownRewardRecieve>();
		if (pop != null)
		{
			m_open_popup_ctrl = pop;
			pop.SetDataTown(m_receive_reward, m_cache_exchanged_item);
		}
		if (m_ship_controller != null)
		{
			m_ship_controller.EraseCargo();
		}
		if (m_baggage != null)
		{
			m_baggage.SetActivate(false);
		}
		if (m_building != null)
		{
			m_building.ExchangeEnd();
		}
	}
	void StmActionTradeUpdate()
	{
		if (PopupControllerUtil.IsClosed(m_open_popup_ctrl))
		{
			m_sm.ChangeState(eState.IDLE);
			// The cached item is dropped only after the popup that was given it has closed.
			m_cache_exchanged_item = null;
		}
	}

	public void StartExchange(int _order_num)
	{
		m_reserved_index = _order_num;
		m_sm.ChangeState(eState.MOVING_SHIP);
	}

	/// <summary>
	/// Returns true only when the tap started a server exchange, so the caller can tell whether the
	/// tap was used.
	/// </summary>
	public bool OnTouch()
	{
		if (m_sm.stateCur == eState.TAP_WAIT_ON_BACK_SHIP)
		{
			m_sm.ChangeState(eState.SERVER_TRADE_EXCHANGE);
			return true;
		}
		return false;
	}

	public enum eState
	{
		IDLE,
		MOVING_SHIP,
		TAP_WAIT_ON_BACK_SHIP,
		SERVER_TRADE_EXCHANGE,
		ACTION_TRADE,
	}
}
