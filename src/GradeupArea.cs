/*
 * Runs a one-shot grade-up sequence for a town area as a state machine that advances at most one
 * step per frame. Setup stores the area and starts at MOVE_CAMERA. Update then steps through
 * moving the camera, fading the screen to white, swapping the area's grade object and market
 * building, fading back in, and finally END, which IsEnd reports. The wait states poll
 * TownUtility.isMoveCamera or TownManager.IsFadeWait and hold until those clear. Before Setup the
 * state is the enum default STANDBY, so Update does nothing.
 */
using UnityEngine;

/// <summary>
/// グレードアップする建物
/// </summary>
public class GradeupArea : GMonoBehaviour
{
	private enum eGradeupArea
	{
		STANDBY,		// 待機中
		MOVE_CAMERA,	// カメラ移動
		MOVE_CAMERA_WAIT,	// カメラ移動待ち状態
		WHITEOUT,		// 白画面フェードアウト
		WHITEOUT_WAIT,	// 白画面フェードアウト終了待ち
		GRADEUP_AREA,	// グレードアップ状態
		WHITEIN,		// 白画面フェードイン
		WHITEIN_WAIT,	// 白画面フェードイン終了待ち
		END				// 終了
	}

	public bool IsEnd{
		get{ return m_gradeup_area_state == eGradeupArea.END ? true : false; }
	}

    private eGradeupArea m_gradeup_area_state;
	private TownAreaBase m_town_area			= null;

    // Use this for initialization
    void Start()
    {
		
    }
    
    void Update ()
	{
		
		switch( m_gradeup_area_state ) {
		case eGradeupArea.MOVE_CAMERA:	MoveCameraGradeupArea();	break;
		case eGradeupArea.MOVE_CAMERA_WAIT:	MoveCameraGradeupAreaWait();	break;
		case eGradeupArea.WHITEOUT: 	GradeupWhiteOut(); 			break;
		case eGradeupArea.WHITEOUT_WAIT: GradeupWhiteOutWait();	break;
		case eGradeupArea.GRADEUP_AREA:	GradeupAreaAction();     	break;
		case eGradeupArea.WHITEIN: 		GradeupWhiteIn(); 			break;
		case eGradeupArea.WHITEIN_WAIT: GradeupWhiteInWait(); 		break;
		// STANDBY and END land here, so once END is reached the component idles until Setup is
		// called again.
		default: break;
		}
	}

    public void Setup( TownAreaBase _town_area )
    {
		m_town_area = _town_area;
		
		m_gradeup_area_state = eGradeupArea.MOVE_CAMERA;
    }

	/// <summary>
	/// カメラ移動
	/// </summary>
	void MoveCameraGradeupArea()
	{
		// The area id must have an entry in the cached static town areas for this lookup to give a
		// camera position.
		float _pos = GlobalObject.Instance.serverTownStaticChache.town_areas.Find(area=>area.id == m_town_area.id).position;
		TownCamera.instance.SetCameraPos(_pos);
		
		m_gradeup_area_state = eGradeupArea.MOVE_CAMERA_WAIT;
	}
	
	/// <summary>
	/// カメラ移動待ち
	/// </summary>
	void MoveCameraGradeupAreaWait()
	{
		if(TownUtility.isMoveCamera){
			return;
		}
		m_gradeup_area_state = eGradeupArea.WHITEOUT;
	}
	
	/// <summary>
	/// 白画面フェードアウトに入る
	/// </summary>
	void GradeupWhiteOut()
	{
		TownManager.instance.WhiteOut();
		
		m_gradeup_area_state = eGradeupArea.WHITEOUT_WAIT;
	}
	
	/// <summary>
	/// 白画面フェードアウト終了待ち
	/// </summary>
	void GradeupWhiteOutWait()
	{
		if(!TownManager.instance.IsFadeWait()){
			m_gradeup_area_state = eGradeupArea.GRADEUP_AREA;
		}
	}
	
	/// <summary>
	/// 町開発開始
	/// </summary>
	private void GradeupAreaAction()
	{
		// This runs only after the fade-out wait has finished, so the building change happens
		// while the screen is white.
		m_town_area.ChangeGradeObject(m_town_area.grade);
		
		// TownFieldManager has to be on the same GameObject as this component.
		TownFieldManager _town_field_manager = base.gameObject.GetComponent<TownFieldManager>();
		_town_field_manager.SetGradeMarketBuilding();
		
		m_gradeup_area_state = eGradeupArea.WHITEIN;
	}

	/// <summary>
	/// 白画面フェードインに入る
	/// </summary>
	void GradeupWhiteIn()
	{
		TownManager.instance.WhiteIn();
		
		m_gradeup_area_state = eGradeupArea.WHITEIN_WAIT;
	}
	
	/// <summary>
	/// 白画面フェードイン終了待ち
	/// </summary>
	void GradeupWhiteInWait()
	{
		if(!TownManager.instance.IsFadeWait()){
			m_gradeup_area_state = eGradeupArea.END;
		}
	}
}
