/*
 * Keeps a UI guide marker over a point on the battle field. UpdatePosition takes the
 * InductionDisplayPoint object's position, nudged by (-0.3, -0.1), projects it through the main
 * camera to screen space, then back out through the UI camera. The cameras and the point are found
 * by tag or name on first use and then cached.
 */
using UnityEngine;

public class DragNavigation : GMonoBehaviour
{
    private Camera m_battle_camera;
    private Camera battleCamera
    {
        get
        {
            if(m_battle_camera == null)
            {
                m_battle_camera = GameObject.FindGameObjectWithTag ("MainCamera").GetComponent<Camera> ();
            }
            return m_battle_camera;
        }
    }

    private Camera m_ui_camera;
    private Camera UICamera
    {
        get
        {
            if(m_ui_camera == null)
            {
                m_ui_camera = GameObject.Find("Camera(10)UI").GetComponent<Camera>();
            }
            return m_ui_camera;
        }
    }

    private Transform m_display_point;
    private Transform displayPoint
    {
        get
        {
            if(m_display_point == null)
            {
                m_display_point = GameObject.Find("InductionDisplayPoint").transform;
            }
            return m_display_point;
        }
    }

    public void Awake()
    {
        this.transformex.transform.FindChild ("InductionPos").gameObject.SetActive (true);
    }

    public void UpdatePosition()
    {
        var _displayPoint = displayPoint;

        // The UI camera turns the screen point back into world space, and the marker keeps its own
        // z so its depth does not change.
        var pos = battleCamera.WorldToScreenPoint (_displayPoint.position + new Vector3(-0.3f, -0.1f, 0.0f));
        var dispPos = this.UICamera.ScreenToWorldPoint(pos);
        this.transformex.position = new Vector3 (dispPos.x, dispPos.y, this.transformex.position.z);
    }

    /// <summary>
    /// Shows or hides both InductionPos children together, while Awake only enables the first.
    /// </summary>
    public void CenterCircleActive( bool _flag )
    {
        this.transformex.transform.FindChild("InductionPos").gameObject.SetActive( _flag );
        this.transformex.transform.FindChild("InductionPos_2").gameObject.SetActive( _flag );
    }
}
