/*
 * Confirmation popup that unlocks a locked stage by paying item_complement_value out of
 * cacheUserData.jewel. The text names the RAINBOW_SHIORI item. Init must be called first. It shows
 * the required and held amounts, instantiates a battle quest preview, and computes the unlocks
 * left today into m_today_reset_count, lighting one icon for each. The yes button depends only on
 * that count. The balance is checked in OnPressAgree instead: when it is short, an OK/cancel
 * notice offers the orb shop; when it is enough, RequestOpenLockStage sends the request with 0 as
 * its third argument. As with the item version, success sets m_is_success and closes the popup so
 * that OnPopupCloseBegin runs yg, and failure shows a retry dialog.
 */
using UnityEngine;
using System;
using System.Collections;

public class PopupQuestUnLockOrb : PopupController 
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
    /// 文章に表示する文字
    /// </summary>
    [SerializeField]
    private UILabel   m_content_text;
    /// <summary>
    /// 保有数
    /// </summary>
    [SerializeField]
    private UILabel   m_have_count;
    /// <summary>
    /// 必要数
    /// </summary>
    [SerializeField]
    private UILabel   m_need_count;
    /// <summary>
    /// YESボタン
    /// </summary>
    [SerializeField]
    private UIButton  m_button_yes_hit;
    /// <summary>
    /// YESボタンの文字
    /// </summary>
    [SerializeField]
    private UILabel   m_label_yes_hit;
    /// <summary>
    /// バトルクエスト親
    /// </summary>
    [SerializeField]
    private Transform m_battle_quest_parent;
    /// <summary>
    /// 解放回数実表示用の親
    /// </summary>
    [SerializeField]
    private GameObject m_lock_icon_parent;

    // 今日開放できる回数
    private int m_today_reset_count;

    /// <summary>
    /// 初期化
    /// </summary>
    public void Init( GameClass.Stage _stageData, GameClass.Quest _questData )
    {
        // 変数に保存
        m_stageData     = _stageData;
        m_questData     = _questData;

        // リクエスト変数の初期化
        m_is_request    = false;

        // The item is looked up only for its name in the content text.
        GameClass.ItemInfo.ItemData item = ServerCache.cacheGameData.itemInfo.FindItemType( GameClass.ItemInfo.eItemType.RAINBOW_SHIORI );

        // The "D" format writes the required amount as a plain integer, without group separators.
        m_need_count.text   = m_stageData.item_complement_value.ToString("D");
        
        // テキストを格納
        m_content_text.text = string.Format(StaticTextLoader.GetCommonTextByKey("LockStage_Shiori_Text") , item.name ,m_stageData.item_complement_value); 

        // 保有数表示
        m_have_count.text   = ServerCache.cacheUserData.jewel.ToString("D");

        // 静的ロード
        QuestListBase battle_quest = UnityEngine.Object.Instantiate(ResourceManager.LoadToLocal<QuestListBase>(QUEST_BATTLE));
        // The preview is instantiated from the resource prefab and then initialised under
        // m_battle_quest_parent with the quest.
        battle_quest.Init(m_battle_quest_parent, _questData);
        UISprite sprite = battle_quest.GetComponent<UISprite>();
        if (sprite != null)
        {
            // The preview's own sprite is hidden when it exists.
            sprite.enabled = false;
        }

        // 最大実行可能回数
        m_today_reset_count = m_stageData.day_play_max;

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
            m_today_reset_count = Math.Max(0,m_stageData.day_play_max - userStageState.today_play_count);
        }

        // 現在実行した回数（保有数ではない）
        for ( int i = 1 ; i <= m_today_reset_count ; i++ ) {
            // When last_update falls on an earlier day, today_play_count is zeroed on the cached
            // state object. For example, day_play_max 2 and today_play_count 2 give 0, so no icon
            // lights and yes is disabled. A shortfall of jewel does not disable yes here.
            Common.GoSetActive( Common.GoFindChild( m_lock_icon_parent , string.Format("Icon{0}/On",i) ) , true);
        }

        // 解放が不可能な場合
        m_button_yes_hit.enabled = !( m_today_reset_count <= 0);   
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
            // yg runs only after a successful unlock request.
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
        // The flag is set before closing so that later taps are ignored.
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
        // Returning false while the popup is not opened lets other handlers receive the back
        // press.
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
            // Unlike cancel, this path does not set the flag yet, because the balance check below
            // may return early.
            return;
        }
        // The positive sound plays even when the balance check then finds too little jewel.
        SoundUtil.PlaySE_PositiveButton();

        // 虹シオリが足りない場合の警告を出す
        if( m_stageData.item_complement_value > ServerCache.cacheUserData.jewel )
        {
            // 購入画面表示
            PopupCommonWindow popup = PopupListManager.instance.Open<PopupCommonWindow>( new PopupCommonWindow.CommonWindowParam(
                PopupCommonWindow.eButtonType.OK_CANCEL,
                StaticTextLoader.GetCommonTextByKey("GachaNotEnoughShioriPopupTitle"),
                StaticTextLoader.GetCommonTextByKey("GachaNotEnoughShioriPopupContents")
            ) );
            // はいの場合は決定音なし
            popup.SetOkButtonEvent( new EventDelegate( delegate {
                // This guard stops a second orb shop from opening when one is already open.
                if ( !PopupListManager.instance.hasOpenedPopup<PopupOrbShop>() )
                {
                    // The delegate given to Open rewrites the held count from jewel, so a purchase
                    // is reflected in this popup when that delegate runs.
                    PopupListManager.instance.Open<PopupOrbShop>( null , new EventDelegate( delegate {
                        // 保有数表示
                        m_have_count.text   = ServerCache.cacheUserData.jewel.ToString("D");
                    }));
                }
            }
            ) );
            // The method returns without setting m_is_request, so the player can tap agree again
            // after buying.
            return;
        }
        
        // リクエスト中にする
        m_is_request = true;
        // The flag is set only once the balance is enough, just before the request starts.
        StartCoroutine( RequestOpenLockStage() );
    }
    /// <summary>
    /// サーバーとの通信
    /// </summary>
    private IEnumerator RequestOpenLockStage()
    {
        //////////////////////////////////////////////////
        ///// サーバー通信解放要求
        ServerManagerSingleton<ServerManager.LockStageOpen>.instance.Request(m_stageData.id , m_questData.quest_ui_id , 0 );

        // The coroutine polls once per frame until the request reports that it has finished.
        while(!ServerManagerSingleton<ServerManager.LockStageOpen>.instance.IsFinished())
        {
            yield return null;
        }

        if (ServerManagerSingleton<ServerManager.LockStageOpen>.instance.isSuccess)
        {
            // m_is_success is set before Close so that OnPopupCloseBegin sees it. Reflection
            // applies the server result first.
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
                    // Retry sets the flag again before restarting, because the failure branch
                    // clears it after showing the dialog.
                    m_is_request = true;
                    StartCoroutine( RequestOpenLockStage() );
                },
                null);
            // リトライ
            m_is_request = false;
        }
    }
}
