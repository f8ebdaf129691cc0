/*
 * Tracks one server request through a small phase machine driven by polling. Setup stores three
 * callbacks and enters Connecting, or goes straight to Success if any is null; each Update then
 * asks the finish callback and, once it reports done, either stores the reflect callback's result
 * and ends in Success, or opens a server error popup and waits in Error until that popup is gone
 * or closed, then moves to ErrorEnd. Button type, OK and retry handlers, reflect function and
 * close event are read only when the request ends, so they can be set any time before that.
 */
using UnityEngine;

/**
 * 以下のように使用してください
 * Setup()を呼ぶとサーバコネクションが始まります
 * 接続終了まで毎フレームUpdate()を呼んでください
 * isEnd == trueでサーバ通信終了です
 *
 * ゲームのルールによってサーバ接続の状態によって
 * pending処理を挟む必要があります
 *
 * エラーの場合はisError==trueでButtonType等を設定できます
 * かならずisEnd == trueになるまでUpdateを呼んでください
 */
public class ServerConnectController
{
	public delegate bool CheckFinishFunc();									/// サーバー通信が終了しているか
	public delegate bool CheckSuccessFunc();								/// サーバー通信に成功しているか
	public delegate ServerErrorManager.ErrorData GetErrorFunc();			/// サーバー通信にエラーがあった時のポップアップ情報取得
	public delegate ServerManager.IResult ReflectFunc();					/// 通信結果の参照取得

	private CheckFinishFunc m_check_finish_func = null;
	private CheckSuccessFunc m_check_success_func = null;
	private ServerManager.IResult m_result;
	private GetErrorFunc m_get_error_func = null;
	private PopupServerError m_error_popup = null;
	private ServerErrorManager.eButtonType m_error_button_type;
	private PopupServerError.OkMethod m_ok_func = null;
	private ReflectFunc m_reflect_func = null;
	private PopupServerError.RetryMethod m_retry_func = null;
	private EventDelegate m_close_event = null;
	private ePhase m_phase;

	/// <summary>
	/// Idle, Success and ErrorEnd are inert in Update; Error is the wait for the popup, which
	/// isError already reports before isEnd turns true.
	/// </summary>
	private enum ePhase
	{
		Idle = 0,
		Connecting,
		Success,
		Error,
		ErrorEnd,
	}

	public ServerConnectController()
	{
		Reset();
	}

	// 通信成功で終了したか
	public bool isEndSuccess { get { return m_phase == ePhase.Success; } }
	// 通信がエラーで終了したか
	public bool isEndError { get { return m_phase == ePhase.ErrorEnd; } }
	// 通信がエラーか
	public bool isError { get { return ( m_phase == ePhase.Error ) || ( m_phase == ePhase.ErrorEnd ); } }
	// 通信が終了したか
	public bool isEnd { get { return isEndSuccess || isEndError; } }
	// 通信中か
	public bool isBusy { get { return m_phase == ePhase.Connecting; } }
	// エラーボタンタイプの設定
	public ServerErrorManager.eButtonType errorButtonType { set { m_error_button_type = value; } }
	// OKボタン押下時のコールバック設定
	public PopupServerError.OkMethod okFunc { set { m_ok_func = value; } }
	// リトライボタン押下時のコールバック設定
	public PopupServerError.RetryMethod retryFunc { set { m_retry_func = value; } }
	// 通信結果の反映処理設定
	public ReflectFunc reflectFunc { set { m_reflect_func = value; } }
	// 落ちるときのイベント設定
	public EventDelegate closeEvent { set { m_close_event = value; } }
	// 通信結果を返す
	public ServerManager.IResult result { get { return m_result; } }

	// 通信結果をさらにクラスで取得する
	public T GetResult<T>() where T : class, ServerManager.IResult
	{
		// Null when no reflect function ran or the result is of another type.
		return m_result as T;
	}

	public void Update()
	{
		switch( m_phase )
		{
		case ePhase.Idle:
		case ePhase.Success:
		case ePhase.ErrorEnd:
			break;
		case ePhase.Error:
			// エラーポップアップが閉じたら終了状態へ
			if( ( m_error_popup == null ) || ( m_error_popup.state == PopupServerError.eState.CLOSE_DONE ) )
			{
				m_phase = ePhase.ErrorEnd;
			}
			break;
		// Only Connecting reaches here, where Setup has ensured all three callbacks are set;
		// success is asked only after the finish callback reports true.
		default:
			{
				// サーバー通信が終了しているか
				if( m_check_finish_func() )
				{
					if( m_check_success_func() )
					{
						_OnConnectSuccess();
					}
					else
					{
						_OnConnectError();
					}
				}
			}
			break;
		}
	}

	/// 終了処理
	public void Release()
	{
		Reset();
	}

	private void _OnConnectSuccess()
	{
		if( m_reflect_func != null )
		{
			m_result = m_reflect_func();
		}
		ChangePhaseSuccess();
	}

	private void _OnConnectError()
	{
		m_phase = ePhase.Error;

		// The error data is fetched once, as the popup opens; a null popup lets the next Update
		// move straight to ErrorEnd.
		m_error_popup = ServerErrorManager.Setup(
			m_get_error_func(),
			m_error_button_type,
			m_retry_func,
			m_ok_func);

		if( ( m_error_popup != null ) && ( m_close_event != null ) )
		{
			m_error_popup.SetCloseEvent( m_close_event );
		}
	}

	private void ChangePhaseSuccess()
	{
		m_phase = ePhase.Success;
		// Callbacks are dropped on success; the OK handler and button type stay as set.
		_ResetFunc();
	}

	private void _ResetFunc()
	{
		m_check_finish_func = null;
		m_check_success_func = null;
		m_reflect_func = null;
		m_get_error_func = null;
		m_retry_func = null;
		m_close_event = null;
	}

	/// リセット
	public void Reset()
	{
		m_phase = ePhase.Idle;

		_ResetFunc();
		m_error_popup = null;
		m_result = null;
	}

	/// サーバ接続を始める
	/// <param name="cfFunc">通信終了を確認するコールバック</param>
	/// <param name="csFunc">通信成功を確認するコールバック</param>
	/// <param name="geFunc">エラーポップアップ設定を返すコールバック</param>
	public void Setup( CheckFinishFunc cfFunc, CheckSuccessFunc csFunc, GetErrorFunc geFunc )
	{
		m_check_finish_func = cfFunc;
		m_check_success_func = csFunc;
		// A null for any callback marks a request needing no server work: the controller ends in
		// Success at once without calling a reflect function.
		m_get_error_func = geFunc;

		// connect関数が無いということは通信が必要ないということ
		if( ( m_check_finish_func == null ) || ( m_check_success_func == null ) || ( m_get_error_func == null ) )
		{
			// 成功終了
			ChangePhaseSuccess();
			return;
		}

		m_phase = ePhase.Connecting;
	}
}

/// ユーティリティ
public static class ServerConnectControllerUtil
{
	/// <summary>
	/// Extension that releases only a non-null controller, so callers need not check first.
	/// </summary>
	public static void ReleaseSafe( this ServerConnectController self )
	{
		if( self != null )
		{
			self.Release();
			self = null;
		}
	}
}
