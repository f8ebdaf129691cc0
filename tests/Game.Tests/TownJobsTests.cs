using System;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Town jobs as a new user runs them: the town screen's components on a logged-in game, the player's
	/// taps, and the server stand-in's answers.
	/// </summary>
	[Collection("Engine")]
	public class TownJobsTests : IDisposable
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		private readonly LoggedInGame m_game = new LoggedInGame();

		public void Dispose()
		{
			m_game.Dispose();
		}

		/// <summary>Changes the user's saved state on the server stand-in (as time passing would), which then starts again.</summary>
		void EditServerUser(Action<JsonObject> _edit)
		{
			GameServer.Server.Stop();
			string file = Directory.GetFiles(Path.Combine(m_game.DataDir, "server", "users"))[0];
			JsonObject state = (JsonObject)JsonNode.Parse(File.ReadAllText(file));
			_edit(state);
			File.WriteAllText(file, state.ToJsonString());
			GameServer.Server.Start(new Uri(Constants.SERVER_NAME).Port, Path.Combine(m_game.DataDir, "server"));
		}

		/// <summary>
		/// The town screen's managers; TownManager loads the user's town from the server (the town's art,
		/// which it loads next, isn't here and isn't needed).
		/// </summary>
		void OpenTown()
		{
			new GameObject("Town").AddComponent<TownManager>();
			new GameObject("Field").AddComponent<TownFieldManager>();
			new GameObject("TownPopups").AddComponent<TownPopupManager>();
			m_game.RunUntil(() => GlobalObject.Instance.serverTownUserChache.user_town_buildings?.Count > 0, 60, "town user");
		}

		/// <summary>
		/// What TownUnitManager loads for the new user's units, as their prefabs hold it: the unit prefab,
		/// the town's spots (the second 300 to the right, a path between them), the residents' figures and
		/// the hero's model with its animator's controller.
		/// </summary>
		internal static void UnitPrefabs()
		{
			Child(Resources.Load<GameObject>("Prefabs/Units/UnitBase"), "UnitImage");
			GameObject spots = Resources.Load<GameObject>("Town/Point/AreaPosition");
			DijkstraNode start = Child<DijkstraNode>(spots, "Unit_Position_01");
			DijkstraNode end = Child<DijkstraNode>(spots, "Unit_Position_02");
			end.transform.localPosition = new Vector3(300f, 0f, 0f);
			start.m_paths.Add(new DijkstraPath { m_node = end });
			end.m_paths.Add(new DijkstraPath { m_node = start });
			foreach (string figure in new[] { "Town/Units/Resident101", "Town/Units/Resident111", "Town/Units/Resident201" })
			{
				Resources.Load<GameObject>(figure).AddComponent<Animator>();
			}
			Resources.Load<GameObject>("Units/Weapon_1021/Weapon_1021").AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Units/Weapon_1021/Weapon_1021");
		}

		[Fact]
		public void Tapping_the_lumber_mill_collects_its_finished_timber()
		{
			EditServerUser(_state => _state["town"]["user_town_create_materials"] = new JsonArray(
				new JsonObject { ["building_id"] = 1, ["finish_date"] = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss") }));
			OpenTown();
			// The mill's menu prefab, which it checks on each frame.
			Resources.Load<GameObject>("Ui/TownUi/Prefab/CreateFlower").AddComponent<MenuMaterialBase>();
			TownBuildingCreateFlower mill = new GameObject("Build001").AddComponent<TownBuildingCreateFlower>();
			mill.Init(TownUtility.GetUserBuilding(1), TownUtility.GetStaticBuilding(1));
			m_game.RunUntil(() => mill.createdNum == 1, 10, "finished timber shown");
			// The mill counts it while it starts and waits for a tap from the next frame.
			EngineHost.Step();

			mill.OnTouch(mill, true);

			m_game.RunUntil(() => TownUtility.GetItemNum(3001) == 3, 30, "timber in the warehouse");
		}

		/// <summary>The item icon's prefab (IconItem/IconItemPrefab) that the town's menus list items with.</summary>
		internal static void ItemIconPrefab()
		{
			new GameObject("ResourceABLoadList").AddComponent<ResourceABLoadList>();
			IconItem icon = ResourceABLoadList.GetLoadObject<GameObject>(OKUtility.PATH_ASSET_ITEM_ICON_PATH, OKUtility.PATH_ASSET_ITEM_ICON_OBJECT).AddComponent<IconItem>();
			TutorialBattleTests.Parts(icon);
			Child(icon.gameObject, "Pivot/ItemInfo/RaritySoul");
		}

		[Fact]
		public void Tapping_the_workshop_collects_its_finished_goods_into_the_warehouse()
		{
			EditServerUser(_state => _state["town"]["user_town_proc_items"] = new JsonArray(
				new JsonObject { ["building_id"] = 13, ["item_id"] = 3002, ["finish_date"] = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss") }));
			OpenTown();
			// The workshop's menu prefab, which it reads its goods from, and the icons it lists them with.
			ItemIconPrefab();
			GameObject menu = Resources.Load<GameObject>("Ui/TownUi/Prefab/HighGradeProduction");
			foreach (string part in new[] { "Close", "Pop/ItemList/BackGround_4/Close", "Pop/ItemList/BackGround_8/Close", "Header/FacilityInfo/InfoButton",
				"Footer/ProductionList/ProductionSpeed/LvUpButton", "Footer/ProductionList/ProductionSpeed/LvUpTrue", "Footer/ProductionList/ItemList",
				"Footer/ProductionList/ProductionTime/ShortProduction/ShortButton", "Pop/ItemList/Key/Next", "Pop/ItemList/Key/Back", "Pop/ItemList/Grid/Item1/Attach", "Pop/ItemList/Grid/Item1/Check" })
			{
				Child<UIButton>(menu, part);
			}
			Child<UIGrid>(menu, "Pop/ItemList/Grid");
			foreach (string label in new[] { "Footer/ProductionList/ProductionTime/Lbl1_Time", "Footer/ProductionList/ProductionTime/ShortProduction/OrbCount/Lbl1_Count", "Header/FacilityInfo/Lbl1_Title" })
			{
				Child<UILabel>(menu, label);
			}
			TownBuildingProcItem workshop = new GameObject("Build013").AddComponent<TownBuildingProcItem>();
			workshop.Init(TownUtility.GetUserBuilding(13), TownUtility.GetStaticBuilding(13));
			EngineHost.Step(3);

			workshop.OnTouch(workshop, true);

			m_game.RunUntil(() => TownUtility.GetItemNum(3002) == 1, 30, "plank in the warehouse");
		}

		[Fact]
		public void A_resident_walks_from_its_start_point_to_its_end_point()
		{
			FollowUpJobsTests.OpenTown(m_game);
			// TownManager then has TownUnitManager load the units; the porter walks from spot 1 to spot 2.
			UnitPrefabs();
			TownUnitManager.instance.Init();
			m_game.RunUntil(() => TownUnitManager.instance.isLoaded, 60, "town units");
			TownUnitBase porter = TownUnitManager.instance.GetTownUnit(111);
			Assert.Equal(0f, porter.transform.localPosition.x);

			// TownManager runs the units each frame.
			m_game.RunUntil(() => { TownUnitManager.instance.Run(); return porter.transform.localPosition.x == 300f; }, 150, "porter at its end point");
		}

		[Fact]
		public void The_towns_first_tutorial_shows_its_first_line()
		{
			SceneManager scene_manager = SceneManager.Search();
			GameObject camera = TutorialCamera(Child(scene_manager.gameObject, "UI Root/TutorialCamera"));
			TutorialPrefabs();
			FollowUpJobsTests.OpenTown(m_game);
			// The town scene's prefab, loaded under the scene manager: the town manager, the memories
			// house with its crystals, the back camera, and the town's popups.
			Transform town = scene_manager.sceneRoot.transform;
			town.SetParent(scene_manager.transform);
			TownManager.instance.transform.SetParent(town);
			GameObject house = Child(town.gameObject, "MemoriesHouse");
			foreach (string crystal in new[] { "02", "06", "04", "07" })
				Child<Animator>(house, "Crystal/Shinto_Shrine_" + crystal);
			house.AddComponent<BoxCollider>();
			house.AddComponent<MemoriesHouse>();
			Child<Camera>(town.gameObject, "BackCamera").tag = "BackCamera";
			new GameObject("TownPopups").AddComponent<TownPopupManager>();
			UnitPrefabs();
			TownUnitManager.instance.Init();
			m_game.RunUntil(() => TownUnitManager.instance.isLoaded && UITutorialManager.Instance != null, 60, "town units");

			// Once loaded, TownManager starts the town's tutorials (its field's art isn't here): a new
			// user's first is TOWN_DESC1.
			UITutorialManager.Setup(Tutorial.eFlags.TOWN_DESC5);

			// Its first line types out, the user's name in it.
			string first = TutorialSerif.ReplaceColorCode("Welcome to your town, [username]!", ServerCache.cacheUserData.nickname);
			m_game.RunUntil(() => camera.GetComponentInChildren<TutorialSerif>()?.transform.Find("Text").GetComponent<UILabel>().text.Contains(first) == true, 600, "first line");
			Assert.Equal(Tutorial.eFlags.TOWN_DESC1, UITutorialManager.currentTutorialFlag);
		}

		[Fact]
		public void A_windmill_levelup_takes_the_materials_its_level_needs()
		{
			OpenTown();
			SceneManager.Search().sceneRoot = SceneRootOn(new GameObject("TownScene"));
			new GameObject("Popups").AddComponent<PopupListManager>();
			// The levelup popup's prefab: the widgets it fills for a warehouse.
			GameObject prefab = Resources.Load<GameObject>("Popup/PopupTownBuildingLevelup");
			prefab.AddComponent<UIPanel>();
			prefab.AddComponent<Animator>();
			PopupTownBuildingLevelup part = prefab.AddComponent<PopupTownBuildingLevelup>();
			foreach (string name in new[] { "m_label_level_prev", "m_label_level_next", "m_label_yes_material_need_count", "m_go_have_material",
				"m_go_icon_material", "m_have_material_count", "m_go_warehouse_count", "m_button_yes" })
			{
				FieldInfo field = typeof(PopupTownBuildingLevelup).GetField(name, Private);
				GameObject widget = Child(prefab, name);
				field.SetValue(part, field.FieldType == typeof(GameObject) ? widget : widget.AddComponent(field.FieldType));
			}
			Child(prefab, "m_go_warehouse_count/Lbl1_Count").AddComponent<UILabel>();
			Child(prefab, "m_go_warehouse_count/Lbl1_Next").AddComponent<UILabel>();
			// As the windmill's menu opens it: level 1 to 2 needs 2 materials, which the new user holds.
			PopupTownBuildingLevelup popup = PopupListManager.instance.Open<PopupTownBuildingLevelup>();
			popup.SetBuildingParam(53, 1, TownUtility.eLevelupType.RECEIPT_NUM);
			m_game.RunUntil(() => popup.state == PopupController.eState.OPEN_DONE, 60, "levelup popup open");

			popup.TapOk();

			m_game.RunUntil(() => TownUtility.GetUserBuilding(53).level == 2, 30, "windmill at level 2");
			Assert.Equal(0, TownUtility.GetItemNum(3001));
		}

		[Fact]
		public void The_import_list_refresh_popup_shows_the_jewels_the_refresh_costs()
		{
			OpenTown();
			SceneManager.Search().sceneRoot = SceneRootOn(new GameObject("TownScene"));
			new GameObject("Popups").AddComponent<PopupListManager>();
			FollowUpJobsTests.Fill(PopupPrefab<PopupTownImportChangeItem>());

			// The import menu's refresh button opens it.
			PopupTownImportChangeItem popup = PopupListManager.instance.Open<PopupTownImportChangeItem>();
			m_game.RunUntil(() => popup.state == PopupController.eState.OPEN_DONE, 60, "refresh popup open");

			// The cost the tap checks and the server charges: 5 jewels for the new user's town.
			Assert.Equal(GlobalObject.Instance.serverTownUserChache.user_town.exchange_update_item_count.ToString(), Get<UILabel>(popup, "m_label_use_funditem_num").text);
		}
	}
}
