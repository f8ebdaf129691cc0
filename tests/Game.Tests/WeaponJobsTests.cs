/*
 * Two weapon jobs run as the player does, a class-up of weapon 1011 and the tutorial gacha draw,
 * each against its own logged-in game. Each test builds the popups or screen it needs from the
 * game's components, filling only the fields and child paths the code reaches, then calls the
 * handler a tap would call and waits for the answer. The class-up reads the materials answer
 * first, then opens its popup through the class-up manager and presses Done. The gacha screen is
 * assembled while inactive and switched on once every field is set.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// The weapon screens' jobs run by a new user on the server stand-in: their popups built from the
	/// game's own components with the widgets their fields need, then tapped as the player does.
	/// </summary>
	[Collection("Engine")]
	public class WeaponJobsTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance of the class for each Fact, so every test logs in a fresh
		/// game, and Dispose ends it.
		/// </summary>
		private readonly LoggedInGame m_game = new LoggedInGame();

		public WeaponJobsTests()
		{
			GameObject scenes = GameObject.FindWithTag("SceneManager");
			// Popups opened by the tests need a scene root on the scene manager and a
			// PopupListManager to list them.
			scenes.GetComponent<SceneManager>().sceneRoot = new GameObject("MenuScene").AddComponent<SceneRoot>();
			new GameObject("Popups").AddComponent<PopupListManager>();
		}

		public void Dispose()
		{
			m_game.Dispose();
		}

		/// <summary>
		/// Every wait here allows the same limit of 600; the label names what was awaited when it
		/// runs out.
		/// </summary>
		void Wait(Func<bool> _condition, string _what)
		{
			m_game.RunUntil(_condition, 600, _what);
		}

		[Fact]
		public void Class_up_of_a_weapon_takes_its_level_materials_and_raises_its_level()
		{
			// The menu asks for the weapons' level-up materials, as SelectContent does on start.
			ServerManager.GetWeaponLevelupMaterial.instance.Request();
			Wait(() => ServerManager.GetWeaponLevelupMaterial.instance.IsFinished(), "materials");
			// Reflection runs only after IsFinished, so the materials answer is applied once it
			// has arrived and before the class-up reads it.
			ServerManager.GetWeaponLevelupMaterial.instance.Reflection();

			// A refused class-up opens this window; its Comment label carries the reason that the
			// assertion below prints.
			PopupCommonWindow window = PopupPrefab<PopupCommonWindow>();
			Set(window, "m_title", Child<UILabel>(window.gameObject, "Title"));
			Set(window, "m_comment", Child<UILabel>(window.gameObject, "Comment"));
			PopupPrefab<PopupHeroClassUpComplete>();
			PopupHeroClassUpConfirmation popup = PopupPrefab<PopupHeroClassUpConfirmation>();
			foreach (string field in new[] { "m_unit_name_obj", "m_battle_unit_obj", "m_before_param_obj", "m_after_param_obj", "m_special_motion_obj", "m_leader_skill_obj" })
			{
				Set(popup, field, Child<Transform>(popup.gameObject, field));
			}
			// The field takes the label's grandparent, so the whole path
			// Title/CoinCount/Lbl1_Count exists under the object the popup holds.
			Set(popup, "m_title_obj", Child<UILabel>(popup.gameObject, "Title/CoinCount/Lbl1_Count").transform.parent.parent);
			Set(popup, "m_require_materials_obj", Child<UILabel>(popup.gameObject, "Materials/Coin/Lbl1_Count").transform.parent.parent);
			Set(popup, "m_done_button", Child<BoxCollider>(popup.gameObject, "Done"));
			Set(popup, "m_weapon_quest_button", Child<BoxCollider>(popup.gameObject, "Quest"));
			Set(popup, "m_level_over", Child(popup.gameObject, "LevelOver"));
			// An empty array rather than null, so code walking the option transforms finds no
			// entries.
			Set(popup, "m_ability_option_transforms", new Transform[0]);

			GameObject screen = new GameObject("ClassPowerUp");
			// The object stays inactive, so Unity defers the manager's Awake and other callbacks;
			// the test opens the popup itself.
			screen.SetActive(false);
			ClassPowerUpManager manager = screen.AddComponent<ClassPowerUpManager>();
			Set(manager, "m_mask", new GameObject("Mask"));
			GameClass.WeaponParams sword = ServerCache.GetHasWeapons().First(_w => _w.weapon_id == 1011);
			manager.selectWeaponData = sword;
			// The money before Done; the class-up must take exactly 100 of it.
			int money = ServerCache.cacheUserData.money;

			// The weapon's icon is tapped: its class-up popup opens; Done is pressed.
			manager.OpenClassUpPopup();
			PopupHeroClassUpConfirmation opened = PopupListManager.instance.FindPopup<PopupHeroClassUpConfirmation>()[0];
			// Either opening state counts, so Done is pressed as soon as the popup starts to open.
			Wait(() => opened.state == PopupController.eState.OPENNNG || opened.state == PopupController.eState.OPEN_DONE, "class-up popup open");
			opened.OnPressDone();
			// Waiting for either answer lets a refusal fail at the next assertion with its message
			// instead of at the time limit.
			Wait(() => PopupListManager.instance.hasOpenedPopup<PopupHeroClassUpComplete>() || PopupListManager.instance.hasOpenedPopup<PopupCommonWindow>(), "an answer to Done");

			Assert.False(PopupListManager.instance.hasOpenedPopup<PopupCommonWindow>(), "the class-up was refused: " + PopupListManager.instance.activePopup.transform.Find("Comment")?.GetComponent<UILabel>().text);
			Assert.Equal(2, ServerCache.GetHasWeapons().First(_w => _w.weapon_id == 1011).level);
			Assert.Equal(money - 100, ServerCache.cacheUserData.money);
		}

		/// <summary>The gacha screen on its root: the manager with its blinder, effect background, top and result screen.</summary>
		internal static GachaScenesManager GachaScreen(GameObject root)
		{
			// Built inactive so no component's Awake runs before its fields are set; activating
			// the root at the end runs them with every part in place.
			root.SetActive(false);
			GachaScenesManager manager = root.AddComponent<GachaScenesManager>();
			TownBlinderPanel blinder = Child<TownBlinderPanel>(root, "Blinder");
			blinder.gameObject.AddComponent<Animator>();
			Set(manager, "m_blinder", blinder);
			GachaScenesBackGroundEffect background = Child<GachaScenesBackGroundEffect>(root, "BackGroundEffect");
			Set(background, "m_magic_effect", Child(background.gameObject, "Magic"));
			Set(background, "m_gacha_character_illust", Child<GachaCharacterIllust>(background.gameObject, "Illust"));
			Set(manager, "m_background_effect", background);

			GachaScenesTop top = Child<GachaScenesTop>(root, "Camera(10)UI/Panel(02)UI/GachaTop");
			top.gameObject.AddComponent<Animator>();
			Set(top, "m_once_gacha_label", Child<UILabel>(top.gameObject, "Gacha/Buttons/Gacha/Single/Single/Lbl1_Count"));
			Child<UIButton>(top.gameObject, "Gacha/Buttons/Gacha/Single/Single").onClick.Add(new EventDelegate(top.OnDrawGacha1));
			Set(top, "m_change_event_gacha_button", Child<UIButton>(top.gameObject, "EventGacha"));
			Set(top, "m_scroll_view", Child<UIScrollView>(top.gameObject, "Banners"));
			Set(top, "m_wrap_banner_parent", Child<UIWrapContent>(top.gameObject, "Banners/Wrap"));
			Child<UICenterOnChild>(top.gameObject, "Banners/Wrap");
			Set(top, "m_gacha_character_introduction", Child<GachaCharacterIntroduction>(top.gameObject, "Pickup"));
			Set(top, "m_mascot_serif", Child<UILabel>(top.gameObject, "Serif"));
			Set(top, "m_banner_objects", new GameObject[0]);
			Set(manager, "m_gacha_top", top);

			GachaScenesResult result = Child<GachaScenesResult>(root, "Result");
			result.gameObject.AddComponent<Animator>();
			CharaReceiveResultWeaponIconList icons = Child<CharaReceiveResultWeaponIconList>(result.gameObject, "Icons");
			Set(icons, "m_grid", Child<UIGrid>(icons.gameObject, "Grid"));
			CharaReceiveResultWeaponIcon icon = Child<CharaReceiveResultWeaponIcon>(icons.gameObject, "Icon");
			// The result icon gets a real controller from Resources, unlike the other animators
			// here, which are added empty.
			icon.gameObject.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Ui/Gacha/Result_Icon");
			Set(icons, "m_present_weapon_icon_base", icon);
			Set(result, "m_weapon_icon_list", icons);
			Set(result, "m_info_obj", Child<Transform>(result.gameObject, "Info"));
			Transform parameter = Child<Transform>(result.gameObject, "Parameter");
			Child<SkillMessage>(parameter.gameObject, "Kizuna/Message");
			Child<UIGrid>(parameter.gameObject, "IconArea");
			Child<UIButton>(parameter.gameObject, "VoiceButton");
			Child<UILabel>(parameter.gameObject, "Cost/Lbl1_Count");
			Set(result, "m_parameter_obj", parameter);
			Set(result, "m_battle_unit_obj", Child<Transform>(result.gameObject, "BattleUnit"));
			Set(result, "m_leader_skill_obj", Child<Transform>(result.gameObject, "LeaderSkill"));
			Set(result, "m_has_shiori_value_label", Child<UILabel>(result.gameObject, "Jewel"));
			Set(result, "m_once_gacha_label", Child<UILabel>(result.gameObject, "Once"));
			Set(result, "m_option_transforms", new Transform[0]);
			// Hidden until the draw brings it up; the test takes its becoming active as the sign
			// the result screen came up.
			result.gameObject.SetActive(false);
			Set(manager, "m_gacha_result", result);
			root.SetActive(true);
			return manager;
		}

		/// <summary>What the draw effect's last animation event does for a new weapon: the result screen comes up.</summary>
		static System.Collections.IEnumerator EffectEnd()
		{
			// One frame passes before Ready, as when an animation event fires at the clip's end.
			yield return null;
			GachaScenesManager.instance.gachaResult.Ready();
		}

		[Fact]
		public void Tutorial_draw_shows_the_drawn_weapon_on_the_result_screen()
		{
			GachaScenesManager manager = GachaScreen(new GameObject("GachaScenes"));
			// The gacha info appears only once the activated manager has its data; the draw needs
			// it.
			Wait(() => manager.gachaInfo != null, "gacha info");

			manager.DrawTutorialGacha(EffectEnd(), false);
			// The result counts as shown only when it is active and the manager's fade has ended.
			Wait(() => manager.gachaResult.gameObject.activeSelf && !manager.fading, "result screen");

			// The tutorial gives the first weapon of the gacha not held yet, a rarity-4 bow of anima cost 4.
			GameClass.WeaponParams drawn = manager.drawCharacters[0].weaponData;
			Assert.Equal(1041, drawn.weapon_id);
			// A positive id shows the server granted the drawn weapon as a held item.
			Assert.True(drawn.id > 0);
			Assert.Equal("4", manager.gachaResult.transform.Find("Parameter/Cost/Lbl1_Count").GetComponent<UILabel>().text);
		}
	}
}
