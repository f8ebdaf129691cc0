using UnityEngine;

/// <summary>
/// Shows the tap effect where the screen is touched, under the "TapEffect" camera. The effect
/// prefab is made at the touch point and removes itself after its life time; SetEnable turns the
/// effect off (for screenshots) and on again.
/// </summary>
public class TapEffect : MonoBehaviour
{
	[SerializeField] private GameObject m_effect_prefab = null;
	[SerializeField] private float m_life_time = 0.5f;

	private bool m_enable = true;
	private Camera m_camera = null;

	void Start()
	{
		m_camera = GetComponentInParent<Camera>();
	}

	public void SetEnable( bool _flag )
	{
		m_enable = _flag;
	}

	void Update()
	{
		if( !m_enable || m_effect_prefab == null || m_camera == null ) return;
		if( !Input.GetMouseButtonDown( 0 ) ) return;

		Vector3 pos = m_camera.ScreenToWorldPoint( Input.mousePosition );
		pos.z = transform.position.z;
		GameObject effect = Instantiate( m_effect_prefab );
		effect.transform.SetParent( transform, false );
		effect.transform.position = pos;
		effect.SetActive( true );
		Destroy( effect, m_life_time );
	}
}
