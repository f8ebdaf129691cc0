/*
 * Builds scrollable grids of owned-weapon icons for the deck editor, one list for cannon weapons
 * and one for ground weapons, both built on IconListBase. Each icon is wired to
 * ServerCache.deckManager. A tap stores the chosen weapon in changeUnitWeapon.after_unit_id and
 * opens a confirmation popup, and a long press opens the weapon's info popup. Reduction re-sorts
 * and filters the icons by the user's saved settings and then repositions the grid, and Clear
 * disposes and destroys every icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//==============================================
// デッキ編成画面で表示するユニットリストの親クラス
//==============================================
public class DeckUnitIconList
{
	// リスト基本クラス
	public abstract class IconListBase
	{
		protected UIGrid m_grid = null;
	
		// アイコンのリスト
		protected List<IconBase> m_icon_list = new List<IconBase>();
	
		// コンストラクタ
		protected IconListBase( Transform _icon_area )
		{
			// Expects the icon area to contain a child at ScrollView/Grid that carries a UIGrid.
			// All icons are parented to that grid.
			m_grid = _icon_area.transform.FindChild("ScrollView/Grid").GetComponent<UIGrid>();
		}
	
		// チェックに使ったり、Clearした時破壊したりするから親クラスに置いた
		public List<IconBase> IconList
		{
			get{ return m_icon_list; }
		}
		
		
		// 武器データをアイコンに
		protected void CreateIconWeapon( GameClass.WeaponParams[] _weapons )
		{
			foreach( var wep in _weapons )
			{
				var icon = IconWeapon.Create( m_grid.transform, "WeaponIcon", null );
				icon.SetData( wep, null );
				icon.SetDeckInfo();
				icon.SetNewIcon( true );

				int user_weapon_id = wep.id;
				// The weapon in the slot being replaced is shown as selected and gets no tap
				// handler, so it cannot be chosen to replace itself.
				if( wep.id == ServerCache.deckManager.changeUnitWeapon.before_unit_id )	// 押した場所なら
				{
					Debug.Log( wep.fullName );
					icon.SetActive_SetDeckSelect( true );
				}else{// そうでないなら押せるようににボタンをつける。
					icon.SetButtonEvent( new EventDelegate(()=>{

						// Taps are handled only when the icon's popup is the active one or no
						// popup is active, that popup has finished opening, and DeckEditManager
						// has no unit change under way.
						PopupController popup = PopupListManager.FindParentPopup( icon.transform );
						if( ! PopupListManager.instance.IsActivePopupORNothingActivePopup( popup ) )
						{
							return;
						}
						if( popup != null && popup.state != PopupController.eState.OPEN_DONE ) 
						{
							return;
						}

						// ユニット交換時育成メニューのポップアップを閉じようとしていたら何もしない
						if( DeckEditManager.instance != null && DeckEditManager.instance.started_change_edit ){ return; }

						SoundUtil.PlaySE_PositiveButton();

						// Sets after_unit_id before opening the popup, which receives the same
						// changeUnitWeapon object and eventChangeWeaponCallback.
						ServerCache.deckManager.changeUnitWeapon.after_unit_id = user_weapon_id;

						PopupListManager.instance.Open<PopupDeckConfirmationHero>( ServerCache.deckManager.changeUnitWeapon, ServerCache.deckManager.eventChangeWeaponCallback );
					}));
				}

				// 長押しでウエポン詳細開くように
				icon.SetLongPress( new EventDelegate(()=>{
					
						// A long press applies the same checks but opens the info popup for this
						// weapon id, leaving changeUnitWeapon untouched.
						PopupController popup = PopupListManager.FindParentPopup( icon.transform );
						if( ! PopupListManager.instance.IsActivePopupORNothingActivePopup( popup ) )
						{
							return;
						}
						if( popup != null && popup.state != PopupController.eState.OPEN_DONE ) 
						{
							return;
						}

						// ユニット交換時育成メニューのポップアップを閉じようとしていたら何もしない
						if( DeckEditManager.instance != null && DeckEditManager.instance.started_change_edit ){ return; }

						SoundUtil.PlaySE_PositiveButton();

						PopupListManager.instance.Open<PopupHeroInfo>( user_weapon_id, null );
				} ));
	
				m_icon_list.Add( icon );
			}
		}
	
		// アイコンの再配置
		public void Reposition()
		{
			m_grid.Reposition();
		}
	
		// 中身を空にする
		public void Clear()
		{
			foreach( var m in m_icon_list )
			{
				// Each icon is disposed before its GameObject is destroyed, and the list is
				// emptied afterwards.
				m.Dispose();
				GameObject.Destroy( m.gameObject );
			}
			m_icon_list.Clear();
		}
	
		public IconBase GetLastIcon()
		{
			// Throws on an empty list, because index -1 is out of range.
			return m_icon_list[ m_icon_list.Count - 1 ];
		}
	
		// 絞込み
		public abstract void Reduction();
	}

    //==================
    // 砲撃キャラ＆支援キャラ
    //==================
    public class CannonWeapon : IconListBase
    {
        public CannonWeapon(Transform _icon_area)
            : base(_icon_area)
        {
            var all_weapons = ServerCache.GetHasWeapons();
            // Only owned weapons flagged isCannon are listed.
            var weapons = Array.FindAll(all_weapons, (weapon) => { return weapon.isCannon; });

            CreateIconWeapon(weapons);
        }

        public override void Reduction()
        {
            // Sorts the icons by the saved sort_weapon setting, then moves each one to the last
            // sibling in sorted order, so the grid's children end up in that order.
            var sortWeaponDataList = UnitItemReduction.SortWeaponData(m_icon_list.ConvertAll<IconWeapon>((icon) => (IconWeapon)icon), ServerCache.cacheGameData.userConfig.sort_weapon);
            foreach (var wep in sortWeaponDataList)
            {
                wep.SetView(ServerCache.cacheGameData.userConfig.sort_weapon);
                wep.transform.SetSiblingIndex(m_grid.transform.childCount - 1);
            }

            // Narrowing with the cannon filter setting runs after sorting, and the grid is
            // repositioned only once narrowing is done.
            UnitItemReduction.Narrow(m_icon_list.ConvertAll<IconWeapon>((icon) => (IconWeapon)icon), ServerCache.cacheGameData.userConfig.narrow_cannon_weapon);

            // 中身減らしてからrepos
            m_grid.Reposition();
        }
    }

    //==================
    // 地上キャラ
    //==================
    public class GroundWeapon : IconListBase
    {
        public GroundWeapon(Transform _icon_area)
            : base(_icon_area)
        {
            var all_weapons = ServerCache.GetHasWeapons();
            // Only owned weapons flagged isGround are listed.
            var weapons = Array.FindAll(all_weapons, (weapon) => { return weapon.isGround; });

            CreateIconWeapon(weapons);
        }

        public override void Reduction()
        {
            var sortWeaponDataList = UnitItemReduction.SortWeaponData(m_icon_list.ConvertAll<IconWeapon>((icon) => (IconWeapon)icon), ServerCache.cacheGameData.userConfig.sort_weapon);
            foreach (var wep in sortWeaponDataList)
            {
                wep.SetView(ServerCache.cacheGameData.userConfig.sort_weapon);
                wep.transform.SetSiblingIndex(m_grid.transform.childCount - 1);
            }

            // Works like the cannon list, but narrows with the ground filter setting.
            UnitItemReduction.Narrow(m_icon_list.ConvertAll<IconWeapon>((icon) => (IconWeapon)icon), ServerCache.cacheGameData.userConfig.narrow_ground_weapon);

            // 中身減らしてからrepos
            m_grid.Reposition();
        }
    }
}
