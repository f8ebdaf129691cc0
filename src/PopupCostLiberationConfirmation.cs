/*
 * Shows a confirmation popup for a cost liberation of the weapon in
 * ClassSpecialPowerUpManager.instance.selectWeaponData, using the stat already stored in
 * selectParameterType by PopupCostLiberationSelectParam. Awake builds the unit view and draws the
 * before and after stats and the coin figures once, and nothing redraws them later. Confirming
 * closes the popup and sends RequestCostLiberation to the manager from the close callback. Going
 * back closes it and reopens the selection popup.
 */
using UnityEngine;
using GameClass;

public class PopupCostLiberationConfirmation : PopupController
{

	// 参照オブジェクト
	[SerializeField] private Transform m_battle_unit_obj;
	[SerializeField] private Transform m_unit_name_obj;
	[SerializeField] private Transform m_param_before_obj;
	[SerializeField] private Transform m_param_after_obj;
	[SerializeField] private UILabel m_total_coin;
	[SerializeField] private UILabel m_require_coin;

	// 初期化
	protected override void Awake()
	{
		base.Awake();

		// The unit view is built from the shared selected weapon, and its rarity, element icon and
		// weapon icon are set to 0 and empty strings.
		var unit = new UIBattleUnit(m_battle_unit_obj, ClassSpecialPowerUpManager.instance.selectWeaponData);
		unit.Load(true);
		unit.SetRarity(0);
		unit.SetElementIcon(string.Empty);		// 属性アイコン
		unit.SetWeaponIcon(string.Empty);			// 武器アイコン

		DrawReflectionParameter();
	}

	// コスト解放 決定ボタン
	public void NextPopup()
	{
		SoundUtil.PlaySE_PositiveButton();
		// RequestCostLiberation is not called inline but from the delegate handed to Close, so the
		// request runs only when Close invokes it.
		Close(false, new EventDelegate(() =>
		{

			ClassSpecialPowerUpManager.instance.RequestCostLiberation();

		}));
	}

	// 戻るボタン
	public void ReturnPopup()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close(false, new EventDelegate(() =>
		{
			// Reopening the selection popup runs its Awake, which resets selectParameterType to
			// NONE, so the earlier choice is not carried back.
			PopupListManager.instance.Open<PopupCostLiberationSelectParam>();
		}));
	}

	// 戻るボタン
	public override bool OnPushBackButton()
	{
		// While the popup is not open, the back key is reported as unhandled; otherwise it acts
		// like the back button.
		if (IsOpened() == false)
		{
			return false;
		}
		ReturnPopup();
		return true;
	}

	/** コスト解放後の能力値を描画する */
	private void DrawReflectionParameter() {

		var weapon = ClassSpecialPowerUpManager.instance.selectWeaponData;

		// インターフェース
		m_total_coin.text = ServerCache.cacheUserData.money.ToString("#,0");

		var labelUnitName = new UIUnitName(m_unit_name_obj);
		labelUnitName.SetName(weapon);

		// The simulator supplies the current values for the stats that the chosen type leaves
		// unchanged.
		var param = new UIParameterSimulator(weapon);

		// ステータス パラメータ : 変更前
		var useParam_before = new UIParameterInfoWeapon(m_param_before_obj, weapon);
		useParam_before.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW, null);
		useParam_before.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, null, OKUtility.COLOR_PARAM_NORMAL);
		useParam_before.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, null, OKUtility.COLOR_PARAM_NORMAL);
		useParam_before.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NAME);
		useParam_before.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, null, OKUtility.COLOR_PARAM_NORMAL);
		useParam_before.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, null, OKUtility.COLOR_PARAM_NORMAL);
		useParam_before.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW);
		useParam_before.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW);
		useParam_before.SetCostLib();

		// ステータス パラメータ : 変更後
		var useParam_after = new UIParameterInfoWeapon(m_param_after_obj, weapon);
		useParam_after.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW, OKUtility.COLOR_PARAM_NORMAL);
		// The remaining count is shown one lower in the down colour, e.g. 3 becomes 2; the
		// selection popup enables its confirm button only when at least one liberation remains.
		useParam_after.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW, weapon.remainCostLiberationCount - 1, OKUtility.COLOR_PARAM_DOWN);

		// Supplies the raised stat, the new cost and the coin requirement for each of the three
		// types.
		var simulator = new CostLiberationSimulator(weapon);

		// The chosen stat comes from the simulator in the up colour, and the others come from
		// param in the normal colour. The cost is shown in the down colour, and the before panel
		// marks the chosen stat through SetCostLib_*. For NONE no case matches, so the after stats
		// and m_require_coin keep their prefab values.
		switch(ClassSpecialPowerUpManager.instance.selectParameterType)
		{
			case ClassSpecialPowerUpManager.eParameterType.HP:

				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, simulator.paramHp, OKUtility.COLOR_PARAM_UP);
				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, param.weaponAtk_costLib, OKUtility.COLOR_PARAM_NORMAL);
				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, param.weaponAtkElem_costLib, OKUtility.COLOR_PARAM_NORMAL);
				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, param.weaponDef_costLib, OKUtility.COLOR_PARAM_NORMAL);
				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, simulator.costHp, OKUtility.COLOR_PARAM_DOWN);
				useParam_before.SetCostLib_HpUp();
				m_require_coin.text = simulator.reqireCoinHp.ToString("#,0");
				break;


			case ClassSpecialPowerUpManager.eParameterType.ATTACK:

				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, param.weaponHp_costLib, OKUtility.COLOR_PARAM_NORMAL);
				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, simulator.paramAtk, OKUtility.COLOR_PARAM_UP);
				// Choosing attack raises both the attack and the elemental attack figures.
				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, simulator.paramAtkElem, OKUtility.COLOR_PARAM_UP);
				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, param.weaponDef_costLib, OKUtility.COLOR_PARAM_NORMAL);
				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, simulator.costAtk, OKUtility.COLOR_PARAM_DOWN);
				useParam_before.SetCostLib_AtkUp();
				m_require_coin.text = simulator.reqireCoinAtk.ToString("#,0");
				break;


			case ClassSpecialPowerUpManager.eParameterType.DEFENSE:

				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, param.weaponHp_costLib, OKUtility.COLOR_PARAM_NORMAL);
				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, param.weaponAtk_costLib, OKUtility.COLOR_PARAM_NORMAL);
				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, param.weaponAtkElem_costLib, OKUtility.COLOR_PARAM_NORMAL);
				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, simulator.paramDef, OKUtility.COLOR_PARAM_UP);
				useParam_after.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, simulator.costDef, OKUtility.COLOR_PARAM_DOWN);
				useParam_before.SetCostLib_DefUp();
				m_require_coin.text = simulator.reqireCoinDef.ToString("#,0");
				break;
		}
	}
}
