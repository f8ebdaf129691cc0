/*
 * Queues unit buttons waiting to be placed through the cannon and releases them one per Run call,
 * oldest first. Add and Clear also set the cannon's isCanSetUnit flag, so direct placement is
 * blocked once anything has been queued. Run checks the battle state, the cannon and the reserve
 * count in that order, and hands the front button to CannonSetUnit only when all of them pass.
 * Once the battle has ended, Run cancels queued entries instead of placing them.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 配置キャラクターボタン管理
/// </summary>
public class BattleUnitButtonManager
{
	/// <summary>
    /// 大砲に配置されたキャラクターボタンのリスト
    /// </summary>
	private List<BattleUnitButton> m_stack_unit_buttons = new List<BattleUnitButton>();
    /// <summary>
    /// 大砲
    /// </summary>
    private Cannon m_cannon = null;
    /// <summary>
    /// バトルの設定専用クラス
    /// </summary>
    private BattleUI m_battle_ui = null;

    /// <summary>
    /// 大砲
    /// </summary>
    private Cannon cannon
	{
		get {
            if(m_cannon == null)
                m_cannon = GameObject.Find("CannonMock").GetComponent<Cannon>();
            return m_cannon;
        }
	}

    /// <summary>
    /// バトルメインクラス
    /// </summary>
	private BattleUI battleUI
	{
		get {
            if(m_battle_ui == null)
                m_battle_ui = GameObject.FindGameObjectWithTag("BattleUI").GetComponent<BattleUI>();
            return m_battle_ui;
        }
	}

    /// <summary>
    /// 配置候補に追加
    /// </summary>
    /// <param name="_unit_button">オブジェクト</param>
	public void Add(BattleUnitButton _unit_button)
	{
        // A button that is already waiting is ignored, so each button appears at most once in the
        // queue.
        if( m_stack_unit_buttons.Contains(_unit_button) )
            return;

		m_stack_unit_buttons.Add( _unit_button );
		// Only Clear sets this flag back to true; Run removing the last entry leaves it false.
		cannon.isCanSetUnit = false;
	}

    /// <summary>
    /// 配置候補をクリア
    /// </summary>
	public void Clear()
	{
		m_stack_unit_buttons.Clear();
		cannon.isCanSetUnit = true;
	}

    /// <summary>
    /// 更新
    /// </summary>
	public void Run()
	{
		// バトルが終わってたらキャンセル
		if( !battleUI.battleManager.isBattle )
		{
			// Only the front entry is cancelled per call, so a queue of three needs three Run
			// calls after the battle ends to empty.
			if( m_stack_unit_buttons.Count >= 1 )
			{
				m_stack_unit_buttons[0].CancelEntryUnit();
				m_stack_unit_buttons.Remove( m_stack_unit_buttons[0] );
			}
			return;
		}

        // 配置候補が存在しないか
		if( m_stack_unit_buttons.Count <= 0 )
			return;

        // 大砲が存在しない
		if( cannon == null )
			return;

        // 配置が可能な状態か
		if( !cannon.IsCanSpwanUnit() )
			return;

        // 配置可能数が0か
        if( !battleUI.isCanSpawnReserve )
            return;

        // 配置する
		m_stack_unit_buttons[0].CannonSetUnit( m_stack_unit_buttons[0].gameObject, BattleCannonEntryEffect.eEntryType.ICON );
		// Removing index 0 keeps the order first in, first out.
		m_stack_unit_buttons.Remove( m_stack_unit_buttons[0] );
	}
}
