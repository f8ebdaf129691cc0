/*
 * Shows a footer badge once something in the town needs the player, and keeps it shown until Setup
 * is called again. Setup hides the badge, clears the cached deadline and records whether the town
 * was enabled at that moment. Each later Update shows the badge if the town has since become
 * enabled, or if CheckBadgeDisp finds a reserved exchange item or a cached deadline that server
 * time has reached.
 */
using UnityEngine;
using System.Collections.Generic;

public class FooterTownBadgeController : MonoBehaviour {
	private GameObject m_obj_badge;
	private bool m_is_disp;
	private bool m_is_setuped;
	/// <summary>
	/// Earliest positive deadline found so far, in server seconds, or -1 when none is cached.
	/// </summary>
	private int m_target_time_sec = -1;
	private bool m_town_enable_on_setup;

	void Awake()
	{
		if (m_obj_badge == null)
		{
			Transform badgeChild = transform.FindChild("Badge");
			if (badgeChild != null)
			{
				m_obj_badge = badgeChild.gameObject;
			}
		}
		m_is_disp = false;
		m_target_time_sec = -1;
		m_is_setuped = false;
	}

	void Update()
	{
		// Once shown, checks stop until the next Setup.
		if (m_is_disp ) { return; }
		if (!m_is_setuped) { return; }

		if (!m_town_enable_on_setup && TownUtility.IsTownEnable())
		{
			_SetDisp();
		}
		else if(CheckBadgeDisp())
		{
			_SetDisp();
		}
	}

	private void _SetDisp()
	{
		m_is_disp = true;
		if (m_obj_badge != null)
		{
			m_obj_badge.SetActive(m_is_disp);
		}
	}

	private bool CheckBadgeDisp()
	{
		int serverTimeSec = TownUtility.GetServerTimeSec();
		// Once a deadline is cached only it is compared: a cached 1000 shows the badge when server
		// time reaches 1000, and the lists are not scanned again.
		if (m_target_time_sec > 0)
		{
			return serverTimeSec >= m_target_time_sec;
		}

		List<GameClass.UserTownExchangeItem> lstExchange = GlobalObject.Instance.serverTownUserChache.user_town_exchange_items;
		if (lstExchange != null && lstExchange.Count > 0)
		{
			for (var i = 0; i < lstExchange.Count; i++)
			{
				if (TownUtility.isReserved(lstExchange[i]))
				{
					return true;
				}
			}
		}

		if (GlobalObject.Instance.serverTownUserChache.user_town != null)
		{
			if (_UpdateTargetTime(GlobalObject.Instance.serverTownUserChache.user_town.shop_register_time_sec)
				&& m_target_time_sec <= serverTimeSec
			)
			{
				return true;
			}
		}

		int[] finishTimeMaxArr = TownUtility.GetAllMaterialFinishTimeSecMaxTbl();
		if (finishTimeMaxArr != null && finishTimeMaxArr.Length > 0)
		{
			for (var i = 0; i < finishTimeMaxArr.Length; i++)
			{
				if (_UpdateTargetTime(finishTimeMaxArr[i])
					&& m_target_time_sec <= serverTimeSec
				)
				{
					return true;
				}
			}
		}

		//生産
		List<GameClass.UserTownProcessedItem> lstProc = GlobalObject.Instance.serverTownUserChache.user_town_proc_items;
		if (lstProc != null && lstProc.Count > 0)
		{
			for (var i = 0; i < lstProc.Count; i++)
			{
				if (_UpdateTargetTime(lstProc[i].finish_date_sec)
					&& m_target_time_sec <= serverTimeSec
				)
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool _UpdateTargetTime(int _targetTime)
	{
		// Keeps the smaller positive time: with 500 cached, 300 replaces it and returns true while
		// 800 returns false; zero and negative times are ignored.
		if (_targetTime <= 0) { return false; }
		if(m_target_time_sec <= 0 || m_target_time_sec > _targetTime)
		{
			m_target_time_sec = _targetTime;
			return true;
		}
		return false;
	}

	public void Setup()
	{
		m_is_disp = false;
		if (m_obj_badge != null)
		{
			m_obj_badge.SetActive(m_is_disp);
		}
		m_target_time_sec = -1;
		m_is_setuped = true;
		m_town_enable_on_setup = TownUtility.IsTownEnable();
		// Checks once straight away so a badge that is already due appears at setup.
		Update();
	}
}
