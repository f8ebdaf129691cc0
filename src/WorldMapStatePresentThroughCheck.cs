/*-----------------------------------*/
/**
 * ワールドマップシーンで重要なお知らせ
 */
public class WorldMapStatePresentThroughCheck : WorldMapState 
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
	public WorldMapStatePresentThroughCheck()
	{
	}

	/**
	 * 実行直前
	 */
	public override void Enter()
	{
		//重要なお知らせ
		if( ServerCache.cacheGameData.receive_confirm != null )
		{
			// The popup opens only when the cached data holds a receive_confirm.
			PopupListManager.instance.Open<PopupErrorRewardRecieve>();
		}
	}

	/**
	 * 実行
	 */
	public override void Update()
	{
		// The state waits for every popup to close, not only its own; with nothing to show, it
		// advances on the first frame that has no popup.
		if( PopupListManager.instance.IsNoActivePopup() )
		{
			SetNextState();
		}
	}
}
