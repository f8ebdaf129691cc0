/*
 * Forwards NGUI clicks on a label to one callback, passing the link URL under the last touch
 * position. The required collider is what lets NGUI deliver the click.
 */
using UnityEngine;

[RequireComponent( typeof( UILabel))]
[RequireComponent( typeof( BoxCollider))]
public class UILabelLink : MonoBehaviour {
	public delegate void callbackOnClickLink( string url);

	UILabel m_label;
	callbackOnClickLink m_callback_click_event;

	void Start () {
		m_label = GetComponent<UILabel>();
	}

	void OnClick() {
		string url = m_label.GetUrlAtPosition( UICamera.lastWorldPosition);
		if( m_callback_click_event != null) {
			m_callback_click_event( url);
		}
	}

	public void SetClickEvent( callbackOnClickLink _event) {
		m_callback_click_event = _event;
	}
	
}
