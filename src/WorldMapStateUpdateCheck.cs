/*-----------------------------------*/
/**
 * アップデートチェック
 */
public class WorldMapStateUpdateCheck : WorldMapState 
{
	/*-----------------------------------*/
	/* 定数 */
	/*-----------------------------------*/
	/* メンバー変数 */
	/*-----------------------------------*/
	private AppUpdateChecker m_update_chacker = null;

	/*-----------------------------------*/
	/* プロパティ */
	/*-----------------------------------*/
	/*-----------------------------------*/
	/* 関数 */
	/*-----------------------------------*/
	/**
	 * コンストラクタ
	 */
	public WorldMapStateUpdateCheck()
	{
	}

	/**
	 * 実行直前
	 */
	public override void Enter()
	{
		// The checker is created on the first Enter and reused on later entries.
		if (null == m_update_chacker)
		{
			m_update_chacker = new AppUpdateChecker();
		}

		// A new check starts on every entry into this state.
		m_update_chacker.StartCheck();
	}

	/**
	 * 実行
	 */
	public override void Update()
	{
		// The checker is driven each frame from here, and the state advances once it no longer
		// needs the game to wait.
		m_update_chacker.Update();

		if (!m_update_chacker.IsNeedWait())
		{
			SetNextState();
		}
	}
}
