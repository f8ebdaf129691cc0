/*
 * Confirmation popup that unlocks a locked stage by spending the item named by the stage's
 * need_item_id. Init must be called first. It stores the stage and quest, shows that item's icon
 * and held count from the cached user items, and instantiates a battle quest preview. It also
 * lights one icon for each unlock left today and enables the yes button only when an unlock and at
 * least one item remain. Cancel, back and agree all check and set m_is_request, so only the first
 * of them acts. Agree runs RequestOpenLockStage, which sends the request with 1 as its third
 * argument and closes on success with m_is_success set, so that OnPopupCloseBegin runs yg.
 */
using UnityEngine;
using System;
using System.Collections;

public class PopupQuestUnLockConfirmation : PopupController 
{
    // プレハブのパス
    private const string QUEST_BATTLE = "Ui/QuestUi/Prefab/BattleQuest";
    /// <summary>
    /// ステージデータ
    /// </summary>
    private GameClass.Stage       m_stageData;
    /// <summary>
    /// クエストデータ
    /// </summary>
    private GameClass.Quest       m_questData;

    /// <summary>
    /// リクエストフラグ
    /// </summary>
    private bool m_is_request;
    /// <summary>
    /// 成功フラグ
    /// </summary>
    private bool m_is_success;

    /// <summary>
    /// バトルクエスト親
    /// </summary>
    [SerializeField]
    private Transform         m_battle_quest_parent;
    /// <summary>
    /// 文章に表示する文字
    /// </summary>
    [SerializeField]
    private UILabel           m_content_text;
    /// <summary>
    /// 保有数
    /// </summary>
    [SerializeField]
    private UILabel           m_have_count;
    /// <summary>
    /// アイテム用親
    /// </summary>
    [SerializeField]
    private Transform         m_parent_item_icon;
    /// <summary>
    /// YESボタン
    /// </summary>
    [SerializeField]
    private UIButton          m_button_yes_hit;
    /// <summary>
    /// YESボタンの文字
    /// </summary>
    [SerializeField]
    private UILabel           m_label_yes_hit;
    /// <summary>
    /// 解放回数実表示用の親
    /// </summary>
    [SerializeField]
    private GameObject        m_lock_icon_parent;

    /// <summary>
    /// 初期化
    /// </summary>
    public void Init( GameClass.Stage _stageData, GameClass.Quest _questData )
    {
        // 変数に保存
        m_stageData     = _stageData;
        // These fields are read later by RequestOpenLockStage to build the request.
        m_questData     = _questData;

        // リクエスト変数の初期化
        m_is_request    = false;

        // アイコンの表示
        IconCommon.Load();
        IconItem itemIcon   = IconItem.Create( m_parent_item_icon , "ItemIcon" );

        // アイテムの情報を格納
        itemIcon.SetData(Array.Find(ServerCache.cacheGameData.itemInfo.userItems, i => i.item_id == m_stageData.need_item_id));
        // レイヤー設定
        OKUtility.SetLayerRecursive( itemIcon.gameObject , gameObject.layer );
        
        // テキストを格納
        m_content_text.text = string.Format(StaticTextLoader.GetCommonTextByKey("LockStage_Item_Text") , itemIcon.itemData.name); 

        // 保有数表示
        m_have_count.text   = itemIcon.itemData.count.ToString();

        // 静的ロード
        QuestListBase battle_quest = UnityEngine.Object.Instantiate(ResourceManager.LoadToLocal<QuestListBase>(QUEST_BATTLE));
        battle_quest.Init(m_battle_quest_parent, _questData);
        // When the preview has its own UISprite, that sprite is turned off so that only the
        // preview's contents show.
        UISprite sprite = battle_quest.GetComponent<UISprite>();
        if (sprite != null)
        {
            sprite.enabled = false;
        }

        // 最大実行可能回数
        int count = m_stageData.day_play_max;

        // ユーザーデータ側の最大実行回数
        GameClass.userLockStageStates userStageState = Array.Find( ServerCache.cacheGameData.userLockStageStates , uls => uls.stage_id == m_stageData.id);
        // NULLであればユーザーデータに情報が存在しない
        if ( userStageState != null ) {
            // 最終日との保存時間を取得する
            if ( OKUtility.IsChangeDate( userStageState.last_update , "yyyy-MM-dd") ) {
                // 日付をまたいでいるので、今日したプレイの数をリセット
                userStageState.today_play_count = 0;
            }
            // マスターデータの本日実行できる回数-本日実行した回数＝回復可能である
            count = Math.Max(0,m_stageData.day_play_max - userStageState.today_play_count);
        }

        // 現在実行した回数（保有数ではない）
        for ( int i = 1 ; i <= count ; i++ ) {
            // When last_update falls on an earlier day, today_play_count on the cached state
            // object is zeroed before the subtraction. For example, day_play_max 3 and
            // today_play_count 1 give a count of 2, which lights Icon1/On and Icon2/On. Icons
            // above count are left as they are, and Math.Max keeps count from going negative.
            Common.GoSetActive( Common.GoFindChild( m_lock_icon_parent , string.Format("Icon{0}/On",i) ) , true);
        }
        // 解放が不可能な場合
        if ( count <= 0 || itemIcon.itemData.count <= 0) {
            // The yes button is disabled when no unlock remains today or none of the item is held.
            // For example, a count of 2 with zero items still disables it.
            m_button_yes_hit.enabled = false;   
        }
        else {
            m_button_yes_hit.enabled = true;   
        }
    }

    /// <summary>
    /// ポップアップが閉じるモーションのアニメーションが終わった際に呼ばれるメソッド.
    /// </summary>
    public override void OnPopupCloseBegin()
    {
        // The base handling runs before the success check.
        base.OnPopupCloseBegin();

        // 通信成功時はイベント再生
        if( this.yg != null && m_is_success )
        {
            // yg runs only after a successful unlock; cancel and back close without setting
            // m_is_success.
            this.yg.Execute();
        }
    }

    /// <summary>
    /// キャンセルボタン(UIボタンの方のイベント)
    /// </summary>
    public void OnPressCancel()
    {
        // リクエスト中なら処理しない
        if ( m_is_request ) {
            return;
        }
        // The flag is set before closing so that further taps or back presses during the close are
        // ignored.
        m_is_request = true;
        SoundUtil.PlaySE_NegativeButton();
        Close(false,null);
    }

    /// <summary>
    /// 何かしらの理由によりポップアップが閉じられる際に呼ばれるメソッド.
    /// </summary>
    /// <returns>The push back button.</returns>
    public override bool OnPushBackButton()
    {
        // Returning false while the popup is not opened leaves the back press unconsumed.
        if (!IsOpened())
        {
            return false;
        }

        // リクエスト中なら処理しない
        if ( m_is_request ) {
            return false;
        }
        m_is_request = true;
        SoundUtil.PlaySE_NegativeButton();
        Close(false,null);
        return true;
    }
    /// <summary>
    /// 解放ボタン(UIボタンの方のイベント)
    /// </summary>
    public void OnPressAgree()
    {
        // リクエスト中なら処理しない
        if ( m_is_request ) {
            return;
        }
        // The flag is set before the coroutine starts so that repeated taps cannot send duplicate
        // requests.
        m_is_request = true;
        SoundUtil.PlaySE_PositiveButton();
        StartCoroutine( RequestOpenLockStage() );
    }
    /// <summary>
    /// サーバーとの通信
    /// </summary>
    private IEnumerator RequestOpenLockStage()
    {
        //////////////////////////////////////////////////
        ///// サーバー通信解放要求
        ServerManagerSingleton<ServerManager.LockStageOpen>.instance.Request(m_stageData.id , m_questData.quest_ui_id , 1 );

        // The coroutine polls the request once per frame until the server call finishes.
        while(!ServerManagerSingleton<ServerManager.LockStageOpen>.instance.IsFinished())
        {
            yield return null;
        }

        if (ServerManagerSingleton<ServerManager.LockStageOpen>.instance.isSuccess)
        {
            // m_is_success is set before Close so that OnPopupCloseBegin sees it. Reflection then
            // applies the server result before the popup closes.
            m_is_success = true;
            // 成功
            ServerManagerSingleton<ServerManager.LockStageOpen>.instance.Reflection();
            // ポップアップを閉じる
            Close(false,null);
        }
        else {
            // 失敗
            ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.LockStageOpen>.instance.GetErrorData(),
                ServerErrorManager.eButtonType.YES_RETRY,
                delegate
                {
                    // Retry restarts the request without setting m_is_request. The flag is cleared
                    // right after the error dialog is set up, so buttons respond again while the
                    // dialog is pending.
                    StartCoroutine( RequestOpenLockStage() );
                },
                null);
            // リトライ
            m_is_request = false;
        }
    }
}
