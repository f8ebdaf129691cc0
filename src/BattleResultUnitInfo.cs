/*
 * Shows one unit's card on the result screen: a cloned battle model, its illustration, level,
 * experience gauge, stat gains and a class level-up button. Init copies the before and after
 * values from the server result, sizes the per-step experience increment and builds the visuals.
 * The owner then calls OnUpdate repeatedly; each call adds the increment to the displayed
 * experience and moves up a level each time a threshold from the level table is passed. It
 * finishes at the final experience, the level cap or the table's end, after which IsEnd returns
 * true. Skip jumps straight to the final values, and IsLevelUpJustNow reports a level-up animation
 * once.
 */
using UnityEngine;
using GameClass;

public class BattleResultUnitInfo : GMonoBehaviour {


    [SerializeField] GameObject m_parent_unit;

    [SerializeField] GameObject m_level_up;

    [SerializeField] UIButton m_btn_levelup;

    [SerializeField] UISprite m_unit_illust;
    [SerializeField] UISprite m_gauge;
    [SerializeField] UILabel m_next_level_exp;
    [SerializeField] UILabel m_name;
    [SerializeField] UILabel m_level;
    [SerializeField] UILabel m_class_level;

    public bool isLevelup { 
        get{ return m_is_levelup; }
    }
    
    int m_now_level;
    float m_now_exp;
    float m_add_exp;
    string m_ab_illust_path;
    bool m_is_win;
    bool m_is_favorite;
    bool m_is_levelup;
    /// <summary>
    /// Starts true so IsEnd reports finished before Init; Init sets it false before InitExpGauge,
    /// which may set it back when the level is already at the table's end.
    /// </summary>
    bool m_end_flag = true;
    Animator m_anm_level_up;
    Animator m_anm_total_up_param;
    CharacterParamRateTable m_level_data;
    BattleResultUnit m_result_data;
    GameObject m_unit_obj;
    UIAtlas m_illust_atlas;
    WeaponParams m_weapon_data;
    EventDelegate m_close_confirmation_popup_event;
	VoiceSoundController m_voice_sound_controller = null;

    /// <summary>
    /// Set by every level-up animation and cleared when IsLevelUpJustNow reads it.
    /// </summary>
    bool m_is_level_up_just_now = false;

    public void Init( TelvaTixBase _battle_unit_data, BattleResultUnit _unit_result_data, CharacterParamRateTable _unit_level_data, bool _is_win ){

        m_level_data = _unit_level_data;
        m_result_data = _unit_result_data;
        m_now_level = _unit_result_data.before.level;
        m_now_exp = _unit_result_data.before.exp;
        m_is_win = _is_win;
        // True whenever the level before and after differ; this gates the stat-gain animation at
        // the end of OnUpdate.
        m_is_levelup = (m_now_level == m_result_data.after.level)? false : true;

        m_name.text = _unit_result_data.before.name;
        m_level.text = m_now_level.ToString();
        m_next_level_exp.text = m_now_exp.ToString();

        // The server rate is read as a percentage, so 40 becomes a fill of 0.4.
        m_gauge.fillAmount = _unit_result_data.before_exp_bar_rate/100f;
        // param_rates is indexed by level minus one and need_total_exp is cumulative, so level 3
        // uses entries [2] and [3]; a level at or past the array length has no next entry and gets
        // no increment.
        if( m_now_level < m_level_data.param_rates.Length  ){
            var level_param = m_level_data.param_rates[ m_now_level - 1 ];
            var next_level_param = m_level_data.param_rates[ m_now_level ];
            var next_exp = next_level_param.need_total_exp;
            // At the final level the animated span runs from this level's start to the final
            // experience; otherwise it is the whole level. Multiplying by this frame's deltaTime
            // sets the rate: a span of 600 at 0.016 gives 9.6 per OnUpdate, about 63 calls.
            if( m_now_level >= m_result_data.after.level ){
                m_add_exp = ( m_result_data.after.exp - level_param.need_total_exp ) * Time.deltaTime;
            }else{
                m_add_exp = ( next_exp - level_param.need_total_exp ) * Time.deltaTime;
            }
            // A zero or negative span becomes 1 so the animation always advances.
            m_add_exp = ( m_add_exp <= 0 )? 1 : m_add_exp;
        }

        InitBattleUnit( _battle_unit_data );
        InitUnitIllust( _battle_unit_data );
        // Picks the owned weapon whose weapon_id matches the unit's, skipping entries with id 0;
        // when none matches the result is null and the level-up button stays disabled.
        m_weapon_data = System.Array.Find( ServerCache.cacheGameData.userWeapons,
            x => x.id != 0 && x.weapon_id == _battle_unit_data.m_player_data.weapon_id
        );
        // Until the CLASS_POWERUP tutorial flag is set, the level-up button and the class level
        // display are hidden.
        if( ServerCache.cacheGameData.tutorial.IsOnFlag( Tutorial.eFlags.CLASS_POWERUP ) == false ){
            m_btn_levelup.gameObject.SetActive( false );
            m_class_level.transform.parent.gameObject.SetActive( false );
        }else{
            if( m_btn_levelup != null ){
                m_btn_levelup.isEnabled = ( m_weapon_data != null )? m_weapon_data.canLevelUpBattleResult : false;
            }
            if( m_weapon_data != null ){
                m_class_level.text = m_weapon_data.level.ToString();
            }
        }

        // Must run after m_result_data is set, since it compares the before and after experience.
        InitFavoriteCharacter( _battle_unit_data.m_player_data.id );

        InitTotalUpParams();

        m_level_up.SetActive(false);

        // Searches inactive children too, because m_level_up was just deactivated.
        m_anm_level_up = m_level_up.GetComponentInChildren<Animator>(true);
        
        m_end_flag = false;

        InitExpGauge();
		
        if (m_weapon_data != null) {
            // The voice controller is only added when a weapon was found, and PlayVoice ignores
            // calls without it; unit_id is zero-padded to four digits, so 12 becomes "0012".
            m_voice_sound_controller = gameObject.AddComponent<VoiceSoundController> ();
            if (m_voice_sound_controller) {
                m_voice_sound_controller.Init (m_weapon_data.weapon_id, "Sounds/VOICE/Unit/" + m_weapon_data.unit_id.ToString("D4"));
            }
        }
    }
    
    void InitFavoriteCharacter (int unitId) {
        // The favourite marker appears only when experience rose and this is the user's favourite
        // unit; OnUpdate shows it once.
        if (m_result_data.before.exp < m_result_data.after.exp && unitId == ServerCache.cacheUserData.favorite_unit_id) {
            m_is_favorite = true;
        }
    }

    void InitTotalUpParams(){
        var t_obj = transform.Find("Pivot/UpParam");
        if( t_obj ){
            // Two simulators at the before and after levels; each label shows the difference with
            // a "+" prefix, and missing child objects or labels are skipped.
            UIParameterSimulator param_viewer = new UIParameterSimulator( m_weapon_data );
            param_viewer.SetUnitLevel( m_result_data.before.level );
            UIParameterSimulator total_param_viewer = new UIParameterSimulator( m_weapon_data );
            total_param_viewer.SetUnitLevel( m_result_data.after.level );
            m_anm_total_up_param = t_obj.GetComponent<Animator>();
            var t_hp = t_obj.Find("Hp/Lbl1_Hp");
            var t_attack = t_obj.Find("Atk/Lbl1_Atk");
            var t_def = t_obj.Find("Def/Lbl1_Def");
            if( t_hp ){
                var t_label = t_hp.GetComponent<UILabel>();
                if( t_label ){
                    int t_param = total_param_viewer.totalHp - param_viewer.totalHp;
                    t_label.text = "+" + OKUtility.ChangeParamToViewString( t_param );
                }
            }
            if( t_attack ){
                var t_label = t_attack.GetComponent<UILabel>();
                if( t_label ){
                    int t_param = total_param_viewer.totalBattlePower - param_viewer.totalBattlePower;
                    t_label.text = "+" + OKUtility.ChangeParamToViewString( t_param );
                }
            }
            if( t_def ){
                var t_label = t_def.GetComponent<UILabel>();
                if( t_label ){
                    int t_param = total_param_viewer.totalDef - param_viewer.totalDef;
                    t_label.text = "+" + OKUtility.ChangeParamToViewString( t_param );
                }
            }
        }
    }

    void InitExpGauge(){
        m_level.text = m_now_level.ToString();
        if( m_now_level < m_level_data.param_rates.Length ){
            var level_param = m_level_data.param_rates[ m_now_level - 1 ];
            var next_level_param = m_level_data.param_rates[ m_now_level ];
            var next_exp = next_level_param.need_total_exp;
            // The label shows experience left to the next level; the gauge is the fraction of this
            // level done, so start 100, next 300 and experience 150 give a label of 150 and a fill
            // of 0.25.
            var temp_exp = next_exp - Mathf.RoundToInt( m_now_exp );
            m_next_level_exp.text = temp_exp.ToString();
            m_gauge.fillAmount = ( m_now_exp - level_param.need_total_exp ) / ( (float)next_exp - level_param.need_total_exp );
            // At the level cap the gauge shows full with 0 remaining, but m_end_flag is left for
            // OnUpdate to set.
            if( m_now_level == m_result_data.after.level_max ){
                m_next_level_exp.text = "0";
                m_gauge.fillAmount = 1;
                m_level.text = m_now_level.ToString();
            }
        }else{
            m_next_level_exp.text = "0";
            m_gauge.fillAmount = 1;
            m_end_flag = true;
        }
    }

    void InitBattleUnit( TelvaTixBase _battle_unit_data ){
        var anim_direction = _battle_unit_data.moveDirection;
        // The copy is taken while the source faces RIGHT, and the source's own direction is
        // restored afterwards.
        _battle_unit_data.SetDirection( UnitBase.eMoveDirection.RIGHT );
        // The source Animator is disabled so the clone is created with a disabled Animator; it is
        // re-enabled below and started at time 0 on the chosen state.
        _battle_unit_data.GetComponentInChildren<EventReceiverPlayer>().gameObject.GetComponent<Animator>().enabled = false;
        m_unit_obj = GameObject.Instantiate(_battle_unit_data.GetComponentInChildren<EventReceiverPlayer>().gameObject ) as GameObject;
        _battle_unit_data.GetComponentInChildren<EventReceiverPlayer>().gameObject.GetComponent<Animator>().enabled = true;

        m_unit_obj.transform.SetParent( m_parent_unit.transform );

        m_unit_obj.transform.localPosition = Vector3.zero;
        m_unit_obj.transform.localRotation = Quaternion.identity;
        m_unit_obj.transform.localScale = Vector3.one;
        m_unit_obj.name = _battle_unit_data.name;

        _battle_unit_data.SetDirection( anim_direction );
        var anim = m_unit_obj.GetComponent<Animator>();
        anim.enabled = true;
        if( m_is_win ){
            anim.Play( "Btl_Win", 0, 0 );
        }else{
            anim.Play( "Btl_Idle", 0, 0 );
        }
    }

    void InitUnitIllust( TelvaTixBase _battle_unit_data ){
        m_ab_illust_path = null;
        // The bundle is opened, and its path recorded, only when it was not already open, so
        // OnDestroy closes only bundles this card opened.
        if( ! ResourceManager.IsOpenAB( _battle_unit_data.m_player_data.unitIconABPath ) ){
            ResourceManager.OpenAB( _battle_unit_data.m_player_data.unitIconABPath );
            m_ab_illust_path = _battle_unit_data.m_player_data.unitIconABPath;
        }
        m_illust_atlas = ResourceManager.LoadToAB<UIAtlas>( _battle_unit_data.m_player_data.unitIconABPath, _battle_unit_data.m_player_data.unitIconABName, true );
        if( m_illust_atlas != null ){
            m_unit_illust.atlas = m_illust_atlas;
            m_unit_illust.spriteName = _battle_unit_data.m_player_data.unitIconABName;
        }
        
    }

    // Use this for initialization
    void Start(){
    }

    public void OnUpdate(){
        // Cleared immediately so the favourite marker is activated on only the first call.
        if( m_is_favorite ){ 
            m_is_favorite = false;
            var fav_chara_for_result = transform.Find( "Pivot/FavoriteCharacter" );
            if( fav_chara_for_result ) {
                fav_chara_for_result.gameObject.SetActive( true );
            }
        }
        if( ! m_end_flag ){
            m_level.text = m_now_level.ToString();
            if( m_now_level < m_level_data.param_rates.Length  ){
                var level_param = m_level_data.param_rates[ m_now_level - 1 ];
                var next_level_param = m_level_data.param_rates[ m_now_level ];
                var need_exp = next_level_param.need_total_exp;
                // At the final level, experience grows until its rounded value reaches the
                // result's experience, then it is clamped and the animation ends.
                if( m_now_level >= m_result_data.after.level ){
                    m_now_exp += m_add_exp;
                    int t_now_exp = Mathf.RoundToInt( m_now_exp );                    
                    if( t_now_exp >= m_result_data.after.exp ){
                        m_now_exp = m_result_data.after.exp;
                        m_end_flag = true;
                    }
                }else{
                    m_now_exp += m_add_exp;
                    int t_now_exp = Mathf.RoundToInt( m_now_exp );
                    // Passing the threshold raises the level, plays the level-up animation and
                    // resizes the increment for the new level. m_now_exp is not reset, so any
                    // overshoot carries over. Reaching the table's end jumps to the final
                    // experience and ends.
                    if( t_now_exp >= next_level_param.need_total_exp ){
                        m_now_level ++;
                        SetLevelUpAnm();
                        if( m_now_level < m_level_data.param_rates.Length  ){
                            level_param = m_level_data.param_rates[ m_now_level - 1 ];
                            next_level_param = m_level_data.param_rates[ m_now_level ];
                            need_exp = next_level_param.need_total_exp;
                            m_add_exp = ( need_exp - level_param.need_total_exp ) * Time.deltaTime;
                            m_add_exp = ( m_add_exp <= 0 )? 1 : m_add_exp;
                        }else{
                            m_now_exp = m_result_data.after.exp;
                            m_end_flag = true;
                        }
                    }
                }
                // After a level-up, level_param and need_exp already refer to the new level, so
                // the label and gauge use its span.
                int t_next_level_exp = need_exp - Mathf.RoundToInt( m_now_exp );
                m_next_level_exp.text = t_next_level_exp.ToString();
                m_gauge.fillAmount = ( m_now_exp - level_param.need_total_exp ) / ( (float)need_exp - level_param.need_total_exp );
                //キャップ開放前のレベルに達した時
                if( m_now_level == m_result_data.after.level_max ){
                    m_next_level_exp.text = "0";
                    m_gauge.fillAmount = 1;
                    m_level.text = m_now_level.ToString();
                    m_end_flag = true;
                }
                // The stat-gain animation plays once, on the call that ends the animation, and
                // only if the level changed.
                if( m_end_flag && m_is_levelup ){
                    SetTotalUpAnm();
                }
            }else{
                m_next_level_exp.text = "0";
                 m_gauge.fillAmount = 1;
                m_end_flag = true;
            }
        }
    }

    void SetLevelUpAnm(){
        m_level_up.SetActive( true );
        m_anm_level_up.Play( "CharaLvUp", 0, 0 );
        m_is_level_up_just_now = true;
    }
    
    void SetTotalUpAnm(){
        m_anm_total_up_param.gameObject.SetActive( true );
        m_anm_total_up_param.Play( "Result_PramUp", 0, 0 );
    }
    
	public void PlayVoice (VoiceSoundController.VoiceId _voice_id) {
		if (m_voice_sound_controller == null) {
			return;
		}

		if (m_voice_sound_controller != null) {
			m_voice_sound_controller.PlayVoice (_voice_id);
		}
	}

    public void Skip(){
        // The animations play only when the level still differs from the final one. Because
        // experience is set to the final value, the next OnUpdate reaches its end condition in a
        // single call.
        if( m_now_level != m_result_data.after.level ){
            SetLevelUpAnm();
            SetTotalUpAnm();
        }
        m_now_exp = m_result_data.after.exp;
        m_now_level = m_result_data.after.level;
    }

    void OnDestroy(){
        if( m_illust_atlas != null ) {
            m_illust_atlas = null;
        }
        // Closes only a bundle that InitUnitIllust opened itself.
        if( m_ab_illust_path != null ){
            ResourceManager.CloseAB( m_ab_illust_path );
        }
        GlobalObject.RequestGC();
    }

    public bool IsEnd(){
        return m_end_flag;
    }

    public void OnPressClassLevelUp(){
        // Presses are ignored unless this card's popup is the active one or no popup is open, and
        // also once the parent BattleResultUnitLevelUp reports IsEnd.
        if( PopupListManager.instance.IsActivePopupORNothingActivePopup( PopupListManager.FindParentPopup( transform ) ) == false ) return;
        if( GetComponentInParent< BattleResultUnitLevelUp>().IsEnd() ) return;
        SoundUtil.PlaySE_PositiveButton();
        //キャラクラスの時は前提条件を満たしているかで演出を変える
        //クラスアップ可能ならと不可能なら
        if( m_weapon_data.canPlayQuest ){
            var popup = PopupListManager.instance.Open<PopupHeroEvolutionConfirmation>( m_weapon_data );
            popup.LockQuestButton( true );
            popup.SetShowSmallItemInfo( true );
            popup.SetCloseEvent(new EventDelegate(() => {
                if( m_close_confirmation_popup_event != null ){
                    m_close_confirmation_popup_event.Execute();
                }
            }));
        }else{
            var popup = PopupListManager.instance.Open<PopupHeroClassUpConfirmation>( m_weapon_data );
            popup.LockQuestButton( true );
            popup.SetShowSmallItemInfo( true );
            popup.SetCloseEvent(new EventDelegate(() => {
                if( m_close_confirmation_popup_event != null ){
                    m_close_confirmation_popup_event.Execute();
                }
            }));
        }
    }

    public void OnUpdatedCanClassup(){
        CalculatePressableLvelupButton();
    }

    /// <summary>
    /// Re-reads canLevelUpBattleResult after the class state changes; the class level label is
    /// refreshed only when the button exists.
    /// </summary>
    void CalculatePressableLvelupButton(){
        if( m_btn_levelup != null ){
            m_btn_levelup.isEnabled = ( m_weapon_data != null )? m_weapon_data.canLevelUpBattleResult : false;
            if( m_weapon_data != null ){
                m_class_level.text = m_weapon_data.level.ToString();
            }
        }
    }

    public void SetmCloseConfirmationPopupEvent( EventDelegate _event ){
        m_close_confirmation_popup_event = _event;
    }

    //レベルアップ演出を行っているかどうか
    public bool IsLevelUpJustNow(){
        // Read-and-clear: several level-ups between two reads give a single true.
        bool member_cache = m_is_level_up_just_now;
        m_is_level_up_just_now = false;
        return member_cache;
    }
}
