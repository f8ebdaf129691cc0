/*
 * Sends the end-of-battle result and a friend request to the server and exposes a success flag
 * that callers poll. The static BattleResult and Follow methods forward to the single live
 * instance, which Awake records and OnDestroy clears; with no instance they do nothing.
 * UpdateBattleResult chooses a coroutine by ServerCache.battleStartData.quest_type. Each coroutine
 * sends BattleResultManager.battleResultNeedData with an id for that quest type and waits for the
 * reply. On success it applies the response, hands the result to BattleResultManager.battleResult,
 * turns off battle resume and sets the flag. On failure an error dialog's retry button calls the
 * same update method again, which clears the flag and restarts the request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static ServerManager;

public class BattleResultServerControl : MonoBehaviour {

    static BattleResultServerControl _instance = null;
    /// <summary>
    /// Static so IsSuccess works without an instance; OnDestroy does not reset it, so it keeps its
    /// last value until the next request clears it.
    /// </summary>
    static bool m_is_success = false;
    uint m_battle_log_id;
    string m_guid;
    bool m_is_win;
    int m_quest_id;
    int[] m_user_unit_ids;
    int[] m_dead_enemys;
    List< GameClass.DropItemInfo > m_drop_item_data;
    bool m_is_clear_mission1;
    bool m_is_clear_mission2;
    bool m_is_clear_mission3;

    // ---------------------------
    // シングルトン
    // ---------------------------
    void Awake() {
        // The most recently awakened component becomes the instance; OnDestroy nulls it
        // unconditionally.
        _instance = this;
    }

    void OnDestroy() {
        _instance = null;
        GlobalObject.RequestGC();
    }

    IEnumerator WorldMapBattleResultServerAccess() {
        // World map quests send quest_ui_id; the weapon and debug variants below send
        // weapon_quest_id and battle_id instead.
        ServerManagerSingleton<WorldMapBattleResult>.instance.RequestDontAnim ( GlobalObject.Instance.user_guid, ServerCache.battleStartData.quest_ui_id, BattleResultManager.battleResultNeedData );
        // Polls once per frame until the request completes, whether it succeeded or failed.
        while (!ServerManagerSingleton<WorldMapBattleResult>.instance.IsFinished()) {
            yield return null;
        }
        if (ServerManagerSingleton<WorldMapBattleResult>.instance.isSuccess) {
            ServerManagerSingleton<WorldMapBattleResult>.instance.Reflection ();
             // The BattleResultManager setter keeps only the first result, so a later successful
             // retry does not overwrite an earlier stored result.
             BattleResultManager.battleResult = ServerManagerSingleton<WorldMapBattleResult>.instance.GetBattleResult ();
            GlobalObject.Instance.user.SaveResumeBattleEnable (false);
            m_is_success = true;
        } else {
            // The RETRY button calls UpdateBattleResult, which resets m_is_success and restarts
            // the coroutine for the current quest type; until a request succeeds the flag stays
            // false.
            ServerErrorManager.Setup ( ServerManagerSingleton<WorldMapBattleResult>.instance.GetErrorData(),  ServerErrorManager.eButtonType.RETRY, UpdateBattleResult );
        }
    }

    IEnumerator WeaponQuestBattleResultServerAccess() {
        ServerManagerSingleton<WeaponQuestBattleResult>.instance.RequestDontAnim(
            GlobalObject.Instance.user_guid, 
            ServerCache.battleStartData.weapon_quest_id,
            BattleResultManager.battleResultNeedData
        );
        while (!ServerManagerSingleton<WeaponQuestBattleResult>.instance.IsFinished()) {
            yield return null;
        }
        if (ServerManagerSingleton<WeaponQuestBattleResult>.instance.isSuccess) {
            ServerManagerSingleton<WeaponQuestBattleResult>.instance.Reflection();
            BattleResultManager.battleResult = ServerManagerSingleton<WeaponQuestBattleResult>.instance.GetBattleResult ();
            GlobalObject.Instance.user.SaveResumeBattleEnable (false);
            m_is_success = true;
        } else {
            ServerErrorManager.Setup( ServerManagerSingleton<WeaponQuestBattleResult>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY, UpdateBattleResult );
        }
    }
    
    IEnumerator DebugBattleResultServerAccess() {
        ServerManagerSingleton<DebugBattleResult>.instance.RequestDontAnim (
            GlobalObject.Instance.user_guid,
            ServerCache.battleStartData.battle_id,
            BattleResultManager.battleResultNeedData
        );
        while( ! ServerManagerSingleton<DebugBattleResult>.instance.IsFinished() ){
            yield return null;
        }
        if( ServerManagerSingleton<DebugBattleResult>.instance.isSuccess ) {
            ServerManagerSingleton<DebugBattleResult>.instance.Reflection();
             BattleResultManager.battleResult = ServerManagerSingleton<DebugBattleResult>.instance.GetBattleResult ();
            GlobalObject.Instance.user.SaveResumeBattleEnable (false);
            m_is_success = true;
        } else {
            ServerErrorManager.Setup( ServerManagerSingleton<DebugBattleResult>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY, UpdateBattleResult );
        }
    }

    void UpdateBattleResult() {

         // Cleared first so that callers polling IsSuccess wait for this new request, not an
         // earlier one.
         m_is_success = false;

        switch( ServerCache.battleStartData.quest_type ){
        case ServerCache.BattleStartData.eType.WORLDMAP_QUEST:
            StartCoroutine( WorldMapBattleResultServerAccess() );
            break;
        case ServerCache.BattleStartData.eType.WEAPON_QUEST:
            StartCoroutine( WeaponQuestBattleResultServerAccess() );
            break;
        case ServerCache.BattleStartData.eType.DEBUG_BATTLE:
            StartCoroutine( DebugBattleResultServerAccess() );
            break;
        default:
            // An unknown quest type only logs an error and starts no request, so IsSuccess stays
            // false.
            Debug.LogError("不正なクエストタイプ type:" + ServerCache.battleStartData.quest_type );
            break;
        }
    }

    /// <summary>
    /// Callers start the request here and then poll IsSuccess; with no live instance nothing is
    /// sent and the flag is left unchanged.
    /// </summary>
    public static void BattleResult() {
        if (_instance != null) {
            _instance.UpdateBattleResult ();
        }
    }

    IEnumerator ServerAccessFollow() {
        ServerManagerSingleton<FriendApply>.instance.Request ( GlobalObject.Instance.user_guid, ServerCache.battleStartData.helper_user_id, false );
        while (!ServerManagerSingleton<FriendApply>.instance.IsFinished()) {
            yield return null;
        }
        // Success applies the response through Reflection before raising the flag.
        if (ServerManagerSingleton<FriendApply>.instance.isSuccess) {
            ServerManagerSingleton<FriendApply>.instance.Reflection ();
            m_is_success = true;
        } else {
            // Failure offers two choices: the retry callback restarts the friend request, and the
            // other callback sets success anyway, so the caller's flow continues without a
            // completed request.
            ServerErrorManager.Setup ( ServerManagerSingleton<FriendApply>.instance.GetErrorData(),  ServerErrorManager.eButtonType.YES_RETRY, UpdateFollow, () => { m_is_success=true; } );
        }
    }
    
    void UpdateFollow() {
        // Cleared before restarting so a retry is not mistaken for completion.
        m_is_success = false;
        StartCoroutine(ServerAccessFollow());
    }
    
    public static void Follow() {
        if (_instance != null) {
            _instance.UpdateFollow();
        }
    }
    
    /// <summary>
    /// Shared by the battle result request and the friend request, so it reports whichever was
    /// started most recently.
    /// </summary>
    public static bool IsSuccess() {
        return m_is_success;
    }
}
