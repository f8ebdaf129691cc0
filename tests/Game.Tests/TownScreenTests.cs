/*
 * Checks that the town status screen counts experience up frame by frame and steps through every
 * level gained on the way. The constructor resets the engine host and puts the global sound, time
 * and global objects in place. The test fills the global town caches, gives the screen its labels
 * and gauge, runs Start once, then raises the cached level and exp and calls Update repeatedly.
 */
using System.Collections.Generic;
using System.Reflection;
using GameClass;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// The town screen's own rules, run through its components on the town caches.
	/// </summary>
	[Collection("Engine")]
	public class TownScreenTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		public TownScreenTests()
		{
			EngineHost.Reset();
			GameObject global = new GameObject("Global");
			new GameObject("SoundManager").AddComponent<SoundManager>();
			global.AddComponent<ServerTime>();
			global.AddComponent<GlobalObject>();
		}

		/// <summary>
		/// Puts a fresh component on its own GameObject and stores it in the screen's private field
		/// of that name, so the screen finds it where its serialised reference would be.
		/// </summary>
		static T Part<T>(TownStatus _status, string _field) where T : Component
		{
			T component = new GameObject(_field).AddComponent<T>();
			Set(_status, _field, component);
			return component;
		}

		[Fact]
		public void Town_status_animates_the_gauge_through_each_level_gained()
		{
			Application.targetFrameRate = 30;
			ServerCache cache = ScriptableObject.CreateInstance<ServerCache>();
			cache.m_user_data = new GameClass.User();
			// No game data, so the shared status menu part above the town part stays idle.
			cache.m_game_data = null;
			typeof(GlobalObject).GetField("m_state", Private).SetValue(GlobalObject.Instance, GlobalObject.eState.STANDBY);
			GlobalObject.Instance.serverTownStaticChache = new TownStaticDatas();
			GlobalObject.Instance.serverTownStaticChache.town_params = new List<TownParam> {
				new TownParam { level = 1, total_exp = 0 },
				new TownParam { level = 2, total_exp = 100 },
				new TownParam { level = 3, total_exp = 300 },
				new TownParam { level = 4, total_exp = 600 } };
			GlobalObject.Instance.serverTownUserChache = new TownUserDatas();
			GlobalObject.Instance.serverTownUserChache.user_town = new UserTown { level = 1, exp = 50 };

			TownStatus status = new GameObject("TownStatus").AddComponent<TownStatus>();
			UILabel level = Part<UILabel>(status, "m_label_town_level");
			UILabel next_exp = Part<UILabel>(status, "m_label_town_next_level_exp");
			UISprite gauge = Part<UISprite>(status, "m_spr_town_next_level_gauge");
			Part<UILabel>(status, "m_label_town_point");
			Part<UILabel>(status, "m_label_town_ring");
			Part<UILabel>(status, "m_label_town_resident");
			// Start runs while the cache still holds level 1 with 50 exp, so the later change is
			// seen as a gain from there.
			typeof(TownStatus).GetMethod("Start", Private).Invoke(status, null);
			MethodInfo update = typeof(TownStatus).GetMethod("Update", Private);

			// Two levels gained at once: 50 exp at level 1 becomes 350 at level 3 (5 exp a frame).
			GlobalObject.Instance.serverTownUserChache.user_town.level = 3;
			GlobalObject.Instance.serverTownUserChache.user_town.exp = 350;
			int frames_at_level2 = 0;
			// A hundred frames covers the 60 frames that 300 exp needs at 5 exp a frame.
			for (int i = 0; i < 100; i++)
			{
				update.Invoke(status, null);
				if (level.text == "2")
				{
					// Level 2 starts its gauge empty, 200 short of level 3, and fills toward it.
					if (frames_at_level2++ == 0)
					{
						Assert.Equal("200", next_exp.text);
						Assert.Equal(0f, gauge.fillAmount);
					}
				}
			}
			// Level 2 spans 100 to 300 total exp: 200 exp at 5 a frame is 40 frames, give or take
			// a few.
			Assert.InRange(frames_at_level2, 35, 45);
			Assert.Equal("3", level.text);
			// 350 exp at level 3 leaves 600 − 350 = 250 to level 4.
			Assert.Equal("250", next_exp.text);
		}
	}
}
