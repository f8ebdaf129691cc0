/*
 * Base component for server requests sent through CWww. Request sends to Constants.SERVER_NAME
 * plus the given URL and keeps the request id, which the finish callback sets to zero.
 * ResponceCheckForTimeOut polls that id once per frame and, after 30 seconds, sends TimeoutEvent
 * to the GameObject so a subclass override can handle it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BaseCommonServerRequest : GMonoBehaviour {
	protected uint m_www_gid;
    
	protected string m_error_message = string.Empty;
	public string m_server_res_string;

	public bool m_is_success = false;
    protected IEnumerator ResponceCheckForTimeOut()
    {
			float requestTime = Time.time;

		while ( ! CWww.IsFinished(m_www_gid ) )
		{
			//一定時間レスポンスがなかった場合はタイムアウト処理を行う
			if (Time.time - requestTime < 30f)
			{
				yield return null;
			}
			else
			{
				// After 30 seconds this sends TimeoutEvent once and stops checking.
				this.gameObject.SendMessage("TimeoutEvent");
				yield break;
			}
		}

        yield return null;
	}

	protected virtual void TimeoutEvent()
    {
	    Debug.Log("virtual:Timeout");
    }

    //リクエスト送信処理
    protected void Request(string _url, CWww.Param[] _prms)
    {
        EventDelegate on_finish = new EventDelegate(ClearGID);
        // m_www_gid is what the timeout coroutine polls, so Request has to run before that
        // coroutine starts.
        m_www_gid = CWww.Request(Constants.SERVER_NAME + _url, _prms, null, on_finish, false);
    }

    void ClearGID()
    {
        m_www_gid = 0;
    }
}
