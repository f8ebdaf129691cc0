/*
 * Runs one world-map server request at a time and tracks it with a three-state machine. Each
 * Request method binds the finished, success, error and reflection delegates to one
 * ServerManagerSingleton endpoint. It then builds a retry closure that sends the request and
 * enters CONNECTION, and invokes it at once. Update must be called every frame. In CONNECTION it
 * polls; on success it applies the response through the reflection delegate and returns to NONE.
 * On failure it shows a server error with the retry closure and waits in ERROR. Starting a new
 * request replaces the delegates of any pending one.
 */
using UnityEngine;

public class WorldMapDataGetter
{
    private delegate bool IsFinishedDelegate();
    private delegate bool IsSuccessDelegate();
    private delegate ServerErrorManager.ErrorData GetErrorDataDelegate();
    private delegate void RequestDelegate();
    private delegate void ReflectionDelegate();

    private enum eState
    {
        NONE,
        CONNECTION,
        ERROR
    }

    private StateMachine<eState> m_state_machine;
    private ServerManager m_connecting_server_manager;
    private IsFinishedDelegate m_is_finished_delegate;
    private IsSuccessDelegate m_is_success_delegate;
    private GetErrorDataDelegate m_get_error_delegate;
    private ReflectionDelegate m_reflection_delegate;
    private PopupServerError.RetryMethod m_retry_delegate;

    public WorldMapDataGetter()
    {
        // Only CONNECTION has an update handler; NONE and ERROR do nothing until a request or
        // retry changes state.
        m_state_machine = new StateMachine<eState>(eState.NONE);
        m_state_machine.Add(eState.NONE, null);
        m_state_machine.Add(eState.CONNECTION, UpdateConnection);
        m_state_machine.Add(eState.ERROR, null);
    }

    public void Update()
    {
        m_state_machine.ExecUpdate();
    }

    public void RequestGetStageDatas(int version, int world_id, StageIconDatas stage_icon_datas)
    {
        m_is_finished_delegate = ServerManagerSingleton<ServerManager.GetStageData>.instance.IsFinished;
        m_is_success_delegate = () => { return ServerManagerSingleton<ServerManager.GetStageData>.instance.isSuccess; };
        m_get_error_delegate = ServerManagerSingleton<ServerManager.GetStageData>.instance.GetErrorData;
        m_reflection_delegate = ServerManagerSingleton<ServerManager.GetStageData>.instance.Reflection;

        // The closure captures the arguments, so a retry from the error popup resends exactly the
        // same request.
        m_retry_delegate = () =>
        {
            ServerManagerSingleton<ServerManager.GetStageData>.instance.Request(GlobalObject.Instance.user_guid, world_id, stage_icon_datas);
            m_state_machine.ChangeStateImmediate(eState.CONNECTION);
        };
        m_retry_delegate.Invoke();
    }
    public void RequestGetQuestDataByStage(int stage_id, GameClass.Quest.eBattleDifficultyMode difficulty)
    {
        // Wraps the single stage id in a one-element array.
        RequestGetQuestDataByStage(new int[] { stage_id }, difficulty);
    }
    public void RequestGetQuestDataByStage(int[] stage_id, GameClass.Quest.eBattleDifficultyMode difficulty)
    {
        m_is_finished_delegate = ServerManagerSingleton<ServerManager.GetQuestDataByStage>.instance.IsFinished;
        m_is_success_delegate = () => { return ServerManagerSingleton<ServerManager.GetQuestDataByStage>.instance.isSuccess; };
        m_get_error_delegate = ServerManagerSingleton<ServerManager.GetQuestDataByStage>.instance.GetErrorData;
        m_reflection_delegate = ServerManagerSingleton<ServerManager.GetQuestDataByStage>.instance.Reflection;

        m_retry_delegate = () =>
        {
            ServerManagerSingleton<ServerManager.GetQuestDataByStage>.instance.Request(GlobalObject.Instance.user_guid, stage_id, difficulty);
            m_state_machine.ChangeStateImmediate(eState.CONNECTION);
        };
        m_retry_delegate.Invoke();
    }

    public void RequestGetQuestCounterData(GameClass.Stage stage_data)
    {
        m_is_finished_delegate = ServerManagerSingleton<ServerManager.GetQuestCounterData>.instance.IsFinished;
        m_is_success_delegate = () => { return ServerManagerSingleton<ServerManager.GetQuestCounterData>.instance.isSuccess; };
        m_get_error_delegate = ServerManagerSingleton<ServerManager.GetQuestCounterData>.instance.GetErrorData;
        m_reflection_delegate = ServerManagerSingleton<ServerManager.GetQuestCounterData>.instance.Reflection;

        m_retry_delegate = () =>
        {
            ServerManagerSingleton<ServerManager.GetQuestCounterData>.instance.Request(GlobalObject.Instance.user_guid, stage_data);
            m_state_machine.ChangeStateImmediate(eState.CONNECTION);
        };
        m_retry_delegate.Invoke();
    }

    public void RequestGetQuestDataById(int[] quest_ids)
    {
        m_is_finished_delegate = ServerManagerSingleton<ServerManager.GetQuestDataById>.instance.IsFinished;
        m_is_success_delegate = () => { return ServerManagerSingleton<ServerManager.GetQuestDataById>.instance.isSuccess; };
        m_get_error_delegate = ServerManagerSingleton<ServerManager.GetQuestDataById>.instance.GetErrorData;
        m_reflection_delegate = ServerManagerSingleton<ServerManager.GetQuestDataById>.instance.Reflection;
        
        m_retry_delegate = () =>
        {
            ServerManagerSingleton<ServerManager.GetQuestDataById>.instance.Request(GlobalObject.Instance.user_guid, quest_ids);
            m_state_machine.ChangeStateImmediate(eState.CONNECTION);
        };
        m_retry_delegate.Invoke();
        
    }
    
    private void UpdateConnection()
    {
        if (m_is_finished_delegate())
        {
            if (m_is_success_delegate())
            {
                int cur_version = 0;

                bool first_quest = false;
                cur_version = ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version;
                // When no stages were held before this response, the version comparison below is
                // skipped.
                if (ServerCache.cacheGameData.worldMapQuestInfo.stages == null)
                {
                    first_quest = true;
                }

                m_reflection_delegate();
                // Reboots the world map scene only if stages were already held and the response
                // changed their version; for example, a version of 5 becoming 6 reboots, while
                // empty stages with version -1 do not.
                if (first_quest == false && cur_version != ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version)
                {
                    SceneRoot sceneRoot = ResourceManager.LoadToLocal<GameObject>("Scenes/WorldMap").GetComponent<SceneRoot>();
                    sceneRoot.Boot();
                }
                GlobalObject.RequestGC(true);
                m_state_machine.ChangeStateImmediate(eState.NONE);
            }
            else
            {
                ServerErrorManager.ErrorData error_data = m_get_error_delegate();
                // The popup's retry runs the stored closure, which resends the request and returns
                // the machine to CONNECTION.
                ServerErrorManager.Setup(error_data, ServerErrorManager.eButtonType.RETRY, m_retry_delegate);
                m_state_machine.ChangeStateImmediate(eState.ERROR);
            }
        }
        
    }

    
    //他のワールドに移動してもレスポンス待機中ならtrueを返す
    public bool IsNeedWait()
    {
        // ERROR also counts as waiting, so this stays true until a retry succeeds.
        return m_state_machine.stateCur != eState.NONE;
    }

}
