/*
 * Same pattern for the FPS overlay: finds DisplayFPS at start, toggles it on press, and every
 * frame labels itself FPS非表示 or FPS表示 to match.
 */
using UnityEngine;

public class PopupDebugDisplayFPS : MonoBehaviour {

	private DebugDisplayFPS m_displayFPS;
	
	public void Start() {

		m_displayFPS = GameObject.Find("DisplayFPS").GetComponent<DebugDisplayFPS>();
	}
	
	// Update is called once per frame
	public void Update () {

		// 表示の非表示の切り替え
		if ( m_displayFPS.isDisplayFlag ) {
			gameObject.GetComponentInChildren<UILabel>().text = "FPS非表示";
		}else{
			gameObject.GetComponentInChildren<UILabel>().text = "FPS表示";
		}
	}

	public void PushChangeFlag() {
		m_displayFPS.PushDisplayFPS();
	}

}
