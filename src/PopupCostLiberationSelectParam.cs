/*
 * Lets the player choose which stat, HP, attack or defense, the next cost liberation of the
 * selected weapon will raise, and previews the result before and after along with the coins
 * needed. Awake resets the shared selectParameterType to NONE, records whether any liberations
 * remain, and enables each stat button from the weapon cost liberation table. It then draws the
 * fixed before panel and a neutral after panel. Each stat tap writes the choice to the shared
 * manager, moves the highlight and redraws the after panel, and the confirm button is enabled only
 * when enough coin and a remaining count are both present. Confirming closes this popup and opens
 * PopupCostLiberationConfirmation, which reads the same shared choice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameClass;

public class PopupCostLiberationSelectParam : PopupController
{

	// 参照オブジェクト
	[SerializeField] private Transform m_unit_name_obj;
	[SerializeField] private Transform m_battle_unit_obj;
	[SerializeField] private Transform m_param_before_obj;
	[SerializeField] private Transform m_param_after_obj;
	[SerializeField] private Transform m_buttons_obj;
	[SerializeField] private UILabel m_total_coin;
	[SerializeField] private Transform m_require_materials_obj;

	/// <summary>
	/// Kept as a field so OnPopupOpenDone can load and reveal the unit after Awake has hidden it.
	/// </summary>
	private UIBattleUnit m_battle_unit;
	private UIParameterInfoWeapon m_param_before;
	private UIParameterInfoWeapon m_param_after;
	private SelectButtons m_buttons;
	/// <summary>
	/// Created once in Awake, so its values reflect the weapon and money at that moment and are
	/// reused by every tap.
	/// </summary>
	private CostLiberationSimulator m_cost_lib_simu;
	private UIRequireMaterials m_require_materials;

	// コスト解放可能か
	private bool m_can_cost_lib;

	// 連打対策
	private bool is_click_flag;

	// クラス
	private class SelectButtons
	{
		// パス
		private const string PATH_BUTTON_NEXT = "Next";
		/// <summary>
		/// Child paths under m_buttons_obj. The constructor requires Next and the three SelectParam
		/// children, each with a BoxCollider and its own Select child, or the lookups throw.
		/// </summary>
		private const string PATH_SELECT_BUTTONS = "SelectParam";
		private const string PATH_BUTTON_HP = "SelectParam/Hp";
		private const string PATH_BUTTON_ATK = "SelectParam/Atk";
		private const string PATH_BUTTON_DEF = "SelectParam/Def";

		private const string PATH_SELECT_OBJECT = "Select";

		private GameObject m_parent;

		private BoxCollider m_btn_ok;		// 決定ボタン
		private BoxCollider m_btn_hp;		// HP
		private BoxCollider m_btn_atk;	// 攻撃力
		private BoxCollider m_btn_def;	// 防御力

		private GameObject m_select_hp;		// HPの選択表示
		private GameObject m_select_atk;	// 攻撃力の選択表示
		private GameObject m_select_def;	// 防御力の選択表示

		// 決定ボタンのアクティブ状態
		public void SetActive_NextButton(bool _active)
		{
			// A disabled BoxCollider receives no raycast hits, so this makes the confirm button
			// untappable without hiding it.
			m_btn_ok.enabled = _active;
		    
			// Switching the parent off and on again makes Unity run OnDisable and OnEnable on it
			// and its active children right after the collider change.
			m_parent.SetActive(false);
			m_parent.SetActive(true);
		}

		// コスト解放可能かどうか
		public void SetActive_Button(WeaponParams weapon)
		{
			// Each stat button is tappable only when the table's IsNext allows that cost type. The
			// confirm button is enabled only when a type is already chosen, and because Awake
			// resets the type to NONE just before this call, it starts disabled.
			m_btn_hp.enabled = ServerCache.cacheGameData.weaponCostLiberationTable.IsNext(weapon, WeaponCostLiberationTable.CostType.HP);
			m_btn_atk.enabled = ServerCache.cacheGameData.weaponCostLiberationTable.IsNext(weapon, WeaponCostLiberationTable.CostType.ATK);
			m_btn_def.enabled = ServerCache.cacheGameData.weaponCostLiberationTable.IsNext(weapon, WeaponCostLiberationTable.CostType.DEF);

			// 決定ボタンを使用可能に
			m_btn_ok.enabled = (ClassSpecialPowerUpManager.instance.selectParameterType != ClassSpecialPowerUpManager.eParameterType.NONE);

			m_parent.SetActive(false);
			m_parent.SetActive(true);
		}

		// 選択状態を表示する
		public void SetActive_Select()
		{
			// At most one highlight is shown, matching the shared type, and none is shown while it
			// is NONE.
			m_select_hp.SetActive(ClassSpecialPowerUpManager.instance.selectParameterType == ClassSpecialPowerUpManager.eParameterType.HP);
			m_select_atk.SetActive(ClassSpecialPowerUpManager.instance.selectParameterType == ClassSpecialPowerUpManager.eParameterType.ATTACK);
			m_select_def.SetActive(ClassSpecialPowerUpManager.instance.selectParameterType == ClassSpecialPowerUpManager.eParameterType.DEFENSE);
		}

		// コンストラクタ
		public SelectButtons(Transform _parent)
		{
			m_parent = _parent.gameObject;

			// FindChild returns null for a missing path, so the GetComponent call on it would
			// throw; the prefab layout must match these paths.
			m_btn_ok = _parent.FindChild(PATH_BUTTON_NEXT).GetComponent<BoxCollider>();
			m_btn_hp = _parent.FindChild(PATH_BUTTON_HP).GetComponent<BoxCollider>();
			m_btn_atk = _parent.FindChild(PATH_BUTTON_ATK).GetComponent<BoxCollider>();
			m_btn_def = _parent.FindChild(PATH_BUTTON_DEF).GetComponent<BoxCollider>();

			m_select_hp = m_btn_hp.transform.FindChild(PATH_SELECT_OBJECT).gameObject;
			m_select_atk = m_btn_atk.transform.FindChild(PATH_SELECT_OBJECT).gameObject;
			m_select_def = m_btn_def.transform.FindChild(PATH_SELECT_OBJECT).gameObject;
		}
	}

	// 初期化
	protected override void Awake()
	{
		base.Awake();

		var weapon = ClassSpecialPowerUpManager.instance.selectWeaponData;

		// The unit is not loaded here; SetView(false) keeps it hidden until OnPopupOpenDone loads
		// it and a coroutine shows it.
		m_battle_unit = new UIBattleUnit(m_battle_unit_obj, weapon);
		m_battle_unit.SetRarity(0);
		m_battle_unit.SetElementIcon(string.Empty);		// 属性アイコン
		m_battle_unit.SetWeaponIcon(string.Empty);			// 武器アイコン
		m_battle_unit.SetView(false);

		// Must come before SetActive_Button, which reads the type to decide whether the confirm
		// button starts enabled.
		ClassSpecialPowerUpManager.instance.selectParameterType = ClassSpecialPowerUpManager.eParameterType.NONE;
		// A weapon with 0 remaining gives false, so the after panel later shows "不足" and the
		// confirm button stays disabled whichever stat is chosen.
		m_can_cost_lib = (1 <= weapon.remainCostLiberationCount);

		m_buttons = new SelectButtons(m_buttons_obj);
		m_buttons.SetActive_Button(weapon);
		m_total_coin.text = ServerCache.cacheUserData.money.ToString("#,0");

		m_cost_lib_simu = new CostLiberationSimulator(weapon);

		m_require_materials = new UIRequireMaterials(m_require_materials_obj);

		// Must run before any tap handler, because it creates m_param_before and m_param_after,
		// which DrawReflectionParameter writes to.
		DrawFixParameter();

		// Shows "-" as the coin requirement until a stat is chosen.
		m_require_materials.SetRequireCoin("-");
	}

	// ポップアップが開いた時のコールバック
	public override void OnPopupOpenDone()
	{
		// The check runs before base.OnPopupOpenDone, so the unit is loaded only when the popup's
		// state was not already OPEN_DONE.
		if(state != eState.OPEN_DONE) {
			m_battle_unit.Load(false);
			StartCoroutine(BattleUnitViewWait());
		}

		base.OnPopupOpenDone();
	}

	// ロード待ちコルーチン
	private IEnumerator BattleUnitViewWait() {
		// Waits one frame after Load(false) before making the unit visible.
		yield return null;
		m_battle_unit.SetView(true);
	}

	// HP選択
	public void OnTapParameterTypeHP()
	{
		// The three tap handlers differ only in the type written. The type must be stored first,
		// because SetActive_Select and DrawReflectionParameter both read it from the manager.
		SoundUtil.PlaySE_PositiveButton();

		// パラメータの更新
		ClassSpecialPowerUpManager.instance.selectParameterType = ClassSpecialPowerUpManager.eParameterType.HP;

		// 選択枠の再描画
		m_buttons.SetActive_Select(); 

		// パラメータの更新
		DrawReflectionParameter();
	}


	// 攻撃力選択
	public void OnTapParameterTypeAttack()
	{
		SoundUtil.PlaySE_PositiveButton();

		// パラメータの更新
		ClassSpecialPowerUpManager.instance.selectParameterType = ClassSpecialPowerUpManager.eParameterType.ATTACK;

		// 選択枠の再描画
		m_buttons.SetActive_Select();

		// パラメータの更新
		DrawReflectionParameter();
	}


	// 防御力選択
	public void OnTapParameterTypeDefense()
	{
		SoundUtil.PlaySE_PositiveButton();

		// パラメータの更新
		ClassSpecialPowerUpManager.instance.selectParameterType = ClassSpecialPowerUpManager.eParameterType.DEFENSE;

		// 選択枠の再描画
		m_buttons.SetActive_Select();

		// パラメータの更新
		DrawReflectionParameter();
	}

	// 決定ボタン
	public void NextPopup()
	{
		// The first confirm or back tap sets is_click_flag. Nothing in this class clears it, so
		// later taps on either button are ignored for this popup instance.
		if (is_click_flag == false) {
			SoundUtil.PlaySE_PositiveButton();

			is_click_flag = true;

			Close(false, new EventDelegate(() => {
				// The confirmation popup is opened from the close callback and reads the choice
				// this popup left in the manager.
				PopupListManager.instance.Open<PopupCostLiberationConfirmation>();
			}));
		}
	}

	// 戻るボタン
	public void ReturnPopup()
	{
		if (is_click_flag == false) {
			SoundUtil.PlaySE_NegativeButton();

			is_click_flag = true;

			// Closes with no follow-up popup.
			Close();
		}
	}

	// 戻るボタン
	public override bool OnPushBackButton()
	{
		if (IsOpened() == false)
		{
			return false;
		}
		ReturnPopup();
		return true;
	}

	/** 固定パラメータを描画する */
	private void DrawFixParameter() {

		var weapon = ClassSpecialPowerUpManager.instance.selectWeaponData;

		var labelUnitName = new UIUnitName(m_unit_name_obj);
		labelUnitName.SetName(weapon);

		// Provides the weapon's current stats, which both panels show before any choice.
		var param = new UIParameterSimulator(weapon);

		// ステータス パラメータ : 変更前
		m_param_before = new UIParameterInfoWeapon(m_param_before_obj, weapon);
		m_param_before.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW);
		m_param_before.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, param.weaponHp_costLib);
		m_param_before.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, param.weaponAtk_costLib);
		m_param_before.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NAME);
		m_param_before.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, param.weaponAtkElem_costLib);
		m_param_before.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, param.weaponDef_costLib);
		// The before panel's cost shows the current totalAnimaCost.
		m_param_before.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, param.totalAnimaCost);
		m_param_before.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW);
		m_param_before.SetCostLib();

		// ステータス パラメータ : 変更後
		m_param_after = new UIParameterInfoWeapon(m_param_after_obj, weapon);
		// Until a stat is tapped, the after panel mirrors the current values in the normal colour,
		// with the remaining count unchanged.
		m_param_after.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW, OKUtility.COLOR_PARAM_NORMAL);
		m_param_after.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, param.weaponHp_costLib, OKUtility.COLOR_PARAM_NORMAL);
		m_param_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, param.weaponAtk_costLib, OKUtility.COLOR_PARAM_NORMAL);
		m_param_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, param.weaponAtkElem_costLib, OKUtility.COLOR_PARAM_NORMAL);
		m_param_after.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, param.weaponDef_costLib, OKUtility.COLOR_PARAM_NORMAL);
		m_param_after.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, param.totalAnimaCost, OKUtility.COLOR_PARAM_NORMAL);
		m_param_after.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW, weapon.remainCostLiberationCount, OKUtility.COLOR_PARAM_NORMAL);
	}

	/** コスト解放後の能力値を描画する */
	private void DrawReflectionParameter() {

		var weapon = ClassSpecialPowerUpManager.instance.selectWeaponData;

		// With 2 remaining this gives "1"; with none remaining it gives "不足" instead of a number.
		string remainCountStr = (m_can_cost_lib == true) ? (weapon.remainCostLiberationCount - 1).ToString() : "不足";

		var param = new UIParameterSimulator(weapon);

		// Only the tap handlers call this, after setting a type, so NONE does not reach here from
		// this class and matches no case.
		switch(ClassSpecialPowerUpManager.instance.selectParameterType)
		{
			case ClassSpecialPowerUpManager.eParameterType.HP:
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, m_cost_lib_simu.paramHp, OKUtility.COLOR_PARAM_UP);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, param.weaponAtk_costLib, OKUtility.COLOR_PARAM_NORMAL);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, param.weaponAtkElem_costLib, OKUtility.COLOR_PARAM_NORMAL);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, param.weaponDef_costLib, OKUtility.COLOR_PARAM_NORMAL);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, m_cost_lib_simu.costHp, OKUtility.COLOR_PARAM_DOWN);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW, remainCountStr, OKUtility.COLOR_PARAM_DOWN);
				m_param_before.SetCostLib_HpUp();
				// The coin text uses the simulator's _NF value and turns to the down colour when
				// hasCoinHp is false.
				m_require_materials.SetRequireCoin(m_cost_lib_simu.reqireCoinHp_NF, (m_cost_lib_simu.hasCoinHp == true) ? OKUtility.COLOR_PARAM_NORMAL : OKUtility.COLOR_PARAM_DOWN);
				// Both conditions must hold, so enough coin with 0 remaining still leaves the
				// confirm button disabled.
				m_buttons.SetActive_NextButton(m_cost_lib_simu.hasCoinHp && m_can_cost_lib);
				break;


			case ClassSpecialPowerUpManager.eParameterType.ATTACK:
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, param.weaponHp_costLib, OKUtility.COLOR_PARAM_NORMAL);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, m_cost_lib_simu.paramAtk, OKUtility.COLOR_PARAM_UP);
				// Choosing attack raises both attack and elemental attack in the up colour.
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, m_cost_lib_simu.paramAtkElem, OKUtility.COLOR_PARAM_UP);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, param.weaponDef_costLib, OKUtility.COLOR_PARAM_NORMAL);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, m_cost_lib_simu.costAtk, OKUtility.COLOR_PARAM_DOWN);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW, remainCountStr, OKUtility.COLOR_PARAM_DOWN);
				m_param_before.SetCostLib_AtkUp();
				m_require_materials.SetRequireCoin(m_cost_lib_simu.reqireCoinAtk_NF, (m_cost_lib_simu.hasCoinAtk == true) ? OKUtility.COLOR_PARAM_NORMAL : OKUtility.COLOR_PARAM_DOWN);
				m_buttons.SetActive_NextButton(m_cost_lib_simu.hasCoinAtk && m_can_cost_lib);
				break;


			case ClassSpecialPowerUpManager.eParameterType.DEFENSE:
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, param.weaponHp_costLib, OKUtility.COLOR_PARAM_NORMAL);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, param.weaponAtk_costLib, OKUtility.COLOR_PARAM_NORMAL);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, param.weaponAtkElem_costLib, OKUtility.COLOR_PARAM_NORMAL);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, m_cost_lib_simu.paramDef, OKUtility.COLOR_PARAM_UP);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, m_cost_lib_simu.costDef, OKUtility.COLOR_PARAM_DOWN);
				m_param_after.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW, remainCountStr, OKUtility.COLOR_PARAM_DOWN);
				m_param_before.SetCostLib_DefUp();
				m_require_materials.SetRequireCoin(m_cost_lib_simu.reqireCoinDef_NF, (m_cost_lib_simu.hasCoinDef == true) ? OKUtility.COLOR_PARAM_NORMAL : OKUtility.COLOR_PARAM_DOWN);
				// Same rule as for HP: enough coin for defense and at least one remaining
				// liberation.
				m_buttons.SetActive_NextButton(m_cost_lib_simu.hasCoinDef && m_can_cost_lib);
				break;
		}
	}
}
