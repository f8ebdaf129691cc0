using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// The world map's home menus, the present box and the achievement list, opened as the map's
	/// buttons open them and tapped as the player taps them, against the server stand-in.
	/// </summary>
	[Collection("Engine")]
	public class HomeMenuJobsTests
	{
		/// <summary>
		/// The world map's parts the menus use: the scene's server control, the popups' layer, the icon
		/// prefabs and the reward popup's prefab.
		/// </summary>
		static WorldMapServerControl WorldMapParts()
		{
			GameObject map = new GameObject("WorldMap");
			SceneManager.Search().sceneRoot = map.AddComponent<SceneRoot>();
			map.AddComponent<ResourceABLoadList>();
			new GameObject("Popups").AddComponent<PopupListManager>();
			FollowUpJobsTests.Fill(PopupPrefab<PopupCommonRewardRecieve>());
			new GameObject("TapEffect", typeof(Camera)).tag = "TapEffect";
			foreach (string name in new[] { OKUtility.PATH_ASSET_ITEM_ICON_OBJECT, "IconCommon" })
			{
				GameObject icon = ResourceABLoadList.GetLoadObject<GameObject>(OKUtility.PATH_ASSET_ITEM_ICON_PATH, name);
				icon.AddComponent<UIButton>();
				FollowUpJobsTests.Fill(name == "IconCommon" ? icon.AddComponent<IconCommon>() : icon.AddComponent<IconItem>());
				Child(icon, "Pivot/ItemInfo/RaritySoul");
				for (int rare = 1; rare <= 10; rare++)
					Child(icon, "m_rarity/Rare" + rare);
			}
			// The weapon icon (the box's welcome heroes): its info labels and rarity rows.
			GameObject weapon = ResourceABLoadList.GetLoadObject<GameObject>(OKUtility.PATH_ASSET_WEAPON_ICON_PATH, OKUtility.PATH_ASSET_WEAPON_ICON_OBJECT);
			weapon.AddComponent<UIButton>();
			FollowUpJobsTests.Fill(weapon.AddComponent<IconWeapon>());
			foreach (string label in new[] { "Level/Lbl1_Level", "Atk/Lbl1_Atk", "Def/Lbl1_Def", "Hp/Lbl1_Hp", "Cost/Lbl1_Cost", "BaseLevel/Lbl1_Level" })
				Child<UILabel>(weapon, "m_icon_info/" + label);
			for (int rare = 1; rare <= 5; rare++)
			{
				Child(weapon, "m_icon_info/Rarity/Rare" + rare);
				Child(weapon, "m_icon_info/RarityBack/Rare" + rare);
			}
			return map.AddComponent<WorldMapServerControl>();
		}

		/// <summary>Steps until the popup of the type is the active one and open.</summary>
		static T Opened<T>(LoggedInGame _game) where T : PopupController
		{
			_game.RunUntil(() => PopupListManager.instance.activePopup is T popup && popup.state == PopupController.eState.OPEN_DONE, 300, typeof(T).Name);
			return (T)PopupListManager.instance.activePopup;
		}

		[Fact]
		public void Presents_received_one_after_the_other_stay_received_in_the_box()
		{
			using var game = new LoggedInGame();
			WorldMapServerControl map = WorldMapParts();
			// The box's prefab: its row with the labels, icon and accepted mark, and the page labels.
			PopupPresentBox prefab = PopupPrefab<PopupPresentBox>();
			FollowUpJobsTests.Fill(prefab);
			GameObject row = Get<GameObject>(prefab, "m_select_item_obj");
			row.AddComponent<UIButton>();
			foreach (string label in new[] { "Lbl1_Title", "Lbl1_Content", "Lbl1_Count", "Lbl1_Deadline", "Lbl1_PresentDay" })
				Child<UILabel>(row, "Content/" + label);
			Child(row, "Icon");
			Child<UIPanel>(row, "Accept").gameObject.SetActive(false);
			Child<UILabel>(prefab.gameObject, "m_page_info/Lbl1_Count");
			Child<UILabel>(prefab.gameObject, "m_page_info/Lbl1_Max");

			// The map's present button (WorldMapManager.OnPressPresentBox); the welcome item and coins
			// are taken one after the other, each reward popup closed with its OK.
			map.StartCoroutine(WorldMapServerControl.ServerAccessGetPresentInfo());
			PopupPresentBox box = Opened<PopupPresentBox>(game);
			Transform grid = Get<UIGrid>(box, "m_grid").transform;
			for (int i = 0; i < 2; i++)
			{
				UICamera.Click(grid.GetChild(i).gameObject);
				Opened<PopupCommonRewardRecieve>(game).OnClickDone();
				Opened<PopupPresentBox>(game);
			}

			for (int i = 0; i < 2; i++)
			{
				Assert.True(grid.GetChild(i).Find("Accept").gameObject.activeSelf);
				UICamera.Click(grid.GetChild(i).gameObject);
				Assert.False(CWww.IsConnecting());
			}
		}

		[Fact]
		public void A_received_achievement_shows_its_reward_and_its_row_the_accepted_mark()
		{
			using var game = new LoggedInGame();
			// 1-1 won, which clears the achievement "First victory".
			OwnCodeJobsTests.WinOnServer(10101);
			WorldMapServerControl map = WorldMapParts();
			// The list's prefab: its row with the receive button in the button area.
			PopupAchievement prefab = PopupPrefab<PopupAchievement>();
			FollowUpJobsTests.Fill(prefab);
			AchievementItem row = Get<AchievementItem>(Get<AchievementListManager>(prefab, "m_achievement_anytime"), "m_select_item_obj");
			Child<UIButton>(Get<GameObject>(row, "m_button_parent"), "Button").onClick.Add(new EventDelegate(row.OnClickReceiveReward));
			Child<UILabel>(Get<GameObject>(prefab, "m_anytime_badge"), "Lbl1_Count");

			// The map's achievement button (WorldMapManager.OnPressAchievement), the anytime tab, and the
			// row's receive button.
			map.StartCoroutine(WorldMapServerControl.ServerAccessGetAchievementInfo());
			Opened<PopupAchievement>(game).OnClickChangeAchievement_Anytime();
			GameObject shown = Get<UIGrid>(Get<AchievementListManager>(PopupListManager.instance.activePopup, "m_achievement_anytime"), "m_grid").transform.Find("1_1").gameObject;
			UICamera.Click(shown.transform.Find("m_button_parent/Button").gameObject);

			PopupCommonRewardRecieve reward = Opened<PopupCommonRewardRecieve>(game);
			Assert.Equal(1, Get<UIGrid>(reward, "m_single_grid_obj").transform.childCount);
			Assert.True(shown.transform.Find("m_accept").gameObject.activeSelf);
			// Its OK closes the reward; a second tap on the row posts nothing.
			reward.OnClickDone();
			Opened<PopupAchievement>(game);
			UICamera.Click(shown.transform.Find("m_button_parent/Button").gameObject);
			Assert.False(CWww.IsConnecting());
		}
	}
}
