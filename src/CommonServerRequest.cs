using UnityEngine;
using System.Collections;

/**
@class   CommonServerRequest
@brief
        汎用的なサーバーリクエストクラス.
        リクエストを扱う場合はこのクラスを継承して使う.
        以下はほぼ共通して使うことがほとんどなのでそこさえ継承先で実装すれば汎用的に扱えます。
        1.リクエストに対するセットアップ
        2.リクエストが成功した場合の処理
        3.リクエストが失敗した場合の処理
        実体化する場合は継承先で[実際に通信したいクラス].but_request()とかを実装してそこからサーバーリクエストの処理に承ります。
        例) TEST_Request.but_request(args...)のような感じ.
            ここで内部の fields とかに値をセットしたりしてActorクラスやManagerクラスにうけわたすイメージ.
 */
public class CommonServerRequest : BaseCommonServerRequest
{
	//通信の状態を返してあげます。
	public enum eState
	{
		NONE    = 0,	//通信前
		REQUEST = 1,    //通信開始
		FINISH  = 2,    //通信終了
		ERROR   = 3,    //通信失敗
		TIMEOUT = 4,    //通信時間判定
	}

	//最後に生成したリクエスト
	private static CommonServerRequest mInstance = null;

    //state
    [SerializeField]
    private eState mState = eState.NONE;

    //get
    public eState State { get { return mState; } }

    //結果を返してくれる
    [SerializeField]
    private string mResult = string.Empty;
    public string Result { get { return mResult; } }

	//結果をErrorData型で返す
	[SerializeField]
	private ServerErrorManager.ErrorData mErrorData;
	public ServerErrorManager.ErrorData ErrorData{ get{ return mErrorData; } }

	//汎用の返り値にも使えるごみクラス(成功と失敗しかないとき用)
	private class GeneralResult{
		public string result = "Failed";
		public string error_message = string.Empty;
	}

	//リクエストのセットアップ
	public static Type Request<Type>(GameObject _attach_target,string _url,CWww.Param[] _prms)where Type:CommonServerRequest{
		// A new component is added on each call, and mInstance always points to the last one
		// created.
		mInstance = _attach_target.AddComponent<Type>();
		mInstance.StartRequest(_url,_prms);
		return mInstance as Type;
	}

	//リクエストの開始
	protected void StartRequest(string _url,CWww.Param[] _prms) 
	{
		mState = eState.REQUEST;
		// The state is set before the coroutine starts, so callers see REQUEST as soon as Request
		// returns.
		StartCoroutine(_StartRequest(_url,_prms));
	}

	//リクエストをしてCoroutine管理までしてくれる
	private IEnumerator _StartRequest(string _url,CWww.Param[] _prms)
	{
        mErrorData = null;
        m_is_success = false;	

		Request(_url,_prms);
		// This waits for the response or for the base class's timeout check. After a timeout, the
		// handle is released and the response is not read.
		yield return StartCoroutine(ResponceCheckForTimeOut());
		if( mState == eState.TIMEOUT ){
			CWww.Kill(m_www_gid);
			m_www_gid = 0;
			yield break;
		}
		m_server_res_string = CWww.GetText(m_www_gid);
		
		// Success is decided from the response body only, not from the transport status.
		if( ServerResult.IsSuccess(m_server_res_string) ){
			m_is_success = true;	
			mState = eState.FINISH;
			OnSuccess();
		}
		else{
			mErrorData = new ServerErrorManager.ErrorData(
				ServerResult.GetErrorCode(m_server_res_string),
				ServerResult.GetErrorTitle(m_server_res_string),
				ServerResult.GetErrorMessage(m_server_res_string)
			);
			mState = eState.ERROR;
			OnError();
		}

		// The handle is released and cleared on both paths, so it must not be used after this
		// point.
		CWww.Kill(m_www_gid);
			m_www_gid = 0;
	}
	//成功時の処理
	protected virtual void OnSuccess(){ Debug.Log("Success"); }
	//エラー時の処理
	protected virtual void OnError(){ Debug.Log("通信エラー: " + State); }
    //Timeout時のイベント
    protected override void TimeoutEvent() { mState = eState.TIMEOUT;  OnError();  }
}
