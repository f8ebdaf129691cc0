/*
 * Hero power-up menu popup. It draws the selected unit's icon, name, levels, remaining experience
 * and experience gauge, and opens sub-popups for the level-cap break, option skill and status.
 * Load stores the instance in a static field, so the static Redraw can refresh the last loaded
 * popup from outside. Each opener first asks PopupListManager whether another popup may be opened.
 */
using UnityEngine;
using GameClass;


/// <summary>
/// 勇者強化モーダル
/// </summary>
public class PopupHeroPowerUpSelect : PopupController
{
	//=========================================================================
	// メンバ変数群.
	//=========================================================================
	private static PopupHeroPowerUpSelect m_instance = null;

	/// <summary>英雄アイコン</summary>
	[SerializeField] IconUnit m_icon_unit = null;

	/// <summary>情報表示</summary>
	[SerializeField] Transform m_info_obj = null;

	//=========================================================================
	// メソッド群.
	//=========================================================================
	/// <summary>起動</summary>
	protected override void Load()
	{
		// Set before base.Load so the static Redraw can reach this popup.
		m_instance = this;

		// 初期化処理のみ
		base.Load();

		Draw ();
	}

	void Draw ()
	{
		var userUnitData = HeroPowerUpManager.instance.selectUnitData;

		// データセット
		m_icon_unit.SetData(userUnitData);

		// The info view is built on m_info_obj, and each label type requested below is filled from
		// the currently selected unit.
		var unitInfo = new UICharacterInfoHero (m_info_obj, userUnitData, false);

		unitInfo.SetLabel(UICharacterInfoBase.eLabelType.NAME);
		unitInfo.SetLabel(UICharacterInfoBase.eLabelType.LEVEL_NOW);
		unitInfo.SetLabel(UICharacterInfoBase.eLabelType.LEVEL_MAX);
		unitInfo.SetLabel(UICharacterInfoBase.eLabelType.LEVEL_REMAIN_EXP);

		// 経験値ゲージの設定
		unitInfo.SetHeroExpGauge ();
	}

	/// <summary>
	/// キャンセルボタン
	/// </summary>
	public void OnClickCancel()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close(false, null);
	}

	/// <summary>
	/// 限界突破モーダルを開くボタン
	/// </summary>
	public void OnClickOpenHeroLevelBreak()
	{
		if (false == PopupListManager.instance.canAllowPopup (GetType()))
		{
			return;
		}
		SoundUtil.PlaySE_PositiveButton();

        var userUnitData = HeroPowerUpManager.instance.selectUnitData;
        // 勇者の最大レベルを突破した場合、確認ポップアップを出さない
        if (40 <= userUnitData.level_max)
        {
            PopupCommonWindow.CommonWindowParam arg = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty);
            s_window_text.Record stext = StaticTextLoader.GetWindowText("CautionHeroLevelLimitBreakMax");
            if( stext != null )	{
                arg.title = stext.title;
                arg.comment	= stext.contents;
            }
            PopupListManager.instance.Open<PopupCommonWindow>( arg );
        }
        else
        {
            PopupListManager.instance.Open<PopupHeroOverLevelConfirmation>();
        }
	}

	public void OnClickOpenOptionSkill()
	{
		if (!PopupListManager.instance.canAllowPopup(GetType()))
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();
		PopupListManager.instance.Open<PopupHeroOption>();
	}

	public void OnClickOpenStatus()
	{
		if (!PopupListManager.instance.canAllowPopup(GetType()))
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		// Uses the id of the selected unit's first weapon, so the unit needs at least one weapon.
		PopupListManager.instance.Open<PopupHeroInfo>(HeroPowerUpManager.instance.selectUnitData.hasWeapons[0].id);
	}

	/// <summary>
	/// 現在の状態 再描画
	/// </summary>
	public static void Redraw ()
	{
		// The Unity object truth test makes this a no-op when no instance has loaded or the stored
		// one has been destroyed.
		if (m_instance)
		{
			m_instance.Draw ();
		}
	}
}
