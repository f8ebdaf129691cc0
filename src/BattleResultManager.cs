/*
 * Runs the battle result screen. Init stores the outcome in a static BattleResultNeedData, hides
 * both result presenters, then activates and initialises either the win one or the lose one.
 * Update polls that presenter every frame; once it reports IsEnd, NextScene runs a single time and
 * changes to the WorldMap scene. Static properties let other classes read the need data, the
 * server result and the skip state without holding a reference. OnDestroy clears those statics so
 * the next battle starts empty.
 */
using GameClass;
using UnityEngine;

public class BattleResultManager : GMonoBehaviour
{
    public class BattleResultNeedData {
        public string m_guid;
        public bool m_is_win;
        public TelvaTixBase m_finisher;
        public int m_quest_id;
        public int[] m_user_unit_ids;
        public int m_wave;
        public int m_wave_max;
        
        public bool m_is_clear_mission1;
        public bool m_is_clear_mission2;
        public bool m_is_clear_mission3;
        public BattleResultNeedData (
            string _guid, 
            bool _is_win,
            TelvaTixBase _finisher,
            int _quest_id,
            int[] _user_unit_ids,
            int _wave,
            int _wave_max,
            bool _is_clear_mission1,
            bool _is_clear_mission2,
            bool _is_clear_mission3
        ) {
            m_guid = _guid;
            m_is_win = _is_win;
            m_finisher = _finisher;
            m_quest_id = _quest_id;
            m_user_unit_ids = _user_unit_ids;
            m_wave = _wave;
            m_wave_max = _wave_max;
            m_is_clear_mission1 = _is_clear_mission1;
            m_is_clear_mission2 = _is_clear_mission2;
            m_is_clear_mission3 = _is_clear_mission3;
        }
    }
    /// <summary>
    /// Static so other classes (the server request code reads it) can reach it through
    /// battleResultNeedData; it stays null until Init runs, and Update reads it, so Init must come
    /// first.
    /// </summary>
    private static BattleResultNeedData m_battle_result_need_data = null;
    public static BattleResultNeedData battleResultNeedData {
        get{return m_battle_result_need_data;}
    }

    // バトル結果算出に使用するデータ
    private static GameClass.BattleResult m_battle_result;
    // バトル結果算出に使用するデータ
    public static GameClass.BattleResult battleResult {
        get { return m_battle_result; }
        // Only the first assignment is kept; later sets are ignored until OnDestroy resets the
        // field to null, so a repeated server response cannot replace a stored result.
        set { if( m_battle_result == null ) m_battle_result = value; }
    }

    // 各演出パーツ用のスクリプト
    [SerializeField] private BattleResultWin m_result_win;
    [SerializeField] private BattleResultLose m_result_lose;

    private GameObject m_battle_header;
    private GameObject m_battle_footer;

    private bool m_next_scene_flag = false;

    CameraAspectFitter m_aspect_fitter = null;
    /// <summary>
    /// Looks up a CameraAspectFitter on this object or a parent on first use and caches it; if none
    /// exists the lookup is repeated on each access and callers skip the call.
    /// </summary>
    CameraAspectFitter aspectFitter {
        get{
            if( m_aspect_fitter == null ){
                m_aspect_fitter = GetComponentInParent<CameraAspectFitter>();
            }
            return m_aspect_fitter;
        }
    }
    
    /// <summary>
    /// Set by OnClickSkipButton and cleared by Update after one frame, so IsTapSkipButton reads
    /// true only briefly after a tap.
    /// </summary>
    private static bool m_flag_skip = false;
    public static bool IsTapSkipButton{
        get{ return m_flag_skip; }
    }
    /// <summary>
    /// Marks that a tap happened since the last Update, so the Update right after the tap keeps
    /// m_flag_skip and only the one after clears it.
    /// </summary>
    private bool m_flag_skip_control = false;
    
    // 起動設定
    public void Init (string _guid, bool _is_win, 
        TelvaTixBase _finisher, 
        int _quest_id,
        int[] _user_unit_ids,
        int _wave,
        int _wave_max,
        bool _is_clear_mission1,
        bool _is_clear_mission2,
        bool _is_clear_mission3
    ) {
        gameObject.SetActive (true);

        // Forces UI scale 1.0 while the result shows; EndResult later calls FitUIAspect to restore
        // the fitted aspect.
        if( aspectFitter ) aspectFitter.SetUIScale( 1.0f );

        m_battle_result_need_data = new BattleResultNeedData( 
            _guid, _is_win, 
            _finisher, _quest_id, _user_unit_ids,
            _wave, _wave_max,
            _is_clear_mission1, _is_clear_mission2, _is_clear_mission3
        );

        // The header and footer are looked up by name as siblings under this object's parent; if
        // either is missing, the .gameObject access throws.
        m_battle_header =  transform.parent.FindChild ("HeaderUI").gameObject;
        m_battle_footer =  transform.parent.FindChild ("FooterUI").gameObject;

        // Both presenters are hidden first so that only the one matching the outcome ends up
        // active.
        m_result_win.gameObject.SetActive (false);
        m_result_lose.gameObject.SetActive (false);

        if(_is_win){
            m_result_win.gameObject.SetActive (true);
            m_result_win.Init();
        }else{
            m_result_lose.gameObject.SetActive (true);
            m_result_lose.Init();
        }
    }
    
    void Update () {

        // Once NextScene has run, Update stops, so the scene change is requested only once.
        if( m_next_scene_flag ) return;

        if( m_battle_result_need_data.m_is_win ){
            if( m_result_win.IsEnd() ){
                NextScene ();
            }
        }else{
            if( m_result_lose.IsEnd() ){
                NextScene ();
            }
        }
        // A tap sets both flags; this Update keeps m_flag_skip because the control flag is set,
        // resets the control flag, and the next Update clears m_flag_skip.
        if( ! m_flag_skip_control ){
            m_flag_skip = false;
        }
        m_flag_skip_control = false;
    }
    
    private void SetBattleUiActive( bool _flag ){
        m_battle_header.SetActive( _flag );
        m_battle_footer.SetActive( _flag );
    }
    
    public void EndResult(){
        if( aspectFitter ) aspectFitter.FitUIAspect();
        SetBattleUiActive( true );
    }

    private void NextScene () {

        // On a win the server result's scenario goes to the scenario event manager, so
        // battleResult must be stored before the win presenter ends.
        if( m_battle_result_need_data.m_is_win ) GlobalObject.Instance.scenarioEventManager.Set( m_battle_result.scenario );
        
        // Expects an object tagged SceneManager with a SceneManager component in the scene;
        // GetComponent is called on the result without a check.
        GameObject obj = GameObject.FindGameObjectWithTag("SceneManager");
        SceneManager scripts = obj.GetComponent<SceneManager>();
        
        GlobalObject.Instance.m_open_popup_count = 0;
        // ワールドマップへ遷移
        string next_scene = "WorldMap";

        // Both outcomes go to WorldMap with the same blind; only a loss passes "BattleLose" as the
        // third argument.
        if( m_battle_result_need_data.m_is_win ){
            scripts.ChangeSceneWithAnimation( next_scene, BlinderPanel.eBlindType.BLIND, string.Empty);
        }else{
            scripts.ChangeSceneWithAnimation( next_scene, BlinderPanel.eBlindType.BLIND, "BattleLose" );
        }
        WorldMapManager.endBattle = true;
        GlobalObject.Instance.SetTapEffect( true );
        m_next_scene_flag = true;
    }
    
    /// <summary>
    /// Resetting the statics lets the next Init and the battleResult setter, which only accepts a
    /// value while it is null, start fresh.
    /// </summary>
    void OnDestroy() {
        m_battle_result_need_data = null;
        m_battle_result = null;
        GlobalObject.RequestGC();
    }
    
    public void OnClickSkipButton () {

        m_flag_skip = true;

        m_flag_skip_control = true;
    }
}
