/*
 * Popup that fills a label, found by path in Awake, with the user code in Start; its back-button
 * handler returns true.
 */
using UnityEngine;

public class PopupSnsScreenShot : PopupController
{
	UILabel	m_id;



	protected override void Awake()
	{
		base.Awake();

		m_id	= transform.Find( "TransformObject/MyId/Lbl1_Id" ).GetComponentInChildren<UILabel>( true );
	}

	private void Start()
	{
		m_id.text	= ServerCache.cacheUserData.user_code.ToString();
	}


	public override bool	OnPushBackButton()				{ return true; }
}
