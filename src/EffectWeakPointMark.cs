/*
 * Destroys the mark's game object about ten seconds after it starts updating.
 */
using UnityEngine;

public class EffectWeakPointMark : MonoBehaviour
{
    private float m_disp_time = 10f;

	void Update ()
    {
        if( m_disp_time <= 0f )
        {
            Destroy( this.gameObject );
        }
        m_disp_time -= Time.deltaTime;
	}
}
