/*
 * Drives the footer menu on party screens. StartView maps button names to menu types, registers
 * each serialized button, marks the current scene, enables the cannon button only when that
 * function is released, and refreshes the class power-up badge. The badge shows how many owned
 * weapons have canLevelUpExistMaterial set, and it is hidden when none do. Each press handler
 * plays the positive sound and boots its matching scene.
 */
using UnityEngine;

/// <summary>
/// パーティフッターメニューボタンクラス
/// </summary>
public class PartyFooterMenuButton : AbstractFooterMenuButton
{
	/** デッキ編成ボタン */
	[SerializeField] private UIButton m_deck_edit;

	/** クラスパワーアップボタン */
	[SerializeField] private UIButton m_class_power_up;

	/** クラス特殊強化ボタン */
	[SerializeField] private UIButton m_class_special_power_up;

	/** ヒーローパワーアップボタン */
	[SerializeField] private UIButton m_hero_power_up;

	/** 大砲ボタン */
	[SerializeField] private UIButton m_cannon_dock;

	/** アイテム売却ボタン */
	[SerializeField] private UIButton m_item_sale;

	/** クラスパワーアップ通知バッジ */
	[SerializeField] private GameObject m_class_power_up_badge = null;

	/// <summary>
	/// Menu kinds that ButtonItem uses as keys; the dictionary in StartView ties each kind to one
	/// button name string.
	/// </summary>
	private enum eType
	{
		DECK_EDIT = 0,
		CLASS_POWER_UP,
		CLASS_SPECIAL_POWER_UP,
		HERO_POWER_UP,
		CANNON_DOCK,
		ITEM_SALE,
	}

	/**
	 * 初期化.
	 * @param	_current_scene_name	現在のシーン名.
	 */
	public void StartView( string _current_scene_name ) {

		// Each name string maps to one eType, and the AddButton calls below then bind that eType
		// to its serialized button.
		AbstractFooterMenuButton.ButtonItem<eType> button_item
			= new AbstractFooterMenuButton.ButtonItem<eType>(
			new System.Collections.Generic.Dictionary<string, eType>(){
				{"DeckEdit"				,eType.DECK_EDIT},
				{"ClassPowerUp"			,eType.CLASS_POWER_UP},
				{"ClassSpecialPowerUp"	,eType.CLASS_SPECIAL_POWER_UP},
				{"HeroPowerUp"			,eType.HERO_POWER_UP},
				{"CannonDock"			,eType.CANNON_DOCK},
				{"ItemSale"				,eType.ITEM_SALE}
			}
		);

		button_item.AddButton(eType.DECK_EDIT			,m_deck_edit);
		button_item.AddButton(eType.CLASS_POWER_UP 		,m_class_power_up);
		button_item.AddButton(eType.CLASS_SPECIAL_POWER_UP 	,m_class_special_power_up);
		button_item.AddButton(eType.HERO_POWER_UP 		,m_hero_power_up);
		button_item.AddButton(eType.CANNON_DOCK			,m_cannon_dock);
		button_item.AddButton(eType.ITEM_SALE			,m_item_sale);
		// Runs after all six buttons have been registered.
		button_item.SetCurrentScene(_current_scene_name);

		//大砲のボタンは機能解放状態で有効化を切り替える.
		button_item.SetEnable( eType.CANNON_DOCK, FunctionReleaseManager.Instance.IsEnable(FunctionReleaseManager.eFunction.CANNON) );

		//クラス強化ボタンのバッジ更新.
		UpdateBadgeCount();
	}
	/**
	 *クラス強化されずに溜まった未強化武器が何個あるか確認し、バッジの表記を変更する
	 */
	public void UpdateBadgeCount(){
		//個数のカウント
		int count = 0;
		// Counts the owned weapons whose canLevelUpExistMaterial is true; for example, three owned
		// weapons with two flagged give a badge text of "2".
		GameClass.WeaponParams[] weapons = ServerCache.GetHasWeapons();
		for (int i = 0; i < weapons.Length; i++)
		{
			if (weapons[i].canLevelUpExistMaterial)
			{
				count++;
			}
		}

		if (0 < count)
		{
			//個数が0より大きい場合は、バッジに個数を表示する
			m_class_power_up_badge.SetActive(true);
			// The count label is found by child name; if the child or its UILabel is missing, the
			// badge still shows but its text is left unchanged.
			Transform lbl = m_class_power_up_badge.transform.FindChild("Lbl1_Count");
			if (lbl)
			{
				UILabel label = lbl.GetComponent<UILabel>();
				if (label)
				{
					label.text = count.ToString();
				}
			}
		}
		else
		{
			//0以下だったら表示しない
			m_class_power_up_badge.SetActive(false);
		}
	}
	//========================================================================
	/**
	 * 'デッキ編成'ボタンを押した時に呼ばれる.
	 */
	public void OnPressEdit()
	{
		//編成シーンへ
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot(BootLoader.Scenes.DeckEdit);
	}
	
	/**
	 * 'クラス強化'ボタンを押した時に呼ばれる.
	 */
	public void OnPressPowerUp()
	{
		//クラス強化シーンへ
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot(BootLoader.Scenes.ClassPowerUp);
	}

	/**
	 * 'クラス特殊強化'ボタンを押した時に呼ばれる.
	 */
	public void OnPressSpecial()
	{
		//クラス特殊強化シーンへ
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot(BootLoader.Scenes.ClassSpecialPowerUp);
	}

	/**
	 * 'ヒーロー強化'ボタンを押した時に呼ばれる.
	 */
	public void OnPressHeroUp()
	{
		//ヒーローパワーアップシーンへ
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot(BootLoader.Scenes.HeroPowerUp);
	}

	/**
	 * '大砲ドック' ボタンを押した時に呼ばれます.
	 */

	public void OnPressCannonDoc()
	{
		//SE:ポジティブボタン.
		SoundUtil.PlaySE_PositiveButton();

		BootLoader.SceneBoot( BootLoader.Scenes.CannonDock );
	}

	/** 
	 * 'アイテム売却' ボタンを押した時に呼ばれる
	 */
	public void OnPressSale()
	{
		// アイテム売却シーンへ
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot( BootLoader.Scenes.ItemSale );
	}
}
