/*
 * Runs the workshop tutorial as a state machine that Run ticks after the dialogue runner. Entering
 * START_WAIT locks camera and touch, sets endFlag and stores the object tagged SceneRoot. After
 * about a second the mask drops and dialogue 10 plays, followed by dialogue 20. Then touch and
 * camera are restored, the attention arrow is cleared and FINISH is reached. Entering FOUCS_TARGET
 * places the arrow over the workshop building found under the stored scene root, and the state
 * then hands over to TARGET_DESC.
 */
using UnityEngine;

public class UITutorialWorkShop : UITutorialController
{
	const string TUTORIAL_TEXT_KEY = "WorkShop";

	enum eState
	{
		START_WAIT,
		START_SERIF,
		FOUCS_TARGET,
		TARGET_DESC,
		FINISH,
	}

	StateMachine<eState> m_state_machine;
	/// <summary>
	/// The handlers call m_state_machine directly. It is non-null only after stm has been read
	/// once, which Run does before any handler runs.
	/// </summary>
	StateMachine<eState> stm {
		get {
			if (this.m_state_machine == null) {
				this.m_state_machine = new StateMachine<eState>(eState.START_WAIT);
				this.m_state_machine.Add(eState.START_WAIT, this.StmUpdateStartWait, null, null, this.StmEnterStartWait, null);
				this.m_state_machine.Add(eState.START_SERIF, this.StmUpdateStartSerif, null, null, this.StmEnterStartSerif, null);
				this.m_state_machine.Add(eState.FOUCS_TARGET, this.StmUpdateFoucsTarget, null, null, this.StmEnterFoucsTarget, null);
				this.m_state_machine.Add(eState.TARGET_DESC, this.StmUpdateTargetDesc, null, null, this.StmEnterTargetDesc, null);
				this.m_state_machine.Add(eState.FINISH, null, null, null, null, null);
			}
			return this.m_state_machine;
		}
	}

	GameObject m_scene_root;
	float m_wait_time;

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Init (int _quest_id)
	{
		base.Init(_quest_id);


		this.tutorialMask.SetActive(true);
	}

	/// <summary>
	/// 更新
	/// </summary>
	public override void Run ()
	{
		this.tutorialSerif.Run();
		this.stm.ExecUpdate();
	}

	//現在のページ数
	public override int GetCurrentPage()
	{
		// FINISH is ordinal 4, the last page; changing the enum order changes the page numbers.
		return (int)this.stm.stateCur;
	}

	//最後のページ数
	public override int GetLastPage()
	{
		//eState.FINISHを返してください。
		return (int)eState.FINISH;
	}



	void StmEnterStartWait()
	{
		UITutorialManager.controllerDestroyFlag = false;
		TownUtility.canMoveCameraForTutorial = false;
		TownUtility.canTouchForTutorial = false;
		this.endFlag = true;
		this.tutorialMask.SetActive(true);

		this.m_wait_time = 1f;

		// FoucsTarget relies on this field. A missing SceneRoot ends the tutorial at once, with
		// touch and camera restored.
		this.m_scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
		if( this.m_scene_root == null )
		{
			TownUtility.canMoveCameraForTutorial = true;
			TownUtility.canTouchForTutorial = true;
			this.tutorialMask.SetActive(false);
			UITutorialManager.controllerDestroyFlag = true;
			this.m_state_machine.ChangeState(eState.FINISH);
			return;
		}
	}

	void StmUpdateStartWait()
	{
		// Checked before subtracting, so the switch comes one frame after the second has run out.
		if( this.m_wait_time <= 0f )
		{
			this.m_state_machine.ChangeState(eState.START_SERIF);
			this.tutorialMask.SetActive(false);
		}
		this.m_wait_time -= Time.deltaTime;
	}

	void StmEnterStartSerif()
	{
		this.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y, 0f, true);
	}
	
	void StmUpdateStartSerif()
	{
		if( this.tutorialSerif.isFinish )
		{
			this.m_state_machine.ChangeState(eState.TARGET_DESC);
		}
	}

	void StmEnterFoucsTarget()
	{
		this.FoucsTarget();
	}

	void StmUpdateFoucsTarget()
	{
		this.m_state_machine.ChangeState(eState.TARGET_DESC);
	}

	void StmEnterTargetDesc()
	{
		this.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y);
	}

	void StmUpdateTargetDesc()
	{
		if( this.tutorialSerif.isFinish )
		{
			TownUtility.canMoveCameraForTutorial = true;
			TownUtility.canTouchForTutorial = true;
			this.tutorialAttention.Clear(); 
			UITutorialManager.controllerDestroyFlag = true;
			this.m_state_machine.ChangeState(eState.FINISH);
		}
	}

	private void FoucsTarget()
	{
		// A fixed scene path. If the building is absent, the tutorial finishes without placing an
		// arrow.
		Transform work_shop_transform = m_scene_root.transform.FindChild("TownField/Area/MBg004_01D/MBuild011_G01_01D");
		if( work_shop_transform == null )
		{
			this.endFlag = true;
			UITutorialManager.controllerDestroyFlag = true;
			this.m_state_machine.ChangeState(eState.FINISH);
			return;
		}

		//工房の座標とサイズを取得
		Vector2 pos = new Vector2(work_shop_transform.position.x, work_shop_transform.position.y + 0.5f);
		// The arrow sits 0.5 world units above the building and takes its BoxCollider size; a
		// building without a BoxCollider makes this line throw.
		Vector2 size = work_shop_transform.GetComponent<BoxCollider>().size;

		//矢印アイコンの座標を変換
		var town_pos = TownCamera.WorldToScreenPoint(pos);
		// Maps from town camera screen space into the tutorial camera's world space. The arrow box
		// is then shrunk to 90% by 80%, so a 2 by 1 collider gives 1.8 by 0.8.
		var worldpos = this.tutorialCamera.ScreenToWorldPoint(town_pos);

		//矢印アイコンを生成
		this.tutorialAttention.SetUpByWorldPos(worldpos, new Vector2(size.x * 0.9f, size.y * 0.8f), false);
	}
}
