using System;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Rules of the popups and icons, each shown through the game's own path.
	/// </summary>
	[Collection("Engine")]
	public class PopupTests
	{
		public PopupTests()
		{
			Setup();
		}

		static void Setup()
		{
			EngineHost.Reset();
			new GameObject("Global", typeof(ServerTime), typeof(GlobalObject));
			new GameObject("SoundManager", typeof(SoundManager));
		}

		// Clicks a prize row with the given dates and tells whether the "exchange period passed" alert was opened.
		static bool OpensPeriodAlert(string _start_date, string _end_date)
		{
			CapsuleShopManager.ExchangePrize prize = new CapsuleShopManager.ExchangePrize();
			prize.start_date = _start_date;
			prize.end_date = _end_date;
			CapsuleShopExchangeItem row = new GameObject("ExchangeItem0").AddComponent<CapsuleShopExchangeItem>();
			typeof(CapsuleShopExchangeItem).GetField("m_exchange_item", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(row, prize);

			// A popup already open keeps the confirmation shut, so only the alert can open.
			PopupListManager list = new GameObject("PopupListManager").AddComponent<PopupListManager>();
			list.Add(new GameObject("Open").AddComponent<PopupController>());
			// Open marks the popup's prefab as opening before the scene places it; no scene stands here.
			PopupCommonWindow alert = ResourceManager.LoadToLocal<PopupCommonWindow>("Popup/PopupCommonWindow");
			Record.Exception(() => row.OnClickExchange());
			return alert.state == PopupController.eState.OPENNNG;
		}

		[Fact]
		public void Prize_row_alerts_a_passed_period_by_its_end_date()
		{
			// No end date is an unlimited prize, which the lineup shows: no alert even with a past start.
			Assert.False(OpensPeriodAlert(TownDataTests.Date(-3600), string.Empty));
			Setup();
			// An end date in the past alerts.
			Assert.True(OpensPeriodAlert(TownDataTests.Date(-7200), TownDataTests.Date(-3600)));
		}

		[Fact]
		public void Cannot_hold_popup_runs_the_callers_ok_action_on_ok()
		{
			GameObject scenes = new GameObject("SceneManager");
			scenes.tag = "SceneManager";
			scenes.AddComponent<SceneManager>().sceneRoot = Host.SceneRootOn(new GameObject("WorldMap"));
			new GameObject("Popups").AddComponent<PopupListManager>();
			PopupCommonWindow prefab = Host.PopupPrefab<PopupCommonWindow>();
			Host.Set(prefab, "m_title", Host.Child<UILabel>(prefab.gameObject, "Title"));
			Host.Set(prefab, "m_comment", Host.Child<UILabel>(prefab.gameObject, "Comment"));
			bool received = false;

			// An achievement's reward that may not be held twice: its OK goes on to receive it.
			CannotSellItemCheck.OpenCannotAddItemPopup(new GameClass.ItemInfo.ItemData(), new EventDelegate(() => received = true));
			((PopupCommonWindow)PopupListManager.instance.activePopup).OnPressOK();

			Assert.True(received);
		}
	}
}
