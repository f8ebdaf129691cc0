using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

/// <summary>
/// クラスとJsonの変換
/// Turns a class into JSON and back through its public fields and its public read-write
/// properties, the way the server's replies and the saved resume data are laid out. The parsing
/// is handed on to Newtonsoft.Json.
/// </summary>
public static class MiniJsonWrapper
{
	/// <summary>
	/// 公開フィールドと読み書きできるプロパティだけを扱う
	/// </summary>
	private class FieldContractResolver : DefaultContractResolver
	{
		protected override List<MemberInfo> GetSerializableMembers( Type _object_type )
		{
			// Computed getters such as Vector3.normalized are left out, so they neither loop nor throw.
			List<MemberInfo> members = new List<MemberInfo>();
			foreach( MemberInfo member in _object_type.GetMembers( BindingFlags.Public | BindingFlags.Instance ) )
			{
				FieldInfo field = member as FieldInfo;
				if( field != null && !field.IsInitOnly )
				{
					members.Add( member );
					continue;
				}
				PropertyInfo property = member as PropertyInfo;
				if( property != null && property.GetIndexParameters().Length == 0
				&& property.GetGetMethod() != null && property.GetSetMethod() != null )
				{
					members.Add( member );
				}
			}
			return members;
		}
	}

	private static readonly JsonSerializerSettings m_settings = new JsonSerializerSettings {
		ContractResolver = new FieldContractResolver(),
		ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		// Date texts stay as the server wrote them when a string field receives them.
		DateParseHandling = DateParseHandling.None,
	};

	/// <summary>
	/// Json化
	/// </summary>
	public static string ToJson( object _obj )
	{
		return JsonConvert.SerializeObject( _obj, m_settings );
	}

	/// <summary>
	/// Jsonからクラスへ
	/// A null or empty text gives the type's default, and so does text that is not JSON (it is
	/// logged).
	/// </summary>
	public static T ToObject<T>( string _json )
	{
		if( string.IsNullOrEmpty( _json ) )
		{
			return default( T );
		}
		try
		{
			return JsonConvert.DeserializeObject<T>( _json, m_settings );
		}
		catch( JsonException e )
		{
			Debug.LogError( "MiniJsonWrapper.ToObject<" + typeof( T ).Name + "> : " + e.Message );
			return default( T );
		}
	}
}
