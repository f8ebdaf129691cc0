/*
 * Fills a lock-stage day-limit notice from the "LockStageDayLimit" window text while loading, and
 * closes with a button sound.
 */
using UnityEngine;

public class PopupLockQuestWarning : PopupController
{
	[SerializeField]
	UILabel m_title;
	[SerializeField]
	UILabel m_description;

	protected override bool IsFinishLoad()
	{
		var text = StaticTextLoader.GetWindowText("LockStageDayLimit");
		m_title.text = text.title;
		m_description.text = text.contents;

		return base.IsFinishLoad();
	}

	public void OnPressClose()
	{
		SoundUtil.PlaySE_PositiveButton();
		Close( false );
	}
}
