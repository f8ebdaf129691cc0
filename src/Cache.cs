/*
 * Looks up a GameObject or component once and reuses it until it is destroyed. CacheBase.Cache
 * calls the subclass's finder only when the stored reference is missing. The subclasses pick the
 * lookup from a FindType: a scene-wide name search, a path below a base transform, a child name, a
 * tag, or the base transform itself.
 */
using UnityEngine;

public class CacheBase<T> where T:Object {
	protected	string	m_target_name;
	private		T		m_target_cache;
	public CacheBase(string _target_name) {
		m_target_name = _target_name;
	}
	public T Cache {
		get {
			// UnityEngine.Object converts to false when destroyed as well as when null, so a
			// destroyed target is searched for again. A failed search stores null and is retried
			// on every access.
			if( !(bool)m_target_cache ) {
				m_target_cache = finder();
			}
			return m_target_cache;
		}
	}
	// 探索方法。子クラスで実装する。
	public virtual T finder() {
		Debug.LogError("Cache<T>::finder() not implement.");
		return null;
	}
	public bool isValid {
		get {
			// Reading Cache here can run the search.
			return Cache!=null && m_target_name!=null;
		}
	}
}

public class CacheGameObject : CacheBase<GameObject> {
	private FindType		m_find_type;
	private	Transform		m_base_transform;
	public CacheGameObject(string _tag_name,FindType _find_type,Transform _base_transform = null) : base(_tag_name) {
		m_find_type = _find_type;
		m_base_transform = _base_transform;
	}
	public override GameObject finder() {
		GameObject	returnObj = null;
		Transform	trans;
		switch( m_find_type ) {
		case FindType.Find:
			// Without a base transform the name is searched across the scene; with one,
			// Transform.Find reads it as a path relative to that transform.
			if( m_base_transform==null ) {
				returnObj = GameObject.Find(m_target_name);
			}
			else {
				trans = m_base_transform.Find(m_target_name);
				if( (bool)trans ) {
					returnObj = trans.gameObject;
				}
			}
			break;
		case FindType.FindChild:
			if( m_base_transform==null ) {
				Debug.LogError("Error: FindChild needs baseTransform.");
			}
			else {
				trans = m_base_transform.FindChild(m_target_name);
				if( (bool)trans ) {
					returnObj = trans.gameObject;
				}
			}
			break;
		case FindType.WithTag:
			returnObj =  GameObject.FindGameObjectWithTag(m_target_name);
			break;
		default:
			Debug.LogError(string.Format("CacheGameObject::finder() : Invalid findType({0})",m_find_type) );
			break;
		}
		return returnObj;
	}
}
public class CacheComponent<T> : CacheBase<T> where T:Behaviour {
	private FindType		m_find_type;
	private Transform		m_base_transform;
	public CacheComponent(string _tag_name,FindType _find_type,Transform _base_transform = null) : base(_tag_name) {
		m_find_type = _find_type;
		m_base_transform = _base_transform;
	}
	/// <summary>
	/// Self mode reads T directly from the given transform, so the name passed to the base stays
	/// empty.
	/// </summary>
	public CacheComponent(Transform _base_transform) : base("") {
		m_find_type = FindType.Self;
		m_base_transform = _base_transform;
	}
	public override T finder() {
		T	returnObj = null;
		GameObject	go;
		Transform	trans;
		switch( m_find_type ) {
		case FindType.Self:
			returnObj = m_base_transform.GetComponent<T>();
			break;
		case FindType.Find:
			if( m_base_transform==null ) {
				go = GameObject.Find(m_target_name);
				if( (bool)go ) {
					returnObj = go.GetComponent<T>();
				}
			}
			else {
				trans = m_base_transform.transform.Find(m_target_name);
				if( (bool)trans ) {
					returnObj = trans.GetComponent<T>();
				}
			}
			break;
		case FindType.FindChild:
			if( m_base_transform==null ) {
				Debug.LogError("Error: FindChild needs baseTransform.");
			}
			else {
				trans = m_base_transform.FindChild(m_target_name);
				if( (bool)trans ) {
					returnObj = trans.GetComponent<T>();
				}
			}
			break;
		case FindType.WithTag:
			// Only the single GameObject returned for the tag is checked; if it lacks T, the
			// result is null.
			go =  GameObject.FindGameObjectWithTag(m_target_name);
			if( (bool)go ) {
				returnObj = go.GetComponent<T>();
			}
			break;
		default:
			Debug.LogError(string.Format("CacheGameObject::finder() : Invalid findType({0})",m_find_type) );
			break;
		}
		return returnObj;
	}
}
