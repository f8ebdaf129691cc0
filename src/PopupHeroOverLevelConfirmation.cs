/*
 * Confirmation popup for raising the selected hero's level cap with an item. Load reads the unit
 * from HeroPowerUpManager and the RENDO_GROWTH item from the cache, then shows the current and
 * raised maximum levels and the item count. OK closes the popup and then calls
 * RequestHeroLevelLimitBreak; Cancel and back only close it. Both buttons share a one-shot flag,
 * so only the first accepted press acts.
 */
using UnityEngine;


/// <summary>
/// 勇者限界突破モーダル
/// </summary>
public class PopupHeroOverLevelConfirmation : PopupController
{
	//=========================================================================
	// メンバ変数群.
	//=========================================================================
	/// <summary>英雄アイコン</summary>
	[SerializeField] IconUnit m_icon_unit = null;

	/// <summary>変更前の現在レベル</summary>
	[SerializeField] UILabel m_before_current_level = null;

	/// <summary>変更前の最大レベル</summary>
	[SerializeField] UILabel m_before_max_level = null;

	/// <summary>変更後の現在レベル</summary>
	[SerializeField] UILabel m_after_current_level = null;

	/// <summary>変更後の最大レベル</summary>
	[SerializeField] UILabel m_after_max_level = null;

	/// <summary>アイテムアイコンフレーム</summary>
	[SerializeField] Transform m_item_icon_attach = null;

	/// <summary>必要アイテム数</summary>
	[SerializeField] UILabel m_total_item_count = null;

	/// <summary>OKボタンコライダー</summary>
	[SerializeField] BoxCollider m_ok_button = null;

	// クリック連打対応フラグ
	bool is_click_flag = false;

	//=========================================================================
	// メソッド群.
	//=========================================================================
	/// <summary>起動</summary>
	protected override void Load()
	{
		// 初期化処理のみ
		base.Load();

		// UI管理.
		var userUnitData = HeroPowerUpManager.instance.selectUnitData;
		// データセット
		m_icon_unit.SetData(userUnitData);

		// 限界突破に必要なアイテムのデータ
		var itemData = ServerCache.cacheGameData.itemInfo.FindItemType(GameClass.ItemInfo.eItemType.RENDO_GROWTH);

		// 現在の最大レベル
		m_before_current_level.text = userUnitData.level.ToString();
		m_before_max_level.text = userUnitData.level_max.ToString();

		// 勇者の最大を突破した場合のLvを算出
		m_after_current_level.text = userUnitData.level.ToString();
		// The raised cap adds the item's effect size to the current cap; for example, level_max 30
		// plus an effect of 5 shows "35". The current level is shown unchanged on both sides.
		m_after_max_level.text = (userUnitData.level_max + StaticTextLoader.GetItemEffectViewSize(itemData.item_id)).ToString();

		// アイテムアイコン
		var icon_item = IconItem.Create(m_item_icon_attach, "ItemIcon");
		icon_item.SetData(itemData);
		// Tap and long press behave the same: they open the item info popup only after the open
		// animation has finished and while this popup is active or none is.
		icon_item.SetButtonEvent(new EventDelegate(()=> {
			if (state != eState.OPEN_DONE)
			{
				return;
			}
			if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this))
			{
				return;
			}
			SoundUtil.PlaySE_PositiveButton();
			// ポップアップ起動
			PopupListManager.instance.Open<PopupItemInfo>(itemData);
	    }));
		icon_item.SetLongPress(new EventDelegate(()=> {
			if (state != eState.OPEN_DONE)
			{
				return;
			}
			if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this))
			{
				return;
			}
			SoundUtil.PlaySE_PositiveButton();
			// ポップアップ起動
			PopupListManager.instance.Open<PopupItemInfo>(itemData);
		}));

		// 消費アイテム設定
		m_total_item_count.text = itemData.count.ToString();

		// OKボタンのEnablのセット
		m_ok_button.enabled = (0 < itemData.count);

		// ボタンコライダーを有効化する
		m_ok_button.gameObject.SetActive(false);
		m_ok_button.gameObject.SetActive(true);
	}


	//=========================================================================
	// MonoBehaviour.
	//=========================================================================

	///<summary>
	///決定ボタン
	///</summary>
	public void OnClickDone()
	{
		// クリック連打対応フラグ
		if (is_click_flag)
		{
			return;
		}

		// Presses during the open or close animation, or while another popup is on top, are
		// ignored before the flag is set, so they do not use up the one allowed action.
		if (state != eState.OPEN_DONE)
		{
			return;
		}

		if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this))
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		// クリック連打対応フラグ
		is_click_flag = true;

		// 限界突破確認をクローズして要求を実行
		Close(false, new EventDelegate(() =>
		{
			// The request is issued from the close callback, after this confirmation has finished
			// closing.
			HeroPowerUpManager.instance.RequestHeroLevelLimitBreak();
		}));
	}

	///<summary>
	///キャンセルボタン
	///</summary>
	public void OnClickCancel()
	{
		// クリック連打対応フラグ
		if (is_click_flag)
		{
			return;
		}

		if (state != eState.OPEN_DONE)
		{
			return;
		}

		if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this))
		{
			return;
		}

		SoundUtil.PlaySE_NegativeButton();

		// クリック連打対応フラグ
		is_click_flag = true;

		Close(false, null);
	}

	public override bool OnPushBackButton()
	{
		if(false == IsOpened())
		{
			return false;
		}

		// Back routes through OnClickCancel, so it obeys the same guards and the one-shot flag.
		OnClickCancel();
		return true;
	}
}
