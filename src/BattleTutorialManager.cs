/// <summary>
/// Holds at most one tutorial controller for the current battle and publishes it through the static
/// m_instance. Setup creates a BattleTutorialController1 only when tutorials are enabled and the
/// BATTLE_DESC1 flag is not yet set, then initializes it with the battle state machine. Run,
/// CanShot and drawTargetEffect forward to that controller. When there is no controller, Run does
/// nothing and both queries return true, so the battle behaves as if no tutorial existed. Clear
/// releases the controller and the static instance.
/// </summary>
public class BattleTutorialManager
{
	// ============================================================.
	// メンバ変数.
	// ============================================================.
	private BattleTutorialController m_controller;

	// ============================================================.
	// メンバ関数.
	// ============================================================.

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public BattleTutorialManager()
	{
		// Do nothing.
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="_quest_id">クエストID.</param>
	/// <param name="_battle_stm">バトル用ステートマシン.</param>
	public void Setup(int _quest_id, StateMachine<BattleManager.eState> _battle_stm)
	{
		if (!OKUtility.ENABLE_TUTORIAL) { return; }

		// 戦闘説明が終わっている場合はチュートリアルを生成しない.
		if (ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.BATTLE_DESC1)) { return; }

		m_controller = new BattleTutorialController1();

		m_controller.Init(_battle_stm);

		// Registered only after a controller exists, so activeTutorialController stays null
		// whenever Setup returned early.
		m_instance = this;
	}

	/// <summary>
	/// 実行処理.
	/// </summary>
	public void Run()
	{
		if (m_controller == null) { return; }

		m_controller.Run();
	}

	/// <summary>
	/// 射撃操作ができるか取得.
	/// </summary>
	/// <returns>そうかどうか.</returns>
	public bool CanShot()
	{
		// A null controller means no tutorial is running, so shooting is allowed.
		return m_controller == null || m_controller.CanShot();
	}

	/// <summary>
	/// ターゲット指示アイコン描画判定取得プロパティ.
	/// </summary>
	/// <value>The draw target effect.</value>
	public bool drawTargetEffect
	{
		get
		{
			return (m_controller == null || m_controller.drawTargetEffect);
		}
	}

	/// <summary>
	/// クリア.
	/// </summary>
	public void Clear()
	{
		if (m_controller != null)
		{
			m_controller.Clear();
			m_controller = null;

			// Reset only inside this branch: a manager whose Setup returned early never assigned
			// m_instance, so it leaves it untouched.
			m_instance = null;
		}
	}

	// ============================================================.
	// スタティック変数.
	// ============================================================.
	public static BattleTutorialManager m_instance = null;

	// ============================================================.
	// プロパティ.
	// ============================================================.

	/// <summary>
	/// チュートリアルコントローラプロパティ.
	/// </summary>
	/// <value>The active tutorial controller.</value>
	static public BattleTutorialController activeTutorialController
	{
		get
		{
			if (m_instance == null) { return null; }
			return m_instance.m_controller;
		}
	}
}
