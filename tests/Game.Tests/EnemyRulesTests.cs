using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Enemy rules: hit zones, enemy actions and wave entry worked out in the enemy classes.
	/// </summary>
	[Collection("Engine")]
	public class EnemyRulesTests
	{
		public EnemyRulesTests()
		{
			EngineHost.Reset();
		}

		[Fact]
		public void Left_offset_of_a_circle_zone_is_its_left_edge()
		{
			GameObject obj = new GameObject("bang");
			CircleCollider2D circle = obj.AddComponent<CircleCollider2D>();
			circle.radius = 32f;
			circle.offset = new Vector2(10f, 0f);
			UnitBangBase bang = obj.AddComponent<UnitBangBase>();

			Assert.Equal(-22f, bang.GetLeftOffset());
		}
	}
}
