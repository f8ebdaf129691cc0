/*
 * On awake, shows Constants.SERVER_NAME in the assigned label, if one is assigned.
 */
using UnityEngine;

/// <summary>
/// 現在の接続先URLを表示
/// </summary>
public class DebugConnectServerURL : MonoBehaviour {

	[SerializeField] private UILabel	m_target_label;

	private void Awake() {

		if ( m_target_label == null ) {
			return;
		}
		m_target_label.text = Constants.SERVER_NAME;
	}

}
