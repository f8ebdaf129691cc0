/*-----------------------------------*/
/**
 * ワールドマップシーンで表示されているポップアップ
 */
using System.Collections.Generic;

/// <summary>
/// A world map state that builds a queue of result popups in Enter. QueManager opens the popups one
/// at a time, and the state moves on after the last one or through the review popup.
/// </summary>
public class WorldMapStatePopup : WorldMapState 
{
	/*-----------------------------------*/
	/* 定数 */
	/*-----------------------------------*/
	/* メンバー変数 */
	/*-----------------------------------*/
	private int m_weapon_popup_cnt = 0;
	// 複数ポップアップ制御用クラス
	// 複数ポップアップをQueで管理し、閉じられたらQueの先頭を消去して次のポップアップを開く
	// 開閉イベント制御を分離し、UI部分とは切り離す（勝手に開かないように制御したい）
	private readonly QueManager m_que_manager = new QueManager();

	/*-----------------------------------*/
	/* プロパティ */
	/*-----------------------------------*/
	/*-----------------------------------*/
	/* 関数 */
	/*-----------------------------------*/
	/**
	 * コンストラクタ
	 */
	public WorldMapStatePopup()
	{
	}

	/**
	 * 実行直前
	 */
	public override void Enter()
	{
		// 武器GETしていれば武器GETポップアップ.
		if (worldMap.justClearedQuest != null && worldMap.justClearedQuest.join_weapon_id != null && 0 < worldMap.justClearedQuest.join_weapon_id.Length)
		{
			// Each queued ShowWeaponGetPopup call reads join_weapon_id at this index and then
			// increments it, so three ids give three popups in array order.
			m_weapon_popup_cnt = 0;

			for (int i = 0; i < worldMap.justClearedQuest.join_weapon_id.Length; i++)
			{
				m_que_manager.Add(ShowWeaponGetPopup);
			}
		}

		// 最終ステージID取得
		int end_stage_id = GameClass.WorldMapQuestInfo.GetEndStageId(
			worldMap.currentWorldId,
			worldMap.difficulty
			);

		// 全クリなら全クリ告知のみ
		if (worldMap.isNowVersionAllStageCleared && worldMap.isJustClearStage)
		{
			// A just-cleared full version shows only this notice; the HARD unlock notice is
			// considered only when it does not apply.
			m_que_manager.Add(ShowVersionEndStageClearPopup);
		}// HARDでステージをクリアしていたらHARDステージ開放ポップアップ
		else if (worldMap.difficulty == GameClass.Quest.eBattleDifficultyMode.HARD && worldMap.activeStageData.IsCleared(worldMap.difficulty))
		{
			// 最終ステージでなければ表示
			if (end_stage_id <= 0 || worldMap.activeStageData.id != end_stage_id)
			{
				// An end_stage_id of 0 or less means no end stage was found, so the notice is
				// always queued in that case.
				m_que_manager.Add(ShowNeedClearStatePopup);
			}
		}

		// 新チャプター開放判定.
		if (worldMap.difficulty == GameClass.Quest.eBattleDifficultyMode.NORMAL && worldMap.activePrevStageData != null && worldMap.activePrevStageData.chapter_id != worldMap.activeStageData.chapter_id)
		{
			// おまけチャプター解放判定.
			if (worldMap.isJustClearStage)
			{
				// After a NORMAL chapter change on a just-cleared stage, any stage playable on
				// HARD picks the popup that also starts the HARD-mode tutorial.
				bool is_chapter_hard_playable = false;
				if (ServerCache.cacheGameData.worldMapQuestInfo.stages != null)
				{
					foreach (GameClass.Stage stage in ServerCache.cacheGameData.worldMapQuestInfo.stages)
					{
						if (stage.IsPlayable(GameClass.Quest.eBattleDifficultyMode.HARD, false, false, true))
						{
							is_chapter_hard_playable = true;
							break;
						}
					}
				}

				if (is_chapter_hard_playable)
				{
					m_que_manager.Add(ShowNewChapterPopup);
				}
				else
				{
					m_que_manager.Add(ShowNewChapterPopupNormalOnly);
				}
			}
		}

		// レビュー促進ポップアップ
		if (ServerManagerSingleton<ServerManager.WorldMapBattleResult>.instance.GetBattleResult() != null &&
			GlobalObject.Instance.configData.reviewed_count < ServerManagerSingleton<ServerManager.WorldMapBattleResult>.instance.GetBattleResult().review_display_count &&
			!GlobalObject.Instance.configData.reviewed_flag)
		{
			// The review popup is always queued last, and it calls SetNextState itself, so no
			// finish event is needed in this case.
			m_que_manager.Add(ShowReviewPopup);
		}
		else // 出ない場合はステート進める
		{
			m_que_manager.SetFinishEvent(new EventDelegate(SetNextState));
		}

		// Start opens only the head popup; each later popup opens from the previous popup's close
		// event.
		m_que_manager.Start();
		// With an empty queue nothing ever closes, so the finish event would never fire; the state
		// advances right away instead.
		if (0 >= m_que_manager.Count)
		{
			SetNextState();
		}
	}

	/**
	 * 実行
	 */
	public override void Update()
	{
	}
	
	/**
	 * 受け取った武器を表示
	 */
	public PopupController ShowWeaponGetPopup(EventDelegate _close_event = null)
	{
		// Uses the current index, which Enter reset to 0, to pick the weapon id.
		var popup = PopupListManager.instance.Open<PopupHeroPartyJoin>(worldMap.justClearedQuest.join_weapon_id[m_weapon_popup_cnt]);
		m_weapon_popup_cnt++;
		// This close event is the queue's callback, which opens the next popup.
		popup.SetCompleteClosedEvent(_close_event);

		if (UITutorialManager.IsPlaying())
		{
			popup.isBackButtonIgnoreTutorial = true;
		}

		return popup;
	}

	/**
	 * HARDでステージをクリアしたのでHARDステージ開放ポップアップを表示
	 */
	public PopupController ShowNeedClearStatePopup(EventDelegate _close_event = null)
	{
		// ポップアップ用データ設定
		PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam(
			PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty
		);
		s_window_text.Record record = StaticTextLoader.GetWindowText("ConfirmHardModeStageOpen");
		if (record != null)
		{
			// Fills {0} with chapter_id + 2; for example, chapter 3 gives 5.
			string comment = string.Format(record.contents, worldMap.activeStageData.chapter_id + 2);
			param.title = record.title;
			param.comment = comment;
		}

		// ポップアップ表示
		var popup = PopupListManager.instance.Open<PopupCommonWindow>(param);
		// The queue advances when the popup has finished closing.
		popup.SetCompleteClosedEvent(_close_event);
		return popup;
	}

	/**
	 * 新規チャプター開放（UI上からこのタイミングで通常ボタンを閉じられてしまうとHARDに入れなくなるので表示）
	 */
	public PopupController ShowNewChapterPopupNormalOnly(EventDelegate _close_event = null)
	{
		// ポップアップ用データ設定
		PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam(
			PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty
		);
		s_window_text.Record record = StaticTextLoader.GetWindowText("ConfirmChapterClearNormal");
		if (record != null)
		{
			// Fills {0} with chapter_id - 1; for example, chapter 4 gives 3.
			string title = string.Format(record.title, worldMap.activeStageData.chapter_id - 1);
			string comment = string.Format(record.contents, worldMap.activeStageData.chapter_id - 1);
			param.title = title;
			param.comment = comment;
		}

		// ポップアップ表示
		var popup = PopupListManager.instance.Open<PopupCommonWindow>(param);
		// Here the queue advances on the OK button rather than on the completed close.
		popup.SetOkButtonEvent(_close_event);
		return popup;
	}

	/**
	 * 新規チャプター開放.
	 */
	public PopupController ShowNewChapterPopup(EventDelegate _close_event = null)
	{
		// ポップアップ用データ設定
		PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam( PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty );
		s_window_text.Record record = StaticTextLoader.GetWindowText( "ConfirmChapterClear" );
		if( record != null ){
			string title = string.Format(record.title, worldMap.activeStageData.chapter_id - 1);
			// The title uses chapter_id - 1; the body uses chapter_id - 1 for {0} and chapter_id -
			// 2 for {1}.
			string comment = string.Format(record.contents, worldMap.activeStageData.chapter_id - 1, worldMap.activeStageData.chapter_id - 2);
			param.title = title;
			param.comment = comment;
		}

		// ポップアップ表示
		var popup = PopupListManager.instance.Open<PopupCommonWindow>(param);
		popup.SetOkButtonEvent(_close_event);

		// その隙にチュートリアも起動
		UITutorialManager.Setup(Tutorial.eFlags.OPEN_HARD_MODE, 0);
		return popup;
	}

	/**
	 * レビュー促進ポップアップ表示
	 */
	public PopupController ShowReviewPopup(EventDelegate _close_delegate = null)
	{
		// The queue's close delegate is not passed on; SetNextState is wired instead, so closing
		// this popup ends the state directly.
		PopupController popup = PopupReview.InitReviewPopup(
			PopupReview.ePopType.SELECT_TYPE,
			new EventDelegate(SetNextState)
			);
		
		return popup;
	}

	/**
	 * バージョン追加分を全クリしたことの告知
	 */
	public PopupController ShowVersionEndStageClearPopup(EventDelegate _close_event = null)
	{
		// ポップアップ用データ設定
		PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam(
			PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty
		);
		s_window_text.Record record = StaticTextLoader.GetWindowText( "StageUpdateNotice");
		if (record != null)
		{
			param.title = record.title;
			param.comment = record.contents;
		}

		// ポップアップ表示
		var popup = PopupListManager.instance.Open<PopupCommonWindow>(param);
		// The queue advances on the OK button.
		popup.SetOkButtonEvent(_close_event);
		return popup;
	}

	/**
	 * 開くか開かないか
	 */
	private class OpenPopupQue
	{
		//開いたポップアップ
		public PopupController Popup = null; 

		/// <summary>
		/// Becomes true once Open has run, and is never reset.
		/// </summary>
		public bool IsOpened {
			get { return m_opend; }
		}

		private CloseEvent m_close_event = null;
		private ShowPopupDelegate m_show_popup = null;
		private bool m_opend = false;

		/// <summary>
		/// The close callback receives the entry itself, so the manager knows which entry closed.
		/// </summary>
		public delegate void CloseEvent(OpenPopupQue _self_que = null);
		public delegate PopupController ShowPopupDelegate(EventDelegate _close_event = null);

		public void SetShowPopupDelegate(ShowPopupDelegate _delegate)
		{
			// A null delegate is ignored, and any earlier delegate is kept.
			if (_delegate != null)
			{
				m_show_popup = _delegate;
			}
		}
		public void SetCloseEvent(CloseEvent _close_event)
		{
			m_close_event = _close_event;
		}

		public void Open()
		{
			// Wraps the close callback so it passes this entry back to the manager.
			Popup = m_show_popup(
				new EventDelegate(()=>{m_close_event(this);})
				);
			m_opend = true;
		}

		public bool IsPopupClosed()
		{
			// True only after Open, once the stored Popup reads as null.
			return (null == Popup) && IsOpened;
		}
	};

	/**
	 * 複数ポップアップ制御用
	 */
	private class QueManager
	{
		private EventDelegate	m_all_que_finish_delegate = null;
		/// <summary>
		/// Index 0 is the popup currently shown or about to be shown.
		/// </summary>
		private readonly List<OpenPopupQue> m_open_popup_event_list = new List<OpenPopupQue>();

		/**
		 * ポップアップ全部閉じた時の処理
		 */
		public void SetFinishEvent(EventDelegate _event)
		{
			m_all_que_finish_delegate = _event;
		}

		/**
		 * 開きポップアップ予約追加
		 */
		public OpenPopupQue Add(OpenPopupQue.ShowPopupDelegate _show_popup_delegate)
		{
			// A null delegate adds nothing and returns null.
			if (_show_popup_delegate == null)
			{
				return null;
			}

			OpenPopupQue que = new OpenPopupQue();
			que.SetShowPopupDelegate(_show_popup_delegate);
			que.SetCloseEvent(OnClosedPopup);

			AddQue(que);

			return que;
		}

		/**
		 * 予約追加
		 * @param _show_popup_que 追加する情報クラス
		 * @param _insert タイミングで指定のキューの先頭か末尾か、trueは先頭に追加、falseは末尾に追加
		 */
		private void AddQue(OpenPopupQue _show_popup_que, bool _insert=false)
		{
			if (!_insert)
			{
				m_open_popup_event_list.Add(_show_popup_que);
			}
			else
			{
				// If the head is already open, the new entry goes to index 1 so it opens next;
				// otherwise it goes to index 0. With 3 entries and an open head, Math.Min(1, 3)
				// gives 1.
				m_open_popup_event_list.Insert(
					( 0 < m_open_popup_event_list.Count ) && m_open_popup_event_list[0].IsOpened ? // 表示中なら
					System.Math.Min( 1, m_open_popup_event_list.Count ) : // 次のキュー位置に挟む
					0, // 表示中でなければ先頭に追加
					_show_popup_que
					);
			}
		}

		/**
		 * 閉じられたイベント
		 */
		private void OnClosedPopup(OpenPopupQue _show_popup_que)
		{
			// An entry that is not in the list, such as one whose close was already handled, is
			// ignored.
			if (!m_open_popup_event_list.Contains(_show_popup_que))
			{
				return;
			}

			// Removes the closed entry, then opens the new head or, once the list is empty, runs
			// the finish event.
			RemoveQue(_show_popup_que);
			if (0 < m_open_popup_event_list.Count)
			{
				// 再生
				m_open_popup_event_list[0].Open();
			}
			else
			{
				// 終了
				if (m_all_que_finish_delegate != null)
				{
					m_all_que_finish_delegate.Execute();
				}
			}
		}

		/**
		 * 予約削除
		 */
		private void RemoveQue(OpenPopupQue _show_popup_que)
		{
			m_open_popup_event_list.Remove(_show_popup_que);
		}

		public int Count
		{
			get { return m_open_popup_event_list.Count; }
		}

		/**
		 * 先頭のイベントを呼び出す
		 */
		public void Start()
		{
			// An entry that is already open is not opened a second time.
			if (0 < m_open_popup_event_list.Count && !m_open_popup_event_list[0].IsOpened)
			{
				m_open_popup_event_list[0].Open(); //最初の一つだけ再生が始まる、閉じたらすぐ次を再生
			}
		}

		/**
		 * 管理中のアセットの先頭が閉じられていないか定期的にチェック
		 */
		public void CheckActiveQueClosed()
		{
			// A polling fallback: it treats the head as closed when its popup reference has become
			// null, without waiting for the close event.
			if (m_open_popup_event_list.Count <= 0)
			{
				return;
			}

			if (!m_open_popup_event_list[0].IsPopupClosed())
			{
				return;
			}

			// 閉じられていればリストから除外
			OnClosedPopup(m_open_popup_event_list[0]);
		}

		/**
		 * 管理中のデータ初期化
		 */
		public void Clear()
		{
			// Only the entries are cleared; the finish event stays set.
			m_open_popup_event_list.Clear();
		}
	}
}
