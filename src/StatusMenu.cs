/*
 * Fills a status display (stamina, money, level, name, ring and orb counts, favourite unit icon)
 * from the cached user data every frame, once the global object is on standby and game data is
 * loaded. Money goes through a CountChanger. The orb label refreshes only when its bit is set in
 * m_update_flag by Init or RequestUpdateDisplay. The unit icon is rebuilt whenever the cached
 * favourite unit id differs from the one last shown, and pressing it boots the profile scene.
 */
using UnityEngine;

public class StatusMenu : GMonoBehaviour
{
	[System.Flags]
	public enum eUpdateMask
	{
		None		= 0x00,
		Jewel		= 0x01,
		All			= 0xffff,
	}

	[SerializeField]
	protected UILabel m_label_user_level;
	[SerializeField]
	protected UILabel m_label_user_name;
	[SerializeField] 
	protected UILabel m_label_user_stamina_now;
	[SerializeField] 
	protected UILabel m_label_user_stamina_now_over;
	[SerializeField] 
	protected UILabel m_label_user_stamina_now_over_effect;
	[SerializeField] 
	protected UILabel m_label_user_stamina_max;
	[SerializeField]
	protected UILabel m_label_ring_num;
	[SerializeField]
	protected UILabel m_label_orb_num;
	[SerializeField]
	protected UILabel m_label_coin_num;
	[SerializeField]
	protected UISprite m_spr_stamina_gauge;
	[SerializeField]
	protected Transform m_parent_unit_icon;

	private readonly CountChanger m_money_count = new CountChanger();
	private int m_favorite_unit_id;
	private bool m_count_inited;
	/// <summary>
	/// Bits of eUpdateMask waiting to be applied; Update clears the Jewel bit after writing the orb
	/// label, so each request refreshes it once.
	/// </summary>
	private int m_update_flag;


	public virtual void Init()
	{
		// Once the game data is loaded, the icon is built before the readiness checks, so it is
		// created even when the rest of Init returns early.
		if( ServerCache.cacheGameData != null )
			this.CreateUnitIcon( ServerCache.cacheUserData.favorite_unit_id );
		if( ! GlobalObject.Instance.isStandby ) return;
		if( ServerCache.cacheGameData == null )	return;

		if( ! m_count_inited )
		{
			_InitMoneyCount();
		}

        // Every bit is set, so the next Update refreshes the orb label.
        m_update_flag = 0xFFFF;
	}


	protected virtual void Update()
	{
		if( ! GlobalObject.Instance.isStandby ) return;
		if( ServerCache.cacheGameData == null ) return;

		if( ! m_count_inited )
		{
			_InitMoneyCount();
		}

		// スタミナ
		m_label_user_stamina_now.text = ServerCache.cacheUserData.genki_point.ToString();
		m_label_user_stamina_max.text = ServerCache.cacheUserData.genki_point_max.ToString();
		// The cast avoids integer division: 30 of 60 gives 0.5 rather than 0.
		m_spr_stamina_gauge.fillAmount = ServerCache.cacheUserData.genki_point / (float)ServerCache.cacheUserData.genki_point_max;

        // お金
		m_money_count.Update( ServerCache.cacheUserData.money );
		// The "#,0" format groups thousands, so 1234567 shows as 1,234,567.
		m_label_coin_num.text = m_money_count.Value.ToString("#,0");

		// レベル
		m_label_user_level.text = ServerCache.cacheUserData.level.ToString();

		// ニックネーム
		m_label_user_name.text =  ServerCache.cacheUserData.nickname;
		m_label_user_name.MarkAsChanged();
		m_label_user_name.ProcessText();

		// リング
		m_label_ring_num.text = ServerCache.cacheUserData.ring.ToString();

		// オーブ
		if( (m_update_flag & (int)eUpdateMask.Jewel) > 0 )
		{
			m_label_orb_num.text = HeaderMenuController.instance.display_jewel.ToString();
			m_update_flag &= ~(int)eUpdateMask.Jewel;
		}

		// アイコン変更
		if( m_favorite_unit_id != ServerCache.cacheUserData.favorite_unit_id )
		{
			// m_favorite_unit_id starts at 0, so the first Update rebuilds the icon for any
			// non-zero favourite even if Init already built one.
			m_favorite_unit_id = ServerCache.cacheUserData.favorite_unit_id;
			this.CreateUnitIcon( m_favorite_unit_id );
		}
	}

	private void _InitMoneyCount()
	{
		m_count_inited = true;
		m_money_count.SetCutCount( true, CountChanger.Direction.Down );
		m_money_count.Start( ServerCache.cacheUserData.money );
	}


	public void CreateUnitIcon( int _unit_user_id )
	{
		// Old icons are destroyed first; if no user unit matches the id, the new icon is left
		// without data or a press event.
		NGUITools.DestroyChildren( m_parent_unit_icon );
		var icon = IconUnit.Create( m_parent_unit_icon, "UnitIcon" );
		if( icon != null )
		{
			OKUtility.SetLayerRecursive( icon.gameObject, "Main2D" );

			var unit = System.Array.Find<GameClass.UserUnit>( ServerCache.cacheGameData.userUnits, data => data.id == _unit_user_id );

			if( unit != null )
			{
				icon.SetData( unit );
				icon.SetActiveSetDeck( false );
				icon.SetActiveFrame( false );
				icon.SetActiveStatusFrame( true );

				// The handler is bound by name, so OnPressUnitIcon must keep this name.
				icon.SetButtonEvent( this, "OnPressUnitIcon" );
			}
		}
	}

	
	// 自分プロフィールへ
	private void OnPressUnitIcon()
	{
		// Ignored inside OtherProfile itself. In the Gacha scene it is also blocked while a popup
		// is open, a request is being received or a draw is running; otherwise the gacha manager
		// is told of the scene change before booting.
		if (SceneRoot.GetSceneName() == "OtherProfile") return;
		if (SceneRoot.GetSceneName() == "Gacha")
		{
			if (PopupListManager.instance != null && PopupListManager.instance.isOpen) return;
			if (GachaScenesManager.instance != null) {
				if ((GachaScenesManager.instance.backGroundTop.state == GachaScenesBackGroundTop.eState.REQ_RECEIVE))
					return;

				if ((GachaScenesManager.instance.gachaTop.EState == GachaScenesTop.eState.DRAW_GACHA))
					return;

				GachaScenesManager.instance.SceneChangeNotification ();
			}
		}

		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot( BootLoader.Scenes.OtherProfile );
	}


	public void OnPressOrbButton()
	{
		if (PopupListManager.instance.isOpen) return;

		SoundUtil.PlaySE_PositiveButton();
		PopupListManager.instance.Open<PopupOrbShop>();
	}

	public void RequestUpdateDisplay(eUpdateMask _mask)
	{
		m_update_flag |= (int) _mask;
	}

	public void RequestUpdateDisplay(eUpdateMask[] _mask)
	{
		int flag = 0;
		// A null or empty array adds no bits.
		if (_mask != null && _mask.Length > 0)
		{
			foreach (var mask in _mask)
				flag |= (int)mask;
		}
		m_update_flag |= flag;
	}

	public virtual void Reset()
	{
	}
}
