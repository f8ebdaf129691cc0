using System;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Menu jobs (the hero option, the glossary), run as a player runs them on the server stand-in.
	/// </summary>
	[Collection("Engine")]
	public class MenuJobsTests
	{
		/// <summary>The present box receives the welcome present of the weapon (PopupPresentBox.ServerAccess).</summary>
		internal static ServerManager.ReceivePresent ReceivePresent(LoggedInGame _game, int _weapon_id)
		{
			ServerManager.ReceivePresent receive = ServerManagerSingleton<ServerManager.ReceivePresent>.instance;
			receive.Request(Array.Find(ServerCache.cacheGameData.userPresents.presentData, _p => _p.content_id == _weapon_id).id, false);
			_game.RunUntil(() => receive.IsFinished(), 300, "present received");
			receive.Reflection();
			return receive;
		}

		/// <summary>A hero's icon as its prefab holds it: the sprite, the button and the level label.</summary>
		static IconUnit HeroIcon(IconUnit _icon)
		{
			FollowUpJobsTests.Fill(_icon);
			_icon.gameObject.AddComponent<UIButton>();
			Child<UILabel>(Get<GameObject>(_icon, "m_icon_info"), "Level/Lbl1_Level");
			return _icon;
		}

		/// <summary>An option icon of a hero's first option frame, as the option popups' prefabs hold it.</summary>
		static GameObject OptionFrame(GameObject _parent, string _path)
		{
			IconUnitOption option = Child<IconUnitOption>(_parent, _path);
			FollowUpJobsTests.Fill(option);
			Child<UILabel>(option.gameObject, "Lbl1_Content");
			Set(option.gameObject.AddComponent<UnitOptionId>(), "m_option_id", UnitOptionId.eOptionId.OPTION_ID_1);
			return option.gameObject;
		}

		/// <summary>The popup of the type once it has opened.</summary>
		internal static T Opened<T>(LoggedInGame _game) where T : PopupController
		{
			_game.RunUntil(() => PopupListManager.instance.FindPopup<T>().Length > 0 && PopupListManager.instance.FindPopup<T>()[0].state == PopupController.eState.OPEN_DONE, 120, typeof(T).Name + " open");
			return PopupListManager.instance.FindPopup<T>()[0];
		}

		[Fact]
		public void Hero_option_button_opens_the_option_popup_and_an_option_set_from_it_is_shown()
		{
			using var game = new LoggedInGame();
			// The sword held already, received again from the present box, turns into the capsule an option costs.
			ReceivePresent(game, 1011);
			SceneManager.Search().sceneRoot = new GameObject("HeroPowerUpScene").AddComponent<SceneRoot>();
			new GameObject("Popups").AddComponent<PopupListManager>();
			new GameObject("TapEffect", typeof(Camera)).tag = "TapEffect";
			// The heroes' icon, the hero's popup and the option popups, with the first option frame of each.
			HeroIcon(Resources.Load<GameObject>("IconUnit/Hero/HeroPrefab/IconHero").AddComponent<IconUnit>());
			PopupHeroPowerUpSelect select_prefab = PopupPrefab<PopupHeroPowerUpSelect>();
			HeroIcon(Set(select_prefab, "m_icon_unit", Child<IconUnit>(select_prefab.gameObject, "Icon")));
			FollowUpJobsTests.Fill(select_prefab);
			foreach (PopupController popup in new PopupController[] { PopupPrefab<PopupHeroOption>(), PopupPrefab<PopupHeroOptionComplete>() })
			{
				Set(popup, "m_select_option", OptionFrame(popup.gameObject, "Frames/Option1").transform.parent.gameObject);
				Set(popup, "m_content", OptionFrame(popup.gameObject, "Content"));
				FollowUpJobsTests.Fill(popup);
			}
			PopupHeroOptionConfirmation confirmation_prefab = PopupPrefab<PopupHeroOptionConfirmation>();
			Set(confirmation_prefab, "m_set_option", OptionFrame(confirmation_prefab.gameObject, "Content"));
			FollowUpJobsTests.Fill(confirmation_prefab);
			// The hero power-up screen lists the heroes; the player taps the first.
			GameObject screen = new GameObject("HeroPowerUp");
			screen.AddComponent<ResourceABLoadList>();
			Set(screen.AddComponent<HeroPowerUpManager>(), "m_grid", Child<UIGrid>(screen, "Grid"));
			game.RunUntil(() => HeroPowerUpManager.instance != null && HeroPowerUpManager.instance.isLoaded, 60, "hero list");
			UICamera.Click(screen.transform.Find("Grid/UnitIcon0").gameObject);

			// The option button opens the option popup; the player picks the empty first frame, goes on and confirms.
			Opened<PopupHeroPowerUpSelect>(game).OnClickOpenOptionSkill();
			PopupHeroOption option = Opened<PopupHeroOption>(game);
			option.OnPressOption(option.transform.Find("Frames/Option1").gameObject);
			option.OnPressNextScene();
			Opened<PopupHeroOptionConfirmation>(game).OnPressOK();
			PopupHeroOptionComplete complete = Opened<PopupHeroOptionComplete>(game);

			// The server drew the frame's option; the result shows it.
			int drawn = HeroPowerUpManager.instance.selectUnitData.unit_option[0];
			Assert.NotEqual(0, drawn);
			Assert.Equal(Array.Find(ServerCache.cacheGameData.unitOptions, _o => _o.id == drawn).desc, complete.transform.Find("Content/Lbl1_Content").GetComponent<UILabel>().text);
		}

		[Fact]
		public void Glossary_opens_a_word_closes_it_and_opens_another()
		{
			using var game = new LoggedInGame();
			// The word list's prefab: its scroll view and bar, and the row it copies for each word.
			PopupWordContent list = PopupPrefab<PopupWordContent>();
			Child<UIGrid>(list.gameObject, "TransformObject/ScrollView/Grid");
			GameObject row = Child(list.gameObject, "TransformObject/ScrollView/Grid/Content1");
			OtherHelpContentItem item = row.AddComponent<OtherHelpContentItem>();
			Set(item, "m_back", Child<UISprite>(row, "Back"));
			Child<UISprite>(row, "State/Top/Sprite");
			Child<UILabel>(row, "Lbl1_Title");
			FollowUpJobsTests.Fill(item);
			FollowUpJobsTests.Fill(list);
			// The glossary screen shows the list; the player taps a word, taps it again, then taps another.
			GameObject screen = new GameObject("OtherWord");
			Set(screen.AddComponent<OtherWordManager>(), "m_word_parent", Child(screen, "Words"));
			OtherHelpContentItem Word(int _word) => Array.Find(screen.GetComponentsInChildren<OtherHelpContentItem>(), _w => _w.name == "Content000" + _word);
			game.RunUntil(() => Word(3) != null, 60, "word list");
			OtherHelpContentItem Tap(int _word)
			{
				OtherHelpContentItem word = Word(_word);
				word.OnPressButton();
				EngineHost.Step(60);
				return word;
			}

			Assert.True(Tap(2).isOpen);
			Assert.False(Tap(2).isOpen);
			Assert.True(Tap(3).isOpen);
		}
	}
}
