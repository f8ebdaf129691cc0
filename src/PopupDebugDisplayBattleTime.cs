/*
 * Button that toggles the DebugDisplayBattleTime on the DisplayBattleTime object and, every frame,
 * relabels its child label to offer hiding or showing.
 */
using UnityEngine;

public class PopupDebugDisplayBattleTime : MonoBehaviour {

	private DebugDisplayBattleTime m_displayBattleTime;
	
	public void Start() {

		m_displayBattleTime = GameObject.Find("DisplayBattleTime").GetComponent<DebugDisplayBattleTime>();
	}
	
	// Update is called once per frame
	public void Update () {

		// 表示の非表示の切り替え
		if ( m_displayBattleTime.isDisplayFlag ) {
			gameObject.GetComponentInChildren<UILabel>().text = "バトル時間非表示";
		}else{
			gameObject.GetComponentInChildren<UILabel>().text = "バトル時間表示";
		}
	}

	public void PushChangeFlag() {
		m_displayBattleTime.PushDisplayBattleTime();
	}
}
