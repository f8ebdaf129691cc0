/*
 * Wraps weapon server requests as coroutines that a screen runs. Each sends its request, polls
 * IsFinished once per frame, and on success calls Reflection before updating the class-up screen
 * or opening a popup; on failure it shows a server error with a retry button. Results reach
 * callers through the first parameter of the passed EventDelegate, which the level-up and
 * evolution methods write without checking, so their callers must supply at least one parameter.
 */
using System.Collections;

public class ClassPowerUpServerControl {
	/// <summary> 「強化する」リクエスト. </summary>
	public static IEnumerator Reinforce(GameClass.WeaponParams _weapon, EventDelegate _event) {
		ServerManager.WeaponLevelUp level_up_server = ServerManager.WeaponLevelUp.instance;

		// The weapon's current level is sent together with its user weapon id.
		level_up_server.Request(GlobalObject.Instance.user_guid, _weapon.id, _weapon.level);
		while(!level_up_server.IsFinished()) {
			yield return null;
		}

		// The success flag is stored before anything runs the event, so the retry callback below
		// also runs it with false.
		_event.parameters[0].value = level_up_server.isSuccess;
		if(level_up_server.isSuccess) {
			level_up_server.Reflection();
			// アイコン情報書き換え
			if(ClassPowerUpManager.instance != null) {
				// Runs after Reflection, and only while a class-up screen exists.
				ClassPowerUpManager.instance.RedrawIcon();
				ClassPowerUpManager.instance.UpdateBadge();
			}
			var popup	= PopupListManager.instance.Open<PopupHeroClassUpComplete>(_weapon);
			// The caller's event fires only once the complete popup has left the OPENNNG state.
			while(popup.state == PopupController.eState.OPENNNG) {
				yield return null;
			}
			_event.Execute();
		}
		else {
			// エラー.
			ServerErrorManager.Setup(level_up_server.GetErrorData(), ServerErrorManager.eButtonType.RETRY,
				() =>{
					// Retry reruns the caller's event with the failure flag rather than resending
					// the request here.
					_event.Execute();
				},
				null
			);
		}
	}

	/// <summary> 「進化」リクエスト. </summary>
	public static IEnumerator Evolution(GameClass.WeaponParams _weapon, EventDelegate _event) {
		ServerManager.WeaponEvolution level_up_server	= ServerManager.WeaponEvolution.instance;

		level_up_server.Request(GlobalObject.Instance.user_guid, _weapon.id, _weapon.level);
		while(!level_up_server.IsFinished()) {
			yield return null;
		}

		_event.parameters[0].value = level_up_server.isSuccess;
		if(level_up_server.isSuccess) {
			level_up_server.Reflection();
			if(ClassPowerUpManager.instance != null)
			{
				// The evolved weapon becomes the selection and its id is stored statically so the
				// next class-up load opens the evolution-complete popup; on success the event is
				// not run and the scene changes instead.
				ClassPowerUpManager.instance.selectWeaponData = level_up_server.GetEvolutionWeapon();
				ClassPowerUpManager.evolutionUserWeaponId = ClassPowerUpManager.instance.selectWeaponData.id;
			}
			SceneManager sm = SceneManager.Search();
			sm.ChangeSceneWithAnimation("EvolutionEffect" ,BlinderPanel.eBlindType.FADE_IN);
		}
		else {
			// エラー.
			ServerErrorManager.Setup(level_up_server.GetErrorData(), ServerErrorManager.eButtonType.RETRY,
				() =>{
					_event.Execute();
				},
				null
			);
		}
	}
	
	public static IEnumerator WeaponScenarioResult(int _weapon_quest_id, bool _skip, bool _retry = false)
	{
		
		ServerManager.WeaponQuestScenarioResult request = ServerManager.WeaponQuestScenarioResult.instance;
		request.Request(GlobalObject.Instance.user_guid, _weapon_quest_id, _skip, _retry);
		
		while(!request.IsFinished()) {
			yield return null;
		}
		
		// Success reopens the class-up flow through OnBackFromWeaponQuest; retry resends the same
		// quest id and skip flag with _retry set to true.
		if(request.isSuccess) {
			
			request.Reflection();
			GlobalObject.Instance.scenarioEventManager.ResetEndFlag();
			ClassPowerUpManager.instance.OnBackFromWeaponQuest();
		}
		else {
			// エラー.
			ServerErrorManager.Setup(request.GetErrorData(), ServerErrorManager.eButtonType.RETRY,
				() =>{
					ClassPowerUpManager.instance.RequestWeaponScenarioResult(_weapon_quest_id, _skip, true);
				},
				null
			);
		}
	}
	
	//「強化する　チュートリアル用」リクエスト. 
	public static IEnumerator TutorialReinforce(GameClass.WeaponParams _weapon, EventDelegate _event)
	{
		ServerManager.WeaponLevelUpTutorial level_up_server	= ServerManager.WeaponLevelUpTutorial.instance;
		// Sends a fixed 1 in place of the weapon's level; on success the caller's event runs
		// before TutorialReflection, and the popup opens without being waited on.
		level_up_server.TutorialRequest(GlobalObject.Instance.user_guid, _weapon.id, 1);
		while(!level_up_server.IsFinished()) {
			yield return null;
		}

		_event.parameters[0].value = level_up_server.isSuccess;
		if(level_up_server.isSuccess)
		{
			_event.Execute();
			level_up_server.TutorialReflection();
            
            if (ClassPowerUpManager.instance != null) { ClassPowerUpManager.instance.RedrawIcon();
            ClassPowerUpManager.instance.UpdateBadge(); }
            var popup = PopupListManager.instance.Open<PopupHeroClassUpComplete>(_weapon);
		}
		else
		{
			// エラー.
			ServerErrorManager.Setup(level_up_server.GetErrorData(), ServerErrorManager.eButtonType.RETRY,
				() =>{
					_event.Execute();
				},
				null
			);
		}
	}
	
	/// 「武器のクエスト情報を取得」リクエスト. 
	public static IEnumerator GetWeaponQuest(GameClass.WeaponParams _weapon, EventDelegate _finish_event)
	{
		ServerManager.GetWeaponQuest level_up_server = ServerManager.GetWeaponQuest.instance;
		// Requests by base_id, wrapped in a one-element array.
		level_up_server.Request(new int[]{ _weapon.base_id });
		while(!level_up_server.IsFinished()) {
			yield return null;
		}
		
		// This method accepts an event without parameters and, on success, runs it only when
		// valid; the retry path runs it with no such check.
		if(_finish_event.parameters != null && _finish_event.parameters.Length > 0) {
			_finish_event.parameters[0].value = level_up_server.isSuccess;
		}
		if(level_up_server.isSuccess) {
			level_up_server.Reflection();
			if(_finish_event.isValid) {
				_finish_event.Execute();
			}
		}
		else {
			// エラー.
			ServerErrorManager.Setup(level_up_server.GetErrorData(), ServerErrorManager.eButtonType.RETRY,
				() =>{
					_finish_event.Execute();
				},
				null
			);
		}
	}
}
