/*
 * Base for result-screen components. It exposes the shared result data and the skip-tap flag held
 * statically by BattleResultManager. It also provides a UnitManager found by tag on first use and
 * cached.
 */
using UnityEngine;

public class BattleResultBehaviour : GMonoBehaviour
{
    // カウントアップ時間
	protected const float COUNT_UP_TIME = 1.5f;

	private UnitManager m_unit_manager;

	/// <summary>
	/// バトル結果に必要な情報を管理するデータ
	/// </summary>
	protected BattleResultManager.BattleResultNeedData battleResultNeedData
	{
		get { return BattleResultManager.battleResultNeedData; }
	}

	/// <summary>
	/// バトルの結果
	/// </summary>
	protected GameClass.BattleResult battleResult
	{
		get { return BattleResultManager.battleResult; }
	}

	/// <summary>
	/// 全画面タップ可能か
	/// </summary>
	protected bool IsTapAnyKey()
	{
		return BattleResultManager.IsTapSkipButton;
    }

	/// <summary>
	/// UnitManagerの取得
	/// </summary>
	protected UnitManager GetUnitManager()
	{
		// The tag lookup repeats on each call until a UnitManager has been found.
		if ( m_unit_manager == null ) {
			m_unit_manager = GameObject.FindGameObjectWithTag("UnitManager").GetComponent<UnitManager>();
		}

		return m_unit_manager;
	}
}
