/*-----------------------------------*/
/**
 * お知らせバッジ更新ステート.
 * 主にミッション解除通知
 * 状態に更新にAPIアクセスの必要がなく、かつエラーが出ないため
 * UI発行を行いたい場合はこちらに記述.
 */
public class WorldMapStateUpdateInfoBadge : WorldMapState
{
	/*-----------------------------------*/
	/* 関数 */
	/*-----------------------------------*/
	/**
	 * コンストラクタ
	 */
	public WorldMapStateUpdateInfoBadge()
	{
	}

	/**
	 * 実行直前
	 */
	public override void Enter()
	{
		// お知らせ情報の更新処理コール
		WorldMapInformation.DrawBadgeAchievement();
		// The three badge updates are started in this order; only the event badge is waited on in
		// Update.
		WorldMapInformation.DrawBadgePresentBox();
		WorldMapInformation.DrawBadgeEvent();

	}

	/**
	 * 実行
	 */
	public override void Update()
	{
        // Advances once the event badge is no longer drawing; the other two badges are not waited
        // on.
        if (!WorldMapInformation.DrawingBadgeEvent())
		{
			SetNextState();
		}
	}

}
