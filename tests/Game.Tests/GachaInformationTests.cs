/*
 * Checks how the gacha detail item shows or hides its pick-up panel as it is given one gacha after
 * another. Each test wires the item's serialised fields by hand, builds gachas with Gacha and runs
 * SetData to its end through Run, after the constructor has reset the engine host.
 */
using System.Collections;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Rules of the gacha information screens, each shown through the game's own path.
	/// </summary>
	[Collection("Engine")]
	public class GachaInformationTests
	{
		public GachaInformationTests()
		{
			EngineHost.Reset();
		}

		/// <summary>
		/// Steps the routine to its end in one call with no engine frames; yielded values are never
		/// read, so nothing they stand for is waited on.
		/// </summary>
		static void Run(IEnumerator routine)
		{
			while (routine.MoveNext()) { }
		}

		/// <summary>
		/// No featured weapon ids, and a notice titled by id, so the two calls differ only in their
		/// description text.
		/// </summary>
		static GameClass.GachaInfo.Gacha Gacha(int id, string description)
		{
			GameClass.GachaInfo.Gacha gacha = new GameClass.GachaInfo.Gacha();
			gacha.gacha_master_id = id;
			gacha.feature_weapon_ids = new int[0];
			gacha.notice = new GameClass.NoticeInfo();
			gacha.notice.title = "Gacha " + id;
			gacha.notice.description = description;
			return gacha;
		}

		[Fact]
		public void Gacha_detail_hides_the_pick_up_panel_when_the_next_gacha_lists_its_features_itself()
		{
			GachaInfoPickUp pick_up = new GameObject("PickUp").AddComponent<GachaInfoPickUp>();
			Set(pick_up, "m_info_sprite", new GameObject("Sprite").AddComponent<UISprite>());
			Set(pick_up, "m_character_grid", new GameObject("Grid").AddComponent<UIGrid>());
			Set(pick_up, "m_original_character", new GameObject("Chara").AddComponent<GachaInfoPickupCharacter>());
			// Starts the panel off, so the first assert shows that SetData turned it on.
			pick_up.gameObject.SetActive(false);

			GachaInformationDetailItem item = new GameObject("Detail").AddComponent<GachaInformationDetailItem>();
			GameObject label_parts = new GameObject("LabelParts");
			label_parts.AddComponent<UILabel>();
			label_parts.AddComponent<UILabelLink>();
			Set(item, "m_title_label", new GameObject("Title").AddComponent<UILabel>());
			Set(item, "m_description_table", new GameObject("Table").AddComponent<UITable>());
			Set(item, "m_description_label_parts", label_parts.GetComponent<UILabel>());
			Set(item, "m_gacha_info_pick_up", pick_up);
			Set(item, "m_grid_table", new GameObject("Grid").AddComponent<UITable>());
			Set(item, "m_banner", new GameObject("Banner").AddComponent<BannerIllust>());

			// A gacha whose text has no feature list shows the pick-up panel.
			Run(item.SetData(Gacha(1, "Plain text")));
			Assert.True(pick_up.gameObject.activeSelf);

			// The reused item then shows a gacha whose text lists its features: the panel goes.
			Run(item.SetData(Gacha(2, "Featured:\n[list=\"2\"]")));
			Assert.False(pick_up.gameObject.activeSelf);
		}
	}
}
