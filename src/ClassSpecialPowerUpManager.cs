/*
 * Runs the special power-up screen: it fills a grid with one icon per owned weapon, turns off each
 * icon's class-up mark, applies the saved narrow and sort settings outside its tutorial, and opens
 * a selection popup for the tapped weapon. The tapped weapon is kept only as an id, and
 * selectWeaponData and selectParameterType are public so other code can read and set the choice.
 * Server work is handed to ClassSpecialPowerUpServerControl coroutines started on this component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 遺伝子強化画面.
/// </summary>
public class ClassSpecialPowerUpManager : AbstractPartyManager {
	/// <summary> キズナレベルアップ時に加算される武器レベル補正値 </summary>
	public const int KIZUNA_LEVEL_RISE	= 1;

	/// <summary> 強化項目. </summary>
	public enum eParameterType {
		/// <summary>
		/// NONE is the starting value of selectParameterType before any choice is made.
		/// </summary>
		NONE,
		HP,
		ATTACK,
		DEFENSE,
	}

	/// <summary> グリッドパネル. </summary>
	[SerializeField]
	protected UIGrid m_grid;

	/// <summary> 絞込み確認中の印. </summary>
	[SerializeField]
	protected GameObject	m_narrow_check_mark;

	/// <summary> 並び替えボタンのラベル. </summary>
	[SerializeField]
	protected UILabel m_sort_button_label;

	/// <summary>スクロールビュー</summary>
	[SerializeField]
	protected UIScrollView m_UiScrollView;

	protected List<IconBase> icon_unit_list = new List<IconBase>();

	/// <summary> 親ポップアップのコントローラー. </summary>
	private PopupController m_parent_popup;

	/// <summary>
	/// Set in Awake so other code can reach the live screen statically.
	/// </summary>
	private static ClassSpecialPowerUpManager m_instance = null;
	public static ClassSpecialPowerUpManager instance {
		get { return m_instance; }
	}

	private int m_select_user_weapon_id;
	public GameClass.WeaponParams selectWeaponData {
		get {
			// The id is copied to a local first, so the lambda compares against the value read on
			// this call; Array.Find returns null when no cached weapon has it.
			int user_weapon_id = m_select_user_weapon_id;
			return Array.Find(ServerCache.cacheGameData.userWeapons, (GameClass.WeaponParams w) => w.id == user_weapon_id); }
		set {
			// A null assignment is ignored and the previous selection is kept.
			if (value == null) {
                return;
            }
            m_select_user_weapon_id = value.id;
        }
	}

	/// <summary>
	/// Starts at NONE; within this class only the public setter changes it.
	/// </summary>
	private ClassSpecialPowerUpManager.eParameterType m_select_parameter_type = ClassSpecialPowerUpManager.eParameterType.NONE;
	public ClassSpecialPowerUpManager.eParameterType selectParameterType {
		get { return m_select_parameter_type; }
		set { m_select_parameter_type = value; }
	}

	/// <summary>
	/// Static so the value survives scene changes; it is read and written only through
	/// redStarWeaponId.
	/// </summary>
	private static int?   m_red_star_weapon_id = null;	// 赤き錬金術を行う武器ID
	public static int? redStarWeaponId {
		get { return m_red_star_weapon_id; }
		set { m_red_star_weapon_id = value; }
	}

	//---------------------------------------------------------------------

	private void Awake() {
		m_instance = this;

		// Stored for CanOpenPopup, which checks it to decide whether another popup may open.
		m_parent_popup = PopupListManager.FindParentPopup(this.transform);
	}

	//---------------------------------------------------------------------

	protected override void LoadWait() {
		base.LoadWait();

		// Setup comes first because the branch below reads currentTutorialFlag; during that
		// tutorial the icons keep GetHasWeapons order, with no narrow or sort applied.
		UITutorialManager.Setup(Tutorial.eFlags.LEGEND_POWERUP);
		CreateIcon();
		// チュートリアル時のマスク表示にはNarrow,Sortはこない
		if( UITutorialManager.currentTutorialFlag != Tutorial.eFlags.LEGEND_POWERUP) {
			Narrow();
			Sort();
		}
	}

	/// <summary> リソース不足確認. </summary>
	public void RequestCostLiberation() {
		// Each request coroutine runs on this MonoBehaviour, so it ends if the screen's object is
		// destroyed or deactivated.
		StartCoroutine(ClassSpecialPowerUpServerControl.CostLiberation());
	}

	/// <summary> 赤き錬金術. </summary>
	public void RequestRedStar() {
		StartCoroutine(ClassSpecialPowerUpServerControl.RedStar());
	}

	public void RequestKizunaLevelUp() {
		StartCoroutine(ClassSpecialPowerUpServerControl.KizunaLevelUp());
	}

	//---------------------------------------------------------------------

	//! アイコン生成. 
	private void CreateIcon() {
		NGUITools.DestroyChildren(m_grid.transform);
		GameClass.WeaponParams[] passed_weapon = ServerCache.GetHasWeapons();

		// One icon per owned weapon, built like the class-up screen's icons except that the
		// class-up mark is turned off on every one.
		for(int i = 0 ; i < passed_weapon.Length ; ++i) {
			var work_data = passed_weapon[i];
			var work_obj = IconWeapon.Create(m_grid.transform, "WeaponIcon" + i);
			work_obj.SetData(work_data);
			work_obj.SetDeckInfo();
			work_obj.SetNewIcon(true);
			work_obj.SetClassUpIconEnable(false);
			icon_unit_list.Add(work_obj);

			work_obj.SetButtonEvent(new EventDelegate(() => {
				if(!CanOpenPopup()) {
					// すでにポップアップを展開中.
					return;
				}

				SoundUtil.PlaySE_PositiveButton();

				// The selection popup opens with no arguments, so it receives the tapped weapon
				// only through this stored id and selectWeaponData.
				m_select_user_weapon_id = work_obj.weaponData.id;
				PopupListManager.instance.Open<PopupSpecialPowerUpSelect>(null, null);
			}));

			// 長押し
			work_obj.SetLongPress(new EventDelegate(() => {
				if(!CanOpenPopup()) {
					// すでにポップアップを展開中.
					return;
				}

				SoundUtil.PlaySE_PositiveButton();

				// 装備情報ポップアップ.
				PopupListManager.instance.Open<PopupHeroInfo>(work_obj.weaponData.id);
			}));
		}
		OKUtility.SetLayerRecursive(m_grid.gameObject, m_grid.gameObject.layer);

		m_grid.Reposition();
		ScrollViewResetPosition();
	}

	/// <summary> 絞込み反映. </summary>
	private void Narrow() {
		// Filters with the saved narrow_hero setting; the cast requires every entry to be an
		// IconWeapon.
		UnitItemReduction.Narrow(icon_unit_list.ConvertAll((IconBase icon) => (IconWeapon)icon), ServerCache.cacheGameData.userConfig.narrow_hero);

		// The check mark shows for any setting other than ALL.
		m_narrow_check_mark.SetActive(ServerCache.cacheGameData.userConfig.narrow_hero != UnitItemReduction.eWeaponElement.ALL);
		m_grid.Reposition();
		ScrollViewResetPosition();
	}

	protected void ScrollViewResetPosition() {
		if(m_UiScrollView == null) {
			m_UiScrollView = gameObject.transform.GetComponentInChildren<UIScrollView>();
		}
		if(m_UiScrollView != null) {
			// NOTE:スプリングを停止すると他の変更点が伝わらないので停止時間を短くした
			m_UiScrollView.ResetPosition();
			m_UiScrollView.UpdatePosition();
		}
	}

	/// <summary> 並び替え反映. </summary>
	private void Sort() {
		// Each sorted icon is moved to the last sibling slot in turn, so the final child order
		// matches the sorted list: sorted C, A, B ends as C A B.
		foreach(IconWeapon icon in UnitItemReduction.SortWeaponData(icon_unit_list.ConvertAll((IconBase icon) => (IconWeapon)icon), ServerCache.cacheGameData.userConfig.sort_weapon)) {
			icon.SetView((UnitItemReduction.eUnitParameter?)ServerCache.cacheGameData.userConfig.sort_weapon);
			icon.transform.SetSiblingIndex(m_grid.transform.childCount - 1);	// 並び順に沿ってコマを並ばせる
		}

		ScrollViewResetPosition();
		m_grid.Reposition();

		// 並び替えボタンのテキスト変更
		if(m_sort_button_label) {
			m_sort_button_label.text = UnitItemReduction.GetParameterName(ServerCache.cacheGameData.userConfig.sort_weapon);
		}
	}

	//! ポップアップを開くことが出来るか？.
	public bool CanOpenPopup() {
		// True when this screen's parent popup is active or no popup is active; every tap and
		// button handler here returns early when it is false.
		return PopupListManager.instance.IsActivePopupORNothingActivePopup(m_parent_popup);
	}

	//! 絞込みボタンイベント.
	public void OnPressNarrowButton() {
		if(!CanOpenPopup()) {
			// すでにポップアップを展開中.
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		PopupListManager.instance.Open<PopupDesignationHero>(new EventDelegate(Narrow));
	}

	//! ソートボタンイベント.
	public void OnPressSortButton() {
		if(!CanOpenPopup()) {
			// すでにポップアップを展開中.
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		PopupListManager.instance.Open<PopupSortWeapon>(new EventDelegate(Sort));
	}

	//---------------------------------------------------------------------

	public void OnPressBack()
	{
		SoundUtil.PlaySE_NegativeButton();
		BootLoader.SceneBoot(BootLoader.Scenes.SelectContent);
	}
}
