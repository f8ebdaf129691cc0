/*
 * Runs a short hard-mode walkthrough as a state machine ticked by Run. After a one-second masked
 * wait, it waits for a PopupCommonWindow, shows HardMode entry 10, then highlights the
 * BattleModeChange button alongside entry 20, and finishes. The popup's 0mask sprite is disabled
 * while the text shows and enabled again at the end. endFlag is set at the very start while
 * controllerDestroyFlag is false, and controllerDestroyFlag is set true only when the last text
 * finishes.
 */
using UnityEngine;

public class UITutorialHardMode : UITutorialController
{
	private const string TUTORIAL_TEXT_KEY = "HardMode";

	private StateMachine<UITutorialHardMode.eState> m_state_machine;

	private float m_wait_time;

	private readonly float TUTORIAL_SERIF_UNDER_POS_Y = -330f;

	public UITutorialHardMode()
	{
	}

	private StateMachine<UITutorialHardMode.eState> stm
	{
		get
		{
			if (this.m_state_machine == null)
			{
				this.m_state_machine = new StateMachine<UITutorialHardMode.eState>(UITutorialHardMode.eState.START_WAIT);
				this.m_state_machine.Add(UITutorialHardMode.eState.START_WAIT, new StateMachineContext.StateMethod(this.StmUpdateStartWait), null, null, new StateMachineContext.StateMethod(this.StmEnterStartWait), null);
				this.m_state_machine.Add(UITutorialHardMode.eState.OPEN_HARD_MODE, new StateMachineContext.StateMethod(this.StmUpdateOpenHardMode), null, null, new StateMachineContext.StateMethod(this.StmEnterOpenHardMode), null);
				this.m_state_machine.Add(UITutorialHardMode.eState.FOUCS_BUTTON, new StateMachineContext.StateMethod(this.StmUpdateFoucsButton), null, null, new StateMachineContext.StateMethod(this.StmEnterFoucsButton), null);
				this.m_state_machine.Add(UITutorialHardMode.eState.FINISH, null, null, null, null, null);
			}
			return this.m_state_machine;
		}
	}

	public override void Run()
	{
		this.tutorialSerif.Run();
		this.stm.ExecUpdate();
	}

	public override int GetCurrentPage()
	{
		return (int)this.stm.stateCur;
	}

	public override int GetLastPage()
	{
		return 3;
	}

	private void StmEnterStartWait()
	{
		// Both manager flags change here on entry, before any text is shown; the tutorial mask
		// stays on until the popup is found.
		WorldMapManager.instance.CheckIsHardPlayableChange(false);
		UITutorialManager.controllerDestroyFlag = false;
		base.endFlag = true;
		this.m_wait_time = 1f;
		this.tutorialMask.SetActive(true);
		TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "ハードモードチュートリアル開始", string.Empty);
	}

	private void StmUpdateStartWait()
	{
		this.m_wait_time -= Time.deltaTime;
		// After the one second passes, this check repeats on every frame until a PopupCommonWindow
		// exists, so the wait can last longer.
		if (this.m_wait_time <= 0f)
		{
			if (SceneManager.Search().sceneRoot.GetComponentInChildren<PopupCommonWindow>())
			{
				this.tutorialMask.SetActive(false);
				this.m_state_machine.ChangeState(UITutorialHardMode.eState.OPEN_HARD_MODE, false);
			}
		}
	}

	private void StmEnterOpenHardMode()
	{
		this.IsMaskActive(false);
		this.tutorialSerif.Setup("HardMode", 10, this.TUTORIAL_SERIF_UNDER_POS_Y, 0f, true);
	}

	private void StmUpdateOpenHardMode()
	{
		if (!this.tutorialSerif.isFinish)
		{
			return;
		}
		this.m_state_machine.ChangeState(UITutorialHardMode.eState.FOUCS_BUTTON, false);
	}

	private void StmEnterFoucsButton()
	{
		this.FoucsButton();
		this.tutorialSerif.Setup("HardMode", 20, this.TUTORIAL_SERIF_UNDER_POS_Y, 0f, false);
	}

	private void StmUpdateFoucsButton()
	{
		if (!this.tutorialSerif.isFinish)
		{
			return;
		}
		this.tutorialAttention.Clear();
		this.IsMaskActive(true);
		UITutorialManager.controllerDestroyFlag = true;
		this.m_state_machine.ChangeState(UITutorialHardMode.eState.FINISH, false);
		TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "ハードモードチュートリアル終了", string.Empty);
	}

	private void FoucsButton()
	{
		// Projects the button through Camera(10)UI and back through tutorialCamera, widening the
		// frame by 1.2, so a 100-wide collider gives 120. No tap is wired, because the state
		// advances when entry 20 finishes.
		UIButton component = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI/Panel(02)UI/ButtonTop/BattleModeChange/Button").GetComponent<UIButton>();
		Camera uiCamera = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
		Vector3 screenPosition = uiCamera.WorldToScreenPoint(component.transform.position);
		Vector3 worldPosition = this.tutorialCamera.ScreenToWorldPoint(screenPosition);
		Vector3 vector = component.GetComponent<BoxCollider>().size;
		this.tutorialAttention.SetUpByWorldPos(new Vector2(worldPosition.x, worldPosition.y), new Vector2(vector.x * 1.2f, vector.y), false, false, false);
	}

	/// <summary>
	/// Enables or disables the UISprite named 0mask inside the current PopupCommonWindow.
	/// </summary>
	private void IsMaskActive(bool _is_active)
	{
		PopupCommonWindow componentInChildren = SceneManager.Search().sceneRoot.GetComponentInChildren<PopupCommonWindow>();
		UISprite component = componentInChildren.transform.FindChild("0mask").GetComponent<UISprite>();
		component.enabled = _is_active;
	}

	/// <summary>
	/// GetLastPage returns 3, the ordinal of FINISH.
	/// </summary>
	private enum eState
	{
		START_WAIT,
		OPEN_HARD_MODE,
		FOUCS_BUTTON,
		FINISH
	}
}
