/*-----------------------------------*/
/**
 * ワールドマップシーンでシナリオ合わせてプレゼント表示
 */
public class WorldMapStateScenarioCompReward : WorldMapState 
{
	/*-----------------------------------*/
	/* 定数 */
	/*-----------------------------------*/
	/* メンバー変数 */
	/*-----------------------------------*/

	/*-----------------------------------*/
	/* プロパティ */
	/*-----------------------------------*/
	/*-----------------------------------*/
	/* 関数 */
	/*-----------------------------------*/
	/**
	 * コンストラクタ
	 */
	public WorldMapStateScenarioCompReward()
	{
	}

	/**
	 * 実行直前
	 */
	public override void Enter()
	{
		//お知らせポップアップ
		if (ServerCache.firstScenarioCompReward)
		{
			// The first-clear reward popup opens at most once, because the flag is consumed below.
			PopupListManager.instance.Open<PopupBattleFirstClearItem>();

			worldMap.OnReceiveFirstReword();
			// Cleared after use so that re-entering this state does not show the reward again.
			ServerCache.firstScenarioCompReward = false;
		}
	}

	/**
	 * 実行
	 */
	public override void Update()
	{
		// Waits while any popup is open, then advances.
		if (PopupListManager.instance.isOpen)
		{
			return;
		}

		SetNextState();
	}
}
