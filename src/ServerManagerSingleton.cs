using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// シングルトンといいつつやることは外からインスタンス化を防ぐだけ ゲームオブジェクトにしたくないだけです
/// </summary>
public class ServerManagerSingleton<T> where T : class, new()
{
	/// <summary>
	/// インスタンス
	/// </summary>
	private static volatile T m_instance;

	/// <summary>
	/// 同一管理用のインスタンス
	/// </summary>
	private static object m_sync_obj = new object();

	/// <summary>
	/// gidの溜まり場 0でなかったら続行中
	/// コネクション用に動いているか判断するために使う
	/// </summary>
	private uint m_www_gid = 0;

	/// <summary>
	/// 一つでも0じゃなかったら同じ時間帯をもつガコンのインスタンスがある(新旧で同時に動くオブジェクトは避けられる)
	/// </summary>
	private static List<uint> m_gid_list = new List<uint>();

	/// <summary>
	/// サーバーエラーを取得する
	/// </summary>
	private ServerErrorManager.ErrorData m_error_data;

	/// <summary>
	/// シングルトンで使われているインスタンスを返す
	/// </summary>
	public static T instance
	{
		// Double-checked lock: the outer test skips the lock once created, the inner one stops two
		// threads each creating an instance.
		get {
			if (m_instance == null) {
				lock (m_sync_obj) {
					if (m_instance == null) {
						m_instance = new T();
					}
				}
			}
			return m_instance;
		}
	}

	/// <summary>
	/// コネクティングのアニメーション再生と終了のアニメーションだけは無いを避ける
	/// 遅延処理で使うボタンの復帰が機能しないことで、間違って押される対策
	/// 不要時はfalse
	/// </summary>
	private bool m_can_animation = true;

	/// <summary>
	/// コネクティングのアニメーション再生の条件
	/// 再生は複数オブジェクトが使いまわしていることが想定されるため
	/// その為に一つでもgidの中に0がいれば再生しな無い
	/// </summary>
	public bool Animation
	{
		set{ m_can_animation = value; }
	}
	
	/// <summary>
	/// コネクティングのアニメーションタイプ
	/// 未入力時はデフォルトが使われる
	/// </summary>
	private ConnectingPanel.eType m_connecting_animation_type;

	/// <summary>
	/// コネクティングのアニメーションタイプ
	/// </summary>
	public ConnectingPanel.eType AnimationType
	{
		set{ m_connecting_animation_type = value; }
	}
	
	/// <summary>
	/// 使用していいか判断するためのプロパティ
	/// 大事なのはprivateに宣言しているwww_gidが使われていないことの確認
	/// </summary>
	public bool canRequestStandby
	{
		// Zero means no request is tracked; Request sets it to the CWww id, and IsFinished or
		// ClearGID reset it.
		get{ return ( m_www_gid == 0 ); }
	}

	/// <summary>
	/// 正常終了してるか判断するためのプロパティ
	/// </summary>
	private bool m_is_success = false;

	/// <summary>
	/// 正常に終了しているか
	/// </summary>
	/// <returns><c>true</c> if this instance is success; otherwise, <c>false</c>.</returns>
	public bool isSuccess
	{
		get { return m_is_success; }
	}

	/// <summary>
	/// 正常に終わった時のサーバーエラーメッセージを取得するよう
	/// </summary>
	public ServerErrorManager.ErrorData GetErrorData()
	{
		return m_error_data;
	}


	/// <summary>
	/// リクエストした物が正常に終了しているか
	/// </summary>
	public bool IsSuccess()
	{
		return this.isSuccess;
	}

	/// <summary>
	/// 重複して使われていないか判断していつでも使えるようにする
	/// </summary>
	public bool IsFinished()
	{
		// With no request pending this returns true, leaving isSuccess and the error data from the
		// previous request unchanged.
		if(m_www_gid == 0) return true;

		if(!CWww.IsFinished(m_www_gid)) return false;

		//コネクティングの終了
		EndAnimation();
		
		// All results must be read before the id is reset, since every CWww call is keyed on
		// m_www_gid.
		m_server_res_string = 	CWww.GetText(m_www_gid);
		m_error = 				CWww.GetError(m_www_gid);
		m_is_time_out = 		CWww.IsTimeout(m_www_gid);
		m_is_cwww_kill = 		CWww.Kill(m_www_gid);

		// The id is cleared before JSON checks so that a failed reply still frees the instance for
		// the next request.
		m_www_gid = 0;
		//ここで成功失敗を判定すると早すぎてエラー入りになる

		string json = GetJson();

		// GetJson returns null on any of its failures; the result is then passed to ServerResult
		// as is.
		if( ServerResult.IsSuccess( json ) )
		{
			m_is_success = true;
			m_server_res_string = json;
		}
		else
		{
			m_is_success = false;
			m_error_data = new ServerErrorManager.ErrorData(
				ServerResult.GetErrorCode(json),
				ServerResult.GetErrorTitle(json),
				ServerResult.GetErrorMessage(json)
				);
		}

		return true;
	}

	/// <summary>
	/// サーバーレスポンスに紛れ込んだjson以外のデータを弾く
	/// サーバー側でなんか出てるぽいので別のデータであっても、JSON{(文字列抜け)を返却
	/// </summary>
	private string GetJson()
	{
		//弾けたJSON返却用
		string resJson = null;
		// Every failure is turned into an exception caught below, so the method returns null
		// instead of throwing.
		try{
			//WWWエラーとかだったら弾く
			if(!string.IsNullOrEmpty(m_error))
				throw new System.Exception(
					"WWWクラスのError : " + m_error+ "\n"
					);

			//TimeOutだったら弾く
			if(m_is_time_out)
				throw new System.Exception("CWwwのタイムアウト\n");

			//サーバーレスポンスがNullだったら弾く
			if(string.IsNullOrEmpty(m_server_res_string))
				throw new System.Exception("CWwwのインスタンスがNull\n");

			//CWWｗのオブジェクトがnullなら弾く
			if(!m_is_cwww_kill)
				throw new System.Exception("CWwwのGIDが消失\n");

			//ServerResponseデータ中にJSONの定義があるか確認
			int JSON_START_POS = m_server_res_string.IndexOf('{');

			//JSONの定義がなかったら弾く
			if(JSON_START_POS == -1)
			{
				// Without a brace there is no JSON to cut out, so the reply counts as failed.
				throw new System.Exception("JSON含まない\n" + WWW.UnEscapeURL(m_server_res_string));
			}

			//正常なJSONのみ切り抜く
			resJson = m_server_res_string.Substring(JSON_START_POS);

			//ノイズが混じっていたら知らせる
			if(JSON_START_POS > 0)
			{
				// Text before the first brace is logged but dropped, so a reply like "noise{...}"
				// still parses from the brace on.
				Debug.Log(m_server_res_string);
				Debug.LogError("【サーバーエラーの可能性】" + GetType() + "\n" + WWW.UnEscapeURL(m_server_res_string.Substring(0,JSON_START_POS)));
			}
		}catch(System.Exception e)
		{
			Debug.LogError("【深刻なサーバーエラーの可能性】" + GetType() + "\n" + e.Message);
			m_is_success = false;
		}
		
		return resJson;
	}

	/// <summary>
	/// サーバーで取得した物をデータに変換する処理 コルーチンの実行は階層が深くなるので行わない
	/// </summary>
	private string m_server_res_string = string.Empty;
	
	/// <summary>
	/// エラー文 WWWが持っている物
	/// </summary>
	private string m_error = string.Empty;
	
	/// <summary>
	/// cwwwのコアなインスタンスがnullでなかったらtrue
	/// </summary>
	private bool m_is_cwww_kill;
	
	/// <summary>
	/// タイムアウトだったらtrue
	/// </summary>
	private bool m_is_time_out;

	/// <summary>
	/// 改行によるファイルサイズの増加を避ける
	/// タイプとしてはMiniJSONに通すことを想定
	/// 内部で初期化が行われるのでGetData3回以上呼ぶのを避ける
	/// </summary>
	public DataType GetData<DataType>()
	{
		// After a successful reply this parses the JSON cut out by GetJson, and then sets it to
		// null, so a second call parses null.
		DataType datatype = MiniJsonWrapper.ToObject<DataType>(m_server_res_string);
		m_server_res_string = null;
		return datatype;
	}

	/// <summary>
	/// JsonUtilityを使ってデータに変換する
	/// 内部で初期化が行われるので一度だけ呼ぶ
	/// </summary>
	public DataType GetDataUtility<DataType>()
	{
		DataType datatype = JsonUtility.FromJson<DataType>(m_server_res_string);
		m_server_res_string = null;
		return datatype;
	}
	
	/// <summary>
	/// サーバーのコネクションを行う　コネクション用のコードを減らす目的
	/// </summary>
	protected bool ServerRequest(string _url)
	{
		return this.ServerRequest( _url, (CWww.Param[])null );
	}

	/// <summary>
	/// サーバーのコネクションを行う　コネクション用のコードを減らす目的
	/// </summary>
	protected bool ServerRequest(string _url, List<CWww.Param> _params )
	{
		// A null list throws here, unlike the array overload which accepts null.
		return this.ServerRequest( _url, _params.ToArray() );
	}
	
	/// <summary>
	/// サーバーのコネクションを行う　コネクション用のコードを減らす目的
	/// </summary>
	protected bool ServerRequest(string _url, CWww.Param[] _params = null)
	{
		// Returns false without sending when a request is still tracked, so callers must check the
		// result.
		if(canRequestStandby)
		{
			// Request must come first so that StartAnimation records the new id and not zero.
			Request( _url, _params );
			StartAnimation();
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// コネクティングのアニメーション開始
	/// </summary>
	private void StartAnimation()
	{
		if(m_can_animation)
		{
			// The list is static and shared by all managers, so the panel starts only for the
			// first active request across them.
			if(m_gid_list.Count == 0) ConnectingPanel.PlayConnecting(m_connecting_animation_type);
			m_gid_list.Add(m_www_gid);
		}
	}
	
	/// <summary>
	/// コネクティングのアニメーション終了
	/// </summary>
	private void EndAnimation()
	{
		if(m_can_animation)
		{
			m_gid_list.Remove(m_www_gid);
			// The panel ends only when the last tracked request finishes, keeping it up while
			// other managers are still busy.
			if(m_gid_list.Count == 0) ConnectingPanel.PlayConnectEnd(m_connecting_animation_type);
		}
		else
			m_can_animation = true;
	}
	
	/// <summary>
	/// サーバーのコネクションを行う　コネクション用のコードを減らす目的
	/// </summary>
	private void Request( string _url, CWww.Param[] _params=null )
	{
		EventDelegate ed = new EventDelegate(ClearGID);
		m_www_gid = CWww.Request( _url, _params, null, ed, true );
	}

	/// <summary>
	/// CWWwの処理の終わりに対して実行する処理
	/// </summary>
	protected void ClearGID()
	{
		// This runs from the CWww end callback and may run before or after IsFinished; Remove of
		// an absent id changes nothing.
		m_gid_list.Remove(m_www_gid);
		m_www_gid = 0;
	}


	/// <summary>
	/// コンストラクタは権限を付けない
	/// </summary>
	protected ServerManagerSingleton()
	{
	}
}
