/*
 * Keeps one static stack of back-button handlers, so that the Escape key or CallExecute runs only
 * the newest live handler. Add puts a handler in a request list and returns its id. Update moves
 * the queued requests onto the stack once a frame gets past its guards. A Stack cannot drop an
 * entry from its middle, so Remove only marks the entry disabled, and PopAndExecute or CleanStack
 * pop disabled entries once they reach the top.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BackButtonDispatcher : MonoBehaviour
{
    // メンバ定義.
    //---------------------------------------------------------

    public delegate bool BackDelegate();

    /// <summary>
    /// Holds one registration: its id, its handler, whether it may run during a tutorial, and a
    /// live flag that can only go from true to false.
    /// </summary>
    public class MessageInfo {
        private uint        m_id;
        private BackDelegate m_back_delegate;
        private bool        m_is_enabled = true;
        private bool		m_is_ignore_tutorial_check;

        public MessageInfo(uint _id, BackDelegate _backDelegate) {
            m_id            = _id;
            m_back_delegate = _backDelegate;
			m_is_ignore_tutorial_check = false;
        }

        public uint id {
            get { return m_id; }
        }

        public bool isEnable {
            get { return m_is_enabled; }
        }

		public bool isIgnoreTutorialCheck {
			get { return m_is_ignore_tutorial_check; }
		}

        /// 実行.
        public bool Execute() {
            // A null handler counts as handled, so its entry is popped on the next back press.
            if(m_back_delegate != null) {
                return m_back_delegate();
            }

            return true;
        }

        public void SetDisable() {
            m_is_enabled = false;
        }

		public void SetIgnoreTutorialCheck()
		{
			m_is_ignore_tutorial_check = true;
		}
    }

    //---------------------------------------------------------

    // プロパティ.
    //---------------------------------------------------------
    /// メッセージスタック.
    static public Stack<MessageInfo> messageStack {
        get { return mMessageStack; }
    }

    /// リクエスト.
    static public List<MessageInfo> requestList {
        get { return mReqMessages; }
    }

    /// 有効フラグ.
    static public bool isEnable {
        get { return mIsEnable; }
    }


    /// <summary>
    /// Adds one to the shared counter first and skips INVALID_ID on wraparound: from uint.MaxValue
    /// the sum wraps to 0, which is then bumped to 1.
    /// </summary>
    private static uint uniqueId {
        get 
        {
            if((mUniqueId = mUniqueId+1) == 0) {
                mUniqueId++;
            }
            return mUniqueId; 
        }
    }

    //---------------------------------------------------------

    /// 無効なIDの先頭値.
    public const uint INVALID_ID = 0; 

    /// ユニークID.
    private static uint mUniqueId = INVALID_ID;

    /// メッセージスタック.
    private static Stack<MessageInfo> mMessageStack = new Stack<MessageInfo>();

    /// リクエスト.
    private static List<MessageInfo> mReqMessages = new List<MessageInfo>();

    /// 有効フラグ.
    private static bool mIsEnable = true;
    
    // description : 更新.

    void Update() {
        if(mIsEnable == false) { // 処理無効.
            return;
        }

        // Back presses are ignored while CWww.IsConnecting() is true or a touch is down, and
        // queued requests wait as well.
        if(CWww.IsConnecting()) {
            return;
        }
        if(Input.touchCount > 0) {
            return;
        }

        // リクエスト処理.
        if(mReqMessages.Count > 0) {
            // Pushing in list order leaves the latest Add on top: requests [A, B] make B answer
            // the next Escape.
            for(int i=0, max_i=mReqMessages.Count; i<max_i; ++i) {
                mMessageStack.Push(mReqMessages[i]);
            }
            mReqMessages.Clear();
        }

        // 戻るボタンが押されてたら、スタックの先頭を開放する.
        if(Input.GetKeyDown(KeyCode.Escape)) {
            PopAndExecute();
        }
    }

    public static void SetEnable(bool _enable) {
        mIsEnable = _enable;
    }

    // description : メッセージスタックに登録.
    public static uint Add(BackDelegate _backDelegate) {
        return Add(_backDelegate, false);
    }

	/// <summary>
	/// While dispatching is disabled, returns INVALID_ID without queuing anything; Remove and
	/// SetIgnoreTutorialCheck ignore that id.
	/// </summary>
	public static uint Add(BackDelegate _backDelegate, bool _ignoreTutorialCheck)
	{
		if (mIsEnable == false)
		{
			return INVALID_ID;
		}
		MessageInfo reg = new MessageInfo(uniqueId, _backDelegate);

		if (_ignoreTutorialCheck)
		{
			reg.SetIgnoreTutorialCheck();
		}

		mReqMessages.Add(reg);
		return reg.id;
	}

    // description : メッセージスタックから削除.
    public static void Remove(uint _id) {
        if (mIsEnable == false) { // 処理無効.
            return;
        }

        if(_id == INVALID_ID) {
            return;
        }

        // リクエストに同じのがあれば削除.
        if(mReqMessages.Count > 0) {
            MessageInfo target = mReqMessages.Find(
                (MessageInfo o) => {
                    return (o.id == _id);
                }
            );
            if(target != null) {
                mReqMessages.Remove(target);
                return;
            }
        }

        if(mMessageStack.Count == 0) {
            return;
        }

        // 一致するものをスタックの中から探す.
        foreach(MessageInfo msg in mMessageStack) {
            if(msg.id == _id) {
                msg.SetDisable();
                return;
            }
        }

        // 一致するものが先頭じゃなければ、先頭が削除されてるかチェック.
        CleanStack();
    }

    // description : 実行して削除.
    private static void PopAndExecute() {
		// Read once per press: during a tutorial, the top live entry blocks the press unless it
		// was flagged to ignore the check, and nothing below it runs.
		bool tutorial_playing = UITutorialManager.IsPlaying();
        while(mMessageStack.Count > 0) {
            MessageInfo msgInfo = mMessageStack.Peek();

            // 有効なメッセージが来た.
            if(msgInfo.isEnable == true) {
                // チュートリアル中かつチュートリアルチェックフラグが真の場合は処理せず戻る.
				if(tutorial_playing && !msgInfo.isIgnoreTutorialCheck) {
					return;
				}
                    
                // 真戻り値で処理成功判定.
                if(msgInfo.Execute() == false) {
                    return;
                }

                // 戻るボタンが押されて処理成功してるので、スタックから削除.
                mMessageStack.Pop();
                break;
            } else {
                // 無効なメッセージを検知したので削除して、次へ.
                mMessageStack.Pop();
            }
        }

        // 有効なメッセージが来たので、処理せずにスタックの掃除だけ.
        CleanStack();
    }

    /// <summary>
    /// Unlike Update, it skips the connecting and touch guards and does not move queued requests,
    /// so handlers added since the last Update are not seen.
    /// </summary>
    public static void CallExecute() {
        if (mIsEnable == false) { // 処理無効.
            return;
        }

        PopAndExecute();
    }

    private static void CleanStack() {
        // 無効なメッセージを除去
        if (mMessageStack.Count > 0) {
            while (mMessageStack.Count > 0) {
                if (mMessageStack.Peek().isEnable == true) {
                    break;
                } else {
                    // 無効なメッセージを検知したので削除して、次へ.
                    mMessageStack.Pop();
                }
            }
        }
        
    }

    /// <summary>
    /// The id counter is kept, so later ids carry on from the last one issued.
    /// </summary>
    public static void Clear() {
        mReqMessages.Clear();
        mMessageStack.Clear();
    }

	/// <summary>
	/// Looks only at the stack, so an id still waiting in the request list is not flagged.
	/// </summary>
	public static void SetIgnoreTutorialCheck(uint _id)
	{
		if(_id == INVALID_ID) {
			return;
		}

		foreach(MessageInfo msg in mMessageStack) {
			if(msg.id == _id) {
				msg.SetIgnoreTutorialCheck();
				return;
			}
		}
	}
}
