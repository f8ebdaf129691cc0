/*
 * Runs a step-by-step guard-rank walkthrough as a state machine. Each frame, Run advances the
 * dialogue box and then calls the current state's update method. Each enter method either sets up
 * a numbered dialogue entry under the GuardRank key or highlights one on-screen control. Tap
 * states wait on m_tap_flag, which OnTap sets through delegates that the highlight helpers append
 * to button onClick lists, and which each helper clears after wiring. The route forks once: if a
 * PopupCommonWindow is present, the user first taps its button and then the quest popup's close
 * button; otherwise the flow goes straight to the first description.
 */
using UnityEngine;

public class UITutorialGuardRank : UITutorialController
{
	private const string TUTORIAL_TEXT_KEY = "GuardRank";

	/// <summary>
	/// Built lazily by stm. The Stm* methods use the field directly, which works because they are
	/// only called from ExecUpdate after stm has created it.
	/// </summary>
	private StateMachine<UITutorialGuardRank.eState> m_state_machine;

	/// <summary>
	/// Set true by OnTap from a button delegate and reset to false by each helper that wires one,
	/// so a tap only counts for the button highlighted in the current state.
	/// </summary>
	private bool m_tap_flag;

	/// <summary>
	/// Seconds left in a countdown, shared by START_WAIT and TAP_MISSION, each of which reloads it
	/// to 1 on entry.
	/// </summary>
	private float m_wait_time;

	/// <summary>
	/// Object tagged SceneRoot, found once when START_WAIT is entered; later states search it for
	/// popups and buttons.
	/// </summary>
	private GameObject m_scene_root;

	/// <summary>
	/// Vertical offset passed to tutorialSerif.Setup, used only for entry 40 in GUARD_RANK_DESC2.
	/// </summary>
	private readonly float TUTORIAL_SERIF_UNDER_POS_Y = -255f;

	public UITutorialGuardRank()
	{
	}

	/// <summary>
	/// Creates the machine on first access, starting in START_WAIT. Each Add pairs a state with its
	/// update method (second argument) and its enter method (fifth argument); FINISH gets neither,
	/// so the machine idles there.
	/// </summary>
	private StateMachine<UITutorialGuardRank.eState> stm
	{
		get
		{
			if (this.m_state_machine == null)
			{
				this.m_state_machine = new StateMachine<UITutorialGuardRank.eState>(UITutorialGuardRank.eState.START_WAIT);
				this.m_state_machine.Add(UITutorialGuardRank.eState.START_WAIT, new StateMachineContext.StateMethod(this.StmUpdateStartWait), null, null, new StateMachineContext.StateMethod(this.StmEnterStartWait), null);
				this.m_state_machine.Add(UITutorialGuardRank.eState.START_SERIF, new StateMachineContext.StateMethod(this.StmUpdateStartSerif), null, null, new StateMachineContext.StateMethod(this.StmEnterStartSerif), null);
				this.m_state_machine.Add(UITutorialGuardRank.eState.TAP_OK, new StateMachineContext.StateMethod(this.StmUpdateTapOk), null, null, new StateMachineContext.StateMethod(this.StmEnterTapOk), null);
				this.m_state_machine.Add(UITutorialGuardRank.eState.TAP_CLOSE1, new StateMachineContext.StateMethod(this.StmUpdateTapClose1), null, null, new StateMachineContext.StateMethod(this.StmEnterTapClose1), null);
				this.m_state_machine.Add(UITutorialGuardRank.eState.GUARD_RANK_DESC1, new StateMachineContext.StateMethod(this.StmUpdateGuardRankDesc1), null, null, new StateMachineContext.StateMethod(this.StmEnterGuardRankDesc1), null);
				this.m_state_machine.Add(UITutorialGuardRank.eState.FOUCS_AIR_SOUCE, new StateMachineContext.StateMethod(this.StmUpdateFoucsAirSouce), null, null, new StateMachineContext.StateMethod(this.StmEnterFoucsAirSouce), null);
				this.m_state_machine.Add(UITutorialGuardRank.eState.TAP_MISSION, new StateMachineContext.StateMethod(this.StmUpdateTapMission), null, null, new StateMachineContext.StateMethod(this.StmEnterTapMission), null);
				this.m_state_machine.Add(UITutorialGuardRank.eState.TAP_ACHIEVEMENT, new StateMachineContext.StateMethod(this.StmUpdateTapAchievement), null, null, new StateMachineContext.StateMethod(this.StmEnterTapAchievement), null);
				this.m_state_machine.Add(UITutorialGuardRank.eState.GUARD_RANK_DESC2, new StateMachineContext.StateMethod(this.StmUpdateGuardRankDesc2), null, null, new StateMachineContext.StateMethod(this.StmEnterGuardRankDesc2), null);
				this.m_state_machine.Add(UITutorialGuardRank.eState.TAP_CLOSE2, new StateMachineContext.StateMethod(this.StmUpdateTapClose2), null, null, new StateMachineContext.StateMethod(this.StmEnterTapClose2), null);
				this.m_state_machine.Add(UITutorialGuardRank.eState.FOUCS_GUARD_RANK, new StateMachineContext.StateMethod(this.StmUpdateFoucsGuardRank), null, null, new StateMachineContext.StateMethod(this.StmEnterFoucsGuardRank), null);
				this.m_state_machine.Add(UITutorialGuardRank.eState.FINISH, null, null, null, null, null);
			}
			return this.m_state_machine;
		}
	}

	public override void Init(int _quest_id)
	{
		base.Init(_quest_id);
		// The mask stays on through the one-second start wait and is switched off when the machine
		// moves to START_SERIF.
		this.tutorialMask.SetActive(true);
		TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "ガードランクチュートリアル開始", string.Empty);
	}

	public override void Run()
	{
		this.tutorialSerif.Run();
		this.stm.ExecUpdate();
	}

	/// <summary>
	/// The page number is the enum ordinal, so it runs from 0 to 11, with FINISH as 11, matching
	/// GetLastPage.
	/// </summary>
	public override int GetCurrentPage()
	{
		return (int)this.stm.stateCur;
	}

	public override int GetLastPage()
	{
		return 11;
	}

	private void StmEnterStartWait()
	{
		// Stops the banner scroll for the whole tutorial; StmUpdateFoucsGuardRank turns it back
		// on.
		this.BannerScrollActive(false);
		this.m_wait_time = 1f;
		this.m_scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
		// With no SceneRoot-tagged object, endFlag is raised here.
		if (this.m_scene_root == null)
		{
			base.endFlag = true;
		}
	}

	private void StmUpdateStartWait()
	{
		// Counts down by frame time, so at 60 fps the one-second wait lasts about 60 frames.
		this.m_wait_time -= Time.deltaTime;
		if (this.m_wait_time > 0f)
		{
			return;
		}
		this.tutorialMask.SetActive(false);
		this.m_state_machine.ChangeState(UITutorialGuardRank.eState.START_SERIF, false);
	}

	private void StmEnterStartSerif()
	{
		// Whether a PopupCommonWindow exists under the scene root picks both the last Setup
		// argument and the event label; StmUpdateStartSerif repeats the same check to pick the
		// next state.
		if (this.m_scene_root.GetComponentInChildren<PopupCommonWindow>())
		{
			this.tutorialSerif.Setup("GuardRank", 10, 0f, 0f, false);
			TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "ガードランク足りない条件", string.Empty);
		}
		else
		{
			this.tutorialSerif.Setup("GuardRank", 10, 0f, 0f, true);
			TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "ガードランク上げれる条件", string.Empty);
		}
	}

	private void StmUpdateStartSerif()
	{
		if (!this.tutorialSerif.isFinish)
		{
			return;
		}
		// The popup is checked again when the text finishes rather than stored, so the branch
		// follows whether it still exists at that moment.
		if (this.m_scene_root.GetComponentInChildren<PopupCommonWindow>())
		{
			this.m_state_machine.ChangeState(UITutorialGuardRank.eState.TAP_OK, false);
		}
		else
		{
			this.m_state_machine.ChangeState(UITutorialGuardRank.eState.GUARD_RANK_DESC1, false);
		}
	}

	private void StmEnterTapOk()
	{
		this.GuardRankClose();
	}

	private void StmUpdateTapOk()
	{
		// Waits for the tap on the popup button wired by GuardRankClose, then clears the highlight
		// before the next helper sets a new one.
		if (!this.m_tap_flag)
		{
			return;
		}
		this.tutorialAttention.Clear();
		this.m_state_machine.ChangeState(UITutorialGuardRank.eState.TAP_CLOSE1, false);
	}

	private void StmEnterTapClose1()
	{
		this.QuestClose();
	}

	private void StmUpdateTapClose1()
	{
		if (!this.m_tap_flag)
		{
			return;
		}
		this.tutorialAttention.Clear();
		this.m_state_machine.ChangeState(UITutorialGuardRank.eState.GUARD_RANK_DESC1, false);
	}

	private void StmEnterGuardRankDesc1()
	{
		// Entry 20 is reached from both branches of START_SERIF.
		this.tutorialSerif.Setup("GuardRank", 20, 0f, 0f, true);
	}

	private void StmUpdateGuardRankDesc1()
	{
		if (!this.tutorialSerif.isFinish)
		{
			return;
		}
		this.m_state_machine.ChangeState(UITutorialGuardRank.eState.FOUCS_AIR_SOUCE, false);
	}

	private void StmEnterFoucsAirSouce()
	{
		// The Stamina highlight is placed before entry 30 is set up, so both appear together; the
		// state advances on the text, not on a tap.
		this.FoucsAirSouce();
		this.tutorialSerif.Setup("GuardRank", 30, 0f, 0f, false);
	}

	private void StmUpdateFoucsAirSouce()
	{
		if (!this.tutorialSerif.isFinish)
		{
			return;
		}
		this.m_state_machine.ChangeState(UITutorialGuardRank.eState.TAP_MISSION, false);
	}

	private void StmEnterTapMission()
	{
		this.TapMission();
		// This timer only starts counting in the update once the Mission tap has happened and a
		// PopupAchievement exists.
		this.m_wait_time = 1f;
	}

	private void StmUpdateTapMission()
	{
		// Both conditions must hold on each frame. While they do, the mask is on and the highlight
		// is cleared; after one second of such frames the mask goes off and the flow moves to
		// TAP_ACHIEVEMENT.
		if (this.m_tap_flag && this.m_scene_root.GetComponentInChildren<PopupAchievement>())
		{
			this.tutorialMask.SetActive(true);
			this.tutorialAttention.Clear();
			this.m_wait_time -= Time.deltaTime;
			if (this.m_wait_time > 0f)
			{
				return;
			}
			this.tutorialMask.SetActive(false);
			TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "ミッション画面", string.Empty);
			this.m_state_machine.ChangeStateImmediate(UITutorialGuardRank.eState.TAP_ACHIEVEMENT);
		}
	}

	private void StmEnterTapAchievement()
	{
		this.TapAchievement();
	}

	private void StmUpdateTapAchievement()
	{
		if (!this.m_tap_flag)
		{
			return;
		}
		this.tutorialAttention.Clear();
		this.m_state_machine.ChangeStateImmediate(UITutorialGuardRank.eState.GUARD_RANK_DESC2);
	}

	private void StmEnterGuardRankDesc2()
	{
		// Highlights the USER_EXP reward entry and places entry 40 at TUTORIAL_SERIF_UNDER_POS_Y
		// instead of 0.
		this.FoucsAchivement();
		this.tutorialSerif.Setup("GuardRank", 40, this.TUTORIAL_SERIF_UNDER_POS_Y, 0f, false);
	}

	private void StmUpdateGuardRankDesc2()
	{
		if (!this.tutorialSerif.isFinish)
		{
			return;
		}
		this.tutorialAttention.Clear();
		this.m_state_machine.ChangeStateImmediate(UITutorialGuardRank.eState.TAP_CLOSE2);
	}

	private void StmEnterTapClose2()
	{
		this.CloseAchievement();
	}

	private void StmUpdateTapClose2()
	{
		if (!this.m_tap_flag)
		{
			return;
		}
		// The mask goes on here, and StmEnterFoucsGuardRank turns it off again after setting up
		// the highlight and text.
		this.tutorialMask.SetActive(true);
		this.tutorialAttention.Clear();
		this.m_state_machine.ChangeStateImmediate(UITutorialGuardRank.eState.FOUCS_GUARD_RANK);
	}

	private void StmEnterFoucsGuardRank()
	{
		this.FoucsGuardRank();
		this.tutorialSerif.Setup("GuardRank", 60, 0f, 0f, false);
		this.tutorialMask.SetActive(false);
	}

	private void StmUpdateFoucsGuardRank()
	{
		if (!this.tutorialSerif.isFinish)
		{
			return;
		}
		// Restores the banner scroll stopped in StmEnterStartWait and sets endFlag before moving
		// to the idle FINISH state.
		this.BannerScrollActive(true);
		this.tutorialAttention.Clear();
		base.endFlag = true;
		this.m_state_machine.ChangeState(UITutorialGuardRank.eState.FINISH, false);
		TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "ガードランクチュートリアル終了", string.Empty);
	}

	/// <summary>
	/// Highlights the first UIButton under the PopupCommonWindow and routes its click to OnTap. The
	/// button's world position is projected to screen space with the Camera(10)UI camera, then back
	/// to world space with tutorialCamera, so the highlight lines up in the tutorial camera's
	/// space. The frame is the collider size plus 5 on each axis, so 100 by 40 becomes 105 by 45.
	/// </summary>
	private void GuardRankClose()
	{
		PopupCommonWindow componentInChildren = this.m_scene_root.GetComponentInChildren<PopupCommonWindow>();
		// A missing popup or button ends the tutorial through endFlag without wiring a tap.
		if (componentInChildren == null)
		{
			base.endFlag = true;
			return;
		}
		UIButton button = componentInChildren.GetComponentInChildren<UIButton>();
		if (button == null)
		{
			base.endFlag = true;
			return;
		}
		button.onClick.Add(new EventDelegate(delegate
		{
			this.OnTap();
		}));
		Camera component = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
		Vector3 screenPosition = component.WorldToScreenPoint(button.transform.position);
		Vector3 worldPosition = this.tutorialCamera.ScreenToWorldPoint(screenPosition);
		Vector3 size = button.GetComponent<BoxCollider>().size;
		this.tutorialAttention.SetUpByWorldPos(new Vector2(worldPosition.x, worldPosition.y), new Vector2(size.x + 5f, size.y + 5f), true, false, false);
		// Cleared after the delegate is added, so a tap left over from an earlier state cannot
		// advance this one.
		this.m_tap_flag = false;
	}

	/// <summary>
	/// Uses the same projection as GuardRankClose, applied to the ButtonClose found by path under
	/// the PopupSelectQuest. The frame is 30 narrower and 10 taller, so a 120 by 60 collider gives
	/// 90 by 70.
	/// </summary>
	private void QuestClose()
	{
		PopupSelectQuest componentInChildren = this.m_scene_root.GetComponentInChildren<PopupSelectQuest>();
		if (componentInChildren == null)
		{
			base.endFlag = true;
			return;
		}
		UIButton component = componentInChildren.transform.FindChild("TransformObject/BackGroundFore/ButtonClose").GetComponent<UIButton>();
		if (component == null)
		{
			base.endFlag = true;
			return;
		}
		component.onClick.Add(new EventDelegate(delegate
		{
			this.OnTap();
		}));
		Camera uiCamera = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
		Vector3 screenPosition = uiCamera.WorldToScreenPoint(component.transform.position);
		Vector3 worldPosition = this.tutorialCamera.ScreenToWorldPoint(screenPosition);
		Vector3 size = component.GetComponent<BoxCollider>().size;
		Debug.Log(size);
		this.tutorialAttention.SetUpByWorldPos(new Vector2(worldPosition.x, worldPosition.y), new Vector2(size.x - 30f, size.y + 10f), true, false, false);
		this.m_tap_flag = false;
	}

	/// <summary>
	/// Finds the Mission button by a fixed path under the scene root rather than inside a popup,
	/// and scales its collider size by 1.3, so 80 by 60 becomes 104 by 78.
	/// </summary>
	private void TapMission()
	{
		UIButton component = this.m_scene_root.transform.FindChild("Camera(10)UI/Panel(02)UI/ButtonsTopRight/Mission").GetComponent<UIButton>();
		if (component == null)
		{
			base.endFlag = true;
			return;
		}
		component.onClick.Add(new EventDelegate(delegate
		{
			this.OnTap();
		}));
		Camera uiCamera = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
		Vector3 screenPosition = uiCamera.WorldToScreenPoint(component.transform.position);
		Vector3 worldPosition = this.tutorialCamera.ScreenToWorldPoint(screenPosition);
		Vector3 vector = component.GetComponent<BoxCollider>().size;
		vector *= 1.3f;
		this.tutorialAttention.SetUpByWorldPos(new Vector2(worldPosition.x, worldPosition.y), new Vector2(vector.x, vector.y), true, false, false);
		this.m_tap_flag = false;
	}

	/// <summary>
	/// Highlights AchievementButton inside the PopupAchievement at its exact collider size.
	/// </summary>
	private void TapAchievement()
	{
		PopupAchievement componentInChildren = this.m_scene_root.GetComponentInChildren<PopupAchievement>();
		if (componentInChildren == null)
		{
			base.endFlag = true;
			return;
		}
		UIButton component = componentInChildren.transform.FindChild("TransformObject/AchievementButton").GetComponent<UIButton>();
		if (component == null)
		{
			base.endFlag = true;
			return;
		}
		component.onClick.Add(new EventDelegate(delegate
		{
			this.OnTap();
		}));
		Camera uiCamera = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
		Vector3 screenPosition = uiCamera.WorldToScreenPoint(component.transform.position);
		Vector3 worldPosition = this.tutorialCamera.ScreenToWorldPoint(screenPosition);
		Vector3 size = component.GetComponent<BoxCollider>().size;
		this.tutorialAttention.SetUpByWorldPos(new Vector2(worldPosition.x, worldPosition.y), new Vector2(size.x, size.y), true, false, false);
		this.m_tap_flag = false;
	}

	/// <summary>
	/// Highlights the achievement popup's ButtonClose, 5 wider and 10 taller than its collider.
	/// </summary>
	private void CloseAchievement()
	{
		PopupAchievement componentInChildren = this.m_scene_root.GetComponentInChildren<PopupAchievement>();
		if (componentInChildren == null)
		{
			base.endFlag = true;
			return;
		}
		UIButton component = componentInChildren.transform.FindChild("TransformObject/ButtonClose").GetComponent<UIButton>();
		if (component == null)
		{
			base.endFlag = true;
			return;
		}
		component.onClick.Add(new EventDelegate(delegate
		{
			this.OnTap();
		}));
		Camera uiCamera = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
		Vector3 screenPosition = uiCamera.WorldToScreenPoint(component.transform.position);
		Vector3 worldPosition = this.tutorialCamera.ScreenToWorldPoint(screenPosition);
		Vector3 size = component.GetComponent<BoxCollider>().size;
		this.tutorialAttention.SetUpByWorldPos(new Vector2(worldPosition.x, worldPosition.y), new Vector2(size.x + 5f, size.y + 10f), true, false, false);
		this.m_tap_flag = false;
	}

	/// <summary>
	/// Projects through the Camera(19)CommonUi camera under the SceneManager-tagged object instead
	/// of Camera(10)UI. It uses a fixed 225 by 75 frame shifted 0.15 left in tutorial-camera world
	/// units. No tap is wired, because this state advances when its text finishes.
	/// </summary>
	private void FoucsAirSouce()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("UserStatus");
		Transform transform = gameObject.transform.FindChild("Stamina").transform;
		if (transform == null)
		{
			base.endFlag = true;
			return;
		}
		Camera component = GameObject.FindGameObjectWithTag("SceneManager").transform.FindChild("UIRoot/Camera(19)CommonUi").GetComponent<Camera>();
		Vector3 screenPosition = component.WorldToScreenPoint(transform.position);
		Vector3 worldPosition = this.tutorialCamera.ScreenToWorldPoint(screenPosition);
		this.tutorialAttention.SetUpByWorldPos(new Vector2(worldPosition.x - 0.15f, worldPosition.y), new Vector2(225f, 75f), false, true, true);
	}

	/// <summary>
	/// Looks up the reward entry for USER_EXP and uses the size of its first child BoxCollider,
	/// whose z is dropped by the Vector3-to-Vector2 conversion. No tap is wired.
	/// </summary>
	private void FoucsAchivement()
	{
		AchievementListManager componentInChildren = this.m_scene_root.GetComponentInChildren<AchievementListManager>();
		if (componentInChildren == null)
		{
			base.endFlag = true;
			return;
		}
		Transform transform = componentInChildren.GetAchievementRewardType(GameClass.eAssetType.USER_EXP).transform;
		Camera component = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
		Vector3 screenPosition = component.WorldToScreenPoint(transform.position);
		Vector3 worldPosition = this.tutorialCamera.ScreenToWorldPoint(screenPosition);
		Vector3 size = transform.GetComponentInChildren<BoxCollider>().size;
		this.tutorialAttention.SetUpByWorldPos(new Vector2(worldPosition.x, worldPosition.y), size, false, true, false);
	}

	/// <summary>
	/// Uses the same projection as FoucsAirSouce, applied to Buttons/LevelFrame with a fixed 100 by
	/// 120 frame.
	/// </summary>
	private void FoucsGuardRank()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("UserStatus");
		Transform transform = gameObject.transform.FindChild("Buttons/LevelFrame").transform;
		if (transform == null)
		{
			base.endFlag = true;
			return;
		}
		Camera component = GameObject.FindGameObjectWithTag("SceneManager").transform.FindChild("UIRoot/Camera(19)CommonUi").GetComponent<Camera>();
		Vector3 screenPosition = component.WorldToScreenPoint(transform.position);
		Vector3 worldPosition = this.tutorialCamera.ScreenToWorldPoint(screenPosition);
		this.tutorialAttention.SetUpByWorldPos(new Vector2(worldPosition.x, worldPosition.y), new Vector2(100f, 120f), false, true, true);
	}

	private void OnTap()
	{
		this.m_tap_flag = true;
	}

	/// <summary>
	/// Sets the enable field of the ScrollObject on the banner grid, found by a fixed path.
	/// </summary>
	private void BannerScrollActive(bool _is_active)
	{
		ScrollObject component = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI/Panel(02)UI/Bottom/Banner/Illust/Grid").GetComponent<ScrollObject>();
		component.enable = _is_active;
	}

	/// <summary>
	/// Order matters: GetCurrentPage returns the ordinal, and GetLastPage returns 11, the value of
	/// FINISH.
	/// </summary>
	private enum eState
	{
		START_WAIT,
		START_SERIF,
		TAP_OK,
		TAP_CLOSE1,
		GUARD_RANK_DESC1,
		FOUCS_AIR_SOUCE,
		TAP_MISSION,
		TAP_ACHIEVEMENT,
		GUARD_RANK_DESC2,
		TAP_CLOSE2,
		FOUCS_GUARD_RANK,
		FINISH
	}
}
