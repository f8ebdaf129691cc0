/*
 * Guides the player through the special power-up screen as a state machine advanced by serif
 * completion and by taps. Serif blocks 10 to 60 are shown in turn. Between them, the first hero
 * icon and later the popup's close button are highlighted and hooked so that a tap calls OnTap,
 * which sets m_tap_flag for the TAP states to read. Scrolling of the hero list is disabled while
 * the icon is targeted and enabled again in the last state. The first icon's long press is cleared
 * and later restored to open hero info. Any failed lookup of a scene object raises endFlag, logs
 * and returns without changing state.
 */
using UnityEngine;

/// <summary>
/// 特殊強化説明チュートリアル.
/// </summary>
public class UITutorialSpecialPowerup : UITutorialController
{
    private const string TUTORIAL_TEXT_KEY = "SpecialPowerup";

    private enum eState
    {
        START_SPECIAL = 0,

        CHECK_CHARA,
        TAP_CHARA,

        LEGEND_RARE_DESC,
        COOPERATION_LEGEND_RARE,

        KIZUNA_SKILL_DESC,
        COOPERATION_KIZUNA_SKILL,

        CHECK_CLOSE,
        TAP_CLOSE,

        LAST_SERIF,

        FINISH,
    }

    private StateMachine<eState> m_state_machine    = null;
    private float                m_wait_time        = 0.0f;
    /// <summary>
    /// Set only by OnTap. InitSelectTarget and InitCloseButton clear it after hooking their button,
    /// so each TAP state waits for a tap made after that point.
    /// </summary>
    private bool                 m_tap_flag         = false;

    //=========================================================================
    //! ステートマシン
    //=========================================================================
    private StateMachine<eState> stm
    {
        get
        {
            if (m_state_machine == null)
            {
                m_state_machine = new StateMachine<eState>(eState.START_SPECIAL);
                m_state_machine.Add(eState.START_SPECIAL, StmUpdateStartSpecial, null, null, StmEnterStartSpecial);
                m_state_machine.Add(eState.CHECK_CHARA, StmUpdateCheckChara, null, null, StmEnterCheckChara);
                m_state_machine.Add(eState.TAP_CHARA, StmUpdateTapChara, null, null, StmEnterTapChara);

                m_state_machine.Add(eState.LEGEND_RARE_DESC, StmUpdateLegendRareDesc, null, null, StmEnterLegendRareDesc);
                m_state_machine.Add(eState.COOPERATION_LEGEND_RARE, StmUpdateCooperationRegendRare, null, null, StmEnterCooperationRegendRare);

                m_state_machine.Add(eState.KIZUNA_SKILL_DESC, StmUpdateKizunaSkillDesc, null, null, StmEnterKizunaSkillDesc);
                m_state_machine.Add(eState.COOPERATION_KIZUNA_SKILL, StmUpdateCooperationKizunaSkill, null, null, StmEnterCooperationKizunaSkill);

                m_state_machine.Add(eState.CHECK_CLOSE, StmUpdateCheckClose, null, null, StmEnterCheckClose);
                m_state_machine.Add(eState.TAP_CLOSE, StmUpdateTapClose, null, null, StmEnterTapClose);

                m_state_machine.Add(eState.LAST_SERIF, StmUpdateLastSerif, null, null, StmEnterLastSerif);

                m_state_machine.Add(eState.FINISH, null);
            }
            return m_state_machine;
        }
    }

    public override void Init(int _quest_id)
    {
        base.Init(_quest_id);

        tutorialMask.SetActive(true);
    }

    public override void Run()
    {
        // Serif first, then states, so isFinish is read after this frame's serif update.
        tutorialSerif.Run();
        stm.ExecUpdate();
    }

    /// <summary>
    /// States map to pages 0 to 10 by enum value; FINISH is 10, the value GetLastPage returns.
    /// </summary>
    public override int GetCurrentPage()
    {
        return (int)stm.stateCur;
    }

    public override int GetLastPage()
    {
        return 10;
    }

    private void StmEnterStartSpecial()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y, 0.0f, false);
        tutorialMask.SetActive(false);
        TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(),
                                "特殊強化チュートリアル開始", string.Empty);
    }

    private void StmUpdateStartSpecial()
    {
        if(tutorialSerif.isFinish == true)
        {
            m_state_machine.ChangeStateImmediate(eState.CHECK_CHARA);
        }
    }   

    private void StmEnterCheckChara()
    {
        InitSelectTarget();
    }

    /// <summary>
    /// CHECK_CHARA does its work on entry and hands over to TAP_CHARA on its first update.
    /// </summary>
    private void StmUpdateCheckChara()
    {
        m_state_machine.ChangeState(eState.TAP_CHARA);
    }

    private void StmEnterTapChara()
    {
    }

    private void StmUpdateTapChara()
    {
        // Polled every frame until OnTap fires from the hooked icon; with an empty grid no icon is
        // hooked and this state keeps waiting.
        if (m_tap_flag == false)
        {
            return;
        }

        tutorialAttention.Clear();

        m_state_machine.ChangeState(eState.LEGEND_RARE_DESC);
    }

    private void StmEnterLegendRareDesc()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y, 0.0f, false);
        TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(),
                                "ポップアップオープン", string.Empty);
    }

    private void StmUpdateLegendRareDesc()
    {
        if(tutorialSerif.isFinish == true)
        {
            tutorialSerif.targetTransform.SetActive(true);
            m_state_machine.ChangeState(eState.COOPERATION_LEGEND_RARE);
        }
    }

    private void StmEnterCooperationRegendRare()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 30, TUTORIAL_SERIF_POS_Y, 0.0f, false);
        FocusLegend();
    }

    private void StmUpdateCooperationRegendRare()
    {
        if(tutorialSerif.isFinish == true)
        {
            tutorialSerif.targetTransform.SetActive(true);
            m_state_machine.ChangeState(eState.KIZUNA_SKILL_DESC);
        }
    }

    private void StmEnterKizunaSkillDesc()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 40, TUTORIAL_SERIF_POS_Y, 0.0f, false);
        FocusKizuna();
    }

    private void StmUpdateKizunaSkillDesc()
    {
        if(tutorialSerif.isFinish == true)
        {
            tutorialSerif.targetTransform.SetActive(true);
            m_state_machine.ChangeState(eState.COOPERATION_KIZUNA_SKILL);
        }
    }

    private void StmEnterCooperationKizunaSkill()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 50, TUTORIAL_SERIF_POS_Y, 0.0f, false);
        // Blocks 40 and 50 both highlight the KizunaPowerUp button, and the highlight is applied
        // again after each Setup.
        FocusKizuna();
    }

    private void StmUpdateCooperationKizunaSkill()
    {
        if(tutorialSerif.isFinish == true)
        {
            m_state_machine.ChangeStateImmediate(eState.CHECK_CLOSE);
        }
    }

    private void StmEnterCheckClose()
    {
        // The previous highlight is cleared before the close button is hooked and highlighted.
        tutorialAttention.Clear();

        InitCloseButton();
    }

    private void StmUpdateCheckClose()
    {
        m_state_machine.ChangeState(eState.TAP_CLOSE);
    }

    private void StmEnterTapClose()
    {
    }

    private void StmUpdateTapClose()
    {
        if (m_tap_flag == false)
        {
            return;
        }

        // The first icon's long press is restored only after the popup's close button is tapped.
        SetTarget();

        tutorialAttention.Clear();

        m_state_machine.ChangeState(eState.LAST_SERIF);
        TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(),
                                "ポップアップクローズ", string.Empty);
    }

    private void StmEnterLastSerif()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 60, TUTORIAL_SERIF_POS_Y, 0.0f, false);
    }

    /// <summary>
    /// The scroll view is looked up and enabled on every frame of this state, not just once. A
    /// missing object returns before the serif check, so in that case the flow stays in this state.
    /// </summary>
    private void StmUpdateLastSerif()
    {
        // スクロールを有効化.
        GameObject scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
        if (scene_root == null)
        {
            endFlag = true;
            Debug.Log("scene_rootが行方不明\n");
            return;
        }
        // This is the grid path without Anchor/Grid, so it names the scroll view itself.
        Transform sv_transform = scene_root.transform.FindChild("Camera(10)UI/Panel(02)UI/All/SelectHero/HeroIconArea/ScrollView");
        if (sv_transform == null)
        {
            endFlag = true;
            Debug.Log("Camera(10)UI/Panel(02)UI/All/SelectHero/HeroIconArea/ScrollView/Anchor/Gridが行方不明\n");
            return;
        }
        UIScrollView sv = sv_transform.GetComponent<UIScrollView>();
        sv.enabled = true;

        // セリフ終了で終わる.
        if (tutorialSerif.isFinish == false)
        {
            return;
        }

        endFlag = true;
        m_state_machine.ChangeState(eState.FINISH);
        TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(),
                                "特殊強化チュートリアル終了", string.Empty);
    }

    /// <summary>
    /// Disables the hero list's scroll view, hooks OnTap to a grid icon and highlights it, then
    /// clears m_tap_flag.
    /// </summary>
    private void InitSelectTarget()
    {
        GameObject scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
        if (scene_root == null)
        {
            endFlag = true;
            Debug.Log("scene_rootが行方不明\n");
            return;
        }
        Transform grid_transform = scene_root.transform.FindChild("Camera(10)UI/Panel(02)UI/All/SelectHero/HeroIconArea/ScrollView/Anchor/Grid");
        if (grid_transform == null)
        {
            endFlag = true;
            Debug.Log("Camera(10)UI/Panel(02)UI/All/SelectHero/HeroIconArea/ScrollView/Anchor/Gridが行方不明\n");
            return;
        }

        // Grid sits under Anchor under ScrollView, so parent.parent is the ScrollView object in
        // the searched path.
        UIScrollView sv = grid_transform.parent.parent.GetComponent<UIScrollView>();
        sv.enabled = false;

        // Only the first child is used, because the loop breaks after its first pass.
        foreach (Transform trans in grid_transform.transform)
        {
            // ボタンタップで進める.
            UIButton btn = trans.GetComponent<UIButton>();
            btn.onClick.Add(new EventDelegate(delegate() { OnTap(); }));
            IconWeapon icon = trans.GetComponent<IconWeapon>();
            // SetLongPress(null) removes the long-press action until SetTarget puts one back.
            icon.SetLongPress(null);
            // 最初のキャラのみ.
            {
                // The icon's position is projected to the screen by the Camera(10)UI camera and
                // then back out through tutorialCamera, so the highlight lands on the same screen
                // spot in the tutorial's space; its size is 1.5 times the icon collider.
                Camera camera = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
                Vector3 troposi = camera.WorldToScreenPoint(btn.transform.position);
                Vector3 tutoposi = tutorialCamera.ScreenToWorldPoint(troposi);
                Vector3 attention_size = btn.GetComponent<BoxCollider>().size;
                tutorialAttention.SetUpByWorldPos(new Vector2(tutoposi.x, tutoposi.y), new Vector2(attention_size.x * 1.5f, attention_size.y * 1.5f), true, false, false);
                break;
            }
        }

        m_tap_flag = false;
    }

    /// <summary>
    /// Finds the power-up popup under SceneRoot and hooks OnTap to its close button. It highlights
    /// the button with the same camera conversion as the icon, but at the collider's own size
    /// (factor 1.0).
    /// </summary>
    private void InitCloseButton()
    {
        GameObject scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
        if (scene_root == null)
        {
            endFlag = true;
            Debug.Log("scene_rootが行方不明\n");
            return;
        }
        PopupSpecialPowerUpSelect popup = scene_root.GetComponentInChildren<PopupSpecialPowerUpSelect>();
        if (popup == null)
        {
            endFlag = true;
            Debug.Log("ポップアップが行方不明\n");
            return;
        }
        Transform target = popup.transform.FindChild("TransformObject/CloseButton");
        if (target == null)
        {
            endFlag = true;
            Debug.Log("TransformObject/CloseButtonが行方不明\n");
            return;
        }
        
        // ボタンタップで進める.
        UIButton btn = target.GetComponent<UIButton>();
        btn.onClick.Add(new EventDelegate(delegate() { OnTap(); }));
        Camera camera = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
        Vector3 troposi = camera.WorldToScreenPoint(btn.transform.position);
        Vector3 tutoposi = tutorialCamera.ScreenToWorldPoint(troposi);
        Vector3 attention_size = btn.GetComponent<BoxCollider>().size;
        tutorialAttention.SetUpByWorldPos(new Vector2(tutoposi.x, tutoposi.y), new Vector2(attention_size.x * 1.0f, attention_size.y * 1.0f), true, false, false);

        m_tap_flag = false;
    }

    /// <summary>
    /// Restores a long-press action on the first grid icon that plays a button sound and opens the
    /// hero info popup. It disables the scroll view again; LAST_SERIF then enables it each frame.
    /// </summary>
    private void SetTarget()
    {
        GameObject scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
        if (scene_root == null)
        {
            endFlag = true;
            Debug.Log("scene_rootが行方不明\n");
            return;
        }
        Transform grid_transform = scene_root.transform.FindChild("Camera(10)UI/Panel(02)UI/All/SelectHero/HeroIconArea/ScrollView/Anchor/Grid");
        if (grid_transform == null)
        {
            endFlag = true;
            Debug.Log("Camera(10)UI/Panel(02)UI/All/SelectHero/HeroIconArea/ScrollView/Anchor/Gridが行方不明\n");
            return;
        }

        UIScrollView sv = grid_transform.parent.parent.GetComponent<UIScrollView>();
        sv.enabled = false;

        foreach (Transform trans in grid_transform.transform)
        {
            IconWeapon icon = trans.GetComponent<IconWeapon>();
            // The delegate captures icon, so weaponData.id is read when the press happens, not
            // when the delegate is set.
            icon.SetLongPress(new EventDelegate(delegate()
            { 
                SoundUtil.PlaySE_PositiveButton();
                PopupListManager.instance.Open<PopupHeroInfo>(icon.weaponData.id);
            }));
            break;
        }
    }

    /// <summary>
    /// Highlights the popup's ChangeLgendRare button with SetUp in local coordinates rather than a
    /// camera conversion. The box is moved right by half the collider width plus 10, moved down 10
    /// and widened by 20. For example, a 200 by 60 collider at local (0, 0) gives position (110,
    /// -10) and size (220, 60).
    /// </summary>
    private void FocusLegend()
    {
        GameObject scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
        if (scene_root == null)
        {
            endFlag = true;
            Debug.Log("scene_rootが行方不明\n");
            return;
        }
        PopupSpecialPowerUpSelect popup = scene_root.GetComponentInChildren<PopupSpecialPowerUpSelect>();
        if (popup == null)
        {
            endFlag = true;
            Debug.Log("ポップアップが行方不明\n");
            return;
        }
        Transform target = popup.transform.FindChild("TransformObject/Button/ChangeLgendRare");
        if (target == null)
        {
            endFlag = true;
            Debug.Log("TransformObject/Button/ChangeLgendRareが行方不明\n");
            return;
        }
        BoxCollider target_collider = target.GetComponent<BoxCollider>();
        tutorialAttention.SetUp(new Vector2(target.localPosition.x + (target_collider.size.x / 2.0f) + 10.0f, target.localPosition.y - 10.0f), new Vector2(target_collider.size.x + 20.0f, target_collider.size.y));
    }

    /// <summary>
    /// Uses the same lookups and offset rule as FocusLegend, applied to the KizunaPowerUp button.
    /// </summary>
    private void FocusKizuna()
    {
        GameObject scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
        if (scene_root == null)
        {
            endFlag = true;
            Debug.Log("scene_rootが行方不明\n");
            return;
        }
        PopupSpecialPowerUpSelect popup = scene_root.GetComponentInChildren<PopupSpecialPowerUpSelect>();
        if (popup == null)
        {
            endFlag = true;
            Debug.Log("ポップアップが行方不明\n");
            return;
        }
        Transform target = popup.transform.FindChild("TransformObject/Button/KizunaPowerUp");
        if (target == null)
        {
            endFlag = true;
            Debug.Log("TransformObject/Button/KizunaPowerUpが行方不明\n");
            return;
        }
        BoxCollider target_collider = target.GetComponent<BoxCollider>();
        tutorialAttention.SetUp(new Vector2(target.localPosition.x + (target_collider.size.x / 2.0f) + 10.0f, target.localPosition.y - 10.0f), new Vector2(target_collider.size.x + 20.0f, target_collider.size.y));
    }

    /// <summary>
    /// タップ.
    /// </summary>
    private void OnTap()
    {
        // Reached from every button hooked by InitSelectTarget and InitCloseButton; those hooks
        // are not removed in this class.
        m_tap_flag = true;
    }
}
