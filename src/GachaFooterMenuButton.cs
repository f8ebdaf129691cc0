/*
 * Footer of the gacha area that switches between the Gacha, CapsuleShop and EventTradeShop scenes.
 * StartView registers the three buttons with ButtonItem under scene-name keys and passes the
 * current scene name. The three press handlers share one guard and the same order: notify
 * GachaScenesManager, play the sound, boot the scene.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ガチャ画面のメニューボタン
/// </summary>
public class GachaFooterMenuButton : AbstractFooterMenuButton
{
	/// <summary>メニューのタイプ.</summary>
	private enum eType
	{
		GACHA = 0,	// ガチャのメニュー
		CAPSULE_SHOP, // カプセル交換のメニュー.
		TRADE_SHOP	// 交換所のメニュー.
	}

	[SerializeField] private UIButton m_gacha;
	[SerializeField] private UIButton m_capsule_shop;
	[SerializeField] private UIButton m_trade_shop;

	/// <summary>
	/// 初期化.
	/// </summary>
	public void StartView(string _current_scene_name) {
		// AbstractGachaManager passes its own object name as _current_scene_name; the keys here
		// are the scene names "Gacha", "CapsuleShop" and "EventTradeShop".
		var buttonItem = new ButtonItem<eType>(new Dictionary<string, eType>() {
				{ "Gacha", eType.GACHA },
				{ "CapsuleShop", eType.CAPSULE_SHOP },
				{ "EventTradeShop", eType.TRADE_SHOP },
			});
		buttonItem.AddButton(eType.GACHA, m_gacha);
		buttonItem.AddButton(eType.CAPSULE_SHOP, m_capsule_shop);
		buttonItem.AddButton(eType.TRADE_SHOP, m_trade_shop);
		buttonItem.SetCurrentScene(_current_scene_name);
	}

	/// <summary>
	/// ガチャに遷移.
	/// </summary>
	public void OnPressGacha() {
		// Presses are ignored while any popup is open or while the gacha top is drawing.
		// GachaScenesManager may be absent, and then only the popup check applies.
		if (PopupListManager.instance.isOpen) return;

		if (GachaScenesManager.instance != null) {
			if (GachaScenesManager.instance.gachaTop.EState == GachaScenesTop.eState.DRAW_GACHA)
				return;
			GachaScenesManager.instance.SceneChangeNotification();
		}
		SoundUtil.PlaySE_PositiveButton();
		// ガチャに遷移
		BootLoader.SceneBoot(BootLoader.Scenes.Gacha);
	}

	/// <summary>
	/// カプセル交換に遷移.
	/// </summary>
	public void OnPressCapsuleShop() {
		if (PopupListManager.instance.isOpen) return;

		if (GachaScenesManager.instance != null) {
			if (GachaScenesManager.instance.gachaTop.EState == GachaScenesTop.eState.DRAW_GACHA)
				return;
			GachaScenesManager.instance.SceneChangeNotification();
		}
		SoundUtil.PlaySE_PositiveButton();
		// カプセル交換に遷移
		BootLoader.SceneBoot(BootLoader.Scenes.CapsuleShop);
	}

	/// <summary>
	/// 交換所に遷移.
	/// </summary>
	public void OnPressTradeShop()
	{
		if (PopupListManager.instance.isOpen) return;

		if (GachaScenesManager.instance != null) {
			if (GachaScenesManager.instance.gachaTop.EState == GachaScenesTop.eState.DRAW_GACHA)
				return;
			GachaScenesManager.instance.SceneChangeNotification();
		}
		SoundUtil.PlaySE_PositiveButton();
		// 交換所に遷移
		BootLoader.SceneBoot(BootLoader.Scenes.EventTradeShop);
	}
}
