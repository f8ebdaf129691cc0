using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Rules of the gacha, shop, party and other-menu screens, read through the screens' own code.
	/// </summary>
	[Collection("Engine")]
	public class GachaShopRulesTests
	{
		public GachaShopRulesTests()
		{
			EngineHost.Reset();
		}

		[Fact]
		public void Help_list_frames_its_items_top_center_center_bottom()
		{
			// The template help item: three frame shapes, all off, and its sprites.
			GameObject template = new GameObject("Template");
			template.SetActive(false);
			OtherHelpContentItem item = template.AddComponent<OtherHelpContentItem>();
			foreach (string name in new string[] { "m_item_type_top", "m_item_type_center", "m_item_type_bottom" })
			{
				Set(item, name, Child(template, name)).SetActive(false);
			}
			Set(item, "m_back", Child(template, "Back").AddComponent<UISprite>());
			Set(item, "m_set_anchor", Child(template, "Anchor").AddComponent<UISprite>());
			Set(item, "m_mask", Child(template, "Mask").AddComponent<UISprite>());

			GameObject root = new GameObject("Help");
			root.SetActive(false);
			UIGrid grid = Child(root, "Grid").AddComponent<UIGrid>();
			OtherHelpContent content = root.AddComponent<OtherHelpContent>();
			Set(content, "m_content_item", template);
			Set(content, "m_content_item_parent", grid);
			root.SetActive(true);

			string[] shown = new string[4];
			for (int i = 0; i < 4; i++)
			{
				OtherHelpContentItem made = grid.transform.Find("ContentItem" + i).GetComponent<OtherHelpContentItem>();
				foreach (string name in new string[] { "m_item_type_top", "m_item_type_center", "m_item_type_bottom" })
				{
					if (Get<GameObject>(made, name).activeSelf)
					{
						shown[i] += name.Substring("m_item_type_".Length);
					}
				}
			}
			// The first item is the top of the list, as in the word list's items.
			Assert.Equal(new string[] { "top", "center", "center", "bottom" }, shown);
		}

		[Fact]
		public void Help_item_press_answers_with_the_decide_sound_only()
		{
			SoundManager sound = new GameObject("SoundManager").AddComponent<SoundManager>();
			new GameObject("Global").AddComponent<GlobalObject>();

			// The word list the item reports to, idle and asleep.
			GameObject list = new GameObject("WordList");
			list.SetActive(false);
			PopupWordContent parent = list.AddComponent<PopupWordContent>();
			GameObject go = new GameObject("Item");
			OtherHelpContentItem item = go.AddComponent<OtherHelpContentItem>();
			Set(item, "m_parent", parent);

			// A closed item asks the list to open it; the list is idle, so nothing answers "busy".
			item.OnPressButton();
			EngineHost.Step();
			System.Collections.Generic.List<string> played = new System.Collections.Generic.List<string>();
			foreach (AudioSource source in sound.GetComponents<AudioSource>())
			{
				if (source.clip != null && source.isPlaying)
				{
					played.Add(source.clip.name);
				}
			}
			Assert.Contains(SoundUtil.GetSeDataById((int)SoundInfo.eSeId.UI_DECIDE).name, played);
			Assert.DoesNotContain(SoundUtil.GetSeDataById((int)SoundInfo.eSeId.UI_CANCEL).name, played);
		}

		[Fact]
		public void Gacha_detail_shows_the_text_before_and_after_its_feature_list()
		{
			GachaInformationDetailItem item = new GameObject("Detail").AddComponent<GachaInformationDetailItem>();
			GameObject label_parts = new GameObject("LabelParts");
			label_parts.AddComponent<UILabel>();
			label_parts.AddComponent<UILabelLink>();
			UITable table = new GameObject("Table").AddComponent<UITable>();
			Set(item, "m_title_label", new GameObject("Title").AddComponent<UILabel>());
			Set(item, "m_description_table", table);
			Set(item, "m_description_label_parts", label_parts.GetComponent<UILabel>());
			Set(item, "m_grid_table", new GameObject("Grid").AddComponent<UITable>());
			Set(item, "m_banner", new GameObject("Banner").AddComponent<BannerIllust>());
			GameClass.GachaInfo.Gacha gacha = new GameClass.GachaInfo.Gacha();
			gacha.feature_weapon_ids = new int[0];
			gacha.notice = new GameClass.NoticeInfo();
			gacha.notice.description = "New heroes join![list=\"2\"]\nDraw now.\nOnly this week.";

			System.Collections.IEnumerator routine = item.SetData(gacha);
			while (routine.MoveNext()) { }

			// The lines around the feature list are shown as the text gives them, each in a label.
			System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
			foreach (UILabel label in table.GetComponentsInChildren<UILabel>(true))
			{
				texts.Add(label.text);
			}
			Assert.Equal(new[] { "[000000]New heroes join![-]", "[000000]Draw now.\nOnly this week.[-]" }, texts);
		}
	}
}
