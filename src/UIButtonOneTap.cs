/*
 * Makes a button usable once: Awake adds a click handler that disables the required UIButton on
 * its first click. uibutton_enabled lets other code turn the button back on or off.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class UIButtonOneTap : MonoBehaviour {

	private UIButton m_btn = null;

    // Use this for initialization
    void Awake()
    {
        // 初期化
        m_btn = GetComponent<UIButton>();
        if( m_btn != null )
		{
			EventDelegate _event = new EventDelegate( this, "CheckOnTap" );
			m_btn.onClick.Add( _event );
        }
    }

	public bool uibutton_enabled
	{
		set { m_btn.enabled = value; }
	}

    // タップチェック
    public void CheckOnTap()
    {
        m_btn.enabled = false;
    }
}
