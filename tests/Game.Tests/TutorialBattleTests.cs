using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// The first battle's tutorial as a new user meets it after the opening: the world map starts it,
	/// its lines lead through the quests' popup to quest 10001's battle, the battle's own tutorial steps
	/// through its lines while the player taps, drags and aims where it asks, and the tutorial's flag is
	/// posted once the battle's result is back on the world map.
	/// </summary>
	[Collection("Engine")]
	public class TutorialBattleTests : System.IDisposable
	{
		/// <summary>A won battle's result stays marked in a static of the game; a new session starts without it.</summary>
		public void Dispose()
		{
			typeof(BattleResultServerControl).GetField("m_is_success", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}

		/// <summary>
		/// The serialised parts of a prefab's component that the test doesn't set one by one: each empty
		/// object, transform or component field gets a child of its own holding it (a game component's
		/// parts likewise); an empty array field holds no entries.
		/// </summary>
		internal static void Parts(Component _owner)
		{
			for (System.Type type = _owner.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.GetValue(_owner) == null && field.FieldType.IsArray && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
					{
						field.SetValue(_owner, System.Array.CreateInstance(field.FieldType.GetElementType(), 0));
					}
					if (field.GetValue(_owner) != null || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false))
						|| !(field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType)))
					{
						continue;
					}
					GameObject part = Child(_owner.gameObject, field.Name + "/" + field.Name);
					object value = field.FieldType == typeof(GameObject) ? part : (object)(part.GetComponent(field.FieldType) ?? part.AddComponent(field.FieldType));
					field.SetValue(_owner, value);
					if (field.FieldType.Assembly == typeof(BattleManager).Assembly)
					{
						Parts((Component)value);
					}
				}
			}
		}

		/// <summary>The world map's screen and the quests' popup with the quest rows it lists, as their prefabs hold them.</summary>
		internal static GameObject BuildWorldMap(SceneManager _scene_manager)
		{
			GameObject map = Child(_scene_manager.GetComponentInChildren<UIRoot>().gameObject, "WorldMap");
			map.tag = "SceneRoot";
			_scene_manager.sceneRootObject = map;
			_scene_manager.sceneRoot = SceneRootOn(map);
			map.AddComponent<PinchRecognizer>();
			map.AddComponent<WorldMapManager>();
			map.AddComponent<ResourceABLoadList>();
			Child<UIScrollView>(map, "PanelMain");
			new GameObject("Popups").AddComponent<PopupListManager>();
			PopupSelectQuest popup = PopupPrefab<PopupSelectQuest>();
			GameObject p = popup.gameObject;
			Set(popup, "m_quest_scroll_view", Child<UIScrollView>(p, "TransformObject/QuestList")).verticalScrollBar = Child<UIProgressBar>(p, "TransformObject/ScrollBar");
			Set(popup, "m_quest_table", Child<UITable>(p, "TransformObject/QuestList/Grid"));
			GameObject start = Set(popup, "m_tutorial_button_obj", Child(p, "TransformObject/StageDetail/Buttons/TutorialBattleButton"));
			Child<UIButton>(start, "Battle").onClick.Add(new EventDelegate(popup.OnPressTutorialBattle));
			Parts(popup);
			BattleQuest row = BattleJobsTests.Prefab<BattleQuest>("Ui/QuestUi/Prefab/BattleQuest");
			row.gameObject.AddComponent<BoxCollider>();
			row.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(row.OnClickQuest));
			Parts(row);
			Parts(ResourceABLoadList.GetLoadObject<GameObject>(OKUtility.PATH_ASSET_ITEM_ICON_PATH, "IconCommon").AddComponent<IconCommon>());
			return map;
		}

		/// <summary>The tutorial battle's art as its prefabs hold it: the four heroes, the ranger's arrow, the flyer, the enemy base and the ship's parts.</summary>
		static void BuildTutorialBattlePrefabs()
		{
			foreach (string hero in new[] { "Weapon_4601", "Weapon_4701", "Weapon_4801", "Weapon_5201" })
			{
				BattleJobsTests.HeroModel(hero);
			}
			BattleJobsTests.Prefab<UnitAttackSetting>("Units/Weapon_5201/Weapon_5201");
			CircleCollider2D arrow = Child<CircleCollider2D>(BattleJobsTests.Prefab<UnitShellPlayerArrow>("Units/Weapon_5201/Eff/Btl_Atk01/Eff_Btl_Shell01").gameObject, "Hit");
			arrow.radius = 10f;
			arrow.isTrigger = true;
			BattleJobsTests.UnitModel<EventReceiverEnemyZako>("Enemies/Ene0005/Ene0005", 40f).AddComponent<BoxCollider2D>();
			GameObject base_model = BattleJobsTests.UnitModel<EventReceiverEnemyZako>("Enemies/Enemy_5001/Enemy_5001", 150f, false);
			base_model.AddComponent<HeadquarterSettings>().flowers = new[] { Child<CircleCollider2D>(base_model, "Flower").transform };
			base_model.AddComponent<DamagePart>().sources = new[] { new DamagePart.DamagePartDescriptor { source = base_model.transform } };
			BattleJobsTests.Prefab<Animator>(OKUtility.PATH_EFFECT_WAVE_CLEAR02);
			BattleJobsTests.Prefab<UISprite>(OKUtility.PATH_SHIP_BALLISTIC_MARK);
			BattleJobsTests.Prefab<UISprite>(OKUtility.PATH_SHIP_BATTEN_MARK);
			Parts(PopupPrefab<PopupBattleFirstClearItem>());
			BattleJobsTests.Prefab<SceneRoot>("Scenes/WorldMap");
			GameObject ship = BattleJobsTests.Prefab<Transform>("Ship/Ship_0001/Ship_0001").gameObject;
			foreach (string part in new[] { "CannonCenterPoint", "InductionDisplayPoint", "CannonFirePoint" })
			{
				Child(ship, part);
			}
		}

		/// <summary>The battle screen's parts the tutorial and the won battle's result use, beyond the battle test's.</summary>
		static BattleResultWin BuildTutorialBattleParts(BattleManager _manager)
		{
			GameObject ui = _manager.battleUI.gameObject;
			Child(ui, "FooterTopUI/JobEnergyPool/Transform/Anima/FocusPoint");
			Child<Animator>(ui, "CannonMode/Transform/Button");
			UseSkillNavigation navi = ui.GetComponentInChildren<UseSkillNavigation>();
			Child<UIButton>(navi.gameObject, "Transform/Button/CancelButton");
			Child<Camera>(_manager.gameObject, "CameraRoot/BackCamera").tag = "BackCamera";
			Child(_manager.unitManager.cannonUnit.gameObject, "FirePoint");
			BattleResultWin win = ui.GetComponentInChildren<BattleResultWin>(true);
			Parts(win);
			foreach (string part in new[] { "m_mission", "m_get_gold", "m_get_treasure", "m_unit_level_up" })
			{
				Parts(Get<Component>(win, part));
			}
			foreach (string mission in new[] { "m_mission1", "m_mission2", "m_mission3", "m_mission_comp" })
			{
				GameObject row = Get<Transform>(Get<BattleResultWinMission>(win, "m_mission"), mission).gameObject;
				Child(row, "Icon/On");
				Child(row, "Clear");
			}
			Get<UIButton>(win, "m_next_button").onClick.Add(new EventDelegate(win.OnPressNextButton));
			Get<BattleResultExpCountPop>(win, "m_exp_count").gameObject.SetActive(false);
			BattleResultUnitLevelUp level_up = Get<BattleResultUnitLevelUp>(win, "m_unit_level_up");
			level_up.gameObject.AddComponent<Animator>();
			Get<GameObject>(level_up, "m_next_button").AddComponent<UIButton>().onClick.Add(new EventDelegate(level_up.OnPressCharaNextButton));
			level_up.gameObject.SetActive(false);
			return win;
		}

		/// <summary>The player taps a line of the text box once it waits for the tap.</summary>
		internal static void TapLine(TutorialSerif _serif)
		{
			if (_serif != null && Get<GameObject>(_serif, "m_next_obj").activeSelf && !_serif.isFinish)
			{
				_serif.Tap();
			}
		}

		/// <summary>
		/// The player aims the loaded ship at the enemy: presses on it, pulls back along the diagonal a
		/// little more each frame until the aiming line meets the enemy, and lets go.
		/// </summary>
		static void AimAndFire(BattleManager _manager, UnitBase _enemy)
		{
			Cannon cannon = _manager.unitManager.cannonUnit;
			Camera camera = _manager.battleCamera.mainCamera;
			EngineHost.SetMouse(camera.ViewportToScreenPoint(new Vector3(0.5f, 0.5f, 0f)), 0, true);
			cannon.SendMessage("OnPress", true);
			for (float pull = 0.01f; pull < 0.4f && !cannon.HitTarget(_enemy); pull += 0.002f)
			{
				EngineHost.Step();
				EngineHost.SetMouse(camera.ViewportToScreenPoint(new Vector3(0.5f - pull, 0.5f - pull, 0f)), 0, true);
				cannon.SendMessage("OnDrag", new Vector2(-1f, -1f));
			}
			EngineHost.SetMouse(Input.mousePosition, 0, false);
			cannon.SendMessage("OnPress", false);
		}

		[Fact]
		public void First_battle_tutorial_steps_through_its_lines_to_its_end()
		{
			using LoggedInGame game = new LoggedInGame();
			// The tutorial camera of the global scene, the world map and the art of the tutorial battle.
			SceneManager scene_manager = SceneManager.Search();
			GameObject camera = TutorialCamera(Child(scene_manager.gameObject, "UI Root/TutorialCamera"));
			TutorialPrefabs();
			GameObject map = BuildWorldMap(scene_manager);
			BuildTutorialBattlePrefabs();
			game.RunUntil(() => UITutorialManager.Instance != null, 10, "tutorial manager");

			// The world map's states come to the basic tutorial's turn (the map's icons and ship are the
			// world map test's part, so its own object stays asleep here).
			GameObject world = Child(map, "Map");
			world.SetActive(false);
			WorldMapState.Initialize<WorldMapStateBasicTutorial>(world.AddComponent<WorldMap>(), WorldMapState.eState.BASIC_TUTORIAL);
			WorldMapState.UpdateState();
			UITutorialController map_tutorial = UITutorialManager.activeTutorialController;
			game.RunUntil(() => { TapLine(camera.GetComponentInChildren<TutorialSerif>()); return map_tutorial.GetCurrentPage() == 1; }, 300, "world map lines");

			// The player taps the stage: the map loads its quests and opens their popup; then the tutorial's quest.
			BattleJobsTests.LoadStageQuests(game);
			PopupListManager.instance.Open<PopupSelectQuest>(new PopupSelectQuest.RequestData(GameClass.WorldMapQuestInfo.FindStage(101)), null);
			game.RunUntil(() => map_tutorial.GetCurrentPage() == 2, 300, "quest popup");
			Transform popup = PopupSelectQuest.instance.transform;
			UICamera.Click(popup.GetComponentsInChildren<BattleQuest>().First(q => ((GameClass.Quest)q.questData).quest_ui_id == 10001).gameObject);
			game.RunUntil(() => { TapLine(camera.GetComponentInChildren<TutorialSerif>()); return map_tutorial.GetCurrentPage() == 5; }, 300, "battle start line");
			UICamera.Click(popup.Find("TransformObject/StageDetail/Buttons/TutorialBattleButton/Battle").gameObject);

			// The blinder's closing clip ends with the change of screen; the host builds the battle screen.
			BlinderPanel blinder = BlinderPanel.instance;
			game.RunUntil(() => blinder.animator.GetCurrentAnimatorStateInfo(0).IsName("Blind"), 100, "blinder closing");
			blinder.OnCloseEnd();
			game.RunUntil(() => scene_manager.sceneRootObject != null && scene_manager.sceneRootObject.name == "Battle", 100, "battle screen");
			BattleJobsTests.BuildBattleScene(scene_manager);
			BattleManager manager = scene_manager.sceneRootObject.GetComponent<BattleManager>();
			manager.gameObject.AddComponent<BattleJobsTests.ClipEvents>().units = manager.unitManager;
			BattleResultWin win = BuildTutorialBattleParts(manager);
			game.RunUntil(() => manager.state == BattleManager.eState.BATTLE, 300, "battle under way");
			GameObject ship = manager.unitManager.cannonUnit.GetComponentInChildren<EventReceiverCannon>().gameObject;
			Child(ship, "Center/Barrel").tag = "CannonBarrel";
			Child(ship, "Center/Barrel/Pull").tag = "CannonPull";
			BattleTutorialController tutorial = BattleTutorialManager.activeTutorialController;
			Assert.NotNull(tutorial);

			// The battle's tutorial, page by page (BattleTutorialController1's steps): the player taps each
			// line and acts where a step asks: sends out the hero it points at (pages 7, 10, 13), drags the
			// ship on (22, 23), loads hero 48 and fires it (24, 25), uses its skill (31, 32), takes the
			// first clear's reward and goes on from the rewards (41), until the tutorial ends.
			System.Collections.Generic.Dictionary<int, int> hero_taps = new System.Collections.Generic.Dictionary<int, int> { { 7, 47 }, { 10, 46 }, { 13, 52 }, { 24, 48 }, { 31, 48 } };
			UnitBase enemy = null;
			bool aimed = false;
			game.RunUntil(() =>
			{
				if (BattleTutorialManager.activeTutorialController == null)
				{
					return true;
				}
				int page = tutorial.GetCurrentPage();
				TapLine(manager.battleUI.tutorialSerif);
				if (hero_taps.TryGetValue(page, out int hero) && manager.isPushableUI && Time.frameCount % 20 == 0)
				{
					manager.battleUI.entryUnitButtonList.Find(b => b.m_unit.unitId == hero).OnClick();
				}
				if (page == 22)
				{
					// Drags the ship to the right, towards the enemy far ahead, and lets go when told.
					enemy = manager.unitManager.enemyUnits.Find(e => !e.isCoreUnit && e.lifeHp > 0);
					Vector3 ahead = manager.battleCamera.mainCamera.WorldToScreenPoint(manager.unitManager.cannonUnit.transform.position + new Vector3(500f, 0f, 0f));
					manager.battleCamera.SendMessage("OnDrag", new DragGesture { Phase = ContinuousGesturePhase.Updated, Position = ahead });
				}
				if (page == 23)
				{
					manager.battleCamera.SendMessage("OnDrag", new DragGesture { Phase = ContinuousGesturePhase.Ended });
				}
				if (page == 25 && !aimed && manager.battleUI.CannonModeBarMax())
				{
					AimAndFire(manager, enemy);
					aimed = true;
				}
				if (page == 32 && manager.battleUI.StateSelectArea())
				{
					// Holds the skill's area over the enemy, then confirms it.
					float x = manager.battleCamera.mainCamera.WorldToScreenPoint(enemy.transform.position).x;
					EngineHost.SetMouse(new Vector3(x, Screen.height * 0.6f, 0f), 0, !manager.battleUI.isExistSkillTargetInArea);
					UICamera.Click(manager.battleUI.transform.Find("UseSkillNavigation/Transform/Button/YesButton").gameObject);
				}
				PopupBattleFirstClearItem reward = PopupListManager.instance.activePopup as PopupBattleFirstClearItem;
				if (reward != null && reward.state == PopupController.eState.OPEN_DONE && Time.frameCount % 30 == 0)
				{
					reward.OnPressOK();
				}
				if (page == 41)
				{
					UICamera.Click(Get<UIButton>(win, "m_next_button").gameObject);
				}
				return false;
			}, 6000, "battle tutorial's end");
			Assert.Equal(BattleManager.eState.RESULT_FIX, manager.state);
			Assert.Equal(Tutorial.eFlags.BATTLE_DESC1, UITutorialManager.currentTutorialFlag);

			// The player leaves the level-ups; the result takes them back to the world map, where the
			// tutorial ends with its flag set on the server.
			UICamera.Click(Get<GameObject>(Get<BattleResultUnitLevelUp>(win, "m_unit_level_up"), "m_next_button"));
			game.RunUntil(() => blinder.animator.GetCurrentAnimatorStateInfo(0).IsName("Blind"), 100, "blinder closing");
			blinder.OnCloseEnd();
			game.RunUntil(() => UITutorialManager.currentTutorialFlag == Tutorial.eFlags.NONE, 300, "tutorial's end on the world map");
			Assert.Equal("WorldMap", SceneRoot.GetSceneName());
			Assert.True(ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.BATTLE_DESC1));
		}
	}
}
