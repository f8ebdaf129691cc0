using System;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// The deck edit screen's deck list as a new user swipes it on the stand-ins.
	/// </summary>
	[Collection("Engine")]
	public class DeckSwipeTests
	{
		[Fact]
		public void A_swipe_on_the_deck_list_selects_the_deck_shown()
		{
			using var game = new LoggedInGame();
			// Empty decks, so the deck frames hold no weapon icons (their art isn't here).
			foreach (GameClass.DeckData deck in ServerCache.cacheGameData.decks)
			{
				Array.Clear(deck.cannon_user_weapon_ids);
				Array.Clear(deck.ground_user_weapon_ids);
			}
			ServerCache.deckManager.Refresh();
			new GameObject("Popups").AddComponent<PopupListManager>();
			new GameObject("TapEffect", typeof(Camera)).tag = "TapEffect";
			// The deck frame prefab: its slots, the guest slot and the deck number labels.
			GameObject prefab = Resources.Load<GameObject>("Ui/DeckEdit/Prefab/Deck");
			Deck frame = prefab.AddComponent<Deck>();
			foreach (string grid in new[] { "m_cannon_unit_grid", "m_ground_unit_grid" })
			{
				Set(frame, grid, Child(prefab, grid).transform);
				for (int i = 0; i < 5; i++)
				{
					GameObject slot = Child(prefab, grid + "/" + i);
					slot.AddComponent<UIButton>();
					slot.AddComponent<BoxCollider>();
					Child(slot, "HeroInfo");
					Child(slot, "Lock");
				}
			}
			Set(frame, "m_guest_unit", Child(prefab, "Guest"));
			Set(frame, "m_label_deck_num", Child(prefab, "Num").AddComponent<UILabel>());
			Set(frame, "m_label_deck_max_num", Child(prefab, "Max").AddComponent<UILabel>());
			GameObject screen = new GameObject("DeckEdit");
			screen.SetActive(false);
			DeckEditManager manager = screen.AddComponent<DeckEditManager>();
			GameObject list = new GameObject("DeckList");
			ScrollObject scroll = list.AddComponent<ScrollObject>();
			Set(manager, "m_scroll_object", scroll);
			Set(manager, "m_grid_deck", list);
			screen.SetActive(true);
			game.RunUntil(() => manager.isLoaded, 60, "deck edit screen loaded");
			Assert.Equal(0, ServerCache.deckManager.selectDeckDataIdx);

			// Drag left across the list and let go.
			EngineHost.SetMouse(new Vector3(600, 300, 0), 0, true);
			EngineHost.Step();
			EngineHost.SetMouse(new Vector3(400, 300, 0), 0, true);
			EngineHost.Step();
			EngineHost.SetMouse(new Vector3(400, 300, 0), 0, false);
			game.RunUntil(() => scroll.GetActiveID() == 1 && !scroll.IsScroll(), 60, "the next deck shown");

			Assert.Equal(1, ServerCache.deckManager.selectDeckDataIdx);
		}
	}
}
