/*
 * Walks the player through a first gacha draw as a state machine that Run advances once per frame,
 * along with the dialogue box. The flow highlights the gacha button in town and waits for the
 * Gacha scene to finish fading in. It then explains the character and the draw, counts the Single
 * draw cost label down and lets the player draw. After waiting for the effect and the result
 * screen, it guides the player to the header menu and party buttons. Taps arrive through OnTap
 * delegates appended to each target button's onClick; each hook also resets m_tap_flag. Any failed
 * object lookup sets endFlag.
 */
using UnityEngine;

/*
 * ガチャチュートリアルクラス
 */
 
public class UITutorialGacha : UITutorialController {
	
    /// <summary>
    /// Created lazily on first use, starting at GUID_GACHA; FINISH is registered with no update or
    /// enter handler.
    /// </summary>
    private StateMachine<eState> stm
    {
        get
        {
            if( m_state_machine == null )
            {
                m_state_machine = new StateMachine<eState>(eState.GUID_GACHA);

                m_state_machine.Add(eState.GUID_GACHA, StmUpdateGuidGacha, null, null, StmEnterGuidGacha);  
                m_state_machine.Add(eState.TAP_GACHA_BUTTON, StmUpdateTapGachaButton, null, null, StmEnterTapGachaButton); 
                m_state_machine.Add(eState.DESC_BIBIAN, StmUpdateDescBibian, null, null, StmEnterDescBibian);
                m_state_machine.Add(eState.FOUCS_BIBIAN, StmUpdateFoucsBibian, null, null, StmEnterFoucsBibian);
                m_state_machine.Add(eState.DESC_GACHA, StmUpdateDescGacha, null, null, StmEnterDescGacha);
                m_state_machine.Add(eState.DESC_GACHA2, StmUpdateDescGacha2, null, null, StmEnterDescGacha2);
                m_state_machine.Add(eState.CHANGE_GACHA, StmUpdateChangeGacha, null, null, StmEnterChangeGacha);
                m_state_machine.Add(eState.DESC_GACHA3, StmUpdateDescGacha3, null, null, StmEnterDescGacha3); 
                m_state_machine.Add(eState.DROW_GACHA, StmUpdateDrawGacha, null, null, StmEnterDrawGacha); 
                m_state_machine.Add(eState.GACHA_EFFECT_WAIT, StmUpdateGachaEffectWait, null, null, StmEnterGachaEffectWait);
                m_state_machine.Add(eState.GACHA_RESULT_WAIT, StmUpdateGachaResultWait, null, null, StmEnterGachaResultWait);
                m_state_machine.Add(eState.GACHA_FINISH_TEXT, StmUpdateGachaFinishText, null, null, StmEnterGachaFinishText);
                m_state_machine.Add(eState.GUID_MENU_BUTTON, StmUpdateGuidMenuButton, null, null, StmEnterGuidMenuButton);
                m_state_machine.Add(eState.GUID_PARTY_BUTTON, StmUpdateGuidPartyButton, null, null, StmEnterGuidPartyButton);
                m_state_machine.Add(eState.FINISH);

            }

            return m_state_machine;
        }
    }

    private enum eState
    {
        GUID_GACHA,                 // ガチャの説明
        TAP_GACHA_BUTTON,           // ガチャボタン
        DESC_BIBIAN,                // ビビアンの説明
        FOUCS_BIBIAN,               // ビビアン
        DESC_GACHA,                 // ガチャの説明
        DESC_GACHA2,
        CHANGE_GACHA,
        DESC_GACHA3,
        DROW_GACHA,
        GACHA_EFFECT_WAIT,          // ガチャエフェクト終了待ち
        GACHA_RESULT_WAIT,          // ガチャ結果待ち
        GACHA_FINISH_TEXT,          // ガチャ終了テキスト
        GUID_MENU_BUTTON,           // メニューボタンへの誘導
        GUID_PARTY_BUTTON,          // パーティーボタンへの誘導
        FINISH,         // 終了

    }

	private const string TUTORIAL_TEXT_KEY = "Gacha";

    private StateMachine<eState> m_state_machine = null;
    /// <summary>
    /// Set only by OnTap and cleared whenever a button is hooked, so it means a tap has arrived
    /// since the most recent hook.
    /// </summary>
    private bool m_tap_flag;

    /// <summary>
    /// Countdown in seconds, used by the result wait (1.0) and the menu-button wait (0.5).
    /// </summary>
    private float m_wait_time;
    /// <summary>
    /// Draw cost parsed from the Lbl1_Count label, decremented once per frame during CHANGE_GACHA
    /// and clamped at zero.
    /// </summary>
    private int m_num;
    /// <summary>
    /// Cached scene root, Single draw button transform and its count label; they are filled on the
    /// first GachaButtonEvent or FoucsBibian call and reused afterwards.
    /// </summary>
    private GameObject root = null;
    private Transform transform = null;
    private UILabel label = null;

    public override void Init(int _quest_id) {
        base.Init(_quest_id);
        tutorialMask.SetActive(true);
        UITutorialManager.controllerDestroyFlag = false;
    }

	public override void Run()
	{
        tutorialSerif.Run();
        stm.ExecUpdate();
	}

	public override int GetCurrentPage()
	{
        return (int)stm.stateCur;
	}

    public override int GetLastPage()
    {
        // Matches eState.FINISH, the fifteenth and last enum value (14).
        return 14;
    }

    private void StmEnterGuidGacha()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 10, 0, 0, false);
        tutorialMask.SetActive(false);
        // Stops the banner grid from scrolling while the player is guided.
        BannerScrollActive(false);
    }

    private void StmUpdateGuidGacha()
    {
        if (tutorialSerif.isFinish == true)
        {
            stm.ChangeStateImmediate(eState.TAP_GACHA_BUTTON);
        }
    }

    private void StmEnterTapGachaButton()
    {
        UIButton gacha_button = InitTapGachaButton();
        // The button is drawn by the scene's UI camera while the highlight uses tutorialCamera, so
        // its position goes world to screen on one camera and screen to world on the other.
        Camera _camera = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
        Vector3 screenPos = _camera.WorldToScreenPoint(gacha_button.transform.position);
        Vector3 worldpos = tutorialCamera.ScreenToWorldPoint(screenPos);
        tutorialAttention.SetUpByWorldPos(new Vector2(worldpos.x, worldpos.y), new Vector2(180, 150), true, false, false);
    }

    private void StmUpdateTapGachaButton()
    {
        if (m_tap_flag)
        {
            tutorialMask.SetActive(true);
            tutorialAttention.Clear();
            SceneManager _sceneManager = SceneManager.Search();
            // After the tap, waits until the blinder fade is over and the current scene is named
            // Gacha; the text key doubles as the scene name.
            if (!_sceneManager.blinderPanel.IsFade() && SceneRoot.GetSceneName() == TUTORIAL_TEXT_KEY)
            {
                stm.ChangeState(eState.DESC_BIBIAN);
            }
        }
    }

    private void StmEnterDescBibian()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y, 0, true);
        tutorialMask.SetActive(false);

        // Reports reaching the gacha screen through the TapJoy helper, tagged with the current
        // tutorial flag.
        TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "ガチャ画面", string.Empty);
    }

    private void StmUpdateDescBibian()
    {
        if (tutorialSerif.isFinish == true)
        {
            m_state_machine.ChangeState(eState.FOUCS_BIBIAN);
        }
    }

    private void StmEnterFoucsBibian()
    {
        FoucsBibian();
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 30, TUTORIAL_SERIF_POS_Y, 0, true);
    }

    private void StmUpdateFoucsBibian()
    {
        if (tutorialSerif.isFinish == true)
        {
            tutorialAttention.Clear();
            m_state_machine.ChangeState(eState.DESC_GACHA);
        }
    }

    private void StmEnterDescGacha()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 40, TUTORIAL_SERIF_POS_Y, 0, true);
    }

    private void StmUpdateDescGacha()
    {
        if (tutorialSerif.isFinish == true)
        {
            stm.ChangeState(eState.DESC_GACHA2);
        }
    }

    private void StmEnterDescGacha2()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 50, TUTORIAL_SERIF_POS_Y, 0, false);
        // Caches the Single button, parses its cost into m_num and shows the highlight around it
        // without hooking the button for taps.
        GachaButtonEvent(false, false);
    }

    private void StmUpdateDescGacha2()
    {
        if (tutorialSerif.isFinish == true)
        {
            tutorialSerif.targetTransform.SetActive(true);
            stm.ChangeState(eState.CHANGE_GACHA);
            // Plays the cost-down sound as the countdown in CHANGE_GACHA begins.
            SoundUtil.PlaySE(SoundInfo.eSeId.GACHA_COST_DOWN);
        }
    }

    private void StmEnterChangeGacha()
    {
        tutorialMask.SetActive(true);
        // Cleared on entry so that a tap made before this state does not count toward leaving it.
        tutorialSerif.tap = false;
    }

    private void StmUpdateChangeGacha()
    {
        // Needs both the countdown to be done and a tap. With a label of "3": frame 1 shows 3
        // (m_num 2), frame 2 shows 2 (1), frame 3 shows 1 (0), and from frame 4 a tap can move on.
        if (m_num <= 0 && tutorialSerif.tap)
        {
            stm.ChangeState(eState.DESC_GACHA3);
            tutorialMask.SetActive(false);
            tutorialSerif.targetTransform.SetActive(true);
        }
        // Runs after the check on every frame, so on the exiting frame the label is still
        // rewritten once more, to "0".
        GachaButtonEvent(false , true);
    }

    private void StmEnterDescGacha3()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 60, TUTORIAL_SERIF_POS_Y, 0, false);
        tutorialAttention.Clear();
    }

    private void StmUpdateDescGacha3()
    {
        if (tutorialSerif.isFinish == true)
        {
            stm.ChangeStateImmediate(eState.DROW_GACHA);
            tutorialSerif.Clear();
        }
    }

    private void StmEnterDrawGacha()
    {
        // The transform and label are already cached from DESC_GACHA2, so this only hooks the
        // Single button for taps and highlights it.
        GachaButtonEvent(true, false);
    }

    private void StmUpdateDrawGacha()
    {
        if (m_tap_flag)
        {
            tutorialAttention.Clear();
            stm.ChangeState(eState.GACHA_EFFECT_WAIT);
            // endFlag is set as soon as the draw is tapped, while the later guidance states still
            // run.
            endFlag = true;

            TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "ガチャを回す", string.Empty);
        }
    }

    private void StmEnterGachaEffectWait()
    {
        
    }

    private void StmUpdateGachaEffectWait()
    {
        // Waits for the gacha effect to start its transition, then raises the mask before the
        // result wait.
        if (GachaScenesManager.instance.gachaEffect.isStartTransition == true)
        {
            tutorialMask.SetActive(true);
            stm.ChangeState(eState.GACHA_RESULT_WAIT);
        }
    }

    private void StmEnterGachaResultWait()
    {
        m_wait_time = 1.0f;
        tutorialMask.SetActive(true);
        tutorialTap.SetTap(true);
    }

    private void StmUpdateGachaResultWait()
    {
        // The countdown starts only once the result panel is active, so the 1 s is measured from
        // when the results appear.
        if (!GachaScenesManager.instance.gachaResult.gameObject.activeSelf)
            return;

        // ガチャ終了後はヘッダー表示
        HeaderMenuController.instance.SetActive(true);
        // Shows the header every frame while waiting on the results.
        HeaderMenuController.instance.ChangeStatusActive(HeaderMenuController.eStatusType.NONE);

        m_wait_time -= Time.deltaTime;
        // && binds tighter than ||, so this reads: at least 1 s has passed and either the player
        // tapped or no voice is playing.
        if (m_wait_time <= 0.0f && tutorialTap.tap_flag || m_wait_time <= 0.0f && !GlobalObject.Instance.soundManager.IsVoicePlaying())
        {
            SoundUtil.StopAllVoice();
            tutorialTap.SetTap(false);
            stm.ChangeState(eState.GACHA_FINISH_TEXT);

            TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "ガチャ結果画面", string.Empty);
        }
    }

    private void StmEnterGachaFinishText()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 70, TUTORIAL_SERIF_POS_Y, 0 ,false);
        tutorialMask.SetActive(false);
    }

    private void StmUpdateGachaFinishText()
    {
        if (tutorialSerif.isFinish == true)
        {
            stm.ChangeState(eState.GUID_MENU_BUTTON);
            tutorialSerif.targetTransform.SetActive(true);
        }
    }

    private void StmEnterGuidMenuButton()
    {
        UIButton menu_button = InitGuidMenuButton();
        // The header lives under the common UI camera, not the scene UI camera used for the gacha
        // button.
        Camera _camera = SceneManager.Search().transform.FindChild("UIRoot/Camera(19)CommonUi").GetComponent<Camera>();
        Vector3 screenPos = _camera.WorldToScreenPoint(menu_button.transform.position);
        Vector3 worldPos = tutorialCamera.ScreenToWorldPoint(screenPos);
        UISprite _sprite = menu_button.GetComponent<UISprite>();
        // Half the sprite's pixel width times the button's world x scale; for example, a 100-pixel
        // sprite at scale 0.002 gives 0.1, and the highlight is shifted that far left.
        float width = (_sprite.width / 2f) * menu_button.transform.lossyScale.x;
        tutorialAttention.SetUpByWorldPos(new Vector2(worldPos.x - width, worldPos.y), new Vector2(120, 160), true, true, false);
        tutorialSerif.targetTransform.SetActive(false);
        m_wait_time = 0.5f;
    }

    private void StmUpdateGuidMenuButton()
    {
        // Does nothing until the menu button is tapped; after that, the highlight is cleared and
        // the mask stays on for 0.5 s before the party button is shown.
        if (m_tap_flag == false)
            return;
        
        tutorialMask.SetActive(true);
        m_wait_time -= Time.deltaTime;

        tutorialAttention.Clear();
        if (m_wait_time <= 0.0f)
        {
            stm.ChangeState(eState.GUID_PARTY_BUTTON);
        }
    }

    private void StmEnterGuidPartyButton()
    {
        tutorialMask.SetActive(false);
        UIButton party_button = InitGuidPartyButton();
        Camera _camera = SceneManager.Search().transform.FindChild("UIRoot/Camera(19)CommonUi").GetComponent<Camera>();
        Vector3 screenPos = _camera.WorldToScreenPoint(party_button.transform.position);
        Vector3 worldPos = tutorialCamera.ScreenToWorldPoint(screenPos);
        tutorialAttention.SetUpByWorldPos(new Vector2(worldPos.x, worldPos.y), new Vector2(150, 150), true, true, false);
    }

    private void StmUpdateGuidPartyButton()
    {
        if (m_tap_flag)
        {
            stm.ChangeState(eState.GUID_PARTY_BUTTON);
            // Raises controllerDestroyFlag, which Init cleared, once the party button is tapped.
            UITutorialManager.controllerDestroyFlag = true;
        }
    }

    /// <summary>
    /// Returns null after setting endFlag when either lookup fails. Each call appends another OnTap
    /// delegate and does not remove earlier ones.
    /// </summary>
    private UIButton InitTapGachaButton()
    {
        GameObject scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
        if (scene_root == null)
        {
            endFlag = true;
            Debug.Log("scene_rootが行方不明\n");
            return null;
        }

        Transform gacha_button = scene_root.transform.FindChild("Camera(10)UI/Panel(02)UI/ButtonsBottomLeft/Gacha");
        if (gacha_button == null)
        {
            endFlag = true;
            Debug.Log("Camera(10)UI/Panel(02)UI/ButtonsBottomLeft/Gachaが行方不明\n");
            return null;
        }

        UIButton button = gacha_button.gameObject.GetComponent<UIButton>();
        button.onClick.Add(new EventDelegate(()=>{
            OnTap();
        }));
        // Cleared after hooking, so a tap from an earlier step is not taken as a tap on this
        // button.
        m_tap_flag = false;
        return button;
    }

    /// <summary>
    /// With _changenum it only shows and decrements the cached cost; with _needtap it hooks the
    /// Single button and highlights it; otherwise it only highlights it. The lookups run only while
    /// the cached fields are null, so m_num is parsed just once.
    /// </summary>
    private void GachaButtonEvent(bool _needtap , bool _changenum)
    {
        if ( root == null )
        {
            // シーンルート
            root = GameObject.FindGameObjectWithTag("SceneRoot");
            if (root == null)
            {
                endFlag = true;
                Debug.Log("scene_rootが行方不明\n");
                return;
            }
        }

        if (transform == null)
        {
            transform = root.transform.FindChild("Camera(10)UI/Panel(02)UI/GachaTop/Gacha/Buttons/Gacha/Single/Single");

            if (transform == null)
            {
                endFlag = true;
                Debug.Log("Camera(10)UI/Panel(02)UI/GachaTop/Gacha/Buttons/Gachaが行方不明\n");
                return;
            }

            label = transform.FindChild("Lbl1_Count").GetComponent<UILabel>();
            // int.Parse throws if the label text is not a plain integer.
            m_num = int.Parse(label.text);
        }

        if (_changenum)
        {
            // Shows the current value before decrementing, so the label stays one above m_num
            // until both settle at 0.
            label.text = m_num.ToString();
            m_num--;
            if (m_num < 0)
                m_num = 0;
            return;
        }

        if (_needtap)
        {
            UIButton button = transform.gameObject.GetComponent<UIButton>();
            button.onClick.Add(new EventDelegate(()=>{
                OnTap();
            }));
            // Same rectangle in both branches, offset (10, -90) and size 340x160; only the first
            // flag passed to SetUp differs.
            tutorialAttention.SetUp(new Vector2(10, -90), new Vector2(340, 160), true, false , false);

            m_tap_flag = false;
        }
        else
        {
            tutorialAttention.SetUp(new Vector2(10, -90), new Vector2(340, 160), false, false, false);
        }
    }

    /// <summary>
    /// Hooks OnTap to the close button on the result screen, with the same failure handling as
    /// InitTapGachaButton.
    /// </summary>
    private void InitReturnGachaTop()
    {
        GameObject scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
        if (scene_root == null)
        {
            endFlag = true;
            Debug.Log("scene_rootが行方不明\n");
            return;
        }

        Transform gacha_result = scene_root.transform.FindChild("Camera(10)UI/Panel(02)UI/GachaResult/Buttons/Close/Button");
        if (gacha_result == null)
        {
            endFlag = true;
            Debug.Log("Camera(10)UI/Panel(02)UI/GachaResult/Buttons/Close/Buttonが行方不明\n");
            return;
        }

        UIButton button = gacha_result.gameObject.GetComponent<UIButton>();
        button.onClick.Add(new EventDelegate(() => {
            OnTap();
        }));
       
        m_tap_flag = false;
    }

    /// <summary>
    /// Uses the header's option button instead of a scene path; returns null with endFlag set if
    /// the option button or btnOpenClose is missing.
    /// </summary>
    private UIButton InitGuidMenuButton()
    {
        OptionButton button_controller = HeaderMenuController.instance.optionButton;
        if (button_controller != null)
        {
            UIButton menu_button = button_controller.btnOpenClose;
            if (menu_button != null)
            {
                menu_button.onClick.Add(new EventDelegate(() =>
                {
                    OnTap();
                }));
                m_tap_flag = false;
                return menu_button;
            }
        }

        endFlag = true;
        return null;
    }

    /// <summary>
    /// Looks for a child named Party under the option button's grid; any missing step sets endFlag
    /// and returns null.
    /// </summary>
    private UIButton InitGuidPartyButton()
    {
        OptionButton button_controller = HeaderMenuController.instance.optionButton;
        if (button_controller != null && button_controller.transGrid != null)
        {
            Transform menu = button_controller.transGrid.FindChild("Party");
            if (menu != null)
            {
                UIButton party_button = menu.GetComponent<UIButton>();
                if (party_button != null)
                {
                    party_button.onClick.Add(new EventDelegate(() =>
                    {
                        OnTap();
                    }));
                    m_tap_flag = false;
                    return party_button;
                }
            }
        }

        endFlag = true;
        return null;
    }

    private void FoucsBibian()
    {
        // Shares the cached root with GachaButtonEvent.
        if (root == null)
        {
            // シーンルート
            root = GameObject.FindGameObjectWithTag("SceneRoot");
            if (root == null)
            {
                endFlag = true;
                Debug.Log("scene_rootが行方不明\n");
                return;
            }
        }

        // ビビアン
        Transform bibian_target = root.transform.FindChild("Camera(-20)Back/Panel/GachaTop/BackGround/Character");
        if (bibian_target == null)
        {
            endFlag = true;
            Debug.Log("ビビアンが行方不明\n");
            return;
        }

        // Raises the highlight 0.4 world units above the character's position and sizes it
        // 400x350.
        Vector2 worldPosition = new Vector2(bibian_target.position.x, bibian_target.position.y + 0.4f); 
        Vector2 scale = new Vector2(400, 350);
        tutorialAttention.SetUpByWorldPos(worldPosition, scale, false, true, false);

    }

    private void BannerScrollActive(bool _is_active)
    {
        // This local root shadows the field and comes from SceneManager rather than from the tag
        // lookup.
        GameObject root = SceneManager.Search().sceneRootObject;
        ScrollObject banner_object = root.transform.FindChild("Camera(10)UI/Panel(02)UI/Bottom/Banner/Illust/Grid").GetComponent<ScrollObject>();
        banner_object.enable = _is_active;
    }
    // タップコール
    private void OnTap()
    {
        // The only place m_tap_flag becomes true; every hooked delegate calls it.
        m_tap_flag = true;
    }
}
