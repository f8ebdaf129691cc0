using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Jobs that rest on the data tables shipped in Resources: the tutorials' lines, the prologue's
	/// lines and the orb shop's limit.
	/// </summary>
	[Collection("Engine")]
	public class DataTablesTests
	{
		[Fact]
		public void First_battle_tutorial_steps_through_its_lines()
		{
			using LoggedInGame game = new LoggedInGame();
			// The tutorial camera of the scenes, and the world map the first battle's tutorial starts on.
			GameObject camera = TutorialCamera(new GameObject("TutorialCamera"));
			GameObject map = new GameObject("WorldMap");
			map.tag = "SceneRoot";
			map.AddComponent<PinchRecognizer>();
			map.AddComponent<WorldMapManager>();
			Child<UIScrollView>(map, "ScrollView");

			TutorialPrefabs();

			game.RunUntil(() => UITutorialManager.Instance != null, 10, "tutorial manager");
			UITutorialManager.Setup(Tutorial.eFlags.BATTLE_DESC1);
			TutorialSerif shown = null;
			game.RunUntil(() => (shown = camera.GetComponentInChildren<TutorialSerif>()) != null, 10, "serif");
			UILabel line = shown.transform.Find("Text").GetComponent<UILabel>();
			GameObject next = shown.transform.Find("Next").gameObject;
			// Each line types out, then waits for a tap; the last tap ends the lines and the tutorial goes on.
			game.RunUntil(() => next.activeSelf && line.text.Contains("This is the world map."), 300, "first line");
			shown.Tap();
			game.RunUntil(() => next.activeSelf && line.text.Contains("Tap a stage to see its quests."), 300, "second line");
			shown.Tap();
			game.RunUntil(() => shown.isFinish, 10, "end of the lines");
			Assert.Equal(Tutorial.eFlags.BATTLE_DESC1, UITutorialManager.currentTutorialFlag);
		}

		[Fact]
		public void Gacha_tutorial_steps_through_its_lines_to_the_tutorial_draw()
		{
			using LoggedInGame game = new LoggedInGame();
			SceneManager scene_manager = SceneManager.Search();
			GameObject camera = TutorialCamera(Child(scene_manager.gameObject, "UI Root/TutorialCamera"));
			TutorialPrefabs();
			// The world map's gacha button boots the gacha screen; the banner scrolls below it.
			GameObject map = TutorialBattleTests.BuildWorldMap(scene_manager);
			Child<Camera>(map, "Camera(10)UI");
			GameObject button = Child(map, "Camera(10)UI/Panel(02)UI/ButtonsBottomLeft/Gacha");
			button.AddComponent<UIButton>().onClick.Add(new EventDelegate(button.AddComponent<BootLoader>().BootGacha));
			Child<ScrollObject>(map, "Camera(10)UI/Panel(02)UI/Bottom/Banner/Illust/Grid");
			BattleJobsTests.Prefab<SceneRoot>("Scenes/Gacha");
			game.RunUntil(() => UITutorialManager.Instance != null, 10, "tutorial manager");

			// After the first battle the world map's basic tutorial starts the gacha's; its line leads to the button.
			UITutorialManager.Setup(Tutorial.eFlags.GACHA);
			UITutorialController tutorial = UITutorialManager.activeTutorialController;
			TutorialSerif serif = null;
			game.RunUntil(() => { TutorialBattleTests.TapLine(serif = camera.GetComponentInChildren<TutorialSerif>()); return tutorial.GetCurrentPage() == 1; }, 300, "world map line");
			UICamera.Click(button);
			BlinderPanel blinder = BlinderPanel.instance;
			game.RunUntil(() => blinder.animator.GetCurrentAnimatorStateInfo(0).IsName("Blind"), 100, "blinder closing");
			blinder.OnCloseEnd();
			game.RunUntil(() => scene_manager.sceneRootObject != null && scene_manager.sceneRootObject.name == "Gacha", 100, "gacha screen");
			GameObject screen = scene_manager.sceneRootObject;
			Child(screen, "Camera(-20)Back/Panel/GachaTop/BackGround/Character");
			WeaponJobsTests.GachaScreen(screen);

			// The gacha screen's lines tapped through (the price's count-down waits for a tap too), then the free draw.
			game.RunUntil(() => { TutorialBattleTests.TapLine(serif); if (tutorial.GetCurrentPage() == 6) serif.Tap(); return tutorial.GetCurrentPage() == 8; }, 1200, "gacha lines");
			UICamera.Click(screen.transform.Find("Camera(10)UI/Panel(02)UI/GachaTop/Gacha/Buttons/Gacha/Single/Single").gameObject);
			game.RunUntil(() => ServerManager.DrawTutorialGacha.instance.IsFinished() && tutorial.endFlag, 300, "tutorial draw");
			Assert.True(ServerManager.DrawTutorialGacha.instance.isSuccess);

			// The server has set the gacha tutorial's flag.
			ServerManager.GetGameDatas.instance.Request(GlobalObject.Instance.user_guid);
			game.RunUntil(() => ServerManager.GetGameDatas.instance.IsFinished(), 300, "game data");
			Assert.True(ServerManager.GetGameDatas.instance.GetData<GameClass.GameDatas>().tutorial.IsOnFlag(Tutorial.eFlags.GACHA));
		}

		[Fact]
		public void Prologue_shows_its_first_line()
		{
			using LoggedInGame game = new LoggedInGame();
			// The prologue's prefab: its mask, its text labels and their animator, and the illustration's attach.
			GameObject prefab = Resources.Load<GameObject>("Ui/Prologue/Prologue");
			Child<UISprite>(prefab, "Panel(10)Mask/Mask");
			Child<UILabel>(prefab, "Panel(00)Main/Panel(05)Illust/MainText/Anim/AnimTransform/Panel/Label");
			Child<UILabel>(prefab, "Panel(00)Main/Panel(05)Illust/MainText/Anim/AnimTransform/Panel/LabelEff");
			Child<Animator>(prefab, "Panel(00)Main/Panel(05)Illust/MainText/Anim");
			Child(prefab, "Panel(00)Main/Panel(05)Illust/IllustAttach");
			PrologueController prologue = new PrologueController();
			prologue.Initialize(new GameObject("Attach").transform);
			GlobalObject.Instance.StartCoroutine(prologue.Load());
			game.RunUntil(() => prologue.isLoaded, 100, "prologue loaded");
			// The text animator's controller enters its "Default" state.
			Get<Animator>(prologue, "m_animator").Play("Default");
			UILabel label = Get<UILabel>(prologue, "m_label_text");

			// Its owner starts it and updates it every frame.
			game.RunUntil(() => { prologue.Start(true); prologue.Update(); return label.text != null && label.text.Length > 0; }, 600, "first line");
			Assert.Equal(ResourceManager.LoadToLocal<s_prologue>("ScriptableObject/s_prologue").records.Find(r => r.id == 1).text, label.text);
		}

		[Fact]
		public void Orb_shop_tap_reaches_the_billing_stand_in_and_is_answered_unpaid()
		{
			using LoggedInGame game = new LoggedInGame();
			// A screen's scene root and popup list, and the popups' prefabs with the widgets their fields hold.
			GameObject.FindWithTag("SceneManager").GetComponent<SceneManager>().sceneRoot = SceneRootOn(new GameObject("WorldMap"));
			new GameObject("PopupListManager").AddComponent<PopupListManager>();
			new GameObject("ResourceABLoadList").AddComponent<ResourceABLoadList>();
			PopupOrbShop shop = PopupPrefab<PopupOrbShop>();
			Set(shop, "m_now_orb_count", Child<UILabel>(shop.gameObject, "OrbCount"));
			Set(shop, "m_grid", Child<UIGrid>(shop.gameObject, "Grid"));
			OrbShopContent content = Child<OrbShopContent>(shop.gameObject, "Content");
			Set(shop, "m_content_base", content);
			foreach (string label in new[] { "m_desc", "m_get_orb_count", "m_title", "m_price" })
			{
				Set(content, label, Child<UILabel>(content.gameObject, label));
			}
			Set(content, "m_parent_item_icon", Child(content.gameObject, "Icon").transform);
			PopupCommonWindow window = PopupPrefab<PopupCommonWindow>();
			Set(window, "m_title", Child<UILabel>(window.gameObject, "Title"));
			Set(window, "m_comment", Child<UILabel>(window.gameObject, "Comment"));

			// The header's orb button opens the shop; the player taps its first pack.
			PopupOrbShop opened = PopupListManager.instance.Open<PopupOrbShop>();
			Transform pack = null;
			game.RunUntil(() => (pack = opened.transform.Find("Grid/OrbContent0")) != null, 30, "orb packs");
			int jewel = ServerCache.cacheUserData.jewel;
			opened.OnPressContent(pack.gameObject);

			// The store stand-in declines the payment: the failure window opens and nothing is granted.
			game.RunUntil(() => PopupListManager.instance.hasOpenedPopup<PopupCommonWindow>(), 300, "purchase answer");
			PopupCommonWindow answer = (PopupCommonWindow)PopupListManager.instance.activePopup;
			Assert.Contains(StaticTextLoader.GetCommonTextByKey("PurchaseFailure_Desc"), answer.transform.Find("Comment").GetComponent<UILabel>().text);
			Assert.Equal(jewel, ServerCache.cacheUserData.jewel);
		}
	}
}
