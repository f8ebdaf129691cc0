/*
 * Shows one count in two UILabels, a front and a back copy that always receive the same text, and
 * can destroy its own GameObject.
 */
using System;
using UnityEngine;

public class CollectCount : UnityEngine.MonoBehaviour {
	[SerializeField] private UILabel m_front_count;
	[SerializeField] private UILabel m_back_count;

	/// <summary>
	/// ラベルテキスト変更
	/// </summary>
	/// <param name="_num"></param>
	public void SetLabel(int _num){
		m_back_count.text  = _num.ToString();
		m_front_count.text = _num.ToString();
	}

	/// <summary>
	/// 破棄
	/// </summary>
	public void Destroy() {
		UnityEngine.Object.Destroy(this.gameObject);
	}
}
