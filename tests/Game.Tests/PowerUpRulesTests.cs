using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Rules of the power-up, deck and status screens, each shown through the game's own path.
	/// </summary>
	[Collection("Engine")]
	public class PowerUpRulesTests
	{
		const BindingFlags FIELDS = BindingFlags.NonPublic | BindingFlags.Instance;

		public PowerUpRulesTests()
		{
			EngineHost.Reset();
		}

		[Fact]
		public void Class_up_popup_lowers_the_input_mask_for_a_weapon_without_next_level_material()
		{
			// A weapon at its last level: no level table, so no next-level material.
			GameClassTests.SetGameData("{\"userWeapons\":[{\"id\":1,\"weapon_id\":70,\"base_id\":7,\"level\":20,\"level_max\":20}]}");
			new GameObject("Global", typeof(ServerTime), typeof(GlobalObject));
			GameObject scenes = new GameObject("SceneManager");
			scenes.tag = "SceneManager";
			scenes.AddComponent<SceneManager>().sceneRoot = SceneRootOn(new GameObject("ClassPowerUpScene"));
			new GameObject("Popups").AddComponent<PopupListManager>();
			GameObject popup = Resources.Load<GameObject>("Popup/PopupHeroClassUpConfirmation");
			popup.AddComponent<UIPanel>();
			popup.AddComponent<PopupHeroClassUpConfirmation>();
			GameObject screen = new GameObject("ClassPowerUp");
			screen.SetActive(false);
			ClassPowerUpManager manager = screen.AddComponent<ClassPowerUpManager>();
			GameObject mask = new GameObject("Mask");
			typeof(ClassPowerUpManager).GetField("m_mask", FIELDS).SetValue(manager, mask);
			typeof(ClassPowerUpManager).GetField("m_select_user_weapon_id", FIELDS).SetValue(manager, 1);

			// Back from a weapon quest's scenario, the mask raised in Awake is still up.
			manager.OnBackFromWeaponQuest();

			Assert.True(PopupListManager.instance.hasOpenedPopup<PopupHeroClassUpConfirmation>());
			Assert.False(mask.activeSelf);
		}
	}
}
