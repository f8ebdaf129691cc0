/*
 * Runs the quest-clear result screen as a per-frame state machine over eState, handing control in
 * turn to child components that each report IsEnd. Init must be called first. It moves the state
 * from END to RESULT, shows the win logo, plays the jingle and pulls the finisher unit forward.
 * The flow then waits for the logo, requests the server result, and plays the mission, gold and
 * treasure stages one after another, with an optional first-clear popup. On the next button it
 * runs the EXP count and the unit level-up screen. An optional follow request comes last, before
 * END. The owner polls IsEnd, IsEndUnitLevelUp and IsCheckRewardItem to track progress.
 */
using GameClass;
using UnityEngine;

/// クエスククリア時の結果表示を実装したスクリプトです。
/// アニメーションのイベント用の関数が実装されています。
public class BattleResultWin : BattleResultBehaviour
{
	// クリア表示が出るまでの時間
	const float RESULT_DRAW_WAIT_TIME = 2.0f;

	[SerializeField]
	Animator m_anm_logo;

	[SerializeField]
	GameObject m_obj_get_result;

	[SerializeField]
	UIButton m_next_button;

	[SerializeField]
	UILabel m_label_quest_title;

	[SerializeField]
	BattleResultExpCountPop m_exp_count;

	[SerializeField]
	BattleResultUnitLevelUp m_unit_level_up;

	[SerializeField]
	BattleResultWinMission m_mission;
	[SerializeField]
	GameObject m_obj_found_items;

	[SerializeField]
	BattleResultWinGetGold m_get_gold;

	[SerializeField]
	BattleResultWinGetTreasure m_get_treasure;
	[SerializeField]
	GameObject m_no_overflow;
	[SerializeField]
	GameObject m_overflow;
	[SerializeField]
	UILabel m_overflow_value;
	PopupController m_parent_popup;
	[SerializeField]
	Transform m_result_title;

	[SerializeField]
	private UILabel m_play_time;

	/// <summary>
	/// Seconds remaining before the logo stage may end.
	/// </summary>
	float m_wait_time;
	/// <summary>
	/// Set once the first-clear popup has closed, so returning to ITEM_GET_TREASURE does not open
	/// the popup again.
	/// </summary>
	bool CheckFirstFirstReward;
	/// <summary>
	/// True once the treasure stage, including any first-clear reward, has been shown.
	/// </summary>
	bool m_check_reward_item;

	/// <summary>
	/// Finisher depths saved in Init and restored in UserGetGold.
	/// </summary>
	float m_finisher_default_z;
	float m_finisher_unitImage_default_z;

	/// <summary>
	/// Starts as END, so IsEnd reports true until Init is called.
	/// </summary>
	eState m_state = eState.END;

	public void Init()
	{

		m_state = eState.RESULT;

		m_wait_time = RESULT_DRAW_WAIT_TIME;

		// レベルアップは非表示
		m_unit_level_up.gameObject.SetActive(false);
		// Every panel starts hidden and is shown stage by stage later.
		m_obj_get_result.SetActive(false);
		m_mission.gameObject.SetActive(false);
		m_get_gold.gameObject.SetActive(false);
		m_get_treasure.gameObject.SetActive(false);
		m_next_button.gameObject.SetActive(false);

		// 勝利ポップ表示
		m_anm_logo.gameObject.SetActive(true);
		m_anm_logo.Play("ResultWin", 0, 0.0f);

		// クエスト名
		QuestBase quest = ServerCache.battleStartData.questData;
		if (null != quest)
		{
			m_label_quest_title.text = quest.name;
		}
		else
		{
			Debug.LogError("questData is null. id:" + ServerCache.battleStartData.quest_ui_id);
		}

		// クリアジングル
		SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_WIN, false);


		try
		{
			// Index 0 is the nearest PopupController, including one on this object. If none
			// exists, the empty array throws, the catch absorbs it and m_parent_popup stays null.
			m_parent_popup = GetComponentsInParent<PopupController>(true)[0];
		}
		catch
		{
			Debug.Log("親のポップアップは見つかりませんでした。");
		}

		// 攻撃陣地にいるかどうかのフラグをfalseに戻す
		WorldMapManager.loseBattle = false;

		//ファイナッシャーの勝利ボイス
		TelvaTixBase finisher = this.battleResultNeedData.m_finisher;
		if (null != finisher)
		{
			// 勝利ボイス
			finisher.PlayVoice(SoundInfo.eBattleVoiceGroup.WIN, 1.0f);

			m_finisher_default_z = finisher.transformex.localPositionZ;
			m_finisher_unitImage_default_z = finisher.unitImage.localPosition.z;

			// 仲間を引きだし
			finisher.transformex.localPositionZ = -1500f - OKUtility.UNIT_Z_DISTANCE;
			Vector3 vec = finisher.unitImage.localPosition;
			vec.z = 0;
			finisher.unitImage.localPosition = vec;
			finisher.SetOrderInLayer(OKUtility.MASK_ORDER_IN_LAYER_DEFAULT - 1);
			finisher.SetSortingLayer(UnitBase.SPRITE_LAYER.EFFECT);
		}

		//プレイ時間を計算
		this.m_play_time.text = BattleActionManager.playTime.ToString();

	}

	void Update()
	{
		// 状態に応じて処理を呼ぶ
		switch (m_state)
		{
			case eState.RESULT: Result(); break;
			case eState.LOAD: Load(); break;
			case eState.LOAD_WAIT: LoadWait(); break;
			// TWEEN_WAIT only waits for the tween callback. STANDBY and END fall through to
			// default and do nothing.
			case eState.TWEEN_WAIT: break;
			case eState.MISSION_SUCCESS: MissionSuccess(); break;
			case eState.USER_GET_GOLD: UserGetGold(); break;
			case eState.ITEM_GET_TREASURE: ItemGetTreasure(); break;
			case eState.GET_FIRST_REWARD: GetFirstReward(); break;
			case eState.EXP_COUNT: ExpCount(); break;
			case eState.UNIT_LEVEL_UP: UnitLevelUp(); break;
			case eState.FOLLOW: Follow(); break;
			default: break;
		}
	}

	void Result()
	{
		m_wait_time -= Time.deltaTime;
		// Both conditions are required. For example, if the logo animation runs 3 s, the state
		// changes at 3 s rather than at 2 s.
		if (m_wait_time <= 0.0f)
		{
			// 規定時間以上経過したらリザルト処理に移行
			if (m_anm_logo.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
			{
				m_state = eState.LOAD;
			}
		}
	}

	void Load()
	{
		// Load runs for a single frame: it sends the request and moves straight on to LOAD_WAIT.
		BattleResultServerControl.BattleResult();

		// 枠の読込
		IconItem.LoadFrame();
		m_result_title.gameObject.SetActive(true);

		SoundUtil.PlayBGM(15, 1.0f, 1.0f);

		m_state = eState.LOAD_WAIT;
	}
	void LoadWait()
	{
		// Stays in LOAD_WAIT until the server reports success.
		if (!BattleResultServerControl.IsSuccess()) return;

		m_anm_logo.gameObject.SetActive(false);

		//ミッション情報セット
		bool btpResultMissionSetComplete = m_mission.Init();

		m_get_gold.Init();
		m_get_treasure.Init();

		m_obj_get_result.SetActive(true);
		m_mission.gameObject.SetActive(btpResultMissionSetComplete);
		m_get_gold.gameObject.SetActive(true);
		m_get_treasure.gameObject.SetActive(true);

		// Without missions, the found-items block moves to y = 0 to take the place of the mission
		// panel.
		if (false == btpResultMissionSetComplete)
		{
			Vector3 pos = m_obj_found_items.transform.localPosition;
			pos.y = 0.0f;
			m_obj_found_items.transform.localPosition = pos;
		}

		// このオブジェクトに付いた
		UITweener tw = m_obj_get_result.GetComponent<UITweener>();
		if (tw)
		{
			// The tween is sampled at 0 so it starts from its first frame. Its onFinished callback
			// then releases TWEEN_WAIT.
			tw.Sample(0f, false);
			tw.onFinished.Add(new EventDelegate(() =>
			{
				m_state = eState.MISSION_SUCCESS;
			}));

			m_state = eState.TWEEN_WAIT;
		}
		else
		{
			m_state = eState.MISSION_SUCCESS;
		}



		//初回のみの処理
		if (this.battleResult.is_first_clear)
		{
			//タップジョイにクリアしたクエストのカテゴリ別にトラッキング送信
			if (ServerCache.BattleStartData.eType.WORLDMAP_QUEST == ServerCache.battleStartData.quest_type)
			{
				//クリアしたクエストデータ
				Quest quest = System.Array.Find<Quest>(ServerCache.cacheGameData.worldMapQuestInfo.quest_data, q =>
				{
					return (q.quest_ui_id == ServerCache.battleStartData.quest_ui_id);
				});

				if (null != quest)
				{
					Stage stage = System.Array.Find<Stage>(ServerCache.cacheGameData.worldMapQuestInfo.stages, q =>
					{
						return (q.id == quest.stage_id);
					});

					TapJoyHelper.TrackEvent(stage.category.ToString(), stage.id.ToString(), quest.quest_ui_id.ToString());
				}
			}
			else if (ServerCache.BattleStartData.eType.WEAPON_QUEST == ServerCache.battleStartData.quest_type)
			{
				TapJoyHelper.TrackEvent(null, GameClass.Stage.eCategory.EVOLUSTION.ToString(), ServerCache.battleStartData.weapon_quest_id.ToString());
			}
		}
	}

	void MissionSuccess()
	{
		m_mission._Update();
		if (!m_mission.IsEnd()) return;

		m_state = eState.USER_GET_GOLD;
	}

	void UserGetGold()
	{
		m_get_gold._Update();
		if (!m_get_gold.IsEnd()) return;

		//ファイナッシャーの位置を戻す
		TelvaTixBase finisher = this.battleResultNeedData.m_finisher;
		if (null != finisher)
		{
			// Restores the depths, order and layer that Init changed.
			finisher.transformex.localPositionZ = m_finisher_default_z;
			Vector3 vec = finisher.unitImage.localPosition;
			vec.z = m_finisher_unitImage_default_z;
			finisher.unitImage.localPosition = vec;
			finisher.ResetOrderInLayer();
			finisher.SetSortingLayer(UnitBase.SPRITE_LAYER.DEFAULT);
		}

		m_state = eState.ITEM_GET_TREASURE;
	}

	void ItemGetTreasure()
	{
		m_get_treasure._Update();
		if (!m_get_treasure.IsEnd()) return;

		//初回報酬
		if (battleResult.is_first_clear && !CheckFirstFirstReward)
		{
			PopupBattleFirstClearItem popup = PopupListManager.instance.Open<PopupBattleFirstClearItem>(null, null);
			popup.StartResultOrb();
			m_get_treasure.SetActiveIconButtons(false);
			m_state = eState.GET_FIRST_REWARD;
		}
		else
		{
			// The next button is shown only when selled_money is 0 or less. The overflow panel and
			// its amount are shown otherwise.
			m_next_button.gameObject.SetActive(battleResult.selled_money <= 0);
			m_check_reward_item = true;
		}

		m_overflow.SetActive(battleResult.selled_money > 0);
		m_no_overflow.SetActive(battleResult.selled_money <= 0);
		if ((battleResult.selled_money > 0))
		{
			// The format adds digit grouping; for example, 12345 becomes "12,345".
			m_overflow_value.text = battleResult.selled_money.ToString("#,0");
		}
	}

	void GetFirstReward()
	{
		// Waits until no popup is open at all.
		if (PopupListManager.instance.isOpen) return;
		CheckFirstFirstReward = true;
		m_get_treasure.SetActiveIconButtons(true);
		m_check_reward_item = true;
		m_state = eState.ITEM_GET_TREASURE;
	}

	void SetExpCount()
	{
		// Reached only by pressing next while in ITEM_GET_TREASURE. It hides the reward panels and
		// shows the EXP count.
		m_obj_get_result.SetActive(false);
		m_mission.gameObject.SetActive(false);
		m_get_gold.gameObject.SetActive(false);
		m_get_treasure.gameObject.SetActive(false);
		m_next_button.gameObject.SetActive(false);
		m_exp_count.gameObject.SetActive(true);

		m_state = eState.EXP_COUNT;
	}
	void ExpCount()
	{
		if (!m_exp_count.IsEnd()) return;

		SetUnitLevelUp();
	}

	void SetUnitLevelUp()
	{
		// Activating the level-up object triggers its Start, which builds its unit list.
		m_unit_level_up.gameObject.SetActive(true);

		m_state = eState.UNIT_LEVEL_UP;
	}

	void UnitLevelUp()
	{
		// Waits for the next button of the level-up screen, not only for the units to finish.
		if (!m_unit_level_up.IsEnd()) return;

		m_unit_level_up.gameObject.SetActive(false);
		m_exp_count.gameObject.SetActive(false);

		//次の画面へ移行する
		m_state = eState.STANDBY;
		OnPressNextButton();
	}

	void Follow()
	{
		//エラー処理
		if (!BattleResultServerControl.IsSuccess()) return;

		//ポップアップ表示中なら操作は受け付けない。
		if (PopupListManager.instance.isOpen) return;

		m_state = eState.END;
	}

	/// <summary>
	/// 報酬受け取りボタンを押したとき
	/// </summary>
	public void OnPressNextButton()
	{
		if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(PopupListManager.FindParentPopup(transform)))
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		// In ITEM_GET_TREASURE a press starts the EXP count. In any other state it closes the
		// screen.
		if (m_state == eState.ITEM_GET_TREASURE)
		{
			SetExpCount();
		}
		else
		{
			m_result_title.gameObject.SetActive(false);


			// With no active popup, the press goes through. Otherwise it goes through only when
			// the active popup is this object's parent.
			if (null == PopupListManager.instance.activePopup)
			{
			}
			else if (null == m_parent_popup)
			{
				return;
			}
			else if (PopupListManager.instance.activePopup != m_parent_popup)
			{
				return;
			}

			//フレンドの表示を確認
			if (null != ServerCache.battleFriend && 0 < ServerCache.battleFriend.user.user_code)
			{
				m_state = eState.FOLLOW;

				//フレンド申請確認する処理
				EventDelegate _followqFriend = new EventDelegate(() =>
				{
					BattleResultServerControl.Follow();
					m_state = eState.FOLLOW;
				});

				//フレンド情報のフレンド状態でフォロー申請するかどうかを判断
				if (GameClass.UserFriends.eFriendType.FOLLOW != ServerCache.battleFriend.friend_state &&
					GameClass.UserFriends.eFriendType.MUTUAL_FOLLOW != ServerCache.battleFriend.friend_state)
				{
					PopupListManager.instance.Open<PopupResultFollow>(ServerCache.battleFriend, _followqFriend);
				}
				else
				{
					//クリア判定を間に入れる
					m_state = eState.END;
				}
			}
			else
			{
				m_state = eState.END;
			}
		}
	}

	/// <summary>
	/// 終了直前に読み込んだものを削除する
	/// </summary>
	void OnDestroy()
	{
		// Releases the frames loaded in Load.
		IconItem.UnloadFrame();
		//エラー防止のGCを入れておく
		GlobalObject.RequestGC();
	}

	/// <summary>
	/// クリア処理が終了しているか？
	/// </summary>
	public bool IsEnd()
	{
		if (m_state == eState.END) return true;

		return false;
	}

	public bool IsEndUnitLevelUp()
	{
		return m_unit_level_up.IsEndLevelup();
	}

	public bool IsCheckRewardItem()
	{
		return m_check_reward_item;
	}


	/// <summary>
	/// カテゴリー別に名前変換
	/// </summary>
	string CategoryName(Stage.eCategory _category)
	{
		string category_name = "name";
		return category_name;
	}

	enum eState
	{
		RESULT,           //  勝利文字表示
		LOAD,             //  ロード
		LOAD_WAIT,        //  ロード待ち
		TWEEN_WAIT,       // アニメーション待ち
		EXP_COUNT,        //  経験値加算
		UNIT_LEVEL_UP,    //  仲間レベルアップ
		MISSION_SUCCESS,  // ミッション成功
		USER_GET_GOLD,    //  所持金増加
		ITEM_GET_TREASURE,//  アイテム入手
		GET_FIRST_REWARD, // 初回報酬
		STANDBY,          //  待機
		FOLLOW,           //フレンド申請待ち
		END,	          //  終わり
	};
}
