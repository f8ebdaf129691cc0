using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Jobs that stopped on the server stand-in's answers: the world map's set-up and the account move,
	/// each built as its prefab would be and run as the player against the server stand-in.
	/// </summary>
	[Collection("Engine")]
	public class WorldMapJobsTests
	{
		// A widget of the prefab under its own child, set on the component's field.
		static W Part<W>(Component owner, string field) where W : Component
		{
			W widget = Child(owner.gameObject, field).AddComponent<W>();
			Set(owner, field, widget);
			return widget;
		}

		// The stage icon prefab: StageIcon with its markers, name label and button.
		static void IconPrefab(string name)
		{
			StageIcon icon = Resources.Load<GameObject>("WorldMap/Common/Button/" + name).AddComponent<StageIcon>();
			icon.gameObject.AddComponent<UIButton>();
			foreach (string field in new[] { "m_stage_icon_symbol_root", "m_new_icon_root", "m_flag_icon_root", "m_event_parent", "m_event_enemy_icon", "m_complete_icon", "m_event_remain_to_start", "m_prepared_icon" })
				Part<Transform>(icon, field);
			Part<UILabel>(icon, "m_stage_name");
			Part<SpriteRenderer>(icon, "m_event_quest_icon");
		}

		[Fact]
		public void World_map_sets_up_its_stage_icons_from_the_servers_stages()
		{
			using var game = new LoggedInGame();
			// The WorldMap scene: its camera, the map with its roots, the manager, and the prefabs it places.
			GameObject root = new GameObject("WorldMap");
			root.AddComponent<ResourceABLoadList>();
			Child(ResourceABLoadList.GetLoadObject<GameObject>("Ship/Ship_0001", "Ship_0001"), "Center");
			IconPrefab("Com_ButtonBase");
			IconPrefab("Com_ButtonBaseRoad");
			foreach (string symbol in new[] { "Com_Button000", "Com_Button001", "Com_Button002" })
				Resources.Load<GameObject>("WorldMap/Common/Button/" + symbol).AddComponent<StageIconSymbol>();
			UIPanel panel = new GameObject("PanelMain", typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIPanel>();
			GameObject camera = new GameObject("MainCamera", typeof(Camera));
			camera.tag = "MainCamera";
			Set(camera.AddComponent<WorldMapCameraController>(), "m_main_panel", panel);
			WorldMapManager manager = root.AddComponent<WorldMapManager>();
			WorldMap map = Child(root, "Map").AddComponent<WorldMap>();
			foreach (string field in new[] { "m_stage_root", "m_stage_road_root", "m_area_hit_root", "m_area_center_root" })
				Part<Transform>(map, field);
			Set(manager, "m_world_map", map);
			Set(manager, "m_panel_main", panel.transform);
			Set(manager, "m_ui_camera", camera.GetComponent<Camera>());

			game.RunUntil(() => map.stageIconManager != null && map.stageIconManager.activeStage != null, 300, "stage icons");
			Assert.Equal(new[] { "stage101", "stage102", "stage901" }, map.stageIconManager.GetAllStages().Select(icon => icon.name));
			Assert.Equal(101, map.activeStageData.id);
		}

		// The player starts the install whose files lie in the folder, on the same server, and waits for its
		// login or its error; gives the layer server errors open on.
		static Transform Launch(LoggedInGame game, string files)
		{
			EngineHost.PlayerPrefsPath = Path.Combine(files, "PlayerPrefs.json");
			EngineHost.PersistentDataPath = Path.Combine(files, "persistent");
			EngineHost.Reset();
			EngineHost.LoadFirstScene("SplashScene");
			// The splash scene's error popup layer and the screen popups open on.
			GameObject errors = Child(GameObject.FindWithTag("SceneManager"), "UIRoot/Camera(95)ErrorPop");
			errors.AddComponent<Camera>();
			errors.AddComponent<FakeScene>();
			Part<UILabel>(PopupPrefab<PopupServerError>(), "m_message_label");
			SceneManager.Search().sceneRoot = new GameObject("Option").AddComponent<SceneRoot>();
			new GameObject("Popups").AddComponent<PopupListManager>();
			game.RunUntil(() => GlobalObject.Instance.isStandby || errors.transform.childCount > 0, 600, "login");
			return errors.transform;
		}

		[Fact]
		public void A_password_set_on_one_user_moves_that_user_to_a_fresh_install_and_tells_the_old_one()
		{
			using var game = new LoggedInGame();
			string old_install = game.DataDir, new_install = Path.Combine(game.DataDir, "new");
			Launch(game, old_install);
			int moving_id = ServerCache.cacheUserData.id;

			// The old install sets its user password, and a move password is issued.
			PopupMoveUserPasswordInput set = PopupPrefab<PopupMoveUserPasswordInput>();
			Part<UIButton>(set, "m_btn_export");
			Part<UIInput>(set, "m_input_label");
			Part<UIInput>(set, "m_input_confirm_label");
			Set(set, "m_default_warning_label", Child(set.gameObject, "Default"));
			Set(set, "m_mismatch_warning_label", Child(set.gameObject, "Mismatch"));
			set = PopupListManager.instance.Open<PopupMoveUserPasswordInput>();
			game.RunUntil(() => set.state != PopupController.eState.LOAD, 10, "password popup");
			Get<UIInput>(set, "m_input_label").value = "harbor88";
			Get<UIInput>(set, "m_input_confirm_label").value = "harbor88";
			set.OnClickMovingPassInput();
			game.RunUntil(() => !string.IsNullOrEmpty(ServerCache.cacheUserData.export_pass), 60, "move password");
			string move_password = ServerCache.cacheUserData.export_pass;

			// A fresh install enters both passwords, confirms the user shown and moves it.
			Launch(game, new_install);
			Assert.NotEqual(moving_id, ServerCache.cacheUserData.id);
			PopupMovePasswordInput input = PopupPrefab<PopupMovePasswordInput>();
			Part<UIButton>(input, "m_btn_export");
			Part<UIInput>(input, "m_input_pass_label");
			Part<UIInput>(input, "m_input_userpass_label");
			PopupMovePasswordInputConfirmation confirm = PopupPrefab<PopupMovePasswordInputConfirmation>();
			Part<UILabel>(confirm, "m_user_name");
			Part<UILabel>(confirm, "m_user_level");
			PopupPrefab<PopupMoveComplete>();
			input = PopupListManager.instance.Open<PopupMovePasswordInput>();
			game.RunUntil(() => input.state != PopupController.eState.LOAD, 10, "move popup");
			Get<UIInput>(input, "m_input_pass_label").value = move_password;
			Get<UIInput>(input, "m_input_userpass_label").value = "harbor88";
			Assert.True(Get<UIButton>(input, "m_btn_export").isEnabled);
			input.OnClickMovingPassInput();
			game.RunUntil(() => PopupListManager.instance.hasOpenedPopup<PopupMovePasswordInputConfirmation>(), 60, "confirmation");
			PopupListManager.instance.FindPopup<PopupMovePasswordInputConfirmation>()[0].OnClcikMovingExcute();
			game.RunUntil(() => PopupListManager.instance.hasOpenedPopup<PopupMoveComplete>(), 60, "move complete");

			// Its next login plays the moved user; the old install is told its user moved.
			Launch(game, new_install);
			Assert.Equal(moving_id, ServerCache.cacheUserData.id);
			PopupServerError told = Launch(game, old_install).GetComponentInChildren<PopupServerError>();
			Assert.Equal("USER_EXPORT_COMPLETE", ServerManager.GetUser.instance.GetErrorData().error_code);
			Assert.Equal("This user has moved to another device.", Get<UILabel>(told, "m_message_label").text);
		}
	}
}
