/*
 * Caches objects loaded from asset bundles, keyed by path and data name joined with a slash.
 * CreateAB returns a cached entry when one exists, and otherwise loads through ABLoader and stores
 * the result. GetObject hands out a fresh clone for cached GameObjects and the stored reference
 * for anything else. Setup and Update run a smaller state machine that opens a bundle and waits
 * for it, but it stops at CREATE, leaving the actual load to CreateAB. DeleteChache removes one
 * entry, and OnDestroy empties the whole cache.
 */
using UnityEngine;
using System.Collections.Generic; 

public class ABLoadDataBase : MonoBehaviour {
	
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

	private	bool	m_is_success_create_ab;
	private bool m_is_finished_load_ab;

    private string m_path_name;

    private string m_data_name;

	/// <summary>
	/// Keys have the form path/data, so path Units and name Unit00001 give Units/Unit00001;
	/// GetObject, DeleteChache, CheckABObj and CreateAB each rebuild the same format.
	/// </summary>
	private Dictionary <string,AbObjList>m_ab_obj_list;

	private class AbObjList {
		public string	m_path_name;
		public string	m_data_name;
		public object	m_obj_ab;
		
		public AbObjList(string path,string data,object obj)
		{
			m_path_name = path;
			m_data_name = data;
			m_obj_ab = obj;
		}
	}
	
	
	void Awake()
    {
        m_state = eState.NONE;

		m_is_success_create_ab = false;

		m_is_finished_load_ab = false;

		m_path_name = null;
		
		m_ab_obj_list = new Dictionary <string, AbObjList> ();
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

	public void Setup( string _data_path, string _data_name)
	{
		m_path_name = _data_path;

		m_data_name = _data_name;
		
		m_is_success_create_ab	= false;
		m_is_finished_load_ab	= false;
		// A cache hit skips the bundle request entirely and goes straight to UPDATE.
		if(CheckABObj(_data_path, _data_name)==true)
		{
			m_state = eState.UPDATE;
		}
		else
		{
			m_state = eState.REQUEST;
		}
	}

	public bool IsSuccessCreateAB()
	{
		return m_is_success_create_ab;
	}

	public bool IsFinishedLoadAB()
	{
		return m_is_finished_load_ab;
	}

	public T GetObject<T>(string _path_name, string _data_name)
	{	   
		string key = _path_name + "/" + _data_name;
		// The indexer throws KeyNotFoundException when the key is absent; CreateAB calls this only
		// after CheckABObj has found the key.
		if(m_ab_obj_list[key].m_obj_ab is GameObject)
		{
			// Cached GameObjects are instantiated, so each caller gets its own copy and the cached
			// original stays untouched.
			object yy = MonoBehaviour.Instantiate((GameObject)m_ab_obj_list[key].m_obj_ab);

			return (T)yy;
		}
		return (T)m_ab_obj_list[key].m_obj_ab;
	}
	
	public void SetExit()
	{
		m_state = eState.EXIT;
	}

	public void DeleteChache(string _path_name, string _data_name)
	{
		string key = _path_name + "/" + _data_name;

		if(m_ab_obj_list.ContainsKey(key))
		{
			if(m_ab_obj_list[key].m_obj_ab is GameObject)
			{
				MonoBehaviour.Destroy((GameObject)m_ab_obj_list[key].m_obj_ab);
			}
			else	
			{
				m_ab_obj_list[key].m_obj_ab = null;
			}
			m_ab_obj_list.Remove(key);
		}
	}

	public void ReqLoadObjectAB(string _path_name)
	{
		ABLoader.Open( _path_name );
	}

	public bool FinishedLoadObjectAB(string _path_name)
	{
		if( ABLoader.IsOpen( _path_name) )
		{
			return true;
		}
		return false;
	}
	
	
	public T CreateAB<T>(string _path_name, string _data_name)
	{
		m_path_name = _path_name;
		m_data_name = _data_name;
		
		// Set before the cache lookup, so it reports true even on a cache hit or a failed load.
		m_is_finished_load_ab = true;		
		
		if(CheckABObj(m_path_name, m_data_name)==true)
		{
			return GetObject<T>(m_path_name, m_data_name);
		}
		
		
		T tmp = ABLoader.Load<T>(m_path_name, m_data_name, true );
		
		// On failure nothing is cached and the null result is returned; the error is logged on the
		// next Update.
		if( tmp == null )
		{
			m_state = eState.AB_CREATE_ERROR;
			return tmp;
		}
		m_state = eState.UPDATE;
		m_is_success_create_ab = true;

		// The as cast yields null for a T that is not a Unity Object, so such a value is cached as
		// null. Add cannot collide because the key was checked above.
		Object obj_add = tmp as Object;
		m_ab_obj_list.Add (m_path_name + "/" + m_data_name, new AbObjList (m_path_name, m_data_name, obj_add));
		return tmp;
	}
	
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
	
	private void ABCreateError()
	{
		Debug.LogWarning("m_path_name = "+ m_path_name);
		Debug.LogWarning("m_data_name = "+ m_data_name);
		Debug.LogWarning("by yamada");
		m_state = eState.NONE;
	}
	
	private void OnDestroy()
	{
		// Entries are changed but not removed during the loop, which keeps the enumeration valid;
		// the dictionary is cleared only afterwards.
		foreach(string key in m_ab_obj_list.Keys)
		{
			if(m_ab_obj_list[key].m_obj_ab is GameObject)
			{
				MonoBehaviour.Destroy((GameObject)m_ab_obj_list[key].m_obj_ab);
			}
			else
			{
				m_ab_obj_list[key].m_obj_ab = null;
			}
		}
		m_ab_obj_list.Clear();
		m_state = eState.NONE;
		
		GlobalObject.RequestGC();
	}

	private bool CheckABObj(string _path_name, string _data_name)
	{
		string key = _path_name + "/" + _data_name;
		return m_ab_obj_list.ContainsKey (key);
	}
}
