/*
 * Runs a step-by-step tutorial that leads the player from the world map into the party screen,
 * then into deck editing where one deck slot is swapped for the favorite weapon, back to the world
 * map, and finally through a queue of party-join popups. A lazily built state machine holds an
 * update and an enter callback for each step, and Run advances the serif text and then that
 * machine once per call. Tap steps share one pattern: an Init helper attaches OnTap to a button's
 * onClick and clears m_tap_flag, the enter callback places the attention highlight, and the update
 * callback waits for the flag, and often for a finished scene fade or a short timer, before moving
 * on. Most lookup helpers set endFlag and log when an expected UI object is missing.
 * SetPartyJoinUnitIds must supply a non-empty queue before PARTY_JOIN is entered, because that
 * step dequeues without checking.
 */
using UnityEngine;

public class UITutorialDeckEdit : UITutorialController
{
	private const string TUTORIAL_TEXT_KEY = "EditDeck";

	/// <summary>
	/// Member order is the page order reported by GetCurrentPage, so GUID_PARTY is 0 and FINISH is
	/// 20, matching GetLastPage; inserting or reordering members shifts every page number.
	/// </summary>
	private enum eState
	{
		GUID_PARTY,
		TAP_PARTY_BUTTON,
		PARTY_SCENE_DESC,
		CLASS_POWER_UP_DESC,
		SPECIAL_POWER_UP_DESC,
		LEGENDZ_POWER_UP_DESC,
		CANNON_EDIT_DESC,
		NEXT_SCENE_DESC,
		TAP_DECK_EDIT_BUTTON,
		DESC_DECK_EDIT,
		TAP_DECK_OUT_TARGET,
		MY_UNIT_LIST_DESC,
		TAP_DECK_IN_TARGET,
		TAP_CHANGE_CONFIRM,
		CHARA_VOICE,
		SUCCESS_EDIT_SERIF,
		TAP_MENU_BUTTON,
		TAP_WORLD_MAP_BUTTON,
		LAST_SERIF,
		PARTY_JOIN,
		FINISH
	}

	private StateMachine<eState> m_state_machine;

	/// <summary>
	/// Countdown in seconds, set by some enter callbacks and decreased by Time.deltaTime only after
	/// the step's tap has arrived.
	/// </summary>
	private float m_wait_time;

	/// <summary>
	/// Set only by OnTap, which runs from the onClick delegates the Init helpers attach; each of
	/// those helpers sets it back to false.
	/// </summary>
	private bool m_tap_flag;

	/// <summary>
	/// Weapon ids for the closing party-join popups, one id consumed per popup.
	/// </summary>
	private global::System.Collections.Generic.Queue<int> m_join_weapons;

	/// <summary>
	/// Serif Y used for the party-screen steps from PARTY_SCENE_DESC through LEGENDZ_POWER_UP_DESC;
	/// later steps use the inherited TUTORIAL_SERIF_POS_Y.
	/// </summary>
	private readonly float TUTORIAL_SERIF_UNDER_POS_Y = -255f;

	/// <summary>
	/// Built on first access. On the WorldMap scene the tutorial starts at GUID_PARTY; in any other
	/// scene it skips the two world-map steps and starts at PARTY_SCENE_DESC.
	/// </summary>
	private StateMachine<eState> stm
	{
		get
		{
			if (m_state_machine == null)
			{
				if (SceneRoot.GetSceneName() == "WorldMap")
				{
					m_state_machine = new StateMachine<eState>(eState.GUID_PARTY);
				}
				else
				{
					m_state_machine = new StateMachine<eState>(eState.PARTY_SCENE_DESC);
				}
				// Each step registers its update method first and its enter method in the last
				// slot.
				m_state_machine.Add(eState.GUID_PARTY, StmUpdateGuidParty, null, null, StmEnterGuidParty);
				m_state_machine.Add(eState.TAP_PARTY_BUTTON, StmUpdateTapPartyButton, null, null, StmEnterTapPartyButton);
				m_state_machine.Add(eState.PARTY_SCENE_DESC, StmUpdatePartySceneDesc, null, null, StmEnterPartySceneDesc);
				m_state_machine.Add(eState.CLASS_POWER_UP_DESC, StmUpdateClassPowerUpDesc, null, null, StmEnterClassPowerUpDesc);
				m_state_machine.Add(eState.SPECIAL_POWER_UP_DESC, StmUpdateSpecialPowerUpDesc, null, null, StmEnterSpecialPowerUpDesc);
				m_state_machine.Add(eState.LEGENDZ_POWER_UP_DESC, StmUpdateLegendzPowerUpDesc, null, null, StmEnterLegendzPowerUpDesc);
				m_state_machine.Add(eState.CANNON_EDIT_DESC, StmUpdateCannonEditDesc, null, null, StmEnterCannonEditDesc);
				m_state_machine.Add(eState.NEXT_SCENE_DESC, StmUpdateNextSceneDesc, null, null, StmEnterNextSceneDesc);
				m_state_machine.Add(eState.TAP_DECK_EDIT_BUTTON, StmUpdateTapDeckEditButton, null, null, StmEnterTapDeckEditButton);
				m_state_machine.Add(eState.DESC_DECK_EDIT, StmUpdateDescDeckEdit, null, null, StmEnterDescDeckEdit);
				m_state_machine.Add(eState.TAP_DECK_OUT_TARGET, StmUpdateTapDeckOutTarget, null, null, StmEnterTapDeckOutTarget);
				m_state_machine.Add(eState.MY_UNIT_LIST_DESC, StmUpdateMyUnitListDesc, null, null, StmEnterMyUnitListDesc);
				m_state_machine.Add(eState.TAP_DECK_IN_TARGET, StmUpdateTapDeckInTarget, null, null, StmEnterTapDeckInTarget);
				m_state_machine.Add(eState.TAP_CHANGE_CONFIRM, StmUpdateTapChangeConfirm, null, null, StmEnterTapChangeConfirm);
				m_state_machine.Add(eState.CHARA_VOICE, StmUpdateCharaVoice, null, null, StmEnterCharaVoice);
				m_state_machine.Add(eState.SUCCESS_EDIT_SERIF, StmUpdateSuccessEditSerif, null, null, StmEnterSuccessEditSerif);
				m_state_machine.Add(eState.TAP_MENU_BUTTON, StmUpdateTapMenuButton, null, null, StmEnterTapMenuButton);
				m_state_machine.Add(eState.TAP_WORLD_MAP_BUTTON, StmUpdateTapWorldMapButton, null, null, StmEnterTapWorldMapButton);
				m_state_machine.Add(eState.LAST_SERIF, StmUpdateLastSerif, null, null, StmEnterLastSerif);
				m_state_machine.Add(eState.PARTY_JOIN, StmUpdatePartyJoin, null, null, StmEnterPartyJoin);
				// FINISH has no callbacks, so once reached the machine stays there and does
				// nothing.
				m_state_machine.Add(eState.FINISH);
			}
			return m_state_machine;
		}
	}

	/// <summary>
	/// controllerDestroyFlag stays false until the last party-join popup has closed in
	/// StmUpdatePartyJoin.
	/// </summary>
	public override void Init(int _quest_id)
	{
		base.Init(_quest_id);
		tutorialMask.SetActive(true);
		UITutorialManager.controllerDestroyFlag = false;
	}

	public override void Run()
	{
		tutorialSerif.Run();
		stm.ExecUpdate();
	}

	/// <summary>
	/// Returns the enum's numeric value; for example, while waiting for the deck-edit button the
	/// page is TAP_DECK_EDIT_BUTTON, which is 8.
	/// </summary>
	public override int GetCurrentPage()
	{
		return (int)stm.stateCur;
	}

	/// <summary>
	/// 20 is the numeric value of FINISH, the last member of eState.
	/// </summary>
	public override int GetLastPage()
	{
		return 20;
	}

	/// <summary>
	/// Stores the caller's queue object itself, so the Dequeue calls later in the tutorial empty
	/// that same queue.
	/// </summary>
	public void SetPartyJoinUnitIds(global::System.Collections.Generic.Queue<int> _join_weapons)
	{
		m_join_weapons = _join_weapons;
	}

	/// <summary>
	/// Banner scrolling is switched off, serif page 1 is shown at the origin and the mask is turned
	/// off.
	/// </summary>
	private void StmEnterGuidParty()
	{
		BannerScrollActive(false);
		tutorialSerif.Setup("EditDeck", 1, 0f, 0f, false);
		tutorialMask.SetActive(false);
		TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "ワールドマップ開始");
	}

	private void StmUpdateGuidParty()
	{
		if (tutorialSerif.isFinish)
		{
			stm.ChangeStateImmediate(eState.TAP_PARTY_BUTTON);
		}
	}

	/// <summary>
	/// The button's position is projected to screen space through the scene's UI camera and back
	/// into world space through tutorialCamera, so the highlight lines up with the button although
	/// the two cameras differ.
	/// </summary>
	private void StmEnterTapPartyButton()
	{
		global::UIButton button = InitTapGachaButton();
		global::UnityEngine.Camera component = ((global::UnityEngine.Component)((global::UnityEngine.Component)SceneManager.Search().sceneRoot).transform.FindChild("Camera(10)UI")).GetComponent<global::UnityEngine.Camera>();
		Vector3 position = component.WorldToScreenPoint(((global::UnityEngine.Component)button).transform.position);
		Vector3 vector = tutorialCamera.ScreenToWorldPoint(position);
		tutorialAttention.SetUpByWorldPos(new Vector2(vector.x, vector.y), new Vector2(200f, 150f), true, false, false);
	}

	/// <summary>
	/// After the tap the step keeps waiting until the blinder fade has ended and the SelectContent
	/// scene is active; until then the mask stays on.
	/// </summary>
	private void StmUpdateTapPartyButton()
	{
		if (m_tap_flag)
		{
			tutorialAttention.Clear();
			tutorialMask.SetActive(true);
			SceneManager sceneManager = SceneManager.Search();
			if (!sceneManager.blinderPanel.IsFade() && SceneRoot.GetSceneName() == "SelectContent")
			{
				stm.ChangeState(eState.PARTY_SCENE_DESC);
			}
		}
	}

	private void StmEnterPartySceneDesc()
	{
		tutorialSerif.Setup("EditDeck", 10, TUTORIAL_SERIF_UNDER_POS_Y, 0f, false);
		tutorialMask.SetActive(true);
		TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "パーティシーン");
	}

	/// <summary>
	/// targetTransform is activated before the class power-up step, whose serif setup passes true
	/// in the last argument.
	/// </summary>
	private void StmUpdatePartySceneDesc()
	{
		if (tutorialSerif.isFinish)
		{
			tutorialSerif.targetTransform.SetActive(true);
			stm.ChangeState(eState.CLASS_POWER_UP_DESC);
		}
	}

	/// <summary>
	/// The Focus helpers only place a highlight and hook no tap, so these description steps advance
	/// when the text finishes.
	/// </summary>
	private void StmEnterClassPowerUpDesc()
	{
		tutorialSerif.Setup("EditDeck", 20, TUTORIAL_SERIF_UNDER_POS_Y, 0f, true);
		FocusClassPowerupButton();
	}

	private void StmUpdateClassPowerUpDesc()
	{
		if (tutorialSerif.isFinish)
		{
			stm.ChangeState(eState.SPECIAL_POWER_UP_DESC);
		}
	}

	private void StmEnterSpecialPowerUpDesc()
	{
		tutorialSerif.Setup("EditDeck", 40, TUTORIAL_SERIF_UNDER_POS_Y, 0f, true);
		FocusSpecialPowerupButton();
	}

	private void StmUpdateSpecialPowerUpDesc()
	{
		if (tutorialSerif.isFinish)
		{
			stm.ChangeState(eState.LEGENDZ_POWER_UP_DESC);
		}
	}

	private void StmEnterLegendzPowerUpDesc()
	{
		tutorialSerif.Setup("EditDeck", 43, TUTORIAL_SERIF_UNDER_POS_Y, 0f, true);
		FocusHeroPowerupButton();
	}

	private void StmUpdateLegendzPowerUpDesc()
	{
		if (tutorialSerif.isFinish)
		{
			stm.ChangeState(eState.CANNON_EDIT_DESC);
		}
	}

	/// <summary>
	/// The highlight is placed before the serif, and this step moves the serif back to the
	/// inherited TUTORIAL_SERIF_POS_Y.
	/// </summary>
	private void StmEnterCannonEditDesc()
	{
		FocusCannonButton();
		tutorialSerif.Setup("EditDeck", 45, TUTORIAL_SERIF_POS_Y, 0f, true);
	}

	private void StmUpdateCannonEditDesc()
	{
		if (tutorialSerif.isFinish)
		{
			stm.ChangeState(eState.NEXT_SCENE_DESC);
		}
	}

	/// <summary>
	/// Clears the cannon highlight left from the previous step and turns the mask back on while the
	/// text plays.
	/// </summary>
	private void StmEnterNextSceneDesc()
	{
		tutorialSerif.Setup("EditDeck", 50, TUTORIAL_SERIF_POS_Y, 0f, false);
		tutorialAttention.Clear();
		tutorialMask.SetActive(true);
	}

	private void StmUpdateNextSceneDesc()
	{
		if (tutorialSerif.isFinish)
		{
			stm.ChangeState(eState.TAP_DECK_EDIT_BUTTON);
		}
	}

	private void StmEnterTapDeckEditButton()
	{
		InitTapDeckEditButton();
		tutorialMask.SetActive(false);
	}

	/// <summary>
	/// Like the party button step, advancing needs the tap, a finished fade and the DeckEdit scene
	/// being active.
	/// </summary>
	private void StmUpdateTapDeckEditButton()
	{
		if (m_tap_flag)
		{
			tutorialMask.SetActive(true);
			tutorialAttention.Clear();
			SceneManager sceneManager = SceneManager.Search();
			if (!sceneManager.blinderPanel.IsFade() && SceneRoot.GetSceneName() == "DeckEdit")
			{
				stm.ChangeState(eState.DESC_DECK_EDIT);
			}
		}
	}

	/// <summary>
	/// Deck-select scrolling is disabled here and again every frame in the update, not only once on
	/// entry.
	/// </summary>
	private void StmEnterDescDeckEdit()
	{
		DisableScrollForPopupSelectDeck();
		tutorialSerif.Setup("EditDeck", 70, TUTORIAL_SERIF_POS_Y, 0f, false);
		TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "デッキ編成画面");
	}

	private void StmUpdateDescDeckEdit()
	{
		DisableScrollForPopupSelectDeck();
		if (tutorialSerif.isFinish)
		{
			stm.ChangeStateImmediate(eState.TAP_DECK_OUT_TARGET);
		}
	}

	/// <summary>
	/// The highlighted slot is Blank4 of DeckFrame0, under GroundHero or CannonHero depending on
	/// whether the favorite weapon is a cannon. Its world position is converted into
	/// tutorialAttention's local space before SetUp.
	/// </summary>
	private void StmEnterTapDeckOutTarget()
	{
		InitTapDeckOutTarget();
		tutorialMask.SetActive(false);
		GameClass.WeaponParams hasWeapon = ServerCache.GetHasWeapon(ServerCache.cacheUserData.favorite_weapon_id);
		string text = ((!hasWeapon.isCannon) ? "GroundHero" : "CannonHero");
		GameObject gameObject = GameObject.Find("DeckFrame0");
		GameObject gameObject2 = ((global::UnityEngine.Component)gameObject.transform.FindChild(text + "/Grid/Blank4")).gameObject;
		Vector3 vector = ((global::UnityEngine.Component)tutorialAttention).transform.InverseTransformPoint(gameObject2.transform.position);
		tutorialAttention.SetUp(new Vector2(vector.x, vector.y), new Vector2(140f, 140f), true, false, false);
		// One second of delay after the tap; at 60 frames per second, with deltaTime near 0.0167,
		// that is about 60 frames.
		m_wait_time = 1f;
	}

	/// <summary>
	/// The countdown starts only once m_tap_flag is set; the mask stays on during it and is
	/// switched off just before advancing.
	/// </summary>
	private void StmUpdateTapDeckOutTarget()
	{
		if (m_tap_flag)
		{
			tutorialAttention.Clear();
			m_wait_time -= global::UnityEngine.Time.deltaTime;
			tutorialMask.SetActive(true);
			if (m_wait_time <= 0f)
			{
				tutorialMask.SetActive(false);
				stm.ChangeStateImmediate(eState.MY_UNIT_LIST_DESC);
			}
		}
	}

	private void StmEnterMyUnitListDesc()
	{
		tutorialSerif.Setup("EditDeck", 80, TUTORIAL_SERIF_POS_Y, 0f, false);
	}

	private void StmUpdateMyUnitListDesc()
	{
		if (tutorialSerif.isFinish)
		{
			stm.ChangeStateImmediate(eState.TAP_DECK_IN_TARGET);
		}
	}

	/// <summary>
	/// Highlights the IconWeapon whose weaponData.id equals the favorite weapon id, using the same
	/// local-space conversion as the deck-out step.
	/// </summary>
	private void StmEnterTapDeckInTarget()
	{
		InitTapDeckInTarget();
		IconWeapon[] componentsInChildren = ((global::UnityEngine.Component)SceneManager.Search()).GetComponentsInChildren<IconWeapon>();
		IconWeapon iconWeapon = global::System.Array.Find(componentsInChildren, (IconWeapon weapon_icon) => weapon_icon.weaponData.id == ServerCache.cacheUserData.favorite_weapon_id);
		Vector3 vector = ((global::UnityEngine.Component)tutorialAttention).transform.InverseTransformPoint(((global::UnityEngine.Component)iconWeapon).transform.position);
		tutorialAttention.SetUp(new Vector2(vector.x, vector.y), new Vector2(140f, 140f), true, false, false);
		m_wait_time = 1f;
	}

	private void StmUpdateTapDeckInTarget()
	{
		if (m_tap_flag)
		{
			tutorialAttention.Clear();
			m_wait_time -= global::UnityEngine.Time.deltaTime;
			tutorialMask.SetActive(true);
			if (m_wait_time <= 0f)
			{
				tutorialMask.SetActive(false);
				stm.ChangeStateImmediate(eState.TAP_CHANGE_CONFIRM);
			}
		}
	}

	/// <summary>
	/// The highlight uses fixed coordinates (94, -290) with a 210 by 110 size, and the post-tap
	/// delay is only 0.2 seconds.
	/// </summary>
	private void StmEnterTapChangeConfirm()
	{
		InitTapChangeConfirm();
		tutorialAttention.SetUp(new Vector2(94f, -290f), new Vector2(210f, 110f), true, false, false);
		m_wait_time = 0.2f;
	}

	/// <summary>
	/// Scrolling in the edit-deck popup is disabled every frame after the tap. endFlag is set when
	/// the delay runs out, but the state machine continues with the remaining steps.
	/// </summary>
	private void StmUpdateTapChangeConfirm()
	{
		if (m_tap_flag)
		{
			DisableScrollForPopupEditDeckSelect();
			tutorialAttention.Clear();
			tutorialMask.SetActive(true);
			m_wait_time -= global::UnityEngine.Time.deltaTime;
			if (m_wait_time <= 0f)
			{
				endFlag = true;
				tutorialMask.SetActive(false);
				stm.ChangeState(eState.CHARA_VOICE);
			}
		}
	}

	/// <summary>
	/// Turns on tutorialTap so the player can cut the character voice short.
	/// </summary>
	private void StmEnterCharaVoice()
	{
		tutorialTap.SetTap(true);
	}

	/// <summary>
	/// Disables the first ScrollObject under the scene root every frame, then advances when the
	/// player taps or no voice is playing, stopping all voices first.
	/// </summary>
	private void StmUpdateCharaVoice()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("SceneRoot");
		if (gameObject == null)
		{
			endFlag = true;
			Debug.Log("scene_rootが行方不明\n");
			return;
		}
		if (gameObject.GetComponentInChildren<ScrollObject>() != null)
		{
			gameObject.GetComponentInChildren<ScrollObject>().enable = false;
		}
		if (tutorialTap.tap_flag || !GlobalObject.Instance.soundManager.IsVoicePlaying())
		{
			SoundUtil.StopAllVoice(0f);
			tutorialTap.SetTap(false);
			stm.ChangeStateImmediate(eState.SUCCESS_EDIT_SERIF);
		}
	}

	private void StmEnterSuccessEditSerif()
	{
		tutorialSerif.Setup("EditDeck", 90, TUTORIAL_SERIF_POS_Y, 0f, false);
		TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "入れ替え完了");
	}

	private void StmUpdateSuccessEditSerif()
	{
		if (tutorialSerif.isFinish)
		{
			stm.ChangeStateImmediate(eState.TAP_MENU_BUTTON);
		}
	}

	/// <summary>
	/// The menu button is projected through the common UI camera under UIRoot, not the scene's
	/// camera. The highlight is moved left by half the sprite's scaled width; for example, a sprite
	/// 100 wide with lossyScale.x 0.5 shifts it by 25.
	/// </summary>
	private void StmEnterTapMenuButton()
	{
		global::UIButton uIButton = InitTapMenuButton();
		global::UnityEngine.Camera component = ((global::UnityEngine.Component)((global::UnityEngine.Component)SceneManager.Search()).transform.FindChild("UIRoot/Camera(19)CommonUi")).GetComponent<global::UnityEngine.Camera>();
		Vector3 position = component.WorldToScreenPoint(((global::UnityEngine.Component)uIButton).transform.position);
		Vector3 vector = tutorialCamera.ScreenToWorldPoint(position);
		global::UISprite component2 = ((global::UnityEngine.Component)uIButton).GetComponent<global::UISprite>();
		float num = (float)component2.width / 2f * ((global::UnityEngine.Component)uIButton).transform.lossyScale.x;
		tutorialAttention.SetUpByWorldPos(new Vector2(vector.x - num, vector.y), new Vector2(120f, 160f), true, false, false);
		m_wait_time = 0.5f;
	}

	/// <summary>
	/// Same tap-then-delay pattern as the deck steps, with 0.5 seconds set on entry.
	/// </summary>
	private void StmUpdateTapMenuButton()
	{
		if (m_tap_flag)
		{
			tutorialAttention.Clear();
			tutorialMask.SetActive(true);
			m_wait_time -= global::UnityEngine.Time.deltaTime;
			if (m_wait_time <= 0f)
			{
				tutorialMask.SetActive(false);
				stm.ChangeStateImmediate(eState.TAP_WORLD_MAP_BUTTON);
			}
		}
	}

	/// <summary>
	/// The Quest entry in the option button's grid is highlighted through the same camera
	/// conversion as the menu button.
	/// </summary>
	private void StmEnterTapWorldMapButton()
	{
		global::UIButton uIButton = InitTapWorldMapButton();
		global::UnityEngine.Camera component = ((global::UnityEngine.Component)((global::UnityEngine.Component)SceneManager.Search()).transform.FindChild("UIRoot/Camera(19)CommonUi")).GetComponent<global::UnityEngine.Camera>();
		Vector3 position = component.WorldToScreenPoint(((global::UnityEngine.Component)uIButton).transform.position);
		Vector3 vector = tutorialCamera.ScreenToWorldPoint(position);
		tutorialAttention.SetUpByWorldPos(new Vector2(vector.x, vector.y), new Vector2(150f, 150f), true, false, false);
	}

	/// <summary>
	/// After the tap the step waits for a finished fade and the WorldMap scene before the last
	/// text.
	/// </summary>
	private void StmUpdateTapWorldMapButton()
	{
		if (m_tap_flag)
		{
			tutorialMask.SetActive(true);
			tutorialAttention.Clear();
			SceneManager sceneManager = SceneManager.Search();
			if (!sceneManager.blinderPanel.IsFade() && SceneRoot.GetSceneName() == "WorldMap")
			{
				stm.ChangeState(eState.LAST_SERIF);
			}
		}
	}

	/// <summary>
	/// Serif page 100 is shown at the origin, and the mask is off as in the first world-map step.
	/// </summary>
	private void StmEnterLastSerif()
	{
		tutorialSerif.Setup("EditDeck", 100, 0f, 0f, false);
		tutorialMask.SetActive(false);
	}

	/// <summary>
	/// Header status is set to NONE before the party-join popups begin.
	/// </summary>
	private void StmUpdateLastSerif()
	{
		if (tutorialSerif.isFinish)
		{
			HeaderMenuController.instance.ChangeStatusActive(HeaderMenuController.eStatusType.NONE, false, true);
			stm.ChangeState(eState.PARTY_JOIN);
		}
	}

	/// <summary>
	/// Opens the first popup on entry; Dequeue throws if the queue is empty.
	/// </summary>
	private void StmEnterPartyJoin()
	{
		PopupHeroPartyJoin popupHeroPartyJoin = PopupListManager.instance.Open<PopupHeroPartyJoin>(m_join_weapons.Dequeue());
		if (popupHeroPartyJoin != null)
		{
			popupHeroPartyJoin.isBackButtonIgnoreTutorial = true;
		}
		TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "パーティジョイン演出");
	}

	/// <summary>
	/// Each time no popup is open, the next id is dequeued and shown. For a queue of three ids,
	/// entry opens the first and this method opens the second and third as each one closes; the
	/// following free frame then finishes the tutorial.
	/// </summary>
	private void StmUpdatePartyJoin()
	{
		if (!PopupListManager.instance.isOpen)
		{
			if (m_join_weapons.Count > 0)
			{
				PopupHeroPartyJoin popupHeroPartyJoin = PopupListManager.instance.Open<PopupHeroPartyJoin>(m_join_weapons.Dequeue());
				if (popupHeroPartyJoin != null)
				{
					popupHeroPartyJoin.isBackButtonIgnoreTutorial = true;
				}
			}
			else
			{
				// Reaching FINISH and setting controllerDestroyFlag happen together, only once the
				// queue is empty and no popup is open.
				stm.ChangeState(eState.FINISH);
				UITutorialManager.controllerDestroyFlag = true;
				TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "初期チュートリアル終了");
			}
		}
	}

	/// <summary>
	/// Hooks the EditButton and highlights it using its local position and collider. For a 200 by
	/// 80 collider at (100, -50), the offset becomes (100, -60) and the size (210, 95).
	/// </summary>
	private void InitTapDeckEditButton()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("SceneRoot");
		if (gameObject == null)
		{
			endFlag = true;
			Debug.Log("scene_rootが行方不明\n");
			return;
		}
		global::UnityEngine.Transform transform = gameObject.transform.FindChild("Camera(10)UI/Panel(02)UI/Buttons/EditButton");
		if (transform == null)
		{
			endFlag = true;
			Debug.Log("Camera(10)UI/Panel(02)UI/Buttons/EditButtonが行方不明\n");
			return;
		}
		global::UIButton component = ((global::UnityEngine.Component)transform).gameObject.GetComponent<global::UIButton>();
		component.onClick.Add(new EventDelegate(delegate
		{
			OnTap();
		}));
		// The flag is cleared after the hook is attached, so a tap recorded in an earlier step
		// cannot advance this one.
		m_tap_flag = false;
		global::UnityEngine.BoxCollider component2 = ((global::UnityEngine.Component)transform).GetComponent<global::UnityEngine.BoxCollider>();
		global::UnityEngine.Vector3 localPosition = transform.localPosition;
		Vector2 offset = new Vector2(localPosition.x, localPosition.y - 10f);
		Vector2 scale = new Vector2(component2.size.x + 10f, component2.size.y + 15f);
		tutorialAttention.SetUp(offset, scale, true, false, false);
	}

	/// <summary>
	/// The Focus helpers all use the same geometry as InitTapDeckEditButton: 10 units down, 10
	/// wider and 15 taller than the collider. They pass false as the third SetUp argument where tap
	/// steps pass true.
	/// </summary>
	private void FocusClassPowerupButton()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("SceneRoot");
		if (gameObject == null)
		{
			endFlag = true;
			Debug.Log("scene_rootが行方不明\n");
			return;
		}
		global::UnityEngine.Transform transform = gameObject.transform.FindChild("Camera(10)UI/Panel(02)UI/Buttons/ClassPowerUp");
		if (transform == null)
		{
			endFlag = true;
			Debug.Log("Camera(10)UI/Panel(02)UI/Buttons/ClassPowerUpが行方不明\n");
			return;
		}
		global::UnityEngine.BoxCollider component = ((global::UnityEngine.Component)transform).GetComponent<global::UnityEngine.BoxCollider>();
		global::UnityEngine.Vector3 localPosition = transform.localPosition;
		Vector2 offset = new Vector2(localPosition.x, localPosition.y - 10f);
		Vector2 scale = new Vector2(component.size.x + 10f, component.size.y + 15f);
		tutorialAttention.SetUp(offset, scale, false, false, false);
	}

	private void FocusSpecialPowerupButton()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("SceneRoot");
		if (gameObject == null)
		{
			endFlag = true;
			Debug.Log("scene_rootが行方不明\n");
			return;
		}
		global::UnityEngine.Transform transform = gameObject.transform.FindChild("Camera(10)UI/Panel(02)UI/Buttons/ClassSpecialPowerUp");
		if (transform == null)
		{
			endFlag = true;
			Debug.Log("Camera(10)UI/Panel(02)UI/Buttons/ClassPowerUpが行方不明\n");
			return;
		}
		global::UnityEngine.BoxCollider component = ((global::UnityEngine.Component)transform).GetComponent<global::UnityEngine.BoxCollider>();
		global::UnityEngine.Vector3 localPosition = transform.localPosition;
		Vector2 offset = new Vector2(localPosition.x, localPosition.y - 10f);
		Vector2 scale = new Vector2(component.size.x + 10f, component.size.y + 15f);
		tutorialAttention.SetUp(offset, scale, false, false, false);
	}

	private void FocusHeroPowerupButton()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("SceneRoot");
		if (gameObject == null)
		{
			endFlag = true;
			Debug.Log("scene_rootが行方不明\n");
			return;
		}
		global::UnityEngine.Transform transform = gameObject.transform.FindChild("Camera(10)UI/Panel(02)UI/Buttons/HeroPowerUp");
		if (transform == null)
		{
			endFlag = true;
			Debug.Log("Camera(10)UI/Panel(02)UI/Buttons/HeroPowerUpが行方不明\n");
			return;
		}
		global::UnityEngine.BoxCollider component = ((global::UnityEngine.Component)transform).GetComponent<global::UnityEngine.BoxCollider>();
		global::UnityEngine.Vector3 localPosition = transform.localPosition;
		Vector2 offset = new Vector2(localPosition.x, localPosition.y - 10f);
		Vector2 scale = new Vector2(component.size.x + 10f, component.size.y + 15f);
		tutorialAttention.SetUp(offset, scale, false, false, false);
	}

	private void FocusCannonButton()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("SceneRoot");
		if (gameObject == null)
		{
			endFlag = true;
			Debug.Log("scene_rootが行方不明\n");
			return;
		}
		global::UnityEngine.Transform transform = gameObject.transform.FindChild("Camera(10)UI/Panel(02)UI/Buttons/CannnonDocButton");
		if (transform == null)
		{
			endFlag = true;
			Debug.Log("Camera(10)UI/Panel(02)UI/Buttons/ClassPowerUpが行方不明\n");
			return;
		}
		global::UnityEngine.BoxCollider component = ((global::UnityEngine.Component)transform).GetComponent<global::UnityEngine.BoxCollider>();
		global::UnityEngine.Vector3 localPosition = transform.localPosition;
		Vector2 offset = new Vector2(localPosition.x, localPosition.y - 10f);
		Vector2 scale = new Vector2(component.size.x + 10f, component.size.y + 15f);
		tutorialAttention.SetUp(offset, scale, false, false, false);
	}

	/// <summary>
	/// Every UIButton under DeckFrame0 gets the hook, so tapping any slot sets the flag, not only
	/// the highlighted Blank4.
	/// </summary>
	private void InitTapDeckOutTarget()
	{
		GameObject gameObject = GameObject.Find("DeckFrame0");
		if (gameObject == null)
		{
			endFlag = true;
			Debug.Log("デッキ枠が行方不明\n");
			return;
		}
		global::UIButton[] componentsInChildren = ((global::UnityEngine.Component)gameObject.transform).GetComponentsInChildren<global::UIButton>();
		foreach (global::UIButton uIButton in componentsInChildren)
		{
			uIButton.onClick.Add(new EventDelegate(delegate
			{
				OnTap();
			}));
		}
		m_tap_flag = false;
	}

	/// <summary>
	/// Hooks the UIButton on every IconWeapon under the scene manager, so any icon tap advances the
	/// step.
	/// </summary>
	private void InitTapDeckInTarget()
	{
		IconWeapon[] componentsInChildren = ((global::UnityEngine.Component)SceneManager.Search()).GetComponentsInChildren<IconWeapon>();
		foreach (IconWeapon iconWeapon in componentsInChildren)
		{
			global::UIButton component = ((global::UnityEngine.Component)iconWeapon).GetComponent<global::UIButton>();
			component.onClick.Add(new EventDelegate(delegate
			{
				OnTap();
			}));
		}
		m_tap_flag = false;
	}

	/// <summary>
	/// The confirmation popup is passed to Popup0Mask before its Change button is hooked.
	/// </summary>
	private void InitTapChangeConfirm()
	{
		PopupDeckConfirmationHero componentInChildren = ((global::UnityEngine.Component)SceneManager.Search()).GetComponentInChildren<PopupDeckConfirmationHero>();
		if (componentInChildren == null)
		{
			endFlag = true;
			Debug.Log("キャラ変更確認ポップアップが行方不明\n");
			return;
		}
		Popup0Mask(componentInChildren);
		global::UnityEngine.Transform transform = ((global::UnityEngine.Component)componentInChildren).transform.FindChild("TransformObject/Buttons/Change");
		if (transform == null)
		{
			endFlag = true;
			Debug.Log("キャラ変更決定ボタンが行方不明\n");
			return;
		}
		global::UIButton component = ((global::UnityEngine.Component)transform).gameObject.GetComponent<global::UIButton>();
		component.onClick.Add(new EventDelegate(delegate
		{
			OnTap();
		}));
		m_tap_flag = false;
	}

	/// <summary>
	/// Returns the option menu's open/close button after hooking it; if the option button or that
	/// button is missing it sets endFlag and returns null.
	/// </summary>
	private global::UIButton InitTapMenuButton()
	{
		OptionButton optionButton = HeaderMenuController.instance.optionButton;
		if (optionButton != null)
		{
			global::UIButton btnOpenClose = optionButton.btnOpenClose;
			if (btnOpenClose != null)
			{
				btnOpenClose.onClick.Add(new EventDelegate(delegate
				{
					OnTap();
				}));
				m_tap_flag = false;
				return btnOpenClose;
			}
		}
		endFlag = true;
		return null;
	}

	/// <summary>
	/// Needs the option button, its grid and a Quest child with a UIButton; any gap sets endFlag
	/// and returns null.
	/// </summary>
	private global::UIButton InitTapWorldMapButton()
	{
		OptionButton optionButton = HeaderMenuController.instance.optionButton;
		if (optionButton != null && optionButton.transGrid != null)
		{
			global::UnityEngine.Transform transform = optionButton.transGrid.FindChild("Quest");
			if (transform != null)
			{
				global::UIButton component = ((global::UnityEngine.Component)transform).GetComponent<global::UIButton>();
				if (component != null)
				{
					component.onClick.Add(new EventDelegate(delegate
					{
						OnTap();
					}));
					m_tap_flag = false;
					return component;
				}
			}
		}
		endFlag = true;
		return null;
	}

	/// <summary>
	/// Only raises the flag; each update callback decides whether the flag is enough or must also
	/// wait for a scene or timer.
	/// </summary>
	private void OnTap()
	{
		m_tap_flag = true;
	}

	/// <summary>
	/// Disables the ScrollObject behaviour on the deck-select grid of the scene root, only when
	/// that grid is found.
	/// </summary>
	private void DisableScrollForPopupSelectDeck()
	{
		SceneRoot sceneRoot = SceneManager.Search().sceneRoot;
		global::UnityEngine.Transform transform = ((global::UnityEngine.Component)sceneRoot).transform.FindChild("Camera(10)UI/Panel(02)UI/All/DeckSelect/ScrollView/Grid");
		if (transform != null)
		{
			((global::UnityEngine.Behaviour)((global::UnityEngine.Component)transform).GetComponent<ScrollObject>()).enabled = false;
		}
	}

	/// <summary>
	/// Same as the deck-select version, but it searches inside the PopupEditDeckSelect popup and
	/// does nothing if that popup is absent.
	/// </summary>
	private void DisableScrollForPopupEditDeckSelect()
	{
		PopupEditDeckSelect componentInChildren = ((global::UnityEngine.Component)SceneManager.Search()).GetComponentInChildren<PopupEditDeckSelect>();
		if (!(componentInChildren == null))
		{
			global::UnityEngine.Transform transform = ((global::UnityEngine.Component)componentInChildren).transform.FindChild("TransformObject/All/DeckSelect/ScrollView/Grid");
			if (transform != null)
			{
				((global::UnityEngine.Behaviour)((global::UnityEngine.Component)transform).GetComponent<ScrollObject>()).enabled = false;
			}
		}
	}

	/// <summary>
	/// Finds and hooks the Party button under ButtonsBottomLeft and returns it, or returns null
	/// with endFlag set if the scene root or button is missing.
	/// </summary>
	private global::UIButton InitTapGachaButton()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("SceneRoot");
		if (gameObject == null)
		{
			endFlag = true;
			Debug.Log("scene_rootが行方不明\n");
			return null;
		}
		global::UnityEngine.Transform transform = gameObject.transform.FindChild("Camera(10)UI/Panel(02)UI/ButtonsBottomLeft/Party");
		if (transform == null)
		{
			endFlag = true;
			Debug.Log("Camera(10)UI/Panel(02)UI/ButtonsBottomLeft/Partyが行方不明\n");
			return null;
		}
		global::UIButton component = ((global::UnityEngine.Component)transform).gameObject.GetComponent<global::UIButton>();
		component.onClick.Add(new EventDelegate(delegate
		{
			OnTap();
		}));
		m_tap_flag = false;
		return component;
	}

	/// <summary>
	/// Sets the banner grid ScrollObject's enable field, not the Behaviour.enabled property used by
	/// the DisableScroll helpers.
	/// </summary>
	private void BannerScrollActive(bool _is_active)
	{
		ScrollObject component = ((global::UnityEngine.Component)((global::UnityEngine.Component)SceneManager.Search().sceneRoot).transform.FindChild("Camera(10)UI/Panel(02)UI/Bottom/Banner/Illust/Grid")).GetComponent<ScrollObject>();
		component.enable = _is_active;
	}
}
