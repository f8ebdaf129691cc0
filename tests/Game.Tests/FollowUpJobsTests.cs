using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Jobs whose "done when" points were followed up after the merges, run as a player runs them on the
	/// server stand-in.
	/// </summary>
	[Collection("Engine")]
	public class FollowUpJobsTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// The town screen's objects; TownManager loads the user's town and starts the camera (the field's
		/// art, which it loads next, isn't here).
		/// </summary>
		internal static void OpenTown(LoggedInGame _game)
		{
			SceneManager.Search().sceneRoot = new GameObject("TownScene").AddComponent<SceneRoot>();
			new GameObject("Popups").AddComponent<PopupListManager>();
			GameObject camera = new GameObject("MainCamera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<TownCamera>();
			new GameObject("Units").AddComponent<TownUnitManager>();
			new GameObject("Field").AddComponent<TownFieldManager>();
			new GameObject("Town").AddComponent<TownManager>();
			_game.RunUntil(() => TownCamera.instance.isLoaded, 60, "town user and camera");
		}

		/// <summary>
		/// The host's part for a prefab: each serialised widget field left empty gets a child of its name
		/// holding that widget, itself filled the same way (parts made beforehand are kept as made).
		/// </summary>
		internal static void Fill(Component _part)
		{
			for (Type type = _part.GetType(); type.IsSubclassOf(typeof(MonoBehaviour)); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(Private | BindingFlags.DeclaredOnly))
				{
					bool is_object = field.FieldType == typeof(GameObject);
					if (field.GetCustomAttribute<SerializeField>() == null || field.GetValue(_part) as UnityEngine.Object != null
						|| !is_object && (!typeof(Component).IsAssignableFrom(field.FieldType) || field.FieldType.IsAbstract))
						continue;
					GameObject child = Child(_part.gameObject, field.Name);
					Component made = is_object ? null : child.GetComponent(field.FieldType);
					if (!is_object && made == null)
					{
						made = child.AddComponent(field.FieldType);
						Fill(made);
					}
					field.SetValue(_part, is_object ? child : made);
				}
			}
		}

		[Fact]
		public void A_town_resident_talks_through_its_lines_and_its_balloon_closes()
		{
			using var game = new LoggedInGame();
			OpenTown(game);
			// TownManager then has TownUnitManager load the units.
			TownJobsTests.UnitPrefabs();
			TownUnitManager.instance.Init();
			game.RunUntil(() => TownUnitManager.instance.isLoaded, 60, "town units");
			TownUnitManager.instance.Run();
			// The balloon's prefab: the popup camera, and the Top and Under layouts with their labels and tails.
			Resources.Load<GameObject>("Camera/Camera(20)Pop").AddComponent<Camera>();
			GameObject balloon = PopupPrefab<PopupTownSerif>().gameObject;
			foreach (string layout in new[] { "Top", "Under" })
			{
				foreach (string label in new[] { "Lbl1_ContentDummy", "Lbl1_Content", "Lbl1_Name" })
					Child(balloon, "TransformObject/" + layout + "/" + label).AddComponent<UILabel>();
				foreach (string sprite in new[] { "FontFrame", "FrameTail", "FrameTail_Top" })
					Child(balloon, "TransformObject/" + layout + "/BackGround/" + sprite).AddComponent<UISprite>();
			}

			// The field's touch hits the resident: it talks (talk 1, two lines); each line is typed out
			// and a tap shows it whole, the next tap goes on.
			TownUnitBase unit = TownUnitManager.instance.GetTownUnit(101);
			unit.OnTouch(null);
			PopupTownSerif serif = SceneManager.Search().sceneRoot.GetComponentInChildren<PopupTownSerif>();
			game.RunUntil(() => serif.state >= PopupController.eState.OPEN_STANDBY, 10, "balloon loaded");
			UILabel[] labels = serif.GetComponentsInChildren<UILabel>();
			Assert.Equal("Harbor Keeper", labels[2].text);
			foreach (string line in new[] { "Nice day in town, isn't it?", "I'll keep watch at the harbor." })
			{
				EngineHost.Step();
				serif.TapClose();
				EngineHost.Step();
				Assert.Equal(line, labels[1].text);
				serif.TapClose();
			}

			game.RunUntil(() => serif == null, 120, "balloon closed");
			// TownManager runs the units each frame: the resident sees its balloon gone and goes back to idling.
			TownUnitManager.instance.Run();
			TownUnitManager.instance.Run();
			Assert.Equal(TownUnitBase.eState.TOWN_IDLE, unit.state);
			Assert.True(TownUtility.canTouch);
		}

		[Fact]
		public void The_lumber_mill_levelup_pays_what_its_popup_asks()
		{
			using var game = new LoggedInGame();
			OpenTown(game);
			// The levelup popup's prefab with its widgets, and the labels it fills for a production building.
			PopupTownBuildingLevelup part = PopupPrefab<PopupTownBuildingLevelup>();
			Fill(part);
			foreach (string label in new[] { "ProductionSpeed/Lbl1_Count", "ProductionSpeed/Lbl1_Next", "ProductionCount/Lbl1_Count", "ProductionCount/Lbl1_Next" })
				Child(part.gameObject, "m_go_production_flower/" + label).AddComponent<UILabel>();
			// As the mill's menu (MenuMaterialBase) opens it: speed and count rise together, for 2 of the
			// new user's 2 timbers.
			PopupTownBuildingLevelup popup = PopupListManager.instance.Open<PopupTownBuildingLevelup>();
			popup.SetBuildingParam(1, 1, TownUtility.eLevelupType.SPEED_AND_CREATE);
			game.RunUntil(() => popup.state == PopupController.eState.OPEN_DONE, 60, "levelup popup open");
			Assert.True(Get<UIButton>(popup, "m_button_yes").isEnabled);

			popup.TapOk();

			game.RunUntil(() => TownUtility.GetUserBuilding(1).level_sub == 1, 30, "mill's speed and count raised");
			Assert.Equal(2, TownUtility.GetUserBuilding(1).level);
			Assert.Equal(0, TownUtility.GetItemNum(3001));
		}

		/// <summary>The receive screen's objects, as its prefab holds them.</summary>
		internal static CharacterReceiveManager ReceiveScreen()
		{
			GameObject root = new GameObject("CharacterReceive");
			root.AddComponent<ResourceABLoadList>();
			GameObject icon = Child(root, "m_chara_receive_result/m_weapon_icon_list/m_present_weapon_icon_base");
			icon.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
			icon.AddComponent<CharaReceiveResultWeaponIcon>();
			foreach (string screen in new[] { "m_chara_receive_result", "m_chara_receive_overlap" })
			{
				Child(root, screen + "/m_info_obj/Name/Lbl1_HeroName").AddComponent<UILabel>();
				Child(root, screen).AddComponent<Animator>();
			}
			Child(root, "m_chara_receive_result/m_parameter_obj/Kizuna/Message").AddComponent<SkillMessage>();
			Child(root, "m_chara_receive_result/m_parameter_obj/IconArea").AddComponent<UIGrid>();
			Child(root, "m_chara_receive_result/Parameter/VoiceButton").AddComponent<UIButton>();
			Child(root, "m_chara_receive_overlap/m_kizuna_level_obj/Message").AddComponent<SkillMessage>();
			Child(root, "m_chara_receive_overlap/Status/VoiceButton").AddComponent<UIButton>();
			Child(root, "m_chara_receive_effect/m_battle_unit_attach/UnitAttach");
			Child(root, "m_chara_receive_effect").AddComponent<Animator>();
			Child(root, "m_blinder").AddComponent<Animator>();
			Child(root, "m_background_effect/m_receive_character_illust").AddComponent<Animator>();
			CharacterReceiveManager manager = root.AddComponent<CharacterReceiveManager>();
			Fill(manager);
			manager.charaReceiveResult.gameObject.SetActive(false);
			manager.charaReceiveOverlap.gameObject.SetActive(false);
			return manager;
		}

		[Fact]
		public void Presents_of_a_new_and_a_held_weapon_show_the_receive_screens()
		{
			using var game = new LoggedInGame();
			// Parts of the scenes the screen uses: popups, the tutorial camera, and the heroes' figures.
			SceneManager.Search().sceneRoot = new GameObject("ReceiveScene").AddComponent<SceneRoot>();
			new GameObject("Popups").AddComponent<PopupListManager>();
			GameObject camera = TutorialCamera(new GameObject("TutorialCamera"));
			foreach (string hero in new[] { "Weapon_1041", "Weapon_1011" })
			{
				GameObject figure = Resources.Load<GameObject>("Units/" + hero + "/" + hero);
				figure.AddComponent<Animator>();
				figure.AddComponent<AnimationOverride>();
			}

			foreach ((int weapon_id, string name) in new[] { (1041, "Long Bow"), (1011, "Iron Sword") })
			{
				// The present box receives the present and boots the receive screen (PopupPresentBox.ServerAccess).
				ServerManager.ReceivePresent receive = MenuJobsTests.ReceivePresent(game, weapon_id);
				CharacterReceiveManager.SetData(BootLoader.Scenes.WorldMap, receive.GetRewardData().overlap_weapons[0]);
				CharacterReceiveManager manager = ReceiveScreen();
				game.RunUntil(() => manager.isLoaded, 10, "receive screen");

				// The player skips the effect to its last state, and taps again there. That state loops in the
				// controller, which isn't here (the stand-in animator never loops): the tap's part is run.
				manager.charaReceiveEffect.OnClickSkip();
				game.RunUntil(() => !manager.fading, 200, "effect skipped");
				manager.StartFadeAnimation((IEnumerator)typeof(CharacterReceiveEffect).GetMethod("AnimationEndEvent", Private).Invoke(manager.charaReceiveEffect, null));

				CharacterReceiveResultBase shown = weapon_id == 1011 ? manager.charaReceiveOverlap : manager.charaReceiveResult;
				game.RunUntil(() => shown.gameObject.activeSelf && !manager.fading, 200, "result of " + name);
				Assert.Contains(name, shown.transform.Find("m_info_obj/Name/Lbl1_HeroName").GetComponent<UILabel>().text);
				// The effect's end moves its background aside once the screen has been made ready.
				Assert.Equal(700f, manager.charaReceiveEffect.transform.Find("m_background").localPosition.y);
				UnityEngine.Object.Destroy(manager.gameObject);
				EngineHost.Step();
			}
		}
	}
}
