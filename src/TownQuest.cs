/*
 * Runs one town quest from hand-off to completion as a state machine ticked once per frame. Setup
 * stores the quest and its unit, locks touch and camera, and opens a request talk popup. Later
 * states show a confirmation popup, send the clear request to the server and show a clear talk.
 * They then either place the reward building and move the camera or go straight on, with an
 * optional faded unit reallocation. m_open_popup_ctrl holds whichever popup is current and is
 * shared across states, so each state casts it to the type it expects; the normal and cancel paths
 * end in SetWait, which unlocks input, closes the menu and returns to WAIT.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 箱庭クエスト
/// </summary>
public class TownQuest :BaseTownMenu {
	/// <summary>
	/// States mostly follow this order but branch: CLEAR_QUEST_TALK goes to SETUP_CREATE_BUILDING
	/// for non unit rewards, or to RESETUP_UNIT_ACTION_FADE_OUT when units must be reallocated.
	/// </summary>
	enum eState {
		WAIT,						//! ウェイト
		REQUEST_TALK,				//! クエスト発行トークの表示
		CHECK_OPEN_MENU,			//! 新規メニューを開いたか
		REQ_TOWN_QUEST_CLEAR,		//! サーバにクエストクリアを投げる
		CLEAR_QUEST_TALK,			//! クリアの台詞を言う
		SETUP_CREATE_BUILDING,		//! 建物を建てるならそのためのセットアップ
		MOVE_CAMERA,				//! 移動
		RESETUP_UNIT_ACTION_FADE_OUT,//! ユニット再度フィールドで行うアクションのセットアップのフェードアウト
		RESETUP_UNIT_ACTION,		//! ユニット再度フィールドで行うアクションのセットアップ
		DELETE_UNIT_FADE_IN,		//! 人が消えたときのフェードイン
	}

	#region Const関係
	private const string PREFAB_POPUP_TOWN_QUEST_CONFIRMATION = "Popup/PopupTownQuestConfirmation";			//! 箱庭クエスト確認クラス
	#endregion	//Const関係

	#region ローカル変数
	//通信周り
	private GameClass.UserTownQuest m_user_town_quest = null;	//! ユーザのクエスト情報

	/// <summary>
	/// Set from the server result; after the clear talk or the camera move it decides whether the
	/// fade and reallocation states run before finishing.
	/// </summary>
	private bool m_reallocation_flag = false;		//! ユニットの再配置のフラグ
	private TownUnitBase m_target_unit = null;		//! 対象者
	private ServerConnectController m_connect_ctrl = null;// サーバー通信クラス
	/// <summary>
	/// Starts in WAIT, whose update is empty, so nothing happens until Setup switches state.
	/// </summary>
	private StateMachine<eState> m_sm = new StateMachine<eState>(eState.WAIT);
	#endregion	//ローカル変数

	#region Unity関数
	protected override void Awake() {
		base.Awake();

		// Handlers are registered in Awake so every state has one before Setup or Update can
		// switch to it.
		m_sm.Add( eState.WAIT, StmWaitUpdate );
		m_sm.Add( eState.REQUEST_TALK, StmRequestTalkUpdate );
		m_sm.Add( eState.CHECK_OPEN_MENU, StmCheckOpenMenuUpdate );
		m_sm.Add( eState.REQ_TOWN_QUEST_CLEAR, StmReqTownQuestClearUpdate, _enter: StmReqTownQuestClearEnter );
		m_sm.Add( eState.CLEAR_QUEST_TALK, StmClearQuestTalkUpdate );
		m_sm.Add( eState.SETUP_CREATE_BUILDING, StmSetupCreateBuildingUpdate );
		m_sm.Add( eState.MOVE_CAMERA, StmMoveCameraUpdate );
		m_sm.Add( eState.RESETUP_UNIT_ACTION_FADE_OUT, StmResetupUnitActionFadeOutUpdate, _enter: StmResetupUnitActionFadeOutEnter );
		m_sm.Add( eState.RESETUP_UNIT_ACTION, StmReSetupUnitActionUpdate );
		m_sm.Add( eState.DELETE_UNIT_FADE_IN, StmDeleteUnitFadeInUpdate, _enter: StmDeleteUnitFadeInEnter );
	}

	protected override void Update() {
		base.Update();

		m_sm.ExecUpdate();
	}

	/// <summary>
	/// Destroys whatever popup is still tracked when this object goes away, then requests a
	/// collection.
	/// </summary>
	private void OnDestroy() {
		if( m_open_popup_ctrl != null ) {
			Destroy( m_open_popup_ctrl.gameObject );
			m_open_popup_ctrl = null;
			GlobalObject.RequestGC();
		}
	}
	#endregion	//Unity

	#region PublicMethod
	/// <summary>
	/// touch and camera stay locked from here until SetWait turns them back on.
	/// </summary>
	public void Setup(GameClass.UserTownQuest _user_town_quest, TownUnitBase _target_unit) {
		m_user_town_quest = _user_town_quest;
		m_target_unit = _target_unit;

		Open();
		TownUtility.canTouch = false;
		TownUtility.canMoveCamera = false;

		{
			PopupTownSerif popup = PopupListManager.instance.Open<PopupTownSerif>();
			// If the popup fails to open, the REQUEST_TALK update finds no PopupTownSerif and ends
			// the flow with SetWait(false).
			if( popup != null ) {
				m_open_popup_ctrl = popup;
				popup.SetupRequestTalk( m_user_town_quest, m_target_unit );
			}
		}

		m_sm.ChangeState( eState.REQUEST_TALK );
	}
	#endregion	//PublicMethod

	#region StateMachine
	//--------------------------------------------------------
	private void StmWaitUpdate() {
	}

	//--------------------------------------------------------
	/// <summary>
	/// クエスト提示用トーク
	/// </summary>
	private void StmRequestTalkUpdate() {
		PopupTownSerif popup = m_open_popup_ctrl as PopupTownSerif;
		if( popup != null ) {
            // Until the talk ends this returns and is checked again next frame.
            if (popup.isEnd == true) {
                SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_FACILITY_OPEN);

                //クエスト内容を見るためのメニューを開く。
                PopupTownQuestConfirmation mnu = PopupListManager.instance.Open<PopupTownQuestConfirmation>();
                if (mnu != null) {
                    m_open_popup_ctrl = mnu;
                    mnu.SetQuestData(m_user_town_quest);
                }
                m_sm.ChangeState(eState.CHECK_OPEN_MENU);
            }
			
		} else {
			SetWait(false);
		}
	}

	//--------------------------------------------------------
	/// <summary>
	/// 新規メニュー開いて操作したか
	/// (はいいいえ
	/// </summary>
	private void StmCheckOpenMenuUpdate() {
		// A confirmation popup closed without a YES or NO ends the flow with no clear request and
		// skips the unit delete check.
		if( PopupControllerUtil.IsClosed( m_open_popup_ctrl ) == true ) {
			SetWait(false);
			return;
		}
		PopupTownQuestConfirmation popup = m_open_popup_ctrl as PopupTownQuestConfirmation;

		// While the choice is neither YES nor NO, nothing happens and the check repeats next
		// frame.
		if( popup.townQuestConfirmation == PopupTownQuestConfirmation.eTownQuestConfirmation.YES ) {

			//yesの場合クエストクリア

            SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_EXCHANGE_COMPLETE);

			m_sm.ChangeState(eState.REQ_TOWN_QUEST_CLEAR);

        } else if ( popup.townQuestConfirmation == PopupTownQuestConfirmation.eTownQuestConfirmation.NO ) {
			/*
			 * クエストクリア失敗時
			 * 移動可能にして終了
			 */
			SetWait(false);
		}
	}

	//--------------------------------------------------------
	private void StmReqTownQuestClearEnter() {
		// Runs once per entry; the retry callback forces re-entry into this same state, so a new
		// request is built each retry, with the quest id sent as a string.
		m_connect_ctrl = ServerManager.TownCheckQuest.instance.Request( GlobalObject.Instance.user_guid, m_user_town_quest.quest_id.ToString() );
		m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;		//エラー時戻るボタンを使用
		// Choosing OK on an error ends the flow without the clear talk, passing false so the unit
		// delete check is skipped.
		m_connect_ctrl.okFunc = delegate () {
			SetWait(false);
		};
		m_connect_ctrl.retryFunc = delegate () {
			m_sm.ChangeStateForce( eState.REQ_TOWN_QUEST_CLEAR );
		};
	}

	//--------------------------------------------------------
	private void StmReqTownQuestClearUpdate() {

		// The controller is pumped from here each frame.
		m_connect_ctrl.Update();
		if( m_connect_ctrl.isBusy == true ) {
			//通信中のため、抜ける
			return;
		}

		//通信終了。成功したのか失敗したのか

		if( m_connect_ctrl.isEndSuccess == true ) {
			// Only a successful end moves on; after a failed end the state stays put while the
			// error callbacks choose retry or finish.
			ServerManager.TownCheckQuest.Result result = m_connect_ctrl.GetResult<ServerManager.TownCheckQuest.Result>();

			// With a null result the local quest list and unit actions are left alone, but the
			// clear talk still opens.
			if( result != null) {
				TownUtility.addTownQuest.Remove( m_user_town_quest );

				//箱庭クエスト達成とフェージング
				TownUtility.UpdateUserTownQuest( result.user_town_quests );
				//ユニット再設定
				m_reallocation_flag = TownUtility.CheckChangeUnitAction( m_user_town_quest.npc_id, result.user_town_unit_actions );
				// The cache takes the server's unit actions only after CheckChangeUnitAction has
				// compared them for the quest npc.
				GlobalObject.Instance.serverTownUserChache.user_town_unit_actions = result.user_town_unit_actions;
			}

			{
				PopupTownSerif popup = PopupListManager.instance.Open<PopupTownSerif>();
				if( popup != null ) {
					popup.SetupClearTalk( m_user_town_quest, m_target_unit );
					m_open_popup_ctrl = popup;
				}
			}

			m_sm.ChangeState( eState.CLEAR_QUEST_TALK );

			// Released after the state change; the enter handler builds a fresh controller on any
			// later request.
			ServerConnectControllerUtil.ReleaseSafe( m_connect_ctrl );
		}
	}

	//--------------------------------------------------------
	/// <summary>
	/// クエストをクリアしたときのトーク
	/// </summary>
	private void StmClearQuestTalkUpdate() {
		PopupTownSerif popup = m_open_popup_ctrl as PopupTownSerif;
		if( popup.isEnd == true ) {

			// Only the first reward decides the branch, so rewards needs at least one entry. For
			// example a reward of another type with id 5 orders building 5 and goes to
			// SETUP_CREATE_BUILDING, while UNIT_ADD skips the building and camera steps.
			if ((int)m_user_town_quest.rewards[0].quest_reward_type == (int)GameDefine.eTownQuestRewardType.UNIT_ADD) {
				if( m_reallocation_flag == true ) {
					//ユニットの再配置フラグが立っていたら行動再設定を行い終了
					m_sm.ChangeState( eState.RESETUP_UNIT_ACTION_FADE_OUT );

				} else {
					//ユニットの再配置フラグが立ってなかったら
					//戦闘とかに行く可能性はないが…
					SetWait();
				}

			} else {
				//建物の追加処理
				TownFieldManager.instance.OrderTownQuestClearCreateBuilding( m_user_town_quest.rewards[0].quest_reward_id );

				// The next state looks the building up by the same reward id on its first update,
				// and ends the flow with a warning if it is not found.
				m_sm.ChangeState( eState.SETUP_CREATE_BUILDING );
			}
		}
	}

	/// <summary>
	/// セットアップ建物の作成
	/// Update中
	/// </summary>
	private void StmSetupCreateBuildingUpdate() {
		//建つまでしばらく時間がかかるので、書いている
		TownBuildingBase building = TownFieldManager.instance.GetBuilding( m_user_town_quest.rewards[0].quest_reward_id );
		if( building == null ) {
			Debug.LogWarning( "箱庭クエスト達成：建物が作成されてないよ" );

			SetWait();
			return;
		}
		// Points the camera at the new building with an offset of -200; MOVE_CAMERA then waits for
		// isMoveCamera to clear.
		TownCamera.instance.SetCameraWPos( building.trans.position, -200f );
		SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_CONSTRUCTION);

        m_sm.ChangeState(eState.MOVE_CAMERA);
	}

	/// <summary>
	/// カメラ移動終了待ち
	/// </summary>
	private void StmMoveCameraUpdate() {
		if( TownUtility.isMoveCamera == true ) {
			return;
		}

		// The build complete sound plays only when reallocation follows.
		if( m_reallocation_flag == true ) {
            SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_BUILD_COMPLETE);

			m_sm.ChangeState( eState.RESETUP_UNIT_ACTION_FADE_OUT );
		} else {
            SetWait();
		}
	}

	/// <summary>
	/// 商品生むところのアップグレード
	/// </summary>
	private void StmGradeupProcessedGoodsBuilding() {
		if( m_reallocation_flag == true ) {

			m_sm.ChangeState( eState.RESETUP_UNIT_ACTION_FADE_OUT );
		} else {
			SetWait();
		}
    }
	
	/// <summary>
	/// ユニットの再配置
	/// フェードキー取得
	/// </summary>
	private void StmResetupUnitActionFadeOutEnter() {
		// This stage calls FadeIn on the town manager and the later DELETE_UNIT_FADE_IN stage
		// calls FadeOut; both updates just poll IsFadeWait.
		FadeIn();
	}

	private void StmResetupUnitActionFadeOutUpdate() {
		if( IsFadeWait() == false ) {
			m_sm.ChangeState( eState.RESETUP_UNIT_ACTION );
		}
	}

	/// <summary>
	/// ユニットの再配置
	/// </summary>
	private void StmReSetupUnitActionUpdate() {
		//ユニットの再配置と追い出し
		TownUnitManager.instance.ReplaceUnit( m_user_town_quest.npc_id );
		// Units are reallocated for the quest npc and then deleted while the screen is faded.
		TownUnitManager.instance.DeleteTownUnit();

		m_sm.ChangeState( eState.DELETE_UNIT_FADE_IN );
	}
	
	/// <summary>
	/// 消すときのフェージング
	/// </summary>
	private void StmDeleteUnitFadeInEnter() {
		FadeOut();
	}

	private void StmDeleteUnitFadeInUpdate() {
		if( IsFadeWait() == false ) {

            // The quest clear sound waits until the fade has finished.
            SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_CLEAR_QUEST);

            //おわり
            SetWait();
		}
	}
	#endregion	//StateMachine

	#region LocalMethod
	/// <summary>
	/// With quest_clear_flag true it first asks whether town units are due for deletion and, if so,
	/// loops back through the fade and reallocation states, which call SetWait() again; the loop
	/// ends once CheckDeleteTownUnit returns false. Cancel paths pass false to skip this.
	/// </summary>
	private void SetWait( bool quest_clear_flag = true ) {
		if( quest_clear_flag == true ) {
			//建物スコアで間に合わなかったやつの検査
			if( TownUnitManager.instance.CheckDeleteTownUnit() == true ) {
				m_sm.ChangeState( eState.RESETUP_UNIT_ACTION_FADE_OUT );
				return;
			}
		}

		//チュートリアルの流れチェック
		TutorialCheckStart( (TownUtility.TownUnitId)m_user_town_quest.npc_id );
		
		//おそうじキモ確認タッチ可能
		if( TownFieldManager.instance.CheckAddAction() == false ) {
			TownUtility.canTouch = true;
			TownUtility.canMoveCamera = true;
		}

		Close();

		// Back in WAIT, no per-frame work runs until Setup is called again.
		m_sm.ChangeState( eState.WAIT );
	}

	/// <summary>
	/// 解放したところのチュートリアルスタート
	/// </summary>
	private void TutorialCheckStart( TownUtility.TownUnitId _unit_id ) {

		// Each listed unit starts its tutorial only if the matching building exists; other ids
		// start nothing.
		switch( _unit_id ) {
		case TownUtility.TownUnitId.MATERIALSHOP:	//素材屋
			if( TownUtility.GetUserBuilding( (int)GameDefine.eTownBuildingKind.MATERIALSHOP_S ) != null ) {
				UITutorialManager.Setup( Tutorial.eFlags.TOWN_MATERIALSHOP );
			}
			break;

		case TownUtility.TownUnitId.RESTAURANT:	//レストラン
			if( TownUtility.GetUserBuilding( (int)GameDefine.eTownBuildingKind.CHILLSOUCE_S ) != null ) {
				UITutorialManager.Setup( Tutorial.eFlags.TOWN_RESTAURANT );
			}
			break;

		case TownUtility.TownUnitId.TOKUSAN:	//得算商会
			if( TownUtility.GetUserBuilding( (int)GameDefine.eTownBuildingKind.GOODS_S ) != null ) {
				UITutorialManager.Setup( Tutorial.eFlags.TOWN_GOODS );
			}
			break;

		case TownUtility.TownUnitId.KARAKURI:	//からくり工房
			if( TownUtility.GetUserBuilding( (int)GameDefine.eTownBuildingKind.WORKSHOP ) != null ) {
				UITutorialManager.Setup( Tutorial.eFlags.TOWN_WORKSHOP );
			}
			break;
		case TownUtility.TownUnitId.DIVINATION:	//占い
			if( TownUtility.GetUserBuilding( (int)GameDefine.eTownBuildingKind.WFORTUNE ) != null ) {
				UITutorialManager.Setup( Tutorial.eFlags.TOWN_FORTUNE );
			}
			break;
		}
	}

	private void FadeOut() {
		TownManager.instance.FadeOut();
	}

	private bool IsFadeWait() {
		return TownManager.instance.IsFadeWait();
	}

	private void FadeIn() {
		TownManager.instance.FadeIn();
	}
	#endregion 	//LocalMethod

	#region Callback関数
	public override bool OnPushBackButton() {
		//戻るボタン押させない
		return true;
	}
	#endregion	//Callback関数
}
