/*
 * Eases an object from a start position to an end position over a time measured from level load.
 * The path is shifted by however far the main camera has moved since the start, and the local z
 * captured at setup is held. SetMoveTo must be called before Update runs, and isEnd reports when
 * the move is done.
 */
using UnityEngine;

public class MoveToItem : GMonoBehaviour
{
	private CacheGameObject m_main_camera = new CacheGameObject("MainCamera", FindType.WithTag, null);

	private float m_time;
	private float m_startTime;
	private Vector3 m_startPosition;
	private Vector3 m_endPosition;
	private bool m_isEnd;

	private float m_zOrder;

	private Vector3 m_main_camera_StartPos;

	public void SetMoveTo( Vector3 _startPosition, Vector3 _endPosition, float _time , Easing.EASING_TYPE easing = Easing.EASING_TYPE.LINEAR)
	{
		m_isEnd = false;
		m_time = _time;
		// A zero or negative time ends the move at once without placing the object. Update is
		// disabled, so m_time is never used as a divisor.
		if(_time <= 0.0f)
		{
			enabled = false;
			m_isEnd = true;
			return;
		}
		m_startTime = Time.timeSinceLevelLoad;
		m_startPosition = _startPosition;
		m_endPosition = _endPosition;

		m_main_camera_StartPos = m_main_camera.Cache.transform.position;
		
		m_zOrder = transformex.localPositionZ;

		m_easing = easing;
	}

	public bool isEnd
	{
		get{ return m_isEnd; }
	}


	private void Update()
	{
		float delta = ( Time.timeSinceLevelLoad - m_startTime );

		// Once the time is passed, the component disables itself, which stops later Updates, and
		// sets isEnd.
		if(delta > m_time)
		{
			transformex.position = m_endPosition;
			transformex.localPositionZ = m_zOrder;
			enabled = false;
			m_isEnd = true;
		}

		
		// rate runs from 0 to 1 over the move. For example, 0.5 s into a 2 s move gives 0.25.
		float rate = delta / m_time;
		
		//*****************************
		// MainCameraの移動分だけずらす
		//*****************************
		Vector3 main_camera_delta = m_main_camera.Cache.transform.position - m_main_camera_StartPos;
		
		// The camera's movement since SetMoveTo is added, so the path stays put relative to the
		// view.
		transformex.position = Easing.Ease(m_startPosition, m_endPosition, rate, m_easing) + main_camera_delta;
		transformex.localPositionZ = m_zOrder;
	}

	Easing.EASING_TYPE m_easing;
}
