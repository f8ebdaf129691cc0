/*
 * Wraps a root Transform and looks up children by relative path, returning the first one that
 * exists as a GameObject or that carries the requested component. Subclasses use it to reach parts
 * of a UI prefab.
 */
using UnityEngine;

public class UIGameObjectParser {
	Transform m_object;

	public UIGameObjectParser( Transform _object) {
		m_object = _object;
	}

	public void SetActive( bool _flag) {
		if( m_object) {
			m_object.gameObject.SetActive( _flag);
		}
	}

	/// <summary>
	/// Paths are tried in order and the first hit wins; GameObject is handled apart because it is
	/// not a component. Returns null when no path matches.
	/// </summary>
	public Type ParseObject<Type>( params string[] _paths) where Type : class {
		string buf_error_string = "【UnitInfoエラー】\n";
		// _paths配列分繰り返す
		foreach( string path in _paths) {
			Transform trans_buf = m_object.FindChild( path);
			// 指定パスのオブジェクトが見つからない場合は、
			// エラーメッセージを追加し、次のパスへ
			if( !trans_buf) {
				buf_error_string += "指定パス[ " + m_object.name + "/" + path + " ]のGameObjectは見つかりませんでした。\n";
				continue;
			}
			Type type;
			// GameObjectクラスの場合
			if( typeof( Type) == typeof( GameObject)) {
				type = trans_buf.gameObject as Type;
			// Componentの場合
			} else {
				type = trans_buf.GetComponent<Type>();
				// 指定パスオブジェクトに指定Componentが無い場合は、
				// エラーメッセージを追加し、次のパスへ
				if( type == null) {
					buf_error_string += "指定パス[ " + m_object.name + "/" + path + " ]から指定したComponent[ " + typeof( Type) + " ]は見つかりませんでした。\n";
					continue;
				}
			}
			// 指定パスから、指定Componentを返却
			return type;
		}
		return (Type) null;
	}
}
