/*
 * Loads one unit prefab from its own asset bundle with a per-frame state machine. Setup builds
 * both the bundle path and the data name from the id. Update then opens the bundle, polls until it
 * is open, and loads, parents and positions the object. Callers poll IsSuccessCreateAB and fetch
 * the result with GetGoUnit, and SetExit destroys it on the next frame.
 */
using UnityEngine;

public class ABLoadUnitData : GMonoBehaviour {

	const string DATA_NAME = "Unit";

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
	private eState m_state;

	private uint m_unit_id;
	
	private Transform m_parent_ab;
	
	private Vector3 m_offset_pos_ab;

	private	bool	m_is_success_create_ab;

	private string m_path_name;

	private string m_data_name;

	private GameObject m_go_unit;

	void Awake()
	{
		m_state = eState.NONE;

		m_unit_id = 0;

		m_parent_ab = null;

		m_offset_pos_ab = Vector3.zero;

		m_is_success_create_ab = false;

		m_path_name = null;

		m_go_unit = null;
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

	public void Setup( uint _unit_id, Vector3 _offset_pos, Transform _parent = null)
	{
		m_unit_id = _unit_id;

		m_parent_ab = _parent;

		m_offset_pos_ab = _offset_pos;

		m_state = eState.REQUEST;

		// Each unit has its own bundle, so id 7 gives the path PATH_ASSET_UNITS/Unit00007 and the
		// same name, Unit00007, for the asset inside it.
		m_path_name = OKUtility.PATH_ASSET_UNITS + "/" + "Unit" + m_unit_id.ToString("D5");

		m_data_name = DATA_NAME + m_unit_id.ToString("D5");
	}

	public bool IsSuccessCreateAB()
	{
		return m_is_success_create_ab;
	}

	public GameObject GetGoUnit()
	{
		return m_go_unit;
	}

	public void SetExit()
	{
		m_state = eState.EXIT;
	}

	/// <summary>
	/// When the bundle is already open or Open returns false, the state still moves to CREATE; the
	/// load is attempted, and a failure reaches AB_CREATE_ERROR.
	/// </summary>
	private void ReqLoadObjectAb()
	{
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
		m_go_unit = ABLoader.Load<GameObject>( m_path_name, m_data_name, true );

		if( m_go_unit == null )
		{
			m_state = eState.AB_CREATE_ERROR;
			return;
		}

		m_go_unit = OKUtility.SetupGameObject( m_go_unit, m_parent_ab, m_data_name );

		// Set after SetupGameObject, so the offset is relative to the object's parent at that
		// point.
		m_go_unit.transform.localPosition = m_offset_pos_ab;

		m_state = eState.UPDATE;
		m_is_success_create_ab = true;
	}

	private void ABCreateError()
	{
		Debug.LogWarning("指定したユニットが読み込めません ID = "+ m_unit_id + " by yamada");
		// Unlike ABLoadBuildingData, this keeps the component alive; resetting to NONE only stops
		// Update from retrying.
		m_state = eState.NONE;
	}

	/// <summary>
	/// Runs both from Update in EXIT and when Unity destroys the component, releasing the unit
	/// object and requesting a collection.
	/// </summary>
	private void OnDestroy()
	{
		if( m_go_unit != null )
		{
			Object.Destroy( m_go_unit );
		}

		m_go_unit = null;

		m_state = eState.NONE;

		GlobalObject.RequestGC();
	}
}
