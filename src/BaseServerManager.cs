/*
 * Tracks one pending server request through CWww by its shared gid. Request starts it, and the
 * caller polls IsFinishResServer until it returns true. On completion it drops any text before the
 * first '{', sets the success flag or the error message through ServerResult, and releases the
 * connection.
 */
using System;
using UnityEngine;

public class BaseServerManager
{
	protected static string m_error_message = string.Empty;

	protected static string m_server_res_string;

	protected static bool    m_is_success;

	protected static uint    m_www_gid = 0;
	public static string GetErrorMessage()
	{
		return m_error_message;
	}
	public static bool IsFinishResServer()
	{
		if(m_www_gid == 0)
		{
			return true;
		}

		if(!CWww.IsFinished(m_www_gid))
		{
			return false;
		}
		m_server_res_string = CWww.GetText(m_www_gid);
		
		if(m_server_res_string != null)
		{
			// Text before the first brace is logged and cut off. For example, "warn{...}" gives
			// index 4, logs "warn" and keeps "{...}". With no brace the text stays as it is.
			int jsonIndex = m_server_res_string.IndexOf('{');
			if(jsonIndex > 0)
			{
				Debug.LogError(string.Empty + m_server_res_string.Substring(0, jsonIndex));
			}
			
			if(jsonIndex >= 0)
			{
				m_server_res_string = m_server_res_string.Substring(jsonIndex);
			}
		}
		Debug.Log(m_server_res_string);
		// サーバエラー以外の場合（対象：ユーザ）
		if (ServerResult.IsSuccess(m_server_res_string)) {
			m_is_success = true;
		}
		else {
			// エラーメッセージ取得
			m_error_message = ServerResult.GetErrorMessage(m_server_res_string);
		}
		// 接続情報を破棄
		CWww.Kill(m_www_gid);
		m_www_gid = 0;
		return true;

	}

	/// <summary>
    /// 常駐していないのでCWwwでリクエストを送る
    /// </summary>
    protected static void Request(string _url, CWww.Param[] _prms = null)
    {
		// CWww runs ClearGID whenever it removes this connection, through Kill or a clear-all, so
		// a later poll sees gid 0 and reports the request finished.
		EventDelegate ed = new EventDelegate(ClearGID);
		
		m_www_gid = CWww.Request( Constants.SERVER_NAME + _url, _prms, null, ed);
    }

	static void ClearGID()
	{
		m_www_gid = 0;
	}

}
