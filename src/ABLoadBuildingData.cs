/*
 * Loads one building prefab from an asset bundle through a per-frame state machine run by Update.
 * Setup fixes the bundle path and a data name built from the id. REQUEST then opens the bundle if
 * needed, LOAD_WAIT polls until it is open, and CREATE loads the object and places it under the
 * given parent. Callers poll IsSuccessCreateAB, then take the object from GetGoBuilding, and
 * SetExit tears it down on the next frame.
 */
using UnityEngine;

public class ABLoadBuildingData : GMonoBehaviour {

	const string DATA_NAME = "Building";

	enum eState
	{
		NONE        		= 0,

		REQUEST,
		LOAD_WAIT,
		CREATE,
		UPDATE,
		EXIT,

		AB_CREATE_ERROR,
	}
	/// <summary>
	/// Advanced only inside Update, and it stays NONE until Setup is called, so a component that is
	/// never set up does nothing.
	/// </summary>
	private eState m_state;

	private uint m_building_id;

	private Transform m_parent_ab;

	private Vector3 m_offset_pos_ab;

	private	bool	m_is_success_create_ab;

	private string m_path_name;

	private string m_data_name;

	private GameObject m_go_building;

	void Awake()
	{
		m_state = eState.NONE;

		m_building_id = 0;

		m_parent_ab = null;

		m_offset_pos_ab = Vector3.zero;

		m_is_success_create_ab = false;

		m_path_name = null;

		m_go_building = null;
	}

	void Update()
	{
		switch( m_state )
		{
			case eState.REQUEST:
				ReqLoadObjectAb();
			break;
			case eState.LOAD_WAIT:
				FinishedLoadObjectAB();
			break;
			case eState.CREATE:
				CreateAB();
			break;
			case eState.UPDATE:
			break;
			case eState.EXIT:
				OnDestroy();
			break;

			case eState.AB_CREATE_ERROR:
				ABCreateError();
			break;

			default:
			break;
		}
	}

	private void Destroy()
	{
		OnDestroy();
	}

	public void Setup( uint building_id, Vector3 offset_pos, Transform parent = null)
	{
		m_building_id = building_id;

		m_parent_ab = parent;

		m_offset_pos_ab = offset_pos;

		m_state = eState.REQUEST;

		m_path_name = OKUtility.PATH_ASSET_BUILDING;

		// ToString("D5") zero-pads the id to five digits, so id 42 gives the asset name
		// Building00042.
		m_data_name = DATA_NAME + m_building_id.ToString("D5");
	}

	public bool IsSuccessCreateAB()
	{
		return m_is_success_create_ab;
	}

	public GameObject GetGoBuilding()
	{
		return m_go_building;
	}

	public void SetExit()
	{
		m_state = eState.EXIT;
	}

	private void ReqLoadObjectAb()
	{
		// If the bundle is already open, or Open returns false, the state goes straight to CREATE
		// and the load is tried anyway; a failed load then ends in AB_CREATE_ERROR.
		if( !( ABLoader.IsOpen( m_path_name ) ) )
		{
			if( ABLoader.Open( m_path_name ) )
			{
				m_state = eState.LOAD_WAIT;
				return;
			}
		}

		m_state = eState.CREATE;
	}

	private void FinishedLoadObjectAB()
	{
		if( ABLoader.IsOpen( m_path_name ) )
		{
			m_state = eState.CREATE;
		}
	}

	private void CreateAB()
	{
		m_go_building = ABLoader.Load<GameObject>( m_path_name, m_data_name, true );

		if( m_go_building == null )
		{
			m_state = eState.AB_CREATE_ERROR;
			return;
		}

		m_go_building = OKUtility.SetupGameObject( m_go_building, m_parent_ab, m_data_name );

		// Set after SetupGameObject, so the offset is relative to the object's parent at that
		// point rather than to world space.
		m_go_building.transform.localPosition = m_offset_pos_ab;

		m_state = eState.UPDATE;
		m_is_success_create_ab = true;
	}

	private void ABCreateError()
	{
		Debug.LogWarning("指定した建物が読み込めません ID = "+ m_building_id + " by yamada");
		m_state = eState.NONE;

		// Removes only this component; the warning above is logged once because the state is reset
		// to NONE first.
		Object.Destroy(this);
	}

	/// <summary>
	/// Runs both when Update reaches EXIT and when Unity destroys the component. It destroys the
	/// building object and resets the state to NONE so that Update stops calling it.
	/// </summary>
	private void OnDestroy()
	{
		if( m_go_building != null )
		{
			Object.Destroy( m_go_building );
		}

		m_go_building = null;

		m_state = eState.NONE;

		GlobalObject.RequestGC();
	}
}
