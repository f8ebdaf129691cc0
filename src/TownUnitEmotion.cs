/*
 * Shows an emotion object on a town unit, chosen by the unit action's emotion_name and
 * emotion_condition. A state machine, created lazily and put into SETUP on Awake, loads the prefab
 * from the "Town" asset bundle once townUnitAction is set. It then moves to ALWAYS, RANDOM_ON_OFF,
 * WAIT_ON or NONE. Update drives the machine each frame. RANDOM toggles the object after random
 * intervals, and WAIT shows it only while the TownUnitBase on the same GameObject is idle or
 * drunk. The spawned object is destroyed together with this component.
 */
using UnityEngine;

/****************************************************
TownUnitEmotion.cs
マップ遊びの感情表現をするスクリプト
None : 設定なし(初期値)
Always : 常に表示
Random : ランダムで出る
Wait : 待機中のみ
*****************************************************/
public class TownUnitEmotion : GMonoBehaviour
{
    /// <summary>
    /// SETUP is the starting state; the other four are chosen once by StmSetup from the unit
    /// action.
    /// </summary>
    public enum eState
    {
        NONE,
        SETUP,
        ALWAYS,         // 常に表示
        RANDOM_ON_OFF,  // ランダムでON/OFF
        WAIT_ON,        // 待機中のみON
    }

    /// <summary>
    // eEmotionTrigerと対応するのと非表示が1なので1から
    /// </summary>
    private enum eEmotionTriger
    {
        /// <summary>
        /// Values start at 1 to match emotion_condition; any other value, including 0, sends the
        /// setup to NONE.
        /// </summary>
        ALWAYS = 1,     // 常に表示
        RANDOM,         // ランダム
        WAIT,           // 待機中のみ
    }

    /// <summary>
    /// Each on or off phase lasts a duration drawn by Random.Range between 6 and 12 seconds in
    /// SetupRandom.
    /// </summary>
    private const float RANDOM_ON_SECOND_MIN = 6.0f;    // ランダムのOn/Offにかかる秒数の最小値
    private const float RANDOM_ON_SECOND_MAX = 12.0f;   // ランダムのOn/Offにかかる秒数の最大値
    private const float RANDOM_OFF_SECOND_MIN = 6.0f;   // (Off)
    private const float RANDOM_OFF_SECOND_MAX = 12.0f;  // (Off)

    private bool m_on_flag;             // On/Off判定のフラグ
    private float m_random_second;      // ランダムのOn/Offにかかる秒数
    private float m_check_second;       // チェック用の経過秒数
    private GameObject m_emotion;       // 感情表現オブジェクト
    private GameClass.UserTownUnitAction m_town_unit_action;

    private StateMachine<eState> m_state_machine;
    /// <summary>
    /// Creates the machine on first access; Awake reads this property, so m_state_machine is set
    /// before Update checks it.
    /// </summary>
    private StateMachine<eState> stateMachine
    {
        get
        {
            if (m_state_machine == null)
            {
                m_state_machine = CreateStateMachine();
            }

            return m_state_machine;
        }
    }

    public GameClass.UserTownUnitAction townUnitAction
    {
        get { return m_town_unit_action; }
        set { m_town_unit_action = value; }
    }

    /****************************************************
    StateMachine
    *****************************************************/
    private StateMachine<eState> CreateStateMachine()
    {
        StateMachine<eState> machine;
        // The machine starts in SETUP, and Awake also switches to SETUP at once.
        machine = new StateMachine<eState>(eState.SETUP);

        machine.Add(eState.NONE, StmNone);
        machine.Add(eState.SETUP, StmSetup);
        machine.Add(eState.ALWAYS, StmAlways);
        machine.Add(eState.RANDOM_ON_OFF, StmRandomOnOff);
        machine.Add(eState.WAIT_ON, StmWaitOn);

        return machine;
    }

    /****************************************************
    (ステート) 何もしない
    *****************************************************/
    private void StmNone()
    {
    }

    /****************************************************
    (ステート) セットアップ
    *****************************************************/
    private void StmSetup()
    {
        if (m_town_unit_action == null)
        {
            return;
        }

        // None(設定しない)
        if (m_town_unit_action.emotion_name == "None")
        {
            // An emotion_name of "None" skips loading and parks the machine in NONE, whose step
            // does nothing.
            stateMachine.ChangeState(eState.NONE);

            return;
        }

        // 感情表示を生成
        GameObject prefabEmotion = TownUtility.LoadAssetBundle("Town", "Emotion/" + m_town_unit_action.emotion_name);

        // If the prefab does not load, m_emotion stays null, but a state is still chosen below and
        // each state checks for null before using the object.
        if (prefabEmotion != null)
        {
            m_emotion = OKUtility.SetupGameObject(prefabEmotion, transform, m_town_unit_action.emotion_name);
        }

        // The bundle is closed whether or not the load succeeded.
        TownUtility.CloseAssetBundle("Town");

        // 感情表現のトリガー判定を設定
        eEmotionTriger trigerFlag = (eEmotionTriger)m_town_unit_action.emotion_condition;

        switch (trigerFlag)
        {
            case eEmotionTriger.ALWAYS:     stateMachine.ChangeState(eState.ALWAYS);            break;  // 常に表示
            // m_on_flag is set true before SetupRandom so the first random phase shows the object.
            case eEmotionTriger.RANDOM:     m_on_flag = true; SetupRandom(); stateMachine.ChangeState(eState.RANDOM_ON_OFF);      break;  // ランダムでON/OFF
            case eEmotionTriger.WAIT:       stateMachine.ChangeState(eState.WAIT_ON);           break;  // 待機中のみ
            default:                        stateMachine.ChangeState(eState.NONE);              break;  // 設定なし(予期せぬ数)
        }
    }

    /****************************************************
    (ステート) 常に表示
    *****************************************************/
    private void StmAlways()
    {

    }

    /****************************************************
    (ステート) ランダムでOn/Off
    *****************************************************/
    private void StmRandomOnOff()
    {
        // Frame time adds up until it passes the drawn duration; then the flag flips and
        // SetupRandom restarts the count from zero, e.g. a 7.3 s shown phase followed by a fresh 6
        // to 12 s hidden phase.
        m_check_second += Time.deltaTime;

        if (m_check_second > m_random_second)
        {
            m_on_flag = !m_on_flag;
            SetupRandom();
        }
    }

    /****************************************************
     (ステート) 待機中のみOn
    *****************************************************/
    private void StmWaitOn()
    {
        // The unit component is looked up every frame; without one on the same GameObject this
        // component destroys itself.
        TownUnitBase town_unit_base = gameObject.GetComponent<TownUnitBase>();

        if (town_unit_base == null)
        {
            // 破壊
            Destroy(this);

            return;
        }

        if (m_emotion == null)
        {
            return;
        }

        // アイドルか酔っ払いの時のみ
        if (town_unit_base.state == TownUnitBase.eState.TOWN_IDLE
            || town_unit_base.state == TownUnitBase.eState.TOWN_DRUNK )
        {
            // m_emotion was checked above, so a failed prefab load with a WAIT condition
            // leaves nothing to show.
            m_emotion.SetActive(true);
        }
        else
        {
            m_emotion.SetActive(false);
        }
    }

    /****************************************************
    Unity
    *****************************************************/
    private void Awake()
    {
        // Reading the property here both creates the machine and enters SETUP; while
        // townUnitAction is still null, the setup step returns without leaving SETUP.
        stateMachine.ChangeStateImmediate(eState.SETUP);
    }

    /****************************************************
    Unity
    *****************************************************/
    private void Update()
    {
        // Update uses the field and not the property, so it never creates the machine by itself.
        if (m_state_machine != null)
        {
            m_state_machine.ExecUpdate();
        }
    }

    /****************************************************
    Unity
    *****************************************************/
    private void OnDestroy()
    {
        if (m_emotion != null)
        {
            // The spawned emotion object is destroyed with this component, and a GC request is
            // made only when such an object existed.
            Destroy(m_emotion);         
            m_emotion = null;

            GlobalObject.RequestGC();
        }
    }

    /****************************************************
    ランダムのOn/Offに必要な値をセットアップ
    *****************************************************/
    private void SetupRandom()
    {
        // Each phase restarts its elapsed time at zero before a new duration is drawn.
        m_check_second = 0.0f;

        if (m_on_flag == true)
        {
            m_random_second = Random.Range(RANDOM_ON_SECOND_MIN, RANDOM_ON_SECOND_MAX);

            if (m_emotion != null)
            {
                m_emotion.SetActive(true);
            }
        }
        else
        {
            m_random_second = Random.Range(RANDOM_ON_SECOND_MIN, RANDOM_ON_SECOND_MAX);

            if (m_emotion != null)
            {
                m_emotion.SetActive(false);
            }
        }
    }
}
