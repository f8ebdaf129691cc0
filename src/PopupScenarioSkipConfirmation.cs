/*
 * Popup that asks whether to skip or play a quest's scenario. SetData stores a RequestData holding
 * the quest and the screen that asked. For world map and quest counter sources, both choices first
 * call WorldMapSelectQuest.Change. Skipping closes at once when the quest is already cleared gold
 * or silver. Otherwise it sends a skip request to the server and, on success, closes the related
 * quest selection popups and this popup. Playing registers a ScenarioEvent for the scenario file
 * and changes scene to WorldMap, or to ClassPowerUp for weapon quests.
 */
using UnityEngine;
using System.Collections;

// シナリオスキップ確認ポップアップ
public class PopupScenarioSkipConfirmation : PopupController {
	// リクエスト時に必要になるデータ
	public class RequestData
	{
		/// <summary>
		/// The requesting source decides which cast, server request and return scene are used.
		/// </summary>
		public enum RequestedBy
		{
			WORLDMAP,		// ワールドマップ
			QUEST_COUNTER,	// クエストカウンター
			WEAPON_POWERUP	// クラス強化で武器を選択
		}
		public RequestData(GameClass.QuestBase _quest, RequestedBy _requested_by)
		{
			quest = _quest;
			requestedBy = _requested_by;
		}
		public GameClass.QuestBase quest{get;private set;}
		public RequestedBy requestedBy{get; private set;}
	}

	/// <summary>
	/// This one name serves both as the scenario event's next_scene and as the scene change target.
	/// </summary>
	private const string WORLDMAP_QUEST_RETURN_SCENE = "WorldMap";
	private RequestData data;

	// 開始
	public override void SetData(object _arg) {
		base.SetData (_arg);

		// The cast throws an InvalidCastException when the argument is not a RequestData.
		data = (RequestData)_arg;
	}

	// シナリオをスキップ
	public void SkipScenario() {
		SoundUtil.PlaySE_NegativeButton ();
		// Non-weapon sources must pass a GameClass.Quest because of the cast. The two trailing
		// flags are true only for QUEST_COUNTER.
		if (data.requestedBy != RequestData.RequestedBy.WEAPON_POWERUP) {
			WorldMapSelectQuest.Change ((GameClass.Quest)data.quest, true, data.requestedBy == RequestData.RequestedBy.QUEST_COUNTER, data.requestedBy == RequestData.RequestedBy.QUEST_COUNTER);
		}
		// For a gold or silver clear, the popup closes without any skip request.
		if (data.quest.iconStatus == GameClass.QuestBase.eIconState.CLEAR_GOLD ||
		    data.quest.iconStatus == GameClass.QuestBase.eIconState.CLEAR_SILVER) {
			// クリアするとシナリオを見ることはできなくなるので、確認せずにシナリオスキップする
			Close (false, null);
		} else {
			if (data.requestedBy != RequestData.RequestedBy.WEAPON_POWERUP) {
				// Uncleared quests send a skip request, and the source selects which of the two
				// request coroutines runs.
				StartCoroutine (ServerRequestScenarioSkip ());
			} else {
				StartCoroutine (ServerRequestWeaponScenarioSkip ());
			}
		}
	}

	// 端末のバックボタン
	public override bool OnPushBackButton() {
		if (!IsOpened()) {
			return false;
		}
		
		// A back press counts as choosing skip, not as a cancel.
		SkipScenario ();
		return true;
	}

	public void PlayScenario() {
		GlobalObject.Instance.soundManager.StopBGM (0.5f);
		SoundUtil.PlaySE_PositiveButton ();

		if (data.requestedBy != RequestData.RequestedBy.WEAPON_POWERUP) {
			WorldMapSelectQuest.Change ((GameClass.Quest)data.quest, true, data.requestedBy == RequestData.RequestedBy.QUEST_COUNTER, data.requestedBy == RequestData.RequestedBy.QUEST_COUNTER);

			// The flag is cleared here and set to true after a successful skip request, so it
			// reflects the last choice made.
			WorldMapManager.skipQuestScenario = false;

			GameClass.ScenarioEvent se = new GameClass.ScenarioEvent();
			se.id = 0;
			se.timing = GameClass.ScenarioEvent.eTiming.GO_WORLDMAP;
			se.file_path = data.quest.scenario_data_name;
			se.next_scene = WORLDMAP_QUEST_RETURN_SCENE;
			GlobalObject.Instance.scenarioEventManager.Set(se);

			GameObject       sm = GameObject.FindGameObjectWithTag("SceneManager");
			SceneManager     s  = sm.GetComponent<SceneManager>();

			// The open popup count is reset to zero before the scene change.
			GlobalObject.Instance.m_open_popup_count = 0;

			s.ChangeSceneWithAnimation(WORLDMAP_QUEST_RETURN_SCENE , BlinderPanel.eBlindType.BLIND , string.Empty);
		} else {
			GameClass.WeaponQuestInfo.WeaponQuest weaponQuest = (GameClass.WeaponQuestInfo.WeaponQuest)data.quest;
			GameClass.ScenarioEvent se = new GameClass.ScenarioEvent();
			se.id = 0;
			se.timing = GameClass.ScenarioEvent.eTiming.GO_HERO_EDIT;
			// before_scenario is used when it is present; otherwise after_scenario is used, for
			// example when before_scenario is null or empty.
			se.file_path = string.IsNullOrEmpty (weaponQuest.before_scenario) ? weaponQuest.after_scenario : weaponQuest.before_scenario;
			se.next_scene = "ClassPowerUp";
			GlobalObject.Instance.scenarioEventManager.Set(se);

			// The weapon quest id is stored on ClassPowerUpManager.scenarioWeaponQuestId before
			// the scene changes to ClassPowerUp.
			ClassPowerUpManager.scenarioWeaponQuestId = weaponQuest.weapon_quest_id;

			GameObject       sm = GameObject.FindGameObjectWithTag("SceneManager");
			SceneManager     s  = sm.GetComponent<SceneManager>();

			GlobalObject.Instance.m_open_popup_count = 0;

			s.ChangeSceneWithAnimation("ClassPowerUp" , BlinderPanel.eBlindType.BLIND , string.Empty);
		}
	}

	// シナリオスキップリクエスト
	private IEnumerator ServerRequestScenarioSkip(bool _is_retry_flag = false) {
		GameClass.Quest quest = (GameClass.Quest)data.quest;

		ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.AnimationType = ConnectingPanel.eType.CENTER;
		// _is_retry is true only when the request is started again from the error dialog.
		ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.Request (GlobalObject.Instance.user_guid, quest.quest_ui_id, _is_skip: true, _is_retry: _is_retry_flag);

		while(!ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.IsFinished())
		{
			yield return null;
		}

		if (ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.isSuccess)
		{
			ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.Reflection();
			GlobalObject.Instance.scenarioEventManager.ResetEndFlag();
			// Reflection applies the result, the scenario event end flag is reset, and the world
			// map is told the scenario was skipped.
			WorldMapManager.skipQuestScenario = true;

			// 機能解放更新処理
			FunctionReleaseManager.Instance.Refresh(ServerCache.cacheGameData);

			// 表示中のポップアップを一掃
			if (PopupListManager.instance.hasOpenedPopup<PopupSelectQuest>()) {
				// Every open PopupSelectQuest is closed before this popup closes.
				PopupSelectQuest[] popups = PopupListManager.instance.FindPopup<PopupSelectQuest>();
				foreach (PopupSelectQuest popup in popups) {
					popup.Close (false, null);
				}
			}
			Close (false, null);
		}
		else
		{
			// リトライ処理
			ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.GetErrorData(),
				ServerErrorManager.eButtonType.RETRY,
				delegate
				{
					// A retry passes true, so the server receives the request marked as a retry.
					StartCoroutine(ServerRequestScenarioSkip (true));
				},
				null);
		}
	}

	// シナリオスキップリクエスト
	private IEnumerator ServerRequestWeaponScenarioSkip() {
		GameClass.WeaponQuestInfo.WeaponQuest weaponQuest = (GameClass.WeaponQuestInfo.WeaponQuest)data.quest;
		yield return ClassPowerUpServerControl.WeaponScenarioResult (weaponQuest.weapon_quest_id, _skip:true, _retry:false);

		// 通信完了待ち
		while(!ServerManagerSingleton<ServerManager.WeaponQuestScenarioResult>.instance.IsFinished() || !ServerManagerSingleton<ServerManager.WeaponQuestScenarioResult>.instance.isSuccess)
		{
			yield return null;
		}

		// 再挑戦ポップアップを開いていたら閉じる
		if (PopupListManager.instance.hasOpenedPopup<PopupSelectQuestEvolution> ()) {
			PopupSelectQuestEvolution[] popups = PopupListManager.instance.FindPopup<PopupSelectQuestEvolution> ();
			foreach (PopupSelectQuestEvolution popup in popups) {
				// Each evolution popup is closed with an empty callback.
				popup.Close (false, new EventDelegate(delegate() {
				}));
			}
		}
			
		Close (false, null);
	}

	/// <summary>
	/// Tapping the mask closes the popup with no server request and no scene change.
	/// </summary>
	public void OnTapMask() {
		SoundUtil.PlaySE_NegativeButton();
		Close (false, null);
	}
}
