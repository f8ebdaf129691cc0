using System;
using UnityEngine;

/// <summary>
/// サーバー時間
/// Keeps the time the server gave (game_time/get_game_time) and moves it on by the real time
/// passed since it came, so serverDateTime reads the server's clock without asking again.
/// </summary>
public class ServerTime : MonoBehaviour
{
	/// <summary>
	/// 受け取ったサーバー時間
	/// </summary>
	private DateTime m_server_date_time;

	/// <summary>
	/// 受け取った時のTime.realtimeSinceStartup
	/// </summary>
	private float m_receive_time;

	/// <summary>
	/// 一度でも受け取ったか
	/// </summary>
	private bool m_is_received = false;

	/// <summary>
	/// 通信中(エラーのリトライ待ちを含む)
	/// </summary>
	private bool m_is_requesting = false;

	/// <summary>
	/// エラーポップアップのリトライ待ち
	/// </summary>
	private bool m_is_wait_retry = false;

	/// <summary>
	/// 現在のサーバー時間
	/// Until the server has answered once, the device's clock stands in.
	/// </summary>
	public DateTime serverDateTime
	{
		get
		{
			if( !m_is_received )
			{
				return DateTime.Now;
			}
			return m_server_date_time.AddSeconds( Time.realtimeSinceStartup - m_receive_time );
		}
	}

	/// <summary>
	/// サーバー時間のリクエスト開始
	/// </summary>
	public void StartReqServerTime()
	{
		m_is_requesting = true;
		m_is_wait_retry = false;
		ServerManagerSingleton<ServerManager.GetServerTime>.instance.RequestDontAnim();
	}

	/// <summary>
	/// サーバー時間のリクエスト状態
	/// </summary>
	/// <returns>通信中ならtrue、終わったらfalse</returns>
	public bool ReqServerState()
	{
		if( !m_is_requesting )
		{
			return false;
		}
		if( m_is_wait_retry )
		{
			return true;
		}

		ServerManager.GetServerTime request = ServerManagerSingleton<ServerManager.GetServerTime>.instance;
		if( !request.IsFinished() )
		{
			return true;
		}

		if( !request.isSuccess )
		{
			// The request stays open until the player retries it from the error popup.
			m_is_wait_retry = true;
			ServerErrorManager.Setup( request.GetErrorData(), ServerErrorManager.eButtonType.RETRY, StartReqServerTime );
			return true;
		}

		DateTime server_date_time;
		if( DateTime.TryParse( request.GetResultServerTime(), out server_date_time ) )
		{
			m_server_date_time = server_date_time;
			m_receive_time = Time.realtimeSinceStartup;
			m_is_received = true;
		}
		m_is_requesting = false;
		return false;
	}
}
