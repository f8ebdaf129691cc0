/*-----------------------------------*/
/**
 * ワールドマップシーンでの待機状態
 *
 * ここがワールドマップクラスにおける通常状態と呼ぶべきか
 *
 * ポップアップが全て閉じた状態だと出現させるべきアセットなどが出現しない可能性があるため
 * 何かしら何もしない状態を挟む
 */
public class WorldMapStateStandby : WorldMapState
{
	/*-----------------------------------*/
	/* 関数 */
	/*-----------------------------------*/
	/**
	 * 実行直前
	 */
	public override void Enter()
	{
		// カメラが移動できるように
		worldMap.cameraController.SetDragEnable(true);

		// Resets the battle-end flag when the map reaches its normal idle state.
		WorldMapManager.endBattle = false;
		//ここまでシナリオが来たらこれ以降はもう閉じる必要はないので再生できるように
		GlobalObject.Instance.scenarioEventManager.ResetEndFlag();//次からすかせるように
	}

	/**
	 * 実行
	 */
	public override void Update()
	{
		// This state never advances by itself; it only reacts once no popup is open.
		if (PopupListManager.instance.isOpen)
		{
			return;
		}
		
		// シナリオスキップ終了
		if (WorldMapManager.skipQuestScenario)
		{
			// The flag is cleared before the callback so the skip handling runs only once.
			WorldMapManager.skipQuestScenario = false;
			worldMap.OnClearScenerioSkip();
		}		
	}

}
