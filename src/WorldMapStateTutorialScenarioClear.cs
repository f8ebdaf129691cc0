/*-----------------------------------*/
/**
 * ワールドマップシーンでシナリオ後チュートリアルの敵を配置する
 */
using System.Collections;

/// <summary>
/// Sends the scenario result request, waits for it, the map load and any tutorial to finish, then
/// shows the first-clear reward if one is pending.
/// </summary>
public class WorldMapStateTutorialScenarioClear : WorldMapState
{
	/*-----------------------------------*/
	/* メンバー変数 */
	/*-----------------------------------*/
	private bool load_finish;

	/*-----------------------------------*/
	/* プロパティ */
	/*-----------------------------------*/
	/*-----------------------------------*/
	/* 関数 */
	/*-----------------------------------*/
	/**
	 * コンストラクタ
	 */
	public WorldMapStateTutorialScenarioClear()
	{
	}

	/**
	 * 実行直前
	 */
	public override void Enter()
	{
		// The coroutine sets load_finish; Update waits for that flag.
		StartCoroutine(LoadWaitCoroutine());
	}

	/**
	 * 実行
	 */
	public override void Update()
	{
		// load_finish is set only on success, so a failed request keeps the state waiting through
		// any retries.
		if (PopupListManager.instance.isOpen || !load_finish)
		{
			return;
		}

		SetNextState();
	}


	/**
	 * API完了待ち
	 */
	private IEnumerator LoadWaitCoroutine(bool _is_retry_flag = false)
	{
		ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.AnimationType = ConnectingPanel.eType.OUT_SIDE;
		// The request carries whether the scenario was skipped and whether this is a retry.
		ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.Request(GlobalObject.Instance.user_guid, 12002, GlobalObject.Instance.scenarioEventManager.IsSkip(), _is_retry_flag);

		// All three must hold before continuing: the request has finished, the map has loaded, and
		// no tutorial is playing.
		while (!ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.IsFinished() || !WorldMapManager.instance.isLoaded || UITutorialManager.IsPlaying())
		{
			yield return null;
		}

		if (ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.isSuccess)
		{
			ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.TutorialReflection();

			// Set before any reward popup opens, so Update then waits only on that popup being
			// open.
			load_finish = true;

			// The reward popup needs both a pending first-clear reward and a finished scenario.
			if (ServerCache.firstScenarioCompReward && GlobalObject.Instance.scenarioEventManager.IsEnd())
			{
				PopupListManager.instance.Open<PopupBattleFirstClearItem>();

				// Clears the pending-reward flag right after opening the popup, so it is not shown
				// twice.
				worldMap.OnReceiveFirstReword();
				ServerCache.firstScenarioCompReward = false;
			}

			// The scenario's end flag is reset on success, whether or not a reward popup was
			// shown.
			GlobalObject.Instance.scenarioEventManager.ResetEndFlag();

		}
		else
		{
			ServerErrorManager.Setup(
				ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.GetErrorData(),
				ServerErrorManager.eButtonType.RETRY,
				() =>
				{
					// Retry runs the whole coroutine again with the retry flag set; load_finish
					// stays false until a request succeeds.
					StartCoroutine(LoadWaitCoroutine(true));
				}
                );
		}
	}
}
