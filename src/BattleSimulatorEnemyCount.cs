//----------------------------------------------------------------------
/// <summary>
/// 敵の名前を一覧表示する情報欄
/// </summary>
//----------------------------------------------------------------------

using UnityEngine;

/// <summary>
/// Holds the enemy count from the last rebuild. Because it starts at zero, a battle that has no
/// enemies never builds any labels.
/// </summary>
public class BattleSimulatorEnemyCount : BattleBehaviour {

	[SerializeField]
	private UIGrid m_grid = null;

	[SerializeField]
	private UILabel m_original = null;

	int m_enemies_count = 0;

	void Awake () {
		m_enemies_count = 0;
		m_original.gameObject.SetActive(false);
	}

	void Update () {
		if (unitManager == null)
			return;

		if (unitManager.isActiveAndEnabled == false)
			return;

		// 敵の数が変わっていない場合は更新をしない
		if (m_enemies_count == unitManager.enemyUnits.Count)
			return;

		m_enemies_count = unitManager.enemyUnits.Count;

		// Prefabを無効にしたので消す
		foreach (Transform child in m_grid.transform) {
			// The template is skipped so that it survives even if it sits under the grid. Every
			// other child is a label from the previous rebuild.
			if (child.gameObject != m_original.gameObject) {
				// Each old label is deactivated first, so it stops showing before Destroy removes
				// it at the end of the frame.
				child.gameObject.SetActive(false);
				Destroy(child.gameObject);
			}
		}

		// bugfix:Prefabを無効にしていると複製出来ないので特別にオンにする.
		m_original.gameObject.SetActive(true);

		// 敵の分作る
		foreach (UnitBase unit in unitManager.enemyUnits) {
			GameObject obj = GameObject.Instantiate(m_original.gameObject) as GameObject;
			obj.transform.parent = m_grid.transform;
			obj.transform.localScale = Vector3.one;
			obj.name = unit.unitId.ToString();
			// Every entry in enemyUnits must be a UnitEnemyBase, or this cast throws.
			obj.GetComponent<UILabel>().text = ((UnitEnemyBase)unit).m_enemy_data.name;
		}

		// The template is hidden again so that it does not show as an extra entry.
		m_original.gameObject.SetActive(false);
		m_grid.Reposition();
	}
}
