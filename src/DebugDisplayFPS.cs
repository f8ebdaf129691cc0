/*
 * Debug overlay that, while toggled on, samples 1/deltaTime each frame and every AVEREAGE_FLAME
 * frames shows their mean in the label. PushDisplayFPS toggles it and shows or hides the label and
 * frame.
 */
using UnityEngine;

public class DebugDisplayFPS : MonoBehaviour 
{

	public UILabel				m_lavel;

	public GameObject			m_flame;

	private bool				m_display_flag = false;
	public bool isDisplayFlag {
		get	{
			return m_display_flag;
		}
	}

	private const int			AVEREAGE_FLAME = 10;

	private int					m_count = 0;
	private float[]				m_fps_list = new float[AVEREAGE_FLAME];

	// Use this for initialization
	private void Start()
	{
	}
	
	// Update is called once per frame
	private void Update()
	{
	    // 表示切り替え
		if ( !m_display_flag ) {
			return;
		}
		// Skips frames with zero deltaTime, which would divide by zero.
		if ( Time.deltaTime == 0 ) {
			return;
		}

		float fps_value = 1.0f / Time.deltaTime;
		m_fps_list[m_count] = fps_value;
		m_count++;

		// Every 10 samples the mean is shown and the buffer restarts, e.g. ten frames at 0.02s
		// show FPS:50.0.
		if ( m_count == AVEREAGE_FLAME ) {
			float total = 0.0f;
			for ( int i=0; i<m_count; i++ ) {
				total += m_fps_list[i];
			}
			fps_value = total / m_count;
			m_lavel.text = "FPS:"+fps_value.ToString("0.0");
			m_count = 0;
		}
	}

	public void PushDisplayFPS() {

		// 表示非表示の切り替え
		m_display_flag = !m_display_flag;
		if ( m_display_flag ) {
			m_lavel.gameObject.SetActive( true );
			m_flame.SetActive( true );
		}else{
			m_lavel.gameObject.SetActive( false );
			m_flame.SetActive( false );
		}
	}
}
