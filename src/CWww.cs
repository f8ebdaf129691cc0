/*
 * Wraps Unity WWW requests in a MonoBehaviour singleton that hands out numeric gids. SetUp must
 * run first; until then the static calls return 0, null or false. Request stores a Connect entry
 * holding the WWW, its timeout and its callbacks. Callers poll IsFinished, read GetText, GetBytes
 * or GetError, then call Kill. Each frame, Update runs completion callbacks for finished entries
 * and kills auto-delete ones, and any removal first runs the entry's clear callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CWww : GMonoBehaviour
{
    /// <summary>
    /// Assigned only in SetUp, from the component on the given GameObject.
    /// </summary>
    private static CWww mInstance = null;
    
    /// <summary>
    /// When non-empty, sent as an "app_ver" field, but only with requests that carry parameters.
    /// </summary>
    private static string mAppVer = null;
    
    /// <summary>
    /// One form field, posted as key and value.
    /// </summary>
    public class Param
    {
        public string mKey = string.Empty;

        public string mVal = string.Empty;

        public Param(string key, string val)
        {
            mKey = key;
            mVal = val;
        }
    }

    public delegate void onComplete ();

    /// <summary>
    /// Per-request record, found by gid through searchCon.
    /// </summary>
    private class Connect
    {
        public uint mGid = 0; //!< 一意のgid

        public WWW mWww = null; //!< unityのwww

        public bool mIsTimeout = false; //!< タイムアウトしたかどうか

        public EventDelegate mClearConnectionCallback; // 切断する際のコールバック

        // タイムアウトの判定で待つ秒数 0を設定すると無制限
        public uint mTimeOutSec = 0; //!< タイムアウトの時間(sec)
        /// <summary>
        /// Real time when the stall timer last restarted, at request start or on a progress step.
        /// </summary>
        public double mTimeOutStart = 0.0f; //!< タイムアウヶの開始時間(sec)

        /// <summary>
        /// Last WWW progress seen, compared in tenths to detect a stalled download.
        /// </summary>
        public float mProgress = 0.0f; //!< リクエストの状態

        private bool mIsAutoDelete = false; //!< 終了時に自動で削除するフラグ
		public bool isAutoDelete
		{
			get{ return mIsAutoDelete; }
		}
		/// <summary>
		/// Called from Update once the request finishes.
		/// </summary>
		public CWww.onComplete mOnComplete;
		
		public Connect(uint gid, WWW www, uint time_out_sec, EventDelegate ed = null)
		{
			mGid = gid;
			mWww = www;
			mTimeOutSec = time_out_sec;
			mTimeOutStart = 0;
			mClearConnectionCallback = ed;
		}
		
		public void SetAutoDelete()
		{
			mIsAutoDelete = true;
			
		}
		
    }
    /// <summary>
    /// All live requests, including finished ones not yet killed.
    /// </summary>
    private List<Connect> mConnects = new List<Connect>();

    private static GameObject mScriptGo = null;

    // タイムアウトのデフォルト時間
    public const uint TIME_OUT_DEF = 20;
    /// <summary>
    /// Last issued gid; 0 is never issued, so it means "no request".
    /// </summary>
    private uint mGenerateGid = 0;

    /// <summary>
    /// Copied into each Connect when it is created, so SetTimeOut affects only later requests.
    /// </summary>
    private uint mTimeOutSecDef = TIME_OUT_DEF;
    // set default time out second
    public static void SetTimeOut(uint sec = 0)
    {
        if (mInstance == null)
        {
            return;
        }
        mInstance.mTimeOutSecDef = sec;
    }

    /// <summary>
    /// Disposes the current instance's connections first. mInstance is set only while it is null,
    /// so a later call with another GameObject keeps the first component.
    /// </summary>
    public static void SetUp(GameObject script_go, string app_ver = null)
    {
        dispose();
        mScriptGo = script_go;
        mAppVer = app_ver;
        if (mInstance == null)
        {
            mInstance = mScriptGo.GetComponent<CWww>();
            ClearAllConnects();
        }
    }
    // Clear all connect
    private static void ClearAllConnects()
    {
        // Clear callbacks run before the list is emptied; no WWW is disposed here.
        foreach (Connect con in mInstance.mConnects)
        {
            if (con.mClearConnectionCallback != null)
            {
                con.mClearConnectionCallback.Execute ();
            }
        }
        mInstance.mConnects.Clear();
    }

    /// <summary>
    /// Returns the list index of gid, or -1; gid 0 never matches.
    /// </summary>
    private int searchIdx(uint gid)
    {
        if (gid == 0)
        {
            return -1;
        }
        for (int i = 0; i < mConnects.Count; i++)
        {
            if (gid == mConnects[i].mGid)
            {
                return i;
            }
        }
        return -1;
    }

    private Connect searchCon(uint gid)
    {
        if (gid == 0)
        {
            return null;
        }
        foreach (Connect con in mConnects)
        {
            if (gid == con.mGid)
            {
                return con;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns 0 when SetUp has not run or url is null; otherwise the new gid.
    /// </summary>
    public static uint Request(
        string url, Param[] prms = null, onComplete _onComplete = null, EventDelegate ed = null, bool is_req_check = false)
    {
        if (mInstance == null)
        {
            return 0;
        }
        return mInstance.request(url, prms, _onComplete, ed);
    }

    /// <summary>
    /// Marks the new entry so that Update kills it once finished, after running its completion
    /// callback.
    /// </summary>
    public static uint RequestAutoDelete(
        string url, Param[] prms = null, onComplete _onComplete = null, EventDelegate ed = null, bool is_req_check = false)
    {
        uint gid = Request(url, prms, _onComplete, ed, is_req_check);
        Connect con = mInstance.searchCon(gid);
        if (con != null)
        {
            con.SetAutoDelete();
        }

        return gid;
    }
    
    void Update()
    {
        // チェックするだけのコネクション流す必要ない
        if (mConnects.Count == 0)
        {
            return;
        }
        // refactor for awake other fun in call back
        List <onComplete> callbackList = new List <onComplete>();
        // 終了したらコネクションを消す
        List<uint> del_con_list = new List<uint>();
        // Entries with neither a callback nor auto-delete are left for the caller to poll and
        // Kill.
        foreach (Connect con in mConnects)
        {
            if (null == con.mOnComplete && !con.isAutoDelete)
            {
                continue;
            }
            if (!isFinished(con.mGid))
            {
                continue;
            }
            if(con.mOnComplete != null)
            {
                callbackList.Add(con.mOnComplete);
            }
            
            if (con.isAutoDelete)
            {
                del_con_list.Add(con.mGid);
            }
        }
        // Callbacks run only after the scan, so a callback that adds or kills requests does not
        // break the enumeration. A finished entry with a callback but no auto-delete is queued
        // again each frame until it is killed.
        if (callbackList.Count > 0)
        {
            foreach (onComplete comp in callbackList)
            {
                comp();
            }
        }
        // 消す
        if (del_con_list.Count > 0)
        {
            // Kill runs each entry's clear callback, disposes its WWW and removes it.
            for (int i = 0, max = del_con_list.Count; i < max; i++)
            {
                CWww.Kill(del_con_list[i]);
            }
        }
    }

	// 接続情報を破棄
	public static bool Kill(uint gid)
	{
        if (mInstance == null)
        {
            return false;
        }
        return mInstance.removeCon(gid);
	}
	
	/// <summary>
	/// Drops every connection of the current instance, if there is one.
	/// </summary>
	private static void dispose()
	{
        if (mInstance != null)
        {
            mInstance.removeCon();
        }
	}

    /// <summary>
    /// Increments, wraps to 1 on reaching uint.MaxValue - 15, and skips ids still in use, so 0 is
    /// never returned.
    /// </summary>
    private uint generateGid()
    {
        do
        {
            mGenerateGid++;
            if (mGenerateGid >= uint.MaxValue - 15)
            {
                mGenerateGid = 1;
            }

        } while (searchCon(mGenerateGid) != null) ;

        return mGenerateGid;
    }


	private Connect createCon(WWW www, EventDelegate ed = null)
	{
		if(null == www)
		{
			return null;
		}

        uint gid = generateGid();

        Connect con = new Connect(gid, www, mTimeOutSecDef, ed);
		
        mConnects.Add(con);

        return con;
	}

	/// <summary>
	/// Returns false on an empty list. Otherwise it disposes every WWW, then ClearAllConnects runs
	/// the clear callbacks and empties the list.
	/// </summary>
	private bool removeCon()
	{
		if(0 == mConnects.Count)
		{
			return false;
		}
		foreach(Connect con in mConnects)
		{
            if (con.mWww != null)
            {
                con.mWww.Dispose();
                con.mWww = null;
            }
		}
		ClearAllConnects();
		
		return true;
	}
	
	/// <summary>
	/// Returns false for an unknown gid. The clear callback runs before the WWW is disposed and the
	/// entry removed.
	/// </summary>
	private bool removeCon(uint gid)
	{
		int idx = -1;
		for(int i = 0;i < mConnects.Count;i++)
		{
			if(gid == mConnects[i].mGid)
			{
				idx = i;
				break;
			}
		}
		
        if (idx >= 0)
        {
            Connect con = mConnects[idx];
            if (con.mClearConnectionCallback != null)
            {
                con.mClearConnectionCallback.Execute ();
            }
            if (con.mWww != null)
            {
                con.mWww.Dispose();
                con.mWww = null;
            }
			mConnects.RemoveAt(idx);
			
			return true;
		}
		return false;
	}

    static public bool IsFinished(uint gid)
    {
        if (mInstance == null)
        {
            return false;
        }
        return mInstance.isFinished(gid);
    }

    static public WWW GetWww(uint gid)
    {
        if (mInstance == null)
        {
            return null;
        }
        return mInstance.getWww(gid);
    }

    static public bool IsTimeout(uint gid)
    {
        if (mInstance == null)
        {
            return false;
        }
        return mInstance.isTimeout(gid);
    }

    static public string GetText(uint gid)
    {
        if (mInstance == null)
        {
            return null;
        }
        return mInstance.getText(gid);
    }

    static public string GetError(uint gid)
    {
        return mInstance == null ? null : mInstance.getError(gid);
    }

    static public byte[] GetBytes(uint gid)
    {
        if (mInstance == null)
        {
            return null;
        }
        return mInstance.getBytes(gid);
    }

    /// <summary>
    /// Posts a form when prms is given, otherwise sends a plain GET.
    /// </summary>
    private uint request(string url, Param[] prms = null, onComplete _onComplete = null, EventDelegate ed = null)
    {

        if (url == null)
        {
            return 0;
        }
        WWW www = null;
        if (prms != null)
        {

            if(!string.IsNullOrEmpty(mAppVer))
            {
                // Works on a copy, so the caller's array is not changed.
                List<Param> tempList = new List<Param>(prms);
                tempList.Add(new Param("app_ver", mAppVer));
                
                prms = tempList.ToArray();
            }
            string tempString = string.Empty;
            WWWForm form = new WWWForm();
            foreach (Param tmp in prms)
            {
                form.AddField(tmp.mKey, tmp.mVal);
                tempString += tmp.mKey + "=" + tmp.mVal;

            }
            www = new WWW(url, form);
        }
        else
        {
            www = new WWW(url);
        }

		Connect con = createCon(www, ed);
		
		if(con == null)
		{
			return 0;
		}
		
        con.mProgress = 0.0f;
        // The stall timer starts at the moment of the request.
        con.mTimeOutStart = Time.realtimeSinceStartup;
        con.mOnComplete = _onComplete;
		return con.mGid;
    }

    /// <summary>
    /// Reports true for an unknown gid, a missing WWW, an error, or a finished download. A true
    /// result therefore does not mean success: check GetError or IsTimeout.
    /// </summary>
    public bool isFinished(uint gid)
    {

        Connect con = searchCon(gid);
        if (con == null || null == con.mWww)
        {
            return true;
        }
        else if (con.mWww.error != null)
        {
            return true;
        }
        else if (con.mWww.isDone)
        {
            return true;
        }

        if (con.mTimeOutSec != 0) //時間が0の場合、無制限
        {
            // Progress is compared in tenths, and any step restarts the timer. For example, 0.34
            // and 0.36 round to 3 and 4, so the timer restarts, while 0.31 and 0.34 both round to
            // 3, so it keeps running. With the default 20 s, no step for 20 s means timeout.
            if (Mathf.RoundToInt(con.mProgress * 10) != Mathf.RoundToInt(con.mWww.progress * 10))
            {
                con.mProgress = con.mWww.progress;
                con.mTimeOutStart = Time.realtimeSinceStartup;
            }
            else if (Time.realtimeSinceStartup >= (con.mTimeOutStart + con.mTimeOutSec))
            {
                // The flag stays set, and the WWW is left for Kill to dispose.
                con.mIsTimeout = true;
                return true;
            }
        }
        return false;

    }

    public WWW getWww(uint gid)
    {
        Connect con = searchCon(gid);
        if (con == null)
        {
            return null;
        }

        return con.mWww;
    }

    public bool isTimeout(uint gid)
    {
        Connect con = searchCon(gid);
        if (con == null)
        {
            return false;
        }

        return con.mIsTimeout;
    }

    /// <summary>
    /// Returns null for an unknown gid, an error, or an unfinished download, so null alone does not
    /// tell these cases apart.
    /// </summary>
    public string getText(uint gid)
    {
        Connect con = searchCon(gid);
        if (con == null)
        {
            return null;
        }

        if (null == con.mWww || con.mWww.error != null)
        {
            return null;
        }
        if (!con.mWww.isDone)
        {
            return null;
        }
        return con.mWww.text;
    }

    public string getError(uint gid)
    {
        Connect con = searchCon(gid);
        // Null when the gid is unknown, has no WWW, or has no error.
        return con == null || null == con.mWww ? null : con.mWww.error;
    }

    /// <summary>
    /// Same null cases as getText, returning the raw response bytes.
    /// </summary>
    public byte[] getBytes(uint gid)
    {
        Connect con = searchCon(gid);
        if (con == null)
        {
            return null;
        }

        if (null == con.mWww || con.mWww.error != null)
        {
            return null;
        }
        if (!con.mWww.isDone)
        {
            return null;
        }
        return con.mWww.bytes;
    }

    /// <summary>
    /// True while any entry remains, including finished ones not yet killed.
    /// </summary>
    public static bool IsConnecting()
    {
        return mInstance != null && 0 < mInstance.mConnects.Count;
    }

    /// <summary>
    /// Destroying the component does not dispose its connections; it only calls
    /// GlobalObject.RequestGC.
    /// </summary>
    void OnDestroy()
    {
        GlobalObject.RequestGC();
    }
}
