using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The game's jobs that rest on the outside libraries' stand-ins: IAPHelper's purchases through the
	/// billing stand-in (unpaid unless the test calls StandInBilling.AnswerPaid) and User's settings file
	/// read and written through MiniJSON.
	/// </summary>
	[Collection("Engine")]
	public class LibsTests : IDisposable
	{
		/// <summary>
		/// Each entry is "kind product-id detail", so one assertion checks which handler ran, what
		/// it received and in what order.
		/// </summary>
		private readonly List<string> m_events = new List<string>();
		/// <summary>
		/// Only the failure handler sets this; the unavailable-purchasing test hands it back to
		/// OnPurchaseFailed to replay a failure for a real product.
		/// </summary>
		private Product m_last_product;
		private readonly string m_data_path = Path.Combine(Path.GetTempPath(), "libs-tests");

		public LibsTests()
		{
			EngineHost.Reset();
			StandInBilling.AnswerUnpaid();
			// Deleting and recreating gives every test an empty folder, which the older-file test
			// needs so that only the config it writes is read.
			if (Directory.Exists(m_data_path))
			{
				Directory.Delete(m_data_path, true);
			}
			Directory.CreateDirectory(m_data_path);
			// User reads and writes config.txt under this path, so each test's files stay inside
			// the temporary folder.
			EngineHost.PersistentDataPath = m_data_path;
		}

		public void Dispose()
		{
			StandInBilling.AnswerUnpaid();
		}

		private static void SetUpStore()
		{
			List<IAPHelper.PurchaseItem> items = new List<IAPHelper.PurchaseItem>();
			items.Add(new IAPHelper.PurchaseItem("jewel_pack_1"));
			// Only jewel_pack_1 is registered, which is why the unknown-product test's
			// jewel_pack_2 is refused.
			IAPHelper.SetUp(new GameObject("Global"), "public-key", items);
		}

		private bool Purchase(string product_id)
		{
			// Returns whether the helper accepted the request; the handlers run only after a later
			// Step.
			return IAPHelper.Purchase(product_id,
				p => m_events.Add("success " + p.definition.id + " " + p.receipt),
				(p, reason) => m_events.Add("canceled " + p.definition.id + " " + reason),
				(p, reason) => { m_last_product = p; m_events.Add("failed " + p.definition.id + " " + reason); });
		}

		[Fact]
		public void An_unpaid_purchase_reaches_the_failure_handler_and_frees_the_next_purchase()
		{
			SetUpStore();
			// The store comes up a frame later; until then nothing can be bought.
			Assert.False(IAPHelper.IsReady());
			Assert.False(Purchase("jewel_pack_1"));
			EngineHost.Step();
			Assert.True(IAPHelper.IsReady());

			Assert.True(Purchase("jewel_pack_1"));
			// While one purchase is pending the helper reports not ready and refuses a second
			// request.
			Assert.False(IAPHelper.IsReady());
			Assert.False(Purchase("jewel_pack_1"));
			EngineHost.Step();

			Assert.Equal(new[] { "failed jewel_pack_1 PaymentDeclined" }, m_events);
			Assert.True(IAPHelper.IsReady());
		}

		[Fact]
		public void A_paid_purchase_hands_the_product_and_its_receipt_to_the_success_handler()
		{
			SetUpStore();
			EngineHost.Step();
			StandInBilling.AnswerPaid("{\"TransactionID\":\"T-9\"}");

			Assert.True(Purchase("jewel_pack_1"));
			EngineHost.Step();

			Assert.Equal(new[] { "success jewel_pack_1 {\"TransactionID\":\"T-9\"}" }, m_events);
			Assert.True(IAPHelper.IsReady());
		}

		[Fact]
		public void An_unknown_product_is_refused_and_leaves_the_helper_ready()
		{
			SetUpStore();
			EngineHost.Step();

			Assert.False(Purchase("jewel_pack_2"));
			EngineHost.Step();

			Assert.Empty(m_events);
			Assert.True(IAPHelper.IsReady());
		}

		[Fact]
		public void The_store_saying_purchasing_is_unavailable_goes_to_the_cancel_handler()
		{
			SetUpStore();
			EngineHost.Step();
			Assert.True(Purchase("jewel_pack_1"));
			EngineHost.Step();
			m_events.Clear();

			// Calling the store callback directly makes the store report purchasing unavailable,
			// which is expected to reach the cancel handler, not the failure one.
			IAPHelper.Instance.OnPurchaseFailed(m_last_product, PurchaseFailureReason.PurchasingUnavailable);

			Assert.Equal(new[] { "canceled jewel_pack_1 PurchasingUnavailable" }, m_events);
		}

		[Fact]
		public void The_settings_are_read_back_as_they_were_saved()
		{
			User user = new GameObject("User").AddComponent<User>();
			// The arguments line up in order with the fields asserted below: bgm, se, voice,
			// quest, event, town, reviewed, app version.
			user.CreateConfigData(0.5f, 0.25f, 0f, false, true, false, true, 7);

			GameClass.ConfigData config = user.LoadConfigData();

			Assert.Equal(0.5f, config.bgm_volume);
			Assert.Equal(0.25f, config.se_volume);
			Assert.Equal(0f, config.voice_volume);
			Assert.False(config.push_quest_flag);
			Assert.True(config.push_event_flag);
			Assert.False(config.push_town_flag);
			Assert.True(config.reviewed_flag);
			Assert.Equal(7, config.app_version);
		}

		[Fact]
		public void Settings_missing_from_an_older_file_take_their_defaults()
		{
			// An older file holding only two keys, with values as strings; the missing volumes are
			// expected at 1.0, the missing flags true and the version 0.
			File.WriteAllText(Path.Combine(m_data_path, "config.txt"), "{\"BgmVolume\":\"0.3\",\"PushTown\":\"False\"}");
			User user = new GameObject("User").AddComponent<User>();

			GameClass.ConfigData config = user.LoadConfigData();

			Assert.Equal(0.3f, config.bgm_volume);
			Assert.Equal(1.0f, config.se_volume);
			Assert.Equal(1.0f, config.voice_volume);
			Assert.False(config.push_town_flag);
			Assert.True(config.push_quest_flag);
			Assert.True(config.reviewed_flag);
			Assert.Equal(0, config.app_version);
		}

		[Fact]
		public void A_battle_enabled_again_for_resume_loads_back_as_it_was_saved()
		{
			GameClassTests.SetGameData("{}");
			User user = new GameObject("User").AddComponent<User>();
			BattleDropItemData drops = new BattleDropItemData();
			drops.AddGold(40);
			user.SaveBattleData(1500f, 3, null, drops);
			// Disabling and then enabling again must not wipe the saved hp, wave and gold that the
			// load gives back.
			user.SaveResumeBattleEnable(false);

			user.SaveResumeBattleEnable(true);
			GameClass.BattleSaveData battle = user.LoadBattleSaveData();

			Assert.True(battle.is_battle_enable);
			Assert.Equal(1500, battle.cannon_hp);
			Assert.Equal(3, battle.wave);
			Assert.Equal(40, battle.drop_item_data.goldTotal);
		}
	}
}
