/*
 * Runs a configured event after NEED_COUNT_FOR_EXEC_EVENT mouse releases (5 by default), each
 * coming within 0.2 seconds of the previous one.
 */
using UnityEngine;

/// <summary>
/// デバッグメニューを開くための雛形クラス
/// </summary>
public class DebugOpenMenuEvent : MonoBehaviour
{
	/// <summary>
	/// 実行するEvent
	/// </summary>
	[SerializeField]
	private EventDelegate m_event_delegate = null;

	private int m_press_count = 0;

	private float rest_reset_second = 0f;
	private readonly float RESET_INTERVAL_SECOND = 0.2f;

	[SerializeField]
	private int NEED_COUNT_FOR_EXEC_EVENT = 5;

	/// <summary>
	/// 更新
	/// </summary>
	void Update()
	{
		rest_reset_second -= Time.deltaTime;
		// When the window runs out with no new release, the count starts over.
		if (rest_reset_second <= 0f)
		{
			m_press_count = 0;
			rest_reset_second = 0f;
		}

		if (Input.GetMouseButtonUp(0))
		{
			m_press_count++;
			rest_reset_second = RESET_INTERVAL_SECOND;

			if (m_press_count < NEED_COUNT_FOR_EXEC_EVENT)
			{
				return;
			}

			// The count is reset after firing, so a further run needs a full new series of
			// releases.
			m_event_delegate.Execute();
			m_press_count = 0;
			rest_reset_second = 0f;
		}
	}
}
