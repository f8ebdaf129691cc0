/*
 * Confirms a full stamina recovery paid with orbs. It shows current stamina, stamina after adding
 * the maximum, the orbs held and the cost. While the popup is open, the orb count refreshes
 * whenever the cached value changes. When orbs are short, agreeing offers a route to the orb shop;
 * otherwise it asks the server to recover, then applies the result, refreshes the status menu and
 * closes.
 */
using UnityEngine;
using System.Collections;

public class PopupStaminaConfimation : PopupController
{
	[SerializeField]
	private UILabel m_stamina_now;
	[SerializeField]
	private UILabel m_stamina_after;
	[SerializeField]
	private UILabel m_orb_num;
	[SerializeField]
	private UILabel m_orb_need_num;

	private int m_cache_orb_num;

	protected override void Load()
	{
		m_stamina_now.text = ServerCache.cacheUserData.genki_point.ToString();
		// The "after" figure is current stamina plus the maximum, so 30 now with a maximum of 100
		// shows 130.
		m_stamina_after.text = (ServerCache.cacheUserData.genki_point + ServerCache.cacheUserData.genki_point_max).ToString();

		m_cache_orb_num = ServerCache.cacheUserData.jewel;
		m_orb_num.text = m_cache_orb_num.ToString();
		m_orb_need_num.text = ServerCache.cacheGameData.serverParam.genki_cost.ToString();

		base.Load();
	}

	public override void Update()
	{
		base.Update();

		// Keeps the displayed orb count current if orbs change while the popup is open, for
		// example after a purchase in the orb shop.
		if( state == eState.OPEN_DONE && m_cache_orb_num != ServerCache.cacheUserData.jewel )
		{
			m_cache_orb_num = ServerCache.cacheUserData.jewel;
			m_orb_num.text = m_cache_orb_num.ToString();
		}
	}

	public void OnPressClose()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close( false );
	}

	public void OnPressAgree()
	{
		SoundUtil.PlaySE_PositiveButton();

		if( ServerCache.cacheUserData.jewel < ServerCache.cacheGameData.serverParam.genki_cost )
		{
			if( !PopupListManager.instance.hasOpenedPopup<PopupCommonWindow>() )
			{
				PopupCommonWindow pop = PopupListManager.instance.Open<PopupCommonWindow>( new PopupCommonWindow.CommonWindowParam( PopupCommonWindow.eButtonType.OK_CANCEL, StaticTextLoader.GetCommonTextByKey( "GachaNotEnoughShioriPopupTitle" ), StaticTextLoader.GetCommonTextByKey( "GachaNotEnoughShioriPopupContents" ) ) );

				pop.SetOkButtonEvent( new EventDelegate( () =>
				{
					if( !PopupListManager.instance.hasOpenedPopup<PopupOrbShop>() )
					{
						PopupOrbShop popup = PopupListManager.instance.Open<PopupOrbShop>();
					}
				} ) );
			}

			return;
		}

		StartCoroutine( RecoveryStaminaMax() );
	}

	private IEnumerator RecoveryStaminaMax()
	{
		ServerManager.RecoveryStaminaMax srv_request = ServerManagerSingleton<ServerManager.RecoveryStaminaMax>.instance;
		srv_request.Request( GlobalObject.Instance.user_guid );
		while( !srv_request.IsFinished() )
		{
			yield return null;
		}
		if( srv_request.isSuccess )
		{
			srv_request.Reflection();

			GlobalObject.Instance.InitStatusMenu();
			Close( false );
		}
		else
		{
			// Retry runs OnPressAgree again, so the orb check and button sound repeat before the
			// request is resent.
			ServerErrorManager.Setup( srv_request.GetErrorData(), ServerErrorManager.eButtonType.RETRY, OnPressAgree );
		}

	}
}
