/*
 * Runs a class powerup tutorial as a state machine. Each Run call advances the dialogue, then lets
 * the state machine update the current state. Each state waits for something before moving on: a
 * dialogue to finish, a highlighted button to be tapped, a countdown to run out, a scene to load,
 * or a popup to appear or close. Entry handlers show numbered dialogue lines under one text key,
 * record PartialTutorial events, wire a tap callback onto the next target button and place a
 * highlight over it. OnTap sets the shared m_tap_flag, and each Init helper clears it after a
 * successful wiring. When a scene node or popup is missing, the helpers set endFlag (and all but
 * SetTarget also set controllerDestroyFlag) instead of carrying on.
 */
using UnityEngine;

/// <summary>
/// クラス強化(転職画面)のチュートリアル
/// </summary>
public class UITutorialClassPowerup : UITutorialController
{
    /// <summary>
    /// Built lazily by the stm property, so the start state is chosen from the scene and quest id
    /// at the first access rather than at construction.
    /// </summary>
    private StateMachine<eState> m_state_machine;

    /// <summary>
    /// The declaration order matters: GetCurrentPage casts the current state to int, and
    /// GetLastPage returns 23, which is the position of FINISH in this list. Inserting or
    /// reordering states shifts both values.
    /// </summary>
    private enum eState
    {
        GUID_PARTY,
        GUID_PARTY2,
        TAP_PARTY,
        GUID_CLASS_POWERUP,
        TAP_CLASS_POWERUP,
        CLASS_POWERUP_DESC_1,
        CHECK_HERO,
        OPEN_POP,
        POWERUP_DESC,
        CHECK_MATERIAL,
        TAP_MATERIAL,      
        OPEN_WAIT,
        MATERIAL_DESC,
        TAP_CLEAR_MAT,
        CLASS_POWERUP_DESC_2,
        PRESENT_ITEM,
        CHECK_OK,

        TAP_OK,

        WAIT_EXEC,
        EXEC_CLASS_POWERUP,
        FINISH_CLASS_POWERUP,
        CLOSE_POP,
        LAST_SERIF,
        FINISH,
    }

    /// <summary>
    /// Every dialogue Setup call passes this key with a different index, so all lines of this
    /// tutorial come from one text group.
    /// </summary>
    private const string TUTORIAL_TEXT_KEY = "ClassPowerup";

    /// <summary>
    /// Set only by OnTap, which every wired button calls. Each Init helper resets it after wiring,
    /// so a tap left over from the previous step cannot advance the next one.
    /// </summary>
    private bool m_tap_flag;
    /// <summary>
    /// A countdown in seconds shared by OPEN_POP, OPEN_WAIT and WAIT_EXEC. Each of their entry
    /// handlers reloads it, so the values never carry over between states.
    /// </summary>
    private float m_wait_time;

    /// <summary>
    /// The first access creates the machine and registers every state. Later accesses return the
    /// same instance, so the start state is fixed for the tutorial's lifetime.
    /// </summary>
    private StateMachine<UITutorialClassPowerup.eState> stm
    {
        get
        {
            if (m_state_machine == null)
            {
                // On the world map the tutorial begins by prompting toward the party button. In
                // any other scene it skips the navigation steps and starts at the powerup screen
                // explanation.
                if ( SceneRoot.GetSceneName() == "WorldMap" )
                {
                    // Quest id 2 selects the alternate opening (text index 5 and a different
                    // tracking label). Any other id uses the index 10 opening. Both openings
                    // continue to TAP_PARTY.
                    if( m_quest_id == 2 )
                    {
                        m_state_machine = 
                            new StateMachine<eState>(UITutorialClassPowerup.eState.GUID_PARTY2);
                    }
                    else
                    {
                        m_state_machine = 
                            new StateMachine<eState>(UITutorialClassPowerup.eState.GUID_PARTY);
                    }
                }
                else
                {
                    // Starting here assumes the powerup screen is already showing, since
                    // CHECK_HERO next looks for its hero grid.
                    m_state_machine = 
                        new StateMachine<eState>(UITutorialClassPowerup.eState.CLASS_POWERUP_DESC_1);
                }

                // Each state registers its update handler and its enter handler in the slots
                // shown; the remaining slots are left null.
                m_state_machine.Add(UITutorialClassPowerup.eState.GUID_PARTY      , StmUpdateGuidParty, null, null, StmEnterGuidParty      , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.GUID_PARTY2     , StmUpdateGuidParty2, null, null, StmEnterGuidParty2     , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.TAP_PARTY       , StmUpdateTapParty, null, null, StmEnterTapParty       , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.GUID_CLASS_POWERUP , StmUpdateGuidClassPowerup, null, null, StmEnterGuidClassPowerup , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.TAP_CLASS_POWERUP , StmUpdateTapClassPowerup, null, null, StmEnterTapClassPowerup , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.CLASS_POWERUP_DESC_1 , StmUpdateClassPowerupDesc1, null, null, StmEnterClassPowerupDesc1 , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.CHECK_HERO        , StmUpdateCheckHero, null, null, StmEnterCheckHero        , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.OPEN_POP          , StmUpdateOpenPop, null, null, StmEnterOpenPop          , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.POWERUP_DESC      , StmUpdatePowerupDesc, null, null, StmEnterPowerupDesc      , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.CHECK_MATERIAL    , StmUpdateCheckMaterial, null, null, StmEnterCheckMaterial    , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.TAP_MATERIAL      , StmUpdateTapMaterial, null, null, StmEnterTapMaterial      , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.OPEN_WAIT         , StmUpdateOpenWait, null, null, StmEnterOpenWait         , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.MATERIAL_DESC     , StmUpdateMaterialDesc, null, null, StmEnterMaterialDesc     , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.TAP_CLEAR_MAT     , StmUpdateTapClearMat, null, null, StmEnterTapClearMat      , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.CLASS_POWERUP_DESC_2, StmUpdateClassPowerupDesc2, null, null, StmEnterClassPowerupDesc2 , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.PRESENT_ITEM      , StmUpdatePresentItem, null, null, StmEnterPresentItem      , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.CHECK_OK          , StmUpdateCheckOk, null, null, StmEnterCheckOk      , null);

                m_state_machine.Add(UITutorialClassPowerup.eState.TAP_OK            , StmUpdateTapOk, null, null, StmEnterTapOk      , null);

                m_state_machine.Add(UITutorialClassPowerup.eState.WAIT_EXEC             , StmUpdateWaitExec, null, null, StmEnterWaitExec         , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.EXEC_CLASS_POWERUP    , StmUpdateExecClassPowerup, null, null, StmEnterExecClassPowerup , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.FINISH_CLASS_POWERUP  , StmUpdateFinishClassPowerup, null, null, StmEnterFinishClassPowerup  , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.CLOSE_POP         , StmUpdateClosePop, null, null, StmEnterClosePop         , null);
                m_state_machine.Add(UITutorialClassPowerup.eState.LAST_SERIF        , StmUpdateLastSerif, null, null, StmEnterLastSerif        , null);
                // FINISH has no handlers, so once entered the machine stays idle in it.
                m_state_machine.Add(UITutorialClassPowerup.eState.FINISH            , null, null, null, null                     , null);
            }

            return m_state_machine;
        }
    }

    // 初期化
    public override void Init( int _quest_id )
    {
        base.Init( _quest_id );

        // Cleared here so a destroy request left over from an earlier tutorial does not end this
        // one. StmUpdateLastSerif and the failure paths set it back to true.
        UITutorialManager.controllerDestroyFlag = false;

        // The mask stays active until the first dialogue state turns it off.
        tutorialMask.SetActive( true );
    }

    // 動作
    public override void Run()
    {
        // The dialogue is advanced before the state update, so isFinish checks in the handlers see
        // this frame's progress.
        tutorialSerif.Run();

        stm.ExecUpdate();
    }
    /// <summary>
    /// Reports the state's enum position as the page. For example, CHECK_HERO gives 6.
    /// </summary>
    public override int GetCurrentPage(){ return (int)this.stm.stateCur; }

    /// <summary>
    /// Equals the int value of FINISH, the last enum entry.
    /// </summary>
    public override int GetLastPage(){ return 23; }

    /////////////////////////////////////////////////////////////////////////////////
    //////
    ////// State Machine
    //////
    /////////////////////////////////////////////////////////////////////////////////

    void StmEnterGuidParty()
    {
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y );
        tutorialMask.SetActive( false );

        // Recorded once on entry. Each entry handler that tracks uses a different third argument
        // to tell the steps apart.
        TapJoyHelper.TrackEvent( "PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "バトル敗北時", string.Empty );
    }    

    void StmUpdateGuidParty()
    {
        if( tutorialSerif.isFinish )
        {
            this.stm.ChangeStateImmediate(UITutorialClassPowerup.eState.TAP_PARTY);
        }
    }        

    /////////////////////////////////////////////////////////////////////////////////    

    void StmEnterGuidParty2()
    {
        // Same as StmEnterGuidParty except for the text index and the tracking label.
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 5, TUTORIAL_SERIF_POS_Y );
        tutorialMask.SetActive( false );

        TapJoyHelper.TrackEvent( "PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "強化未選択", string.Empty );
    }    

    void StmUpdateGuidParty2()
    {
        if( tutorialSerif.isFinish )
        {
            this.stm.ChangeStateImmediate(UITutorialClassPowerup.eState.TAP_PARTY);
        }
    }      

    /////////////////////////////////////////////////////////////////////////////////    

    void StmEnterTapParty()
    {
        // The returned button is dereferenced right away, so this relies on the party button being
        // found.
        var button = this.InitTapPartyButton();
        // Converts the button from the scene UI camera's world space to screen space, then into
        // the tutorial camera's world space, so the highlight lines up with the button even though
        // the two cameras differ.
        Camera uiCamera = SceneManager.Search().sceneRoot.transform.FindChild( "Camera(10)UI" ).GetComponent<Camera>();
        Vector3 pos = uiCamera.WorldToScreenPoint( button.transform.position );
        Vector3 mask_pos = this.tutorialCamera.ScreenToWorldPoint( pos );
        // The highlight box has a fixed size of 200 by 150, regardless of the button's size.
        this.tutorialAttention.SetUpByWorldPos( new Vector2( mask_pos.x, mask_pos.y), new Vector2(200f, 150f) );    
    }

    void StmUpdateTapParty()
    {
        // Waits every frame until the party button is clicked.
        if( m_tap_flag == false )
        {
            return;
        }

        // Cleared on every frame after the tap while the scene change is still pending.
        this.tutorialAttention.Clear();

        var sm_inst = SceneManager.Search();

        // Advances only once the fade has ended and the party scene is the active scene, so the
        // next button is looked up in the loaded scene.
        if( !sm_inst.blinderPanel.IsFade() &&
            SceneRoot.GetSceneName() == "SelectContent" )
        {
            this.stm.ChangeState(UITutorialClassPowerup.eState.GUID_CLASS_POWERUP);
        }
    }      
    
    /////////////////////////////////////////////////////////////////////////////////    

    void StmEnterGuidClassPowerup()
    {
    }

    /// <summary>
    /// A pass-through state: it moves on at the first update, with nothing done on entry.
    /// </summary>
    void StmUpdateGuidClassPowerup()
    {
        this.stm.ChangeStateImmediate(UITutorialClassPowerup.eState.TAP_CLASS_POWERUP);
    }      
    
    /////////////////////////////////////////////////////////////////////////////////    

    void StmEnterTapClassPowerup()
    {
        // Uses the button's localPosition directly rather than converting it between cameras as
        // the other helpers do. The highlight size is fixed at 480 by 150.
        this.InitTapClassPowerupButton();
    }

    void StmUpdateTapClassPowerup()
    {
        // Waits until the class powerup button is clicked.
        if( m_tap_flag == false )
        {
            return;
        }

        // The mask is turned on while the powerup scene loads and turned off again by
        // StmEnterClassPowerupDesc1.
        tutorialMask.SetActive( true );
        this.tutorialAttention.Clear();

        var sm_inst = SceneManager.Search();

        // Advances only when the fade has ended and the scene name is ClassPowerUp.
        if( !sm_inst.blinderPanel.IsFade() &&
            SceneRoot.GetSceneName() == "ClassPowerUp" )
        {
            this.stm.ChangeState(UITutorialClassPowerup.eState.CLASS_POWERUP_DESC_1);
        }
    }      
    
    /////////////////////////////////////////////////////////////////////////////////    
 
    void StmEnterClassPowerupDesc1()
    {
        // This state is also the start state when the tutorial begins outside the world map.
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y );
        tutorialMask.SetActive( false );

        TapJoyHelper.TrackEvent( "PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "クラス強化画面", string.Empty );
    }

    void StmUpdateClassPowerupDesc1()
    {
        if( tutorialSerif.isFinish )
        {
            this.stm.ChangeStateImmediate(UITutorialClassPowerup.eState.CHECK_HERO);
        }
    }      

    /////////////////////////////////////////////////////////////////////////////////   

    void StmEnterCheckHero()
    {
        // Highlights the hero icon whose sprite name contains "48", and stops the hero list from
        // scrolling.
        this.InitSelectTarget();
    }

    void StmUpdateCheckHero()
    {
        // The popup is looked up every frame because it appears some time after the icon tap.
        var root = GameObject.FindGameObjectWithTag("SceneRoot");
        var popup = root.GetComponentInChildren<PopupHeroClassUpConfirmation>();

        // A tap alone is not enough: the state waits until the confirmation popup exists under the
        // scene root, so the later helpers can find its buttons.
        if( m_tap_flag == true && popup)
        {
            this.tutorialAttention.Clear();
            tutorialMask.SetActive( true );

            // ポップアップを開く
            this.stm.ChangeState(UITutorialClassPowerup.eState.OPEN_POP);
        }
    }

    /////////////////////////////////////////////////////////////////////////////////  

    void StmEnterOpenPop()
    {
        // Gives the popup one second to open. At 60 frames per second, that is about 60 updates.
        m_wait_time = 1.0f;

        TapJoyHelper.TrackEvent( "PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "強化画面ポップ", string.Empty );
    }

    void StmUpdateOpenPop()
    {
        // Counts down real frame time. The mask, turned on in StmUpdateCheckHero, stays active for
        // the whole wait.
        m_wait_time -= Time.deltaTime;

        // The first frame where the remainder reaches zero or less ends the wait. For example, 1.0
        // minus sixty steps of 0.0167 falls just below zero.
        if( m_wait_time <= 0.0f )
        {
            tutorialMask.SetActive( false );

            this.stm.ChangeStateImmediate(UITutorialClassPowerup.eState.POWERUP_DESC);
        }
    }

    /////////////////////////////////////////////////////////////////////////////////          

    void StmEnterPowerupDesc()
    {
        // Dialogue 30 runs with the popup open and the mask off.
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 30, TUTORIAL_SERIF_POS_Y );
    }

    void StmUpdatePowerupDesc()
    {
        if( tutorialSerif.isFinish )
        {
            // Reactivated before moving on, since the next state shows another dialogue line.
            this.tutorialSerif.targetTransform.SetActive(true);
            this.stm.ChangeState(UITutorialClassPowerup.eState.CHECK_MATERIAL);
        }
    }

    /////////////////////////////////////////////////////////////////////////////////  

    void StmEnterCheckMaterial()
    {
        // The dialogue and the material highlight are set up together, so the player reads the
        // text while the material frame is highlighted.
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 40, TUTORIAL_SERIF_POS_Y );

        // FocusMaterial places the highlight at a fixed position, not at the frame's position.
        this.FocusMaterial();
    }

    void StmUpdateCheckMaterial()
    {
        // The frame highlight is removed only when the text ends, before TAP_MATERIAL places a new
        // highlight on the first material icon.
        if( tutorialSerif.isFinish )
        {
            this.tutorialAttention.Clear();            
            this.stm.ChangeStateImmediate(UITutorialClassPowerup.eState.TAP_MATERIAL);
        }
    }

    /////////////////////////////////////////////////////////////////////////////////      

    void StmEnterTapMaterial()
    {
        // Targets ItemIcon0, the first required material slot in the confirmation popup.
        this.InitTargetMaterial();
    }

    void StmUpdateTapMaterial()
    {
        if( m_tap_flag == false )
        {
            return;
        }

        this.tutorialAttention.Clear();
        // The item info popup opened by this tap is given time to appear in OPEN_WAIT.
        this.stm.ChangeState(UITutorialClassPowerup.eState.OPEN_WAIT);
    }

    /////////////////////////////////////////////////////////////////////////////////

    void StmEnterOpenWait()
    {
        // A one-second wait with the mask on, for the item info popup to open.
        m_wait_time = 1.0f;
        tutorialMask.SetActive( true );

        TapJoyHelper.TrackEvent( "PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "素材ポップ", string.Empty );
    }

    void StmUpdateOpenWait()
    {
        m_wait_time -= Time.deltaTime;

        // Drops the mask once the countdown reaches zero, and only then shows the material
        // explanation.
        if( m_wait_time <= 0.0f )
        {
            tutorialMask.SetActive( false );
            this.stm.ChangeState(UITutorialClassPowerup.eState.MATERIAL_DESC);
        }
    }
    /////////////////////////////////////////////////////////////////////////////////  

    void StmEnterMaterialDesc()
    {
        // Dialogue 50 explains the material while the item info popup is open.
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 50, TUTORIAL_SERIF_POS_Y );
    }

    void StmUpdateMaterialDesc()
    {
        if( tutorialSerif.isFinish )
        {
            this.stm.ChangeState(UITutorialClassPowerup.eState.TAP_CLEAR_MAT);
        }
    }      

    /////////////////////////////////////////////////////////////////////////////////  

    void StmEnterTapClearMat()
    {
        // Highlights the item info popup's close button; the flow continues once it is tapped.
        this.InitMatClear();
    }

    void StmUpdateTapClearMat()
    {
        if( m_tap_flag == false )
        {
            return;
        }

        this.tutorialAttention.Clear();
        // No wait follows the close tap, unlike the taps that open popups.
        this.stm.ChangeState(UITutorialClassPowerup.eState.CLASS_POWERUP_DESC_2);
    }

    /////////////////////////////////////////////////////////////////////////////////  

    void StmEnterClassPowerupDesc2()
    {
        // Dialogue 60 is followed by dialogue 70 in PRESENT_ITEM, and then dialogue 80 in
        // CHECK_OK, before any further tap is asked for.
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 60, TUTORIAL_SERIF_POS_Y );
    }

    void StmUpdateClassPowerupDesc2()
    {
        if( tutorialSerif.isFinish )
        {
            this.tutorialSerif.targetTransform.SetActive(true);
            this.stm.ChangeState(UITutorialClassPowerup.eState.PRESENT_ITEM);
        }
    }      

    /////////////////////////////////////////////////////////////////////////////////     

    void StmEnterPresentItem()
    {
        // The seventh dialogue step; it needs no tap target.
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 70, TUTORIAL_SERIF_POS_Y );
    }

    void StmUpdatePresentItem()
    {
        if( tutorialSerif.isFinish )
        {
            this.tutorialSerif.targetTransform.SetActive(true);
            this.stm.ChangeState(UITutorialClassPowerup.eState.CHECK_OK);
        }
    }      

    /////////////////////////////////////////////////////////////////////////////////      

    void StmEnterCheckOk()
    {
        // After this text, the Next button of the confirmation popup is highlighted.
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 80, TUTORIAL_SERIF_POS_Y );
    }

    void StmUpdateCheckOk()
    {
        if( tutorialSerif.isFinish )
        {
            this.stm.ChangeStateImmediate(UITutorialClassPowerup.eState.TAP_OK);
        }
    }      

    /////////////////////////////////////////////////////////////////////////////////  

    void StmEnterTapOk()
    {
        // true selects the popup's Next button; CLOSE_POP later passes false to target Back
        // instead.
        this.InitTargetConfirm(true);
    }

    void StmUpdateTapOk()
    {
        if( m_tap_flag == false )
        {
            return;
        }

        // The mask is turned on while the powerup runs, and dropped in StmUpdateWaitExec once the
        // completion effect has finished.
        tutorialMask.SetActive( true );
        this.tutorialAttention.Clear();
        this.stm.ChangeState(UITutorialClassPowerup.eState.WAIT_EXEC);
    }

    /////////////////////////////////////////////////////////////////////////////

    void StmEnterWaitExec()
    {
        // A minimum wait of three seconds. It must have run out, and the completion effect must
        // have finished, before the step advances.
        m_wait_time = 3.0f;
    }

    void StmUpdateWaitExec()
    {
        m_wait_time -= Time.deltaTime;
        // Polled every frame until the completion popup is open and its effect reports finished.
        var popups = PopupListManager.instance.FindPopup<PopupHeroClassUpComplete>();

        // If the effect finishes before the three seconds have run out, the countdown keeps going
        // and the check repeats each frame. If the three seconds run out first, the step advances
        // on the frame the effect finishes.
        if( popups != null && popups.Length > 0 && popups[0].IsFinishClassUpEffect() )
        {
            // endFlag is set here, before the remaining states run.
            if( m_wait_time <= 0.0f )
            {
                this.endFlag = true;

                TapJoyHelper.TrackEvent( "PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "強化開始", string.Empty );

                tutorialMask.SetActive( false );
                this.stm.ChangeStateImmediate(UITutorialClassPowerup.eState.EXEC_CLASS_POWERUP);
            }   
        }

        // Runs every frame, even on the frame that just changed state. If the scene root's name is
        // no longer ClassPowerUp, both end flags are raised.
        bool bStereotyped = ( SceneManager.Search().sceneRoot != null && 
                              SceneManager.Search().sceneRoot.name != "ClassPowerUp" );

        if( bStereotyped )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;
        }
    }          
    
    /////////////////////////////////////////////////////////////////////////////////

    void StmEnterExecClassPowerup()
    {
        // Highlights the Ok button of the completion popup at the collider's own size.
        this.InitExecClassPowerup();         
    }

    void StmUpdateExecClassPowerup()
    {
        if( m_tap_flag == false )
        {
            return;
        }

        this.tutorialAttention.Clear();
        // Set each frame after the tap until the completion popup is gone.
        tutorialMask.SetActive( true );

        var popups = PopupListManager.instance.FindPopup<PopupHeroClassUpComplete>();

        // Advances only once no completion popup is found, meaning the Ok tap has closed it.
        if( popups.Length <= 0 )
        {
            this.stm.ChangeState(UITutorialClassPowerup.eState.FINISH_CLASS_POWERUP);
        }
    }          
    
    /////////////////////////////////////////////////////////////////////////////////

    void StmEnterFinishClassPowerup()
    {
        // The mask is turned off so the dialogue after the powerup can be read.
        tutorialMask.SetActive( false );

        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 90, TUTORIAL_SERIF_POS_Y );
    }

    void StmUpdateFinishClassPowerup()
    {
        if( tutorialSerif.isFinish )
        {
            this.stm.ChangeStateImmediate(UITutorialClassPowerup.eState.CLOSE_POP);
        }
    }      
    
    /////////////////////////////////////////////////////////////////////////////////

    void StmEnterClosePop()
    {
        // false selects the Back button, so the last tap closes the confirmation popup.
        this.InitTargetConfirm(false);
    }

    void StmUpdateClosePop()
    {
        if( m_tap_flag == false )
        {
            return;
        }

        this.tutorialAttention.Clear();
        // Moves straight to the last line; no popup wait follows the Back tap.
        this.stm.ChangeStateImmediate(UITutorialClassPowerup.eState.LAST_SERIF);
    }

    /////////////////////////////////////////////////////////////////////////////////  
    void StmEnterLastSerif()
    {
        // Dialogue 100 is the last line of the tutorial.
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 100, TUTORIAL_SERIF_POS_Y );
    }

    void StmUpdateLastSerif()
    {
        // Repeated every frame of the last line. A missing scene root or scroll view ends the
        // tutorial at once.
        var scrView = GameObject.FindGameObjectWithTag("SceneRoot");
        if( ((System.Object)scrView) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("scene_rootが行方不明\n");
            return;
        }

        // This is the hero list that InitSelectTarget froze by disabling its scroll view.
        var scrView2 = scrView.transform.FindChild("Camera(10)UI/Panel(02)UI/All/SelectHero/HeroIconArea/ScrollView");
        if( ((System.Object)scrView2) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("Camera(10)UI/Panel(02)UI/All/SelectHero/HeroIconArea/ScrollView/Anchor/Gridが行方不明\n");
            return;
        }

        // Scrolling is turned back on for the player after the tutorial.
        var scrView3 = scrView2.GetComponent<UIScrollView>();
        scrView3.enabled = true;
        // Runs on every frame of this state, registering the long press on the matching icon each
        // time.
        this.SetTarget();

        // The state changes only when the last dialogue line has finished.
        if( tutorialSerif.isFinish )
        {
            this.stm.ChangeState(UITutorialClassPowerup.eState.FINISH);
            // Raised alongside the change to FINISH, which has no handlers.
            UITutorialManager.controllerDestroyFlag = true;

            TapJoyHelper.TrackEvent( "PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "強化チュートリアル終了", string.Empty );
        }
    }

    /////////////////////////////////////////////////////////////////////////////////

    void InitTapClassPowerupButton() // クラス強化ボタンを探す
    {
        // Failure at either lookup raises both end flags and returns before any click is wired.
        var scrView = GameObject.FindGameObjectWithTag("SceneRoot");
        if( ((System.Object)scrView) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("scene_rootが行方不明\n");
            return;
        }

        // The path is relative to the scene root found by tag.
        var toggle = scrView.transform.FindChild("Camera(10)UI/Panel(02)UI/Buttons/ClassPowerUp");
        if( ((System.Object)toggle) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("Camera(10)UI/Panel(02)UI/Buttons/ClassPowerUpが行方不明\n");
            return;
        }

        // The click delegate is added to the button's own onClick list, next to its normal
        // handler, so the button keeps its usual behaviour.
        var btn = toggle.gameObject.GetComponent<UIButton>();
        btn.onClick.Add(new EventDelegate (()=>
        {
            this.OnTap();
        }));

        // The flag is reset after wiring, so a click left over from the earlier step does not
        // count.
        m_tap_flag = false;
        // The highlight is centred on the button's local position; its size is fixed at 480 by
        // 150.
        this.tutorialAttention.SetUp((Vector2)toggle.localPosition, new Vector2(480f, 150f));
    }

    void InitSelectTarget() // ターゲットを選ぶ
    {
        // Both lookups must succeed before the grid is scanned.
        var scrView = GameObject.FindGameObjectWithTag("SceneRoot");
        if( ((System.Object)scrView) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("scene_rootが行方不明\n");
            return;
        }

        var grid = scrView.transform.FindChild("Camera(10)UI/Panel(02)UI/All/SelectHero/HeroIconArea/ScrollView/Anchor/Grid");

        if( ((System.Object)grid) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("Camera(10)UI/Panel(02)UI/All/SelectHero/HeroIconArea/ScrollView/Anchor/Gridが行方不明\n");
            return;
        }

        // The grid's grandparent, the ScrollView node, is disabled so the list cannot scroll away
        // from the highlight, which is placed only once here. StmUpdateLastSerif enables it again.
        var scrView2 = grid.parent.parent.GetComponent<UIScrollView>();
        scrView2.enabled = false;

        // The scan stops at the first child whose sprite name contains "48"; if none matches,
        // nothing is wired and no highlight is set.
        foreach (Transform child in grid.transform)
        {
            var btn = child.GetComponent<UIButton>();
            var sprName = child.FindChild("Hero/Sprite").gameObject.GetComponent<UISprite>().spriteName; // スプライト名取得
            // IndexOf returns -1 only when the substring is missing, so "48" may occur anywhere in
            // the name.
            if( sprName.IndexOf("48") != -1) // 含まれているか調べる
            {
                // この画像を含んでいれば、当たり
                btn.onClick.Add(new EventDelegate (()=>
                {
                    this.OnTap();
                }));

                // マスク(クラス強化が選択される場所)
                Camera uiCamera = SceneManager.Search().sceneRoot.transform.FindChild( "Camera(10)UI" ).GetComponent<Camera>();
                // The same two-camera conversion as in StmEnterTapParty, so the highlight lands
                // over the icon on the tutorial camera.
                Vector3 pos = uiCamera.WorldToScreenPoint( btn.transform.position );
                Vector3 mask_pos = this.tutorialCamera.ScreenToWorldPoint( pos );

                // The collider size decides the highlight size, so the highlight matches the
                // clickable area.
                Vector3 colider = btn.GetComponent<BoxCollider>().size;

                // Scaled by 1.5 for a margin. For example, a 100 by 120 collider gives a 150 by
                // 180 highlight.
                this.tutorialAttention.SetUpByWorldPos( new Vector2( mask_pos.x, mask_pos.y), new Vector2( colider.x*1.5f, colider.y*1.5f ));

                // 終了
                break;
            }
        }

        // Reset even when no icon matched, in which case CHECK_HERO waits until some later OnTap
        // call.
        m_tap_flag = false;
    }

    void InitTargetMaterial()
    {
        var scrView = GameObject.FindGameObjectWithTag("SceneRoot");
        if( ((System.Object)scrView) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("scene_rootが行方不明\n");
            return;
        }

        // The confirmation popup must already be open; CHECK_HERO checked that before moving on.
        var popup_nd = scrView.GetComponentInChildren<PopupHeroClassUpConfirmation>();
        if( ((System.Object)popup_nd) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("ポップアップが行方不明\n");
            return;
        }

        // ポップアップの前のUI無効化
        this.Popup0Mask(popup_nd);

        // ItemIcon0 is the first material slot; the other slots are not wired.
        var btn_nd = popup_nd.transform.FindChild("TransformObject/RequireMaterials/Items/ItemAttach/ItemIcon0");
        if( ((System.Object)btn_nd) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("TransformObject/RequireMaterials/Items/ItemAttach/ItemIcon0が行方不明\n");
            return;
        }

        var btn = btn_nd.gameObject.GetComponent<UIButton>();
        btn.onClick.Add(new EventDelegate (()=>
        {
            this.OnTap();
        }));            
        
        // マスク(対象)
        Camera uiCamera = SceneManager.Search().sceneRoot.transform.FindChild( "Camera(10)UI" ).GetComponent<Camera>();
        Vector3 pos = uiCamera.WorldToScreenPoint( btn.transform.position );
        Vector3 mask_pos = this.tutorialCamera.ScreenToWorldPoint( pos );

        // The collider size sets the highlight box, scaled below.
        Vector3 mask_size = btn.GetComponent<BoxCollider>().size;

        // Scaled by 1.25. For example, a 96 by 96 collider gives a 120 by 120 highlight.
        this.tutorialAttention.SetUpByWorldPos( new Vector2( mask_pos.x, mask_pos.y), new Vector2( mask_size.x*1.25f, mask_size.y*1.25f));            
        m_tap_flag = false;
    }

    void InitMatClear()
    {
        // ターゲットを探す   
        var scrView = GameObject.FindGameObjectWithTag("SceneRoot");
        if( ((System.Object)scrView) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("scene_rootが行方不明\n");
            return;
        }

        // This looks for the item info popup opened by the material tap, not for the confirmation
        // popup.
        var popup_nd = scrView.GetComponentInChildren<PopupItemInfo>();
        if( ((System.Object)popup_nd) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("ポップアップが行方不明\n");
            return;
        }

        // ポップアップの前のUI無効化
        this.Popup0Mask(popup_nd);

        // The close button path is inside the popup's Detailed node.
        var btn_nd = popup_nd.transform.FindChild("TransformObject/Detailed/CloseButton");
        if( ((System.Object)btn_nd) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("TransformObject/Detailed/CloseButtonが行方不明\n");
            return;
        }

        var btn = btn_nd.gameObject.GetComponent<UIButton>();
        btn.onClick.Add(new EventDelegate (()=>
        {
            this.OnTap();
        }));            
        
        // マスク(対象)
        Camera uiCamera = SceneManager.Search().sceneRoot.transform.FindChild( "Camera(10)UI" ).GetComponent<Camera>();
        Vector3 pos = uiCamera.WorldToScreenPoint( btn.transform.position );
        Vector3 mask_pos = this.tutorialCamera.ScreenToWorldPoint( pos );

        Vector3 mask_size = btn.GetComponent<BoxCollider>().size;

        // The highlight uses the collider size unscaled.
        this.tutorialAttention.SetUpByWorldPos( new Vector2( mask_pos.x, mask_pos.y), new Vector2( mask_size.x, mask_size.y));            
        m_tap_flag = false;
    }

    void InitTargetConfirm( bool _is_next )
    {
        // ターゲットを探す   
        var scrView = GameObject.FindGameObjectWithTag("SceneRoot");
        if( ((System.Object)scrView) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("scene_rootが行方不明\n");
            return;
        }

        // The same confirmation popup is used both for the Next tap and for the final Back tap.
        var popup_nd = scrView.GetComponentInChildren<PopupHeroClassUpConfirmation>();
        if( ((System.Object)popup_nd) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("ポップアップが行方不明\n");
            return;
        }

        // ポップアップの前のUI無効化
        this.Popup0Mask(popup_nd);

        Transform btn_nd;
        // The two branches differ only in the child path and the log text; both leave without
        // wiring when the node is missing.
        if(_is_next == true)
        {
            btn_nd = popup_nd.transform.FindChild("TransformObject/Buttons/Next");
            if( ((System.Object)btn_nd) == (System.Object)null )
            {
                this.endFlag = true;
                UITutorialManager.controllerDestroyFlag = true;

                Debug.Log("TransformObject/Buttons/Nextが行方不明\n");
                return;
            }
        }
        else
        {
            btn_nd = popup_nd.transform.FindChild("TransformObject/Buttons/Back");
            if( ((System.Object)btn_nd) == (System.Object)null )
            {
                this.endFlag = true;
                UITutorialManager.controllerDestroyFlag = true;

                Debug.Log("TransformObject/Buttons/Backが行方不明\n");
                return;
            }
        }
        var btn = btn_nd.gameObject.GetComponent<UIButton>();
        btn.onClick.Add(new EventDelegate (()=>
        {
            this.OnTap();
        }));            
        
        // マスク(対象)
        Camera uiCamera = SceneManager.Search().sceneRoot.transform.FindChild( "Camera(10)UI" ).GetComponent<Camera>();
        Vector3 pos = uiCamera.WorldToScreenPoint( btn.transform.position );
        Vector3 mask_pos = this.tutorialCamera.ScreenToWorldPoint( pos );

        Vector3 mask_size = btn.GetComponent<BoxCollider>().size;

        // Scaled by 1.1. For example, a 200 by 80 collider gives 220 by 88.
        this.tutorialAttention.SetUpByWorldPos( new Vector2( mask_pos.x, mask_pos.y), new Vector2( mask_size.x*1.1f, mask_size.y*1.1f));            
        m_tap_flag = false;
    }

    void InitExecClassPowerup()
    {
        var scrView = GameObject.FindGameObjectWithTag("SceneRoot");
        if( ((System.Object)scrView) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("scene_rootが行方不明\n");
            return;
        }

        // Found under the scene root; StmUpdateWaitExec has already checked through
        // PopupListManager that the popup exists.
        var popup_nd = scrView.GetComponentInChildren<PopupHeroClassUpComplete>();
        if( ((System.Object)popup_nd) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("ポップアップが行方不明\n");
            return;
        }

        // ポップアップの前のUI無効化
        this.Popup0Mask(popup_nd);

        // The Button/Ok path differs from the Buttons/Next path of the confirmation popup.
        var btn_nd = popup_nd.transform.FindChild("TransformObject/Button/Ok");
        if( ((System.Object)btn_nd) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("TransformObject/Button/Okが行方不明\n");
            return;
        }

        var btn = btn_nd.gameObject.GetComponent<UIButton>();
        btn.onClick.Add(new EventDelegate (()=>
        {
            this.OnTap();
        }));
        
        // マスク(対象)
        Camera uiCamera = SceneManager.Search().sceneRoot.transform.FindChild( "Camera(10)UI" ).GetComponent<Camera>();
        Vector3 pos = uiCamera.WorldToScreenPoint( btn.transform.position );
        Vector3 mask_pos = this.tutorialCamera.ScreenToWorldPoint( pos );

        Vector3 mask_size = btn.GetComponent<BoxCollider>().size;

        // The highlight uses the collider size unscaled.
        this.tutorialAttention.SetUpByWorldPos( new Vector2( mask_pos.x, mask_pos.y), new Vector2( mask_size.x, mask_size.y));            

        m_tap_flag = false;
    }

    // パーティーボタンを探してタップを待つ
    UIButton InitTapPartyButton()
    {
        // Unlike the other helpers, this one returns the button, or null on failure, so the caller
        // can place the highlight itself.
        var scrView = GameObject.FindGameObjectWithTag("SceneRoot");
        if( ((System.Object)scrView) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("scene_rootが行方不明\n");
            return null;
        }

        // The party button is looked up under the bottom-left button group of the world map UI.
        var toggle = scrView.transform.FindChild("Camera(10)UI/Panel(02)UI/ButtonsBottomLeft/Party");
        if( ((System.Object)toggle) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("Camera(10)UI/Panel(02)UI/ButtonsBottomLeft/Partyが行方不明\n");
            return null;
        }

        var btn = toggle.gameObject.GetComponent<UIButton>();
        btn.onClick.Add(new EventDelegate (()=>
        {
            this.OnTap();
        }));

        // The flag is reset after the click is wired, as in the other helpers.
        m_tap_flag = false;

        // The highlight is placed by StmEnterTapParty, not here.
        return btn;
    }

    /////////////////////////////////////////////////////////////////////////////////
    //////
    ////// コールバック
    //////
    /////////////////////////////////////////////////////////////////////////////////

    void OnTap()
    {
        // Shared by every wired button, so the flag does not record which button was tapped; each
        // state reads it only after wiring its own target.
        m_tap_flag = true;
    }

    /////////////////////////////////////////////////////////////////////////////////
    //////
    ////// その他
    //////
    /////////////////////////////////////////////////////////////////////////////////


    // 素材をフォーカス
    void FocusMaterial()
    {
        var scrView = GameObject.FindGameObjectWithTag("SceneRoot");
        if( ((System.Object)scrView) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("scene_rootが行方不明\n");
            return;
        }

        // Needs the open confirmation popup. A missing popup or frame ends the tutorial.
        var popup_nd = scrView.GetComponentInChildren<PopupHeroClassUpConfirmation>();
        if( ((System.Object)popup_nd) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("ポップアップが行方不明\n");
            return;
        }

        // The frame is used only for its size; its position is not read.
        var frame = popup_nd.transform.FindChild("TransformObject/RequireMaterials/ItemFrame");
        if( ((System.Object)frame) == (System.Object)null )
        {
            this.endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;

            Debug.Log("TransformObject/RequireMaterials/ItemFrameが行方不明\n");
            return;
        }

        // The highlight grows from the sprite's localSize.
        var frame_spr = frame.GetComponent<UISprite>();

        // Fixed centre (0, -117) in the highlight's own coordinates, with a size of the frame plus
        // 80 by 130. For example, a 400 by 100 frame gives 480 by 230.
        this.tutorialAttention.SetUp( new Vector2( 0, -117 ), 
            new Vector2( frame_spr.localSize.x+80, frame_spr.localSize.y+130 ), false, false );
    }

    void SetTarget()
    {
        // Called from StmUpdateLastSerif every frame. Failures here set only endFlag, not
        // controllerDestroyFlag.
        var scrView = GameObject.FindGameObjectWithTag("SceneRoot");
        if( ((System.Object)scrView) == (System.Object)null )
        {
            // Unlike the other helpers, this path does not raise the destroy flag.
            this.endFlag = true;
            Debug.Log("scene_rootが行方不明\n");
            return;
        }

        var grid = scrView.transform.FindChild("Camera(10)UI/Panel(02)UI/All/SelectHero/HeroIconArea/ScrollView/Anchor/Grid");

        if( ((System.Object)grid) == (System.Object)null )
        {
            this.endFlag = true;
            Debug.Log("Camera(10)UI/Panel(02)UI/All/SelectHero/HeroIconArea/ScrollView/Anchor/Gridが行方不明\n");
            return;
        }

        // The scroll view is kept enabled here, as StmUpdateLastSerif enabled it in the
        // same frame.
        var scrView2 = grid.parent.parent.GetComponent<UIScrollView>();
        scrView2.enabled = true;

        foreach (Transform child in grid.transform)
        {
            var sprName = child.FindChild("Hero/Sprite").gameObject.GetComponent<UISprite>().spriteName; // スプライト名取得
            if( sprName.IndexOf("48") != -1) // 含まれているか調べる
            {
                // The matching child is taken to carry IconWeapon, whose weaponData id is passed
                // to the info popup.
                var icon = child.GetComponent<IconWeapon>();

                // A long press plays the positive button sound and opens the hero info popup for
                // this icon's weapon id.
                icon.SetLongPress( new EventDelegate( () =>
                {
                    SoundUtil.PlaySE_PositiveButton();
                    PopupListManager.instance.Open<PopupHeroInfo>( icon.weaponData.id );
                }));
                // Only the first matching icon gets the long press, matching the icon that
                // InitSelectTarget chose.
                break;
            }
        }
    }
}
