/*
 * Plays m_tap_anm_name from the start when the mouse button is pressed on m_target, and plays
 * m_release_anm_name when it is released. A hit is found by raycasting from m_camera on any key
 * press. It does nothing while the target, animator or camera is unassigned.
 */
using UnityEngine;

public class SimpleAnimation : MonoBehaviour {

    [SerializeField]
    Camera m_camera;

    [SerializeField]
    GameObject m_target;

    [SerializeField]
    Animator m_play_anmator;

    [SerializeField]
    string m_tap_anm_name;

    [SerializeField]
    string m_release_anm_name;
    
    bool m_tap_flag = false;

	void Update () {

        if (m_target == null)
        {
            return;
        }

        if (m_play_anmator == null)
        {
            return;
        }

        if(m_camera == null)
        {
            return;
        }

        // The flag stays set after a hit, so the release animation can play even if the pointer
        // has moved off the target.
        if (CheckHitTarget())
        {
            m_tap_flag = true;
        }
        
        if(!m_tap_flag)
        {
            return;
        }

        if(Input.GetKeyDown(KeyCode.Mouse0)) {
            if(!string.IsNullOrEmpty(m_tap_anm_name)) {
                m_play_anmator.Play(m_tap_anm_name, 0, 0f);
            }
        } else if(Input.GetKeyUp(KeyCode.Mouse0)) {
            if(!string.IsNullOrEmpty(m_release_anm_name)) {
                m_play_anmator.Play(m_release_anm_name, 0, 0f);
                // The flag is cleared only when a release animation is set; without one, later
                // presses anywhere replay the tap animation.
                m_tap_flag = false;
            }
        }
	}


    bool CheckHitTarget()
    {
        if (!Input.anyKeyDown)
        {
            return false;
        }

        Ray ray = m_camera.ScreenPointToRay(Input.mousePosition);

        // RaycastAll checks every collider along the ray, so a target behind other colliders still
        // counts as hit.
        RaycastHit[] result = Physics.RaycastAll(ray.origin , ray.direction, float.PositiveInfinity);

        if(result == null || result.Length <= 0)
        {
            return false;
        }

        foreach(var data in result)
        {
            if(data.collider == null)
            {
                continue;
            }
            if(data.collider.gameObject != m_target)
            {
                continue;
            }

            return true;
        }

        return false;
    }
}
