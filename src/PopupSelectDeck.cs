/*
 * Lets the player make the final deck choice before a battle. It shows decks in select mode and
 * the stamina (genki) cost, and starts the battle after a server check. IsFinishLoad computes the
 * cost and colors its label against the quest's need_stamina. OnPressStartBattle computes the same
 * cost and opens a stamina confirmation if the user has too little. Otherwise it stores the deck
 * id and runs the world-map or weapon-quest check coroutine. That coroutine applies the result,
 * saves battle data and changes to the Battle scene on success, or shows a server error whose
 * retry calls OnPressStartBattle again. Closing goes back to PopupSelectFriend.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupSelectDeck : PopupController
{
	protected override void Load()
	{
		// The icon frame is loaded and the soul skill area hidden before the base Load runs.
		IconWeapon.LoadFrame();
		m_soul_skill_parent.SetActive(false);
		base.Load();
	}

	protected override bool IsFinishLoad()
	{
		if (IsClosingPopup())
		{
			return false;
		}

		// 元気キーの計算上必要.
		m_genki_rate = 1.0f;
		// The rate stays 1.0 when no quest is selected; otherwise it comes from the selected
		// quest.
		GameClass.Quest quest = WorldMapSelectQuest.data;
		if (quest != null)
		{
			m_genki_rate = BattleQuest.GetGenkiRate(quest);
		}

		ServerCache.deckManager.CreateDeckList(m_grid_deck.transform, DeckManager.eDisplay.SELECT_MODE);
		ServerCache.deckManager.ChangeStatus();

		// The cast truncates the product; for example, requireGenki 15 with rate 0.5 gives 7.5,
		// shown as 7.
		int need_genki = (int)(ServerCache.battleDataParams.requireGenki * m_genki_rate);

		// クエストの場合スタミナを反映する
		GameClass.Quest q = WorldMapSelectQuest.data;
		if (q != null)
		{
			// The trial value replaces the computed cost only for a quest with no wins yet and a
			// positive trial_stamina.
			if (q.win_play_count == 0 && q.trial_stamina > 0)
			{
				need_genki = q.trial_stamina;
			}

			// A cost above need_stamina gets the extra color and a cost below it gets the less
			// color; an equal cost leaves the label color unchanged.
			if (need_genki > q.need_stamina)
			{
				m_label_need_genki.color = GameClass.QuestBase.EXTRA_STAMINA_COLOR;
			}
			else if (need_genki < q.need_stamina)
			{
				m_label_need_genki.color = GameClass.QuestBase.LESS_STAMINA_COLOR;
			}
		}

		m_label_need_genki.text = need_genki.ToString();

		GameObject paint = base.transform.GetChild(0).gameObject;
		paint.SetActive(true);
		paint.SetActive(false);

		m_scroll_object.enable = true;
		// The scroll opens on the deck that is currently selected.
		m_scroll_object.SetDefaultPosition(ServerCache.deckManager.selectDeckDataIdx);
		DrawSoulSkill();

		if (m_sort_button)
		{
			m_sort_button.text = (UnitItemReduction.GetParameterShowName(ServerCache.cacheGameData.userConfig.info_deck));
		}

		// Only the scroll end event is hooked here, so the selected index changes once a scroll
		// stops.
		m_scroll_object.SetScrollEndEvent(new EventDelegate(this, "ChangeDeckID"));
		return true;
	}

	private void ChangeDeckID(int _id)
	{
		ServerCache.deckManager.selectDeckDataIdx = _id;
	}

	public override void Update()
	{
		base.Update();

		if (this.state != eState.OPEN_DONE)
		{
			return;
		}

		if (m_sort_button)
		{
			m_sort_button.text = (UnitItemReduction.GetParameterShowName(ServerCache.cacheGameData.userConfig.info_deck));
		}
	}

	private void OnDestroy()
	{

	}

	private void DrawSoulSkill()
	{
	}

	public void OnPressNextDeck()
	{
		if (this.CanOpenPopup() == true)
		{
			m_scroll_object.SetLeftScroll();
		}
	}

	public void OnPressBackDeck()
	{
		if (this.CanOpenPopup() == true)
		{
			m_scroll_object.SetRightScroll();
		}
	}

	public void OnPressStartBattle()
	{
		// Ignored while the deck scroll is moving.
		if (this.m_scroll_object.IsScroll())
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		// Repeats the cost rule from IsFinishLoad, including the trial override, but without the
		// coloring.
		int need_genki = (int)(ServerCache.battleDataParams.requireGenki * m_genki_rate);
		GameClass.Quest q = WorldMapSelectQuest.data;
		if (q != null)
		{
			if (q.win_play_count == 0 && q.trial_stamina > 0)
			{
				need_genki = q.trial_stamina;
			}
		}

		// With too little genki, the confirmation opens only if it is not already open, and the
		// battle does not start.
		if (ServerCache.cacheUserData.genki_point < need_genki)
		{
			// 元気ドリンク確認ポップアップを開きたい.
			if (!PopupListManager.instance.hasOpenedPopup<PopupStaminaConfimation>())
			{
				PopupListManager.instance.Open<PopupStaminaConfimation>();
			}
			return;
		}

		// Takes the deck_id field from the selected deck's data rather than deriving it from the
		// index.
		ServerCache.battleDataParams.deck_id = ServerCache.deckManager.selectDeckData.deck_id;

		// クエスト/イベントクエストの場合はココでチェックスタートを行う.
		if (ServerCache.battleDataParams.quest_type == ServerCache.BattleStartData.eType.WORLDMAP_QUEST)
		{
			StartCoroutine(ReadyStartWorldMapBattle());
		}
		else if (ServerCache.battleDataParams.quest_type == ServerCache.BattleStartData.eType.WEAPON_QUEST)
		{
			// The BGM is faded out here only on the weapon-quest path.
			GlobalObject.Instance.soundManager.StopBGM(0.5f);
			StartCoroutine(ReadyStartWeaponBattle());
		}
	}

	private void _SaveBattleData()
	{
		// Nothing is saved while a tutorial is playing or when there is no battle data.
		if (UITutorialManager.IsPlaying()) return;
		GameClass.BattleData data = ServerCache.battleStartData.battle_data;
		if (data != null)
		{
			// Saves hp_power, the helper unit and a new, empty BattleDropItemData together with
			// the fixed values shown.
			GlobalObject.Instance.user.SaveBattleData(
				data.cannonShipParam.hp_power,
				1,
				data.helperUnit,
				new BattleDropItemData(),
				false
			);
		}
	}

	private IEnumerator ReadyStartWorldMapBattle()
	{
		// Validates the parameters, sends the check request, then yields one frame at a time until
		// the request reports finished.
		ServerCache.battleDataParams.Validate();
		ServerManager.WorldMapBattleCheckStart.instance.Request(GlobalObject.Instance.user_guid, ServerCache.battleDataParams);
		while (!ServerManager.WorldMapBattleCheckStart.instance.IsFinished())
		{
			yield return null;
		}

		if (ServerManager.WorldMapBattleCheckStart.instance.isSuccess)
		{
			ServerManager.WorldMapBattleCheckStart.instance.Reflection();
			GlobalObject.Instance.InitStatusMenu();
			//バトル開始を記録する
			GameClass.QuestBase quest = ServerCache.battleStartData.questData;
			// This is an exact type match, so only a quest whose runtime type is GameClass.Quest
			// updates the world map selection.
			if (quest.GetType() == typeof(GameClass.Quest))
			{
				WorldMapSelectQuest.Change((GameClass.Quest)quest , true, WorldMapSelectQuest.isSelectQuestCounter , WorldMapSelectQuest.isReboot);
			}
			this._SaveBattleData();

			GameObject sm_obj = GameObject.FindGameObjectWithTag("SceneManager");
			SceneManager scene_manager = sm_obj.GetComponent<SceneManager>();
			// The open popup count is reset before the scene change.
			GlobalObject.Instance.m_open_popup_count = 0;

			//戦闘画面に推移する
			scene_manager.ChangeSceneWithAnimation("Battle", BlinderPanel.eBlindType.BLIND, string.Empty);
		}
		else
		{
			// Retry calls OnPressStartBattle again, which re-checks the scroll state and genki
			// before sending a new request.
			ServerErrorManager.Setup(ServerManager.WorldMapBattleCheckStart.instance.GetErrorData(), ServerErrorManager.eButtonType.YES_RETRY, new PopupServerError.RetryMethod(this.OnPressStartBattle));
		}
	}

	private IEnumerator ReadyStartWeaponBattle()
	{
		ServerCache.battleDataParams.Validate();
		ServerManager.WeaponQuestBattleCheckStart.instance.Request(GlobalObject.Instance.user_guid, ServerCache.battleDataParams);
		while (!ServerManager.WeaponQuestBattleCheckStart.instance.IsFinished())
		{
			yield return null;
		}

		if (ServerManager.WeaponQuestBattleCheckStart.instance.isSuccess)
		{
			ServerManager.WeaponQuestBattleCheckStart.instance.Reflection();
			GlobalObject.Instance.InitStatusMenu();

			GameClass.QuestBase quest = ServerCache.battleStartData.questData;
			// For a weapon quest, two scenario events are queued: the before-scenario at battle
			// begin, leading to Battle, and the after-scenario at battle end, leading to
			// ClassPowerUp.
			if (quest.GetType() == typeof(GameClass.WeaponQuestInfo.WeaponQuest))
			{
				GameClass.WeaponQuestInfo.WeaponQuest weapon_quest = (GameClass.WeaponQuestInfo.WeaponQuest)quest;
				GameClass.ScenarioEvent scenario_before = new GameClass.ScenarioEvent();
				scenario_before.file_path = weapon_quest.before_scenario;
				scenario_before.timing = GameClass.ScenarioEvent.eTiming.BATTLE_BEGIN;
				scenario_before.next_scene = "Battle";
				GlobalObject.Instance.scenarioEventManager.Set(scenario_before);

				GameClass.ScenarioEvent scenario_after = new GameClass.ScenarioEvent();
				scenario_after.file_path = weapon_quest.after_scenario;
				scenario_after.timing = GameClass.ScenarioEvent.eTiming.BATTLE_END;
				scenario_after.next_scene = "ClassPowerUp";
				GlobalObject.Instance.scenarioEventManager.Set(scenario_after);
			}

			this._SaveBattleData();

			GameObject sm_obj = GameObject.FindGameObjectWithTag("SceneManager");
			SceneManager scene_manager = sm_obj.GetComponent<SceneManager>();
			GlobalObject.Instance.m_open_popup_count = 0;

			//戦闘画面に推移する
			scene_manager.ChangeSceneWithAnimation("Battle", BlinderPanel.eBlindType.BLIND, string.Empty);
		}
		else
		{
			ServerErrorManager.Setup(ServerManager.WeaponQuestBattleCheckStart.instance.GetErrorData(), ServerErrorManager.eButtonType.YES_RETRY, new PopupServerError.RetryMethod(this.OnPressStartBattle));
		}
	}

	public void OpenChangeStatus()
	{
		if (CanOpenPopup() == false)
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();
		PopupListManager.instance.Open<PopupContentsChange>();
	}

	public void OnClickEditSoulSkill()
	{
		if (CanOpenPopup() == false)
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();
		PopupListManager.instance.Open<PopupSelectSoul>(
			new EventDelegate(
				delegate ()
				{
					this.DrawSoulSkill();
				}
			)
		);
	}

	public void OnClickClose()
	{
		if (CanOpenPopup() == false)
		{
			return;
		}

		SoundUtil.PlaySE_NegativeButton();

		base.SetCompleteClosedEvent(new EventDelegate(
			delegate()
			{
				PopupListManager.instance.Open<PopupSelectFriend>();
			}
		)
		);
		base.Close(false, null);
	}

	/// <summary>
	/// Requires OPEN_DONE and a stopped scroll. After that, it returns true if no popup is active
	/// or this popup is the active one; if another popup is on top, it returns false.
	/// </summary>
	public bool CanOpenPopup()
	{
		if (this.state != eState.OPEN_DONE)
		{
			return false;
		}
		if (m_scroll_object.IsScroll())
		{
			return false;
		}
		if (PopupListManager.instance.activePopup == null)
		{
			return true;
		}
		if (PopupListManager.instance.activePopup != null)
		{
			return (PopupListManager.instance.activePopup == this);
		}
		return false;
	}

	public override bool OnPushBackButton()
	{
		if (IsOpened() == false)
		{
			return false;
		}

		if (CanOpenPopup() == false)
		{
			return false;
		}

		SoundUtil.PlaySE_NegativeButton();

		base.SetCompleteClosedEvent(new EventDelegate(
			delegate()
			{
				PopupListManager.instance.Open<PopupSelectFriend>();
			}
		)
		);
		base.Close(false, null);
		return true;
	}

	[SerializeField]
	private GameObject m_grid_deck;

	[SerializeField]
	private UILabel m_label_need_genki;

	[SerializeField]
	private ScrollObject m_scroll_object;

	[SerializeField]
	private UILabel m_soul_skill_name;

	[SerializeField]
	private GameObject m_soul_skill_parent;

	[SerializeField]
	private UILabel m_soul_skill_description;

	[SerializeField]
	protected UILabel m_sort_button;

	/// <summary>
	/// Set in IsFinishLoad and reused by OnPressStartBattle, so both use the same cost.
	/// </summary>
	private float m_genki_rate = 1.0f;
}
