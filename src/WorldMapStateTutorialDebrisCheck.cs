/*-----------------------------------*/
/**
 * チュートリアル中かチェック用ステート
 */
public class WorldMapStateTutorialDebrisCheck : WorldMapState
{
	/*-----------------------------------*/
	/* 関数 */
	/*-----------------------------------*/
	/**
	 * 実行直前
	 */
	public override void Enter()
	{
	}

	/**
	 * 実行
	 */
	public override void Update()
	{
		// チュートリアル中でなければ
		if (!UITutorialManager.IsPlaying())
		{
			// Advances on the first frame with no tutorial playing; otherwise it waits.
			SetNextState();
		}
	}
}
