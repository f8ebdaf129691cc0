/*
 * Positions one parallax background layer relative to the camera. In Start, each layer takes a
 * horizontal weight from a table indexed by its side type and layer type, or from its serialized
 * weight for TOWN_SET_WEIGHT. The layer's x is then set to camera x times (1 - weight). Town
 * layers follow the TownCamera every LateUpdate. Battle layers are positioned only when
 * ScrollPosition runs, first from Start; that path also divides by the background manager's scale,
 * subtracts a fixed offset, and sets the height from the camera's orthographic size.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class StageLayerScroll : GMonoBehaviour
{
	public enum eScrollType
	{
		SKY				= 0,
		FAR				= 1,
		NEAR			= 2,
		CLOSE			= 3,

		TOWN_START		= 4,
		TOWN_SKY		= 5,
		TOWN_CLOUD		= 6,
		TOWN_SEA		= 7,
		TOWN_BUILD0		= 8,
		TOWN_BUILD1		= 9,
		TOWN_BUILD2		= 10,
		TOWN_SET_WEIGHT = 11,
		TOWN_END		= 12,
		
		MIDDLE			= 13, 
		MAX				= 14
    }

    public enum eSideTpye
    {
        OSIDE_0 = 0,
        ISIDE_0 = 1,
        OSIDE_1 = 2,
        ISIDE_1 = 3
    }

	/// <summary>
	/// Fixed offset subtracted from a battle layer's x after scaling.
	/// </summary>
	private static readonly float	LAYER_SCROLL_START_POSITION = 640f;

	private bool	m_is_town				= false;
	private float	m_default_y				= 0f;

	/// <summary>
	/// Battle layers use CameraBase and Camera from the MainCamera-tagged object. Town layers use
	/// TownCamera from the same tag. Only one set is created, and the other stays null.
	/// </summary>
	private	CacheComponent<CameraBase>				m_battle_camera			= null;
	private CacheComponent<Camera>					m_main_camera			= null;
	private	CacheComponent<TownCamera>				m_town_camera			= null;

	private	CacheComponent<StageBackgroundManager>	m_background_manager	= null;

	/// <summary>
	/// Selects the table column, and marks the layer as a town layer when the value is between
	/// TOWN_START and TOWN_END.
	/// </summary>
	[SerializeField] private eScrollType	m_scroll_type			= eScrollType.SKY;
    [SerializeField] private eSideTpye      m_side_type             = eSideTpye.OSIDE_0;
	[SerializeField] private float			m_scroll_weight_horizontal	= 0f;
	[SerializeField] private float			m_scroll_weight_vertical	= 0f;

	/// <summary>
	/// One row per side type. Each row has 14 entries, indexed by the eScrollType value in the
	/// order of the trailing comment. MAX (14) falls outside every row.
	/// </summary>
	private static Dictionary<eSideTpye,float[]> m_scroll_values = new Dictionary<eSideTpye,float[]>()
    {
        // OSIDE_0
        { eSideTpye.OSIDE_0,
          new float[] {0.01f,0.06f,1.0f,2,0,0.1f,0,0.5f,1,1,0,0,0,0.18f} },
        // ISIDE_0
        { eSideTpye.ISIDE_0,
          new float[] {0.03f ,0.03f ,1.0f,0.4f ,0,0.1f,0,0.5f,1,1,0,0,0,0.18f} },
        // OSIDE_1
        { eSideTpye.OSIDE_1,
          new float[] {0.01f,0.06f,1.0f,0.4f ,0,0.1f,0,0.5f,1,1,0,0,0,0.18f} },
        // ISIDE_1
        { eSideTpye.ISIDE_1,
          new float[] {0.03f ,0.03f ,1.0f,2,0,0.1f,0,0.5f,1,1,0,0,0,0.18f} }

        // SKY . FAR . NEAR . CLOSE . TOWN_START . TOWN_SKY ,TOWN_CLOUD , TOWN_SEA , TOWN_BUILD0 ,  TOWN_BUILD1 ,  TOWN_BUILD2 .TOWN_SET_WEIGHT . TOWN_END . MIDDLE
    };

	//================================================================================
	// MonoBehaviourMethods

	private void Start()
	{
		// Values 4 through 12 inclusive count as town layers.
		m_is_town = eScrollType.TOWN_START <= m_scroll_type && m_scroll_type <= eScrollType.TOWN_END ? true : false;
		if( m_is_town == true )
		{
			m_town_camera	= new CacheComponent<TownCamera>("MainCamera", FindType.WithTag, null);
		}
		else
		{
			m_battle_camera = new CacheComponent<CameraBase>("MainCamera", FindType.WithTag, null);
			
			m_main_camera	= new CacheComponent<Camera>("MainCamera", FindType.WithTag, null);
		}

		m_background_manager = new CacheComponent<StageBackgroundManager>("StageBackgroundManager", FindType.WithTag, null);

		m_default_y	= transformex.localPositionY;

        // Battle layers take their side type from the battle data. If reading it throws, the
        // serialized side type stays and only a log line is written. Town layers always use
        // ISIDE_0.
        try {
            if(!m_is_town){
            m_side_type = (eSideTpye)BattleManager.battleData.stage_scroll_type;
            }else{
                // 街はInsideで良いかと
                m_side_type = eSideTpye.ISIDE_0;
            }
        } catch (Exception) {
            Debug.Log("StageLayerScroll Scroll type not found ");
        }
		CalcScrollWeightHorizontal();
		ScrollPosition();
	}
	private void CalcScrollWeightHorizontal()
	{
		float	scroll_weight_horizontal = 0f;

		if( m_is_town == true && m_scroll_type == eScrollType.TOWN_SET_WEIGHT )
		{
			scroll_weight_horizontal = m_scroll_weight_horizontal;
		}
		else
		{
            var _scroll = m_scroll_values[m_side_type];
            int idx = ((int)m_scroll_type);
            // An out-of-range type such as MAX logs an error and leaves the weight at 0.
            if(0<=idx && idx < _scroll.Length) {
                scroll_weight_horizontal = _scroll[ idx ];
            }else {
                Debug.LogError("scroll type range error");
            }
		}

		m_scroll_weight_horizontal = scroll_weight_horizontal;
	}
	/// <summary>
	/// Height is the default y plus orthographicSize times the vertical weight, divided by the
	/// background manager's y scale. It is reached only from ScrollPosition, the path that has
	/// m_main_camera set.
	/// </summary>
	private void SetLayerHeight()
	{
		// 高さ調整.
		transformex.localPositionY	=	m_default_y + m_main_camera.Cache.orthographicSize * m_scroll_weight_vertical / m_background_manager.Cache.getScale().y;
	}

	private void LateUpdate()
	{
		if( m_is_town == true && m_town_camera != null )
		{
			if( m_town_camera.Cache == null )
			{
				return;
			}

			float default_position_x	=	m_town_camera.Cache.transformex.localPosition.x;

			// Example: camera x = 100 and weight 0.18 give 100 - 18 = 82. A weight of 0 makes the
			// layer follow the camera fully, and a weight of 1 keeps it at 0.
			transformex.localPositionX	=	(default_position_x - default_position_x * m_scroll_weight_horizontal) / 1.0f;
		}
	}

	//================================================================================
	// Method

	public void ScrollPosition()
	{
		// Does nothing for town layers, because their battle camera cache is never created.
		if( m_battle_camera != null )
		{
			if( m_battle_camera.Cache == null )
			{
				return;
			}

			float	default_position_x	=	m_battle_camera.Cache.transformex.localPosition.x;

			// Example: camera x = 1000, weight 0.5 and manager x scale 2 give (1000 - 500) / 2 =
			// 250. Subtracting 640 then gives -390.
			transformex.localPositionX	=	(default_position_x - default_position_x * m_scroll_weight_horizontal) / m_background_manager.Cache.getScale().x ;

			transformex.localPositionX	-=	LAYER_SCROLL_START_POSITION;

			SetLayerHeight();
		}
	}
}
