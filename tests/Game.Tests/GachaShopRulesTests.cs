using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Rules of the gacha, shop, party and other-menu screens, read through the screens' own code.
	/// </summary>
	[Collection("Engine")]
	public class GachaShopRulesTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		public GachaShopRulesTests()
		{
			EngineHost.Reset();
		}

		static T Field<T>(object _target, string _name, T _value)
		{
			System.Type type = _target.GetType();
			while (type.GetField(_name, Private) == null)
			{
				type = type.BaseType;
			}
			type.GetField(_name, Private).SetValue(_target, _value);
			return _value;
		}

		static T Read<T>(object _target, string _name)
		{
			return (T)_target.GetType().GetField(_name, Private).GetValue(_target);
		}

		static GameObject Child(GameObject _parent, string _name)
		{
			GameObject obj = new GameObject(_name);
			obj.transform.SetParent(_parent.transform);
			return obj;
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
				Field(item, name, Child(template, name)).SetActive(false);
			}
			Field(item, "m_back", Child(template, "Back").AddComponent<UISprite>());
			Field(item, "m_set_anchor", Child(template, "Anchor").AddComponent<UISprite>());
			Field(item, "m_mask", Child(template, "Mask").AddComponent<UISprite>());

			GameObject root = new GameObject("Help");
			root.SetActive(false);
			UIGrid grid = Child(root, "Grid").AddComponent<UIGrid>();
			OtherHelpContent content = root.AddComponent<OtherHelpContent>();
			Field(content, "m_content_item", template);
			Field(content, "m_content_item_parent", grid);
			root.SetActive(true);

			string[] shown = new string[4];
			for (int i = 0; i < 4; i++)
			{
				OtherHelpContentItem made = grid.transform.Find("ContentItem" + i).GetComponent<OtherHelpContentItem>();
				foreach (string name in new string[] { "m_item_type_top", "m_item_type_center", "m_item_type_bottom" })
				{
					if (Read<GameObject>(made, name).activeSelf)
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
			Field(item, "m_parent", parent);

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
	}
}
