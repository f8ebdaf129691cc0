/*
 * Scene-held singleton that runs world-map server requests as coroutines. Each one sends a request
 * through the matching ServerManagerSingleton and polls IsFinished once per frame. On success it
 * applies the result and opens a popup or invokes a callback; on failure it hands the error to
 * ServerErrorManager with a retry action that starts the same coroutine again. Awake stores the
 * component as the static instance, and every static entry point except IsSuccess skips its work
 * while no instance exists. The battle check and unlock calls reset m_is_success before starting,
 * and IsSuccess reports it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameClass;

public class WorldMapServerControl : GMonoBehaviour
{
	// 通信完了
	public delegate void ServerAccessReceiveAchievementRewardCallback( GameClass.AchievementInfo _achievement_info, GameClass.ReceiveReward receive_data );

	//==============================
	// [Data]Singleton
	private static WorldMapServerControl _instance;
	//==============================

	private bool m_is_success;				// 通信成功したかどうかのフラグ.

	//==============================
	// Singleton
	private void Awake()
	{
		// Each Awake overwrites the field, so the last instance to wake receives every static
		// call.
		_instance = this;
	}
	//==============================


	// バトルスタート時の能力値チェック
	private IEnumerator ServerAccess()
	{
		ServerCache.battleDataParams.Validate();
		ServerManagerSingleton<ServerManager.WorldMapBattleCheckStart>.instance.Request( GlobalObject.Instance.user_guid, ServerCache.battleDataParams );

		// Polls once per frame with no timeout, so the loop runs as long as IsFinished reports
		// false.
		while( !ServerManagerSingleton<ServerManager.WorldMapBattleCheckStart>.instance.IsFinished() )
		{
			yield return null;
		}

		if( ServerManagerSingleton<ServerManager.WorldMapBattleCheckStart>.instance.isSuccess )
		{
			// 成功
			ServerManagerSingleton<ServerManager.WorldMapBattleCheckStart>.instance.Reflection();
			// Runs after Reflection, so the status menu sees whatever Reflection changed.
			GlobalObject.Instance.InitStatusMenu();

			// Set only at the end of the success path; until then IsSuccess reads false.
			m_is_success = true;
		}
		else
		{
			// On failure the flag stays false, and the retry button calls _BattleStartCheck, which
			// resets it and sends a fresh request.
			ServerErrorManager.Setup(
				ServerManagerSingleton<ServerManager.WorldMapBattleCheckStart>.instance.GetErrorData(),
				ServerErrorManager.eButtonType.RETRY,
				_BattleStartCheck,
				null
			);
		}
	}

	private void _BattleStartCheck()
	{
		m_is_success = false;

		StartCoroutine( ServerAccess() );
	}

	/**
	バトルの開始
	*/
	public static void BattleStartCheck()
	{
		// With no instance in the scene the check is skipped and nothing is sent.
		if( _instance != null )
		{
			_instance._BattleStartCheck();
		}
	}

	/************************************************************/

	// カギからワールドを開く
	private IEnumerator UnlockQuestFromUnlockKeyServerAccess()
	{
		yield break;
	}
	
	private void _UnlockQuestFromUnlockKey()
	{
		m_is_success = false;
		
		StartCoroutine( UnlockQuestFromUnlockKeyServerAccess() );
	}
	
	/**
	カギでワールドを解放
	*/
	public static void UnlockQuestFromUnlockKey()
	{
		if( _instance != null )
		{
			_instance._UnlockQuestFromUnlockKey();
		}
	}
	
	/************************************************************/
	
	// 魔石でワールド通信
	private void _UnlockQuestFromJewel()
	{
		m_is_success = false;
		
		StartCoroutine( UnlockQuestFromJewelServerAccess() );
	}

	// 魔石からワールドを開く
	private IEnumerator UnlockQuestFromJewelServerAccess()
	{
		yield break;
	}

	/**
	魔石でワールドを解放
	*/
	public static void UnlockQuestFromJewel()
	{
		if( _instance != null )
		{
			_instance._UnlockQuestFromJewel();
		}
	}

	/**************************************************************/

	/**
	結果を取得
	 */
	public static bool IsSuccess()
	{
		// Reads the flag through the instance with no null check, so an awakened instance must
		// exist before this is called.
		return _instance.m_is_success;
	}

	/**
	お知らせ情報の取得
	 */
	public static IEnumerator ServerAccessGetNoticeInfo()
	{
		// Static coroutine that the caller has to run with StartCoroutine; with no instance it
		// ends at once and sends nothing.
		if( _instance )
		{
			ServerManagerSingleton<ServerManager.GetNoticeNewsList>.instance.Request( GlobalObject.Instance.user_guid );

			while( !ServerManagerSingleton<ServerManager.GetNoticeNewsList>.instance.IsFinished() )
			{
				yield return null;
			}
			
			if( ServerManagerSingleton<ServerManager.GetNoticeNewsList>.instance.isSuccess )
			{
				// informationFlag is cleared only on this success path, so a failed fetch leaves
				// it unchanged.
				GameClass.NoticeInfoSimple[] notice_info = ServerManagerSingleton<ServerManager.GetNoticeNewsList>.instance.GetResult();
				
				// お知らせダイアログの起動.
				PopupListManager.instance.Open<PopupGameInformation>( notice_info, null );
				
				// フラグ消しておく.
				ServerCache.informationFlag = false;
			}
			else
			{
				// Offers YES_RETRY rather than RETRY; the retry delegate restarts this coroutine
				// on the instance, so each retry issues a new Request.
				ServerErrorManager.Setup(
					ServerManagerSingleton<ServerManager.GetNoticeNewsList>.instance.GetErrorData(),
					ServerErrorManager.eButtonType.YES_RETRY,
					delegate() {
						// リトライ
						_instance.StartCoroutine( ServerAccessGetNoticeInfo() );
					},
					null
				);
			}
		}
	}

	/**
	プレゼント情報の取得
	 */
	public static IEnumerator ServerAccessGetPresentInfo()
	{
		if( _instance )
		{
			ServerManagerSingleton<ServerManager.GetPresentInfo>.instance.Request( GlobalObject.Instance.user_guid );
			
			while( !ServerManagerSingleton<ServerManager.GetPresentInfo>.instance.IsFinished() )
			{
				yield return null;
			}
			
			if( ServerManagerSingleton<ServerManager.GetPresentInfo>.instance.isSuccess )
			{
				GameClass.PresentInfo present_info = ServerManagerSingleton<ServerManager.GetPresentInfo>.instance.GetResult();
				// The present info is written into ServerCache before the popup opens.
				ServerCache.WriteServerCache( present_info );
				
				PopupListManager.instance.Open<PopupPresentBox>( present_info, null );
			}
			else
			{
				ServerErrorManager.Setup(
					ServerManagerSingleton<ServerManager.GetPresentInfo>.instance.GetErrorData(),
					ServerErrorManager.eButtonType.RETRY,
					delegate() {
						// リトライ
						_instance.StartCoroutine( ServerAccessGetPresentInfo() );
					},
					null
				);
			}
		}
	}

	/**
	実績情報の取得
	 */
	public static IEnumerator ServerAccessGetAchievementInfo()
	{
		if( _instance )
		{
			ServerManagerSingleton<ServerManager.GetAchievementInformation>.instance.Request( GlobalObject.Instance.user_guid );
			
			while( !ServerManagerSingleton<ServerManager.GetAchievementInformation>.instance.IsFinished() )
			{
				yield return null;
			}
			
			if( ServerManagerSingleton<ServerManager.GetAchievementInformation>.instance.isSuccess )
			{
				// Reflection runs before the achievement info is read and shown.
				ServerManagerSingleton<ServerManager.GetAchievementInformation>.instance.Reflection();
				GameClass.AchievementInfo achievement_info = ServerManagerSingleton<ServerManager.GetAchievementInformation>.instance.GetAchievementInfo();
				
				PopupListManager.instance.Open<PopupAchievement>( achievement_info, null );
			}
			else
			{
				ServerErrorManager.Setup(
					ServerManagerSingleton<ServerManager.GetAchievementInformation>.instance.GetErrorData(),
					ServerErrorManager.eButtonType.RETRY,
					delegate() {
						// リトライ
						_instance.StartCoroutine( ServerAccessGetAchievementInfo() );
					},
					null
				);
			}
		}
	}

	/**
	実績報酬の受け取り
	 */
	private IEnumerator _ServerAccessReceiveAchievementReward( GameClass.AchievementInfo.AchievementData _achievement, WorldMapServerControl.ServerAccessReceiveAchievementRewardCallback _callback )
	{
		// Instance coroutine, unlike the static fetchers; the retry delegate captures the same
		// achievement and callback, so a retry resends the same claim and the callback fires on
		// whichever attempt succeeds.
		ServerManagerSingleton<ServerManager.ReceiveAchievementReward>.instance.Request( GlobalObject.Instance.user_guid, _achievement );
		
		while( !ServerManagerSingleton<ServerManager.ReceiveAchievementReward>.instance.IsFinished() )
		{
			yield return null;
		}
		
		if( ServerManagerSingleton<ServerManager.ReceiveAchievementReward>.instance.isSuccess )
		{
			ServerManagerSingleton<ServerManager.ReceiveAchievementReward>.instance.Reflection();
			
			// 通信完了
			_callback( ServerManagerSingleton<ServerManager.ReceiveAchievementReward>.instance.GetAchievementInfo(), ServerManagerSingleton<ServerManager.ReceiveAchievementReward>.instance.GetRecieveRewardData() );
		}
		else
		{
			ServerErrorManager.Setup(
				ServerManagerSingleton<ServerManager.ReceiveAchievementReward>.instance.GetErrorData(),
				ServerErrorManager.eButtonType.RETRY,
				delegate() {
					// リトライ
					StartCoroutine( _ServerAccessReceiveAchievementReward( _achievement, _callback ) );
				},
				null
			);
		}
	}
	/// <summary>
	/// Starts the claim on the instance; with no instance nothing is sent and the callback is never
	/// invoked.
	/// </summary>
	public static void ServerAccessReceiveAchievementReward( GameClass.AchievementInfo.AchievementData _achievement, WorldMapServerControl.ServerAccessReceiveAchievementRewardCallback _callback )
	{
		if( _instance )
		{
			_instance.StartCoroutine( _instance._ServerAccessReceiveAchievementReward( _achievement, _callback ) );
		}
	}
}
