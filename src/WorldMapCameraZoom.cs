/*
 * Drives the zoom button that switches between the world map and the overrail map. OnPressZoom
 * acts on the current zoom type: NEAR opens the overrail map and FAR closes it. Presses are
 * ignored while the camera auto-moves or a popup list is open. m_zoom_type changes only through
 * OnUpdateZoomType, which also sets the icon, the label and a target position. Update eases the
 * button 35% of the way toward that target each frame, snapping once the squared distance drops
 * below 0.001.
 */
using UnityEngine;

public class WorldMapCameraZoom : MonoBehaviour {
    
    public enum eZoomType
    {
        NEAR,
        FAR,
    }

	[SerializeField]
	private WorldMapCameraController m_camera_controller;

	[SerializeField]
	private UISprite m_icon;

	[SerializeField]
	private UILabel m_label;

	private eZoomType m_zoom_type;

	private Vector3 m_aim_pos;
	private Vector3 m_default_pos;

	void Start () {
		// The default position is captured at Start and reused as the NEAR target.
		m_default_pos = transform.localPosition;
		m_aim_pos = m_default_pos;
	}
	
	void Update () {
		if(transform.localPosition != m_aim_pos)
		{
			transform.localPosition = Vector3.Lerp(transform.localPosition, m_aim_pos, 0.35f);

			if ((transform.localPosition - m_aim_pos).sqrMagnitude < 0.001f)
			{
				transform.localPosition = m_aim_pos;
			}
		}
	}

	public void OnPressZoom()
	{
		if (m_camera_controller.IsMoveAuto()) return;
		if (PopupListManager.instance.isOpen) return;	//ポップアップリストが開かれている時はタッチしない

		if (m_zoom_type == eZoomType.NEAR)
		{
			SoundUtil.PlaySE_NegativeButton();
			// The camera is told first, so its drag lock and clamp apply before the map opens.
			m_camera_controller.SetIsOpenOverrailMap(true);
            WorldMapManager.instance.OpenOverrailMap();
		}
		else if (m_zoom_type == eZoomType.FAR)
		{
			SoundUtil.PlaySE_PositiveButton();
            m_camera_controller.SetIsOpenOverrailMap(false);
            WorldMapManager.instance.CloseOverrailMap();
		}
	}

	public void OnUpdateZoomType(eZoomType _zoom_type)
	{
		m_zoom_type = _zoom_type;
		if (m_zoom_type == eZoomType.NEAR)
		{
			m_icon.spriteName = "Icon_Zoom_01";
			m_label.text = "マップへ";
			m_aim_pos = m_default_pos;
		}
		else if (m_zoom_type == eZoomType.FAR)
		{
			m_icon.spriteName = "Icon_Reduction_01";
			m_label.text = "もどる";
			// FAR keeps x and z and moves the button to y 57.
			m_aim_pos = new Vector3(m_default_pos.x, 57f, m_default_pos.z);
		}

	}
}
