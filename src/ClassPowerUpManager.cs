/*
 * Runs the weapon class-up screen: it builds one weapon icon per owned weapon in a grid, applies
 * the saved narrow and sort settings, and opens a confirmation popup for the tapped weapon. The
 * chosen weapon is kept only as an id, and selectWeaponData looks it up again in the server cache
 * on every read, so it reflects data refreshed by the ClassPowerUpServerControl coroutines. Static
 * nullable ids are set before the scene loads and consumed once in LoadWait, which either reopens
 * the right popup or first posts a scenario result. A mask stays up from Awake until that flow
 * settles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 装備強化画面.
/// </summary>
public class ClassPowerUpManager : AbstractPartyManager {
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

	/// <summary>
	/// Holds each icon built by CreateIcon or CreateIconTutorial; Narrow, Sort and RedrawIcon cast
	/// every entry back to IconWeapon, and OnDestroy disposes each one.
	/// </summary>
	protected List<IconBase> icon_unit_list = new List<IconBase>();

	/// <summary> 強化データ. </summary>
	private ReinforceData m_reinforce_data = new ReinforceData();

	/// <summary> 親ポップアップのコントローラー. </summary>
	private PopupController m_parent_popup;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so static code such as ClassPowerUpServerControl sees
	/// null whenever no screen is alive.
	/// </summary>
	private static ClassPowerUpManager m_instance = null;
	public static ClassPowerUpManager instance {
		get { return m_instance; }
	}

	private int m_select_user_weapon_id;
	public GameClass.WeaponParams selectWeaponData {
		// Array.Find returns null when no cached weapon has the stored id, so callers such as
		// OpenClassUpPopup rely on a selection having been made.
		get { return Array.Find(ServerCache.cacheGameData.userWeapons, (GameClass.WeaponParams w) => w.id == m_select_user_weapon_id); }
		set {
			// A null assignment is ignored and the previous selection is kept.
			if (value == null) {
                return;
            }
            m_select_user_weapon_id = value.id;
        }
	}

	public ReinforceData reinforceData {
		get { return m_reinforce_data; }
	}

	/// <summary>
	/// A new instance replaces the old one, so any caller still holding the earlier object from
	/// reinforceData keeps its old contents.
	/// </summary>
	public void ClearReinforceData() {
		m_reinforce_data = new ReinforceData();
	}

	/// <summary>
	/// Static so the value outlives the scene change; LoadWait reads it once and then sets it back
	/// to null.
	/// </summary>
	private static int? m_scenario_weapon_quest_id = null;
	public static int? scenarioWeaponQuestId {
		set { m_scenario_weapon_quest_id = value; }
	}

	/// <summary>
	/// AutoBootPopup copies this into the selection and clears it, opening the class-up popup only
	/// when no scenario result is pending.
	/// </summary>
	private static int? m_play_quest_user_weapon_id = null;
	public static int? playQuestUserWeaponId {
		set { m_play_quest_user_weapon_id = value; }
	}

	/// <summary>
	/// Written by ClassPowerUpServerControl.Evolution; on the next load AutoBootPopup checks it
	/// before playQuestUserWeaponId and opens the evolution-complete popup.
	/// </summary>
	private static int? m_evolution_user_weapon_id = null;
	public static int? evolutionUserWeaponId {
		get { return m_evolution_user_weapon_id; }
		set { m_evolution_user_weapon_id = value; }
	}

	[SerializeField]
	private GameObject m_mask;

	//---------------------------------------------------------------------

	private void Awake() {
		// Registering here makes the live screen reachable from static code through instance.
		m_instance = this;
		m_parent_popup = PopupListManager.FindParentPopup(this.transform);
		GlobalObject.Instance.soundManager.PlayBGM(13);
		// The mask stays active until LoadWait's non-scenario branch or OpenClassUpPopup turns it
		// off.
		m_mask.SetActive(true);
    }

	private void OnDestroy() {
		m_instance = null;

		if(ServerCache.deckManager != null) {
			ServerCache.deckManager.ResetFunction();
		}
		foreach(var icon in icon_unit_list) {
			icon.Dispose();
		}
		icon_unit_list.Clear();
		NGUITools.DestroyChildren(m_UiScrollView.transform);
		GlobalObject.RequestGC();
	}

	//---------------------------------------------------------------------

	protected override void LoadWait() {
		base.LoadWait();

		UITutorialManager.Setup(Tutorial.eFlags.CLASS_POWERUP);

        // The flag is read right after Setup; in the class-up tutorial the icons are built in
        // tutorial order and the saved narrow and sort are not applied.
        if (UITutorialManager.currentTutorialFlag == Tutorial.eFlags.CLASS_POWERUP)
        {
            CreateIconTutorial();
        }
        else
        {
            CreateIcon();
            Narrow();
            Sort();
        }

		// デッキ武器変更イベント
		ServerCache.deckManager.eventChangeWeaponCallback = new EventDelegate(() => {
			ServerCache.deckManager.ChangeHero();

			// デッキ編集画面を閉じてからデッキ選択画面を開く
			var popup_list = PopupListManager.instance.FindPopup<PopupEditDeck>();
			if(0 < popup_list.Length) {
				popup_list[0].Close(false, new EventDelegate(() => {
					PopupListManager.instance.Open<PopupEditDeckSelect>(null, null);
				}));
			}
		});

		ServerCache.deckManager.eventTapUnitIconCallback = new EventDelegate(() => {
			// 編集デッキ選択画面を閉じてからデッキ編集画面を開く
			PopupListManager.instance.activePopup.Close(false, new EventDelegate(() => {
				PopupListManager.instance.Open<PopupEditDeck>(null, null);
			}));
		});

		// Long tap opens hero info only for CANNON and GROUND units, and only when that popup is
		// not already open; other unit types do nothing.
		ServerCache.deckManager.eventLongTapUnitIconCallback = (DeckManager.eUnitType _unit_type, int _select_unit_id) => {
			switch(_unit_type) {
				case DeckManager.eUnitType.CANNON:
				case DeckManager.eUnitType.GROUND:
					// キャラ情報一覧ポップアップ
					if(!PopupListManager.instance.hasOpenedPopup<PopupHeroInfo>()) {
						PopupListManager.instance.Open<PopupHeroInfo>(_select_unit_id);
					}
					break;
			}
		};

		ServerCache.deckManager.eventTapDeckEditButtonCallback = new EventDelegate(() => {
			// アクティブなポップアップがあるなら閉じてから開く
			if(PopupListManager.instance.isOpen) {
				PopupListManager.instance.activePopup.Close(false, new EventDelegate(() => {
					PopupListManager.instance.Open<PopupEditDeckSelect>(null, null);
				}));
			} else {
				PopupListManager.instance.Open<PopupEditDeckSelect>(null, null);
			}
		});

		// Runs before the scenario check below because AutoBootPopup reads
		// m_scenario_weapon_quest_id to decide whether to hold back the class-up popup.
		AutoBootPopup();

		// With a pending scenario result the mask stays up; the request's success path calls
		// OnBackFromWeaponQuest, whose OpenClassUpPopup hides it. The id is cleared at once so it
		// is posted only one time.
		if(m_scenario_weapon_quest_id != null) {
			RequestWeaponScenarioResult((int)m_scenario_weapon_quest_id, GlobalObject.Instance.scenarioEventManager.IsSkip());
			m_scenario_weapon_quest_id = null;
		}
		else 
		{
			m_mask.SetActive(false);
		}
		 
	}

	/// <summary>
	/// クエスト終端からの復帰で強化ポップアップを開く
	/// </summary>
	private void AutoBootPopup()
	{
		// Evolution return is checked first and each id is consumed once. Example: evolution id 7
		// and quest id 5 both set gives selection 7 and the evolution-complete popup, while the
		// quest id stays set.
		if(m_evolution_user_weapon_id != null)
		{
			m_select_user_weapon_id = (int)m_evolution_user_weapon_id;
			m_evolution_user_weapon_id = null;
			PopupListManager.instance.Open<PopupHeroEvolutionComplete>(null, null);
		}
		else if(m_play_quest_user_weapon_id != null)
		{
			m_select_user_weapon_id = (int)m_play_quest_user_weapon_id;
			m_play_quest_user_weapon_id = null;
			if(m_scenario_weapon_quest_id == null) // 固定会話からの復帰でなければ開く
			{
				OpenClassUpPopup();
			}
		}
	}

	/// <summary>
	/// クエスト終了時振り分け
	/// </summary>
	public void OnBackFromWeaponQuest()
	{
		OpenClassUpPopup();
	}

	//! 絞込みボタンイベント.
	public void OnPressNarrowButton() {
		if(!CanOpenPopup()) {
			// すでにポップアップを展開中.
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		// Narrow is handed to the popup as its EventDelegate; the grid is re-filtered only when
		// the popup invokes it.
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

	//! アイコン表示情報更新.
	public void RedrawIcon() {
		// Each icon is refreshed from current data, then narrow and sort are reapplied because the
		// new values can change which icons pass and their order.
		foreach(IconWeapon icon in icon_unit_list) {
			icon.DataUpdate();
			icon.SetDeckInfo();
			icon.SetClassUpIcon();
			icon.SetNewIcon(true);
		}

		Narrow();
		Sort();
	}
	
	public void RequestWeaponScenarioResult(int _weapon_quest_id, bool _skip, bool _is_retry = false)
	{
		// The coroutine runs on this MonoBehaviour, so it ends if the screen's object is
		// destroyed; _is_retry is true when resent from the error dialog.
		StartCoroutine(ClassPowerUpServerControl.WeaponScenarioResult(_weapon_quest_id, _skip, _is_retry));
	}

	/// <summary>
	/// クラスアップpopup表示
	/// </summary>
	public void OpenClassUpPopup()
	{
		// Weapons with no next-level material always get the class-up confirmation.
		if(! selectWeaponData.IsNextLevelMaterialExist)
		{
				PopupListManager.instance.Open<PopupHeroClassUpConfirmation>(selectWeaponData);
				m_mask.SetActive(false);
				return;
		}
		// For weapons with next-level material, canPlayQuest picks between the evolution and
		// class-up confirmations; both paths hide the mask.
		if(selectWeaponData.canPlayQuest)
		{
			PopupListManager.instance.Open<PopupHeroEvolutionConfirmation>(selectWeaponData);
		}
		else
		{
			PopupListManager.instance.Open<PopupHeroClassUpConfirmation>(selectWeaponData);
		}
		m_mask.SetActive(false);
	}
	
	//---------------------------------------------------------------------

	//! アイコン生成. 
	private void CreateIcon() {
		// The grid is emptied, then one icon is built per owned weapon, named WeaponIcon plus its
		// index in GetHasWeapons.
		NGUITools.DestroyChildren(m_grid.transform);
		GameClass.WeaponParams[] passed_weapon = ServerCache.GetHasWeapons();

		for(int i = 0 ; i < passed_weapon.Length ; ++i) {
			var work_data = passed_weapon[i];
			var work_obj = IconWeapon.Create(m_grid.transform, "WeaponIcon" + i);
			work_obj.SetData(work_data);
			work_obj.SetDeckInfo();
			work_obj.SetNewIcon(true);

			work_obj.SetClassUpIcon();
			icon_unit_list.Add(work_obj);

			// Tap stores the weapon id and opens the confirmation; each iteration has its own
			// work_obj, so the closure reads the weaponData of the icon that was tapped.
			work_obj.SetButtonEvent(new EventDelegate(() => {
				if(!CanOpenPopup()) {
					// すでにポップアップを展開中.
					return;
				}

				SoundUtil.PlaySE_PositiveButton();

				m_select_user_weapon_id = work_obj.weaponData.id;
				OpenClassUpPopup();

			}));

			// Long press opens the weapon info popup keyed by the same user weapon id.
			work_obj.SetLongPress(new EventDelegate(() => {
				if(!CanOpenPopup()) {
					// すでにポップアップを展開中.
					return;
				}

				SoundUtil.PlaySE_PositiveButton();

				// キャラ情報一覧ポップアップ
				var popup = PopupListManager.instance.Open<PopupHeroInfo>(work_obj.weaponData.id);
			}));
		}
		// Layers are set after every icon exists so each new child matches the grid's layer before
		// Reposition lays them out.
		OKUtility.SetLayerRecursive(m_grid.gameObject, m_grid.gameObject.layer);

		m_grid.Reposition();
		ScrollViewResetPosition();
    }

	/// <summary>
	/// チュートリアル用クラスパワーアップアイコン生成
	/// </summary>
	private void CreateIconTutorial() 
	{
		// Builds the tutorial grid in two passes so weapons whose weapon_id digits contain 48 come
		// first: for ids 1048, 200 and 3481, pass one adds 1048 and 3481, pass two adds 200.
		NGUITools.DestroyChildren(m_grid.transform);
		GameClass.WeaponParams[] passed_weapon = ServerCache.GetHasWeapons();

		for (int i = 0; i < passed_weapon.Length; ++i)
		{
			// IndexOf gives -1 when the substring is absent, so this negated test keeps ids that
			// contain it.
			if (!passed_weapon[i].weapon_id.ToString().IndexOf("48").Equals(-1))
			{
					var work_data = passed_weapon[i];
					var work_obj = IconWeapon.Create(m_grid.transform, "WeaponIcon" + i);
					work_obj.SetData(work_data);
					work_obj.SetDeckInfo();
					work_obj.SetNewIcon(true);

					work_obj.SetClassUpIcon();
					icon_unit_list.Add(work_obj);

					// Icons from this first pass get a tap handler but no long-press handler.
					work_obj.SetButtonEvent(new EventDelegate(() =>
					{
						if (!CanOpenPopup())
						{
								// すでにポップアップを展開中.
								return;
						}

						SoundUtil.PlaySE_PositiveButton();

						m_select_user_weapon_id = work_obj.weaponData.id;
						OpenClassUpPopup();

					}));
			}
		}

		for (int i = 0; i < passed_weapon.Length; ++i)
		{
			// The opposite test takes every remaining weapon, so each owned weapon appears exactly
			// once.
			if (passed_weapon[i].weapon_id.ToString().IndexOf("48").Equals(-1))
			{
				var work_data = passed_weapon[i];
				var work_obj = IconWeapon.Create(m_grid.transform, "WeaponIcon" + i);
				work_obj.SetData(work_data);
				work_obj.SetDeckInfo();
				work_obj.SetNewIcon(true);

				work_obj.SetClassUpIcon();
				icon_unit_list.Add(work_obj);

				work_obj.SetButtonEvent(new EventDelegate(() =>
				{
					if (!CanOpenPopup())
					{
							// すでにポップアップを展開中.
							return;
					}

					SoundUtil.PlaySE_PositiveButton();

					m_select_user_weapon_id = work_obj.weaponData.id;
					OpenClassUpPopup();

				}));

				work_obj.SetLongPress(new EventDelegate(() =>
				{
					if (!CanOpenPopup())
					{
							// すでにポップアップを展開中.
							return;
					}

					SoundUtil.PlaySE_PositiveButton();

						// キャラ情報一覧ポップアップ
						var popup = PopupListManager.instance.Open<PopupHeroInfo>(work_obj.weaponData.id);
				}));
			}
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

	/// <summary>
	/// Resets, waits a frame, stops the spring and refreshes the scrollbars, then resets again one
	/// frame later, so the last reset runs after layout changes made this frame.
	/// </summary>
	protected IEnumerator ResetScrollPositoinCoroutine(UIScrollView uiScrollView) {
		if(uiScrollView == null) {
			yield break;
		}

		uiScrollView.ResetPosition();
		yield return null;

		uiScrollView.DisableSpring();
		uiScrollView.UpdateScrollbars(true);
		yield return null;

		uiScrollView.ResetPosition();
	}

	protected void ScrollViewResetPosition() {
		// Falls back to the first UIScrollView under this object when none is assigned; if none is
		// found, nothing is reset.
		if(m_UiScrollView == null) {
			m_UiScrollView = gameObject.transform.GetComponentInChildren<UIScrollView>();
		}
		if(m_UiScrollView != null) {
			StartCoroutine(ResetScrollPositoinCoroutine(m_UiScrollView));
		}
	}

	/// <summary> 並び替え反映. </summary>
	private void Sort() {
		// SortWeaponData yields icons in sorted order, and moving each to the last sibling slot in
		// turn leaves them in that order. Example: sorted C, A, B becomes C, then C A, then C A B.
		foreach(IconWeapon icon in UnitItemReduction.SortWeaponData(icon_unit_list.ConvertAll((IconBase icon) => (IconWeapon)icon), ServerCache.cacheGameData.userConfig.sort_weapon)) {
			icon.SetView((UnitItemReduction.eUnitParameter?)ServerCache.cacheGameData.userConfig.sort_weapon);
			icon.transform.SetSiblingIndex(m_grid.transform.childCount - 1);	// 並び順に沿ってコマを並ばせる
		}

		m_grid.Reposition();
		ScrollViewResetPosition();

		// 並び替えボタンのテキスト変更
		if(m_sort_button_label) {
			m_sort_button_label.text = UnitItemReduction.GetParameterName(ServerCache.cacheGameData.userConfig.sort_weapon);
		}
	}

	//! ポップアップを開くことが出来るか？.
	public bool CanOpenPopup() {
		// True when this screen's parent popup is the active one or no popup is active; every tap
		// and button handler here returns early when it is false.
		return PopupListManager.instance.IsActivePopupORNothingActivePopup(m_parent_popup);
	}

	/// <summary>
	///  バッジ更新
	/// </summary>
	public void UpdateBadge()
	{
		// The footer button is looked up on each call, and the badge update is skipped when none
		// is found.
		PartyFooterMenuButton partyFooterMenuButton = gameObject.transform.GetComponentInChildren<PartyFooterMenuButton>();
		if(partyFooterMenuButton!=null ){
			partyFooterMenuButton.UpdateBadgeCount();
		}
	}

	public void OnPressBack()
	{
		SoundUtil.PlaySE_NegativeButton();
		BootLoader.SceneBoot(BootLoader.Scenes.SelectContent);
	}
}
