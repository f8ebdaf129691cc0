/*
 * Checks that TelvaTixBase's private BoundReflectCalc gives a launch velocity whose vertical
 * travel under the set gravity returns to zero after OKUtility.AERIAL_BOUND_TIME. The hero is
 * built by hand: a tagged UnitManager object, a UnitImage child, and private fields set through
 * Host.Set.
 */
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	[Collection("Engine")]
	public class HeroMotionTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		public HeroMotionTests()
		{
			EngineHost.Reset();
		}

		[Fact]
		public void Bounce_comes_back_to_its_start_height_after_the_bound_time()
		{
			GameObject manager = new GameObject("UnitManager");
			manager.tag = "UnitManager";
			manager.AddComponent<UnitManager>();
			GameObject root = new GameObject("hero");
			new GameObject("UnitImage").transform.parent = root.transform;
			TelvaTixBase hero = root.AddComponent<TelvaTixBase>();
			CircleCollider2D body = new GameObject("body").AddComponent<CircleCollider2D>();
			body.radius = 50f;
			Set(hero, "m_checked_colliders", new CircleCollider2D[] { body, body, body, body, body });
			Set(hero, "m_shot_gravity_value", 3600f);
			Set(hero, "m_shot_effect_timer", 10f);

			// Nobody to bounce to: a full-range hop that lands at its start height after T.
			Vector2 v = (Vector2)typeof(TelvaTixBase).GetMethod("BoundReflectCalc", Private).Invoke(hero, new object[] { true });
			float t = OKUtility.AERIAL_BOUND_TIME;
			// Zero rise needs v.y = 3600·t/2; for example, with t = 0.5, v.y = 900 gives 450 − 450
			// = 0, checked to two decimals.
			Assert.Equal(0f, v.y * t - 3600f * t * t * 0.5f, 2);
		}
	}
}
