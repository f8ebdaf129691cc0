using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Slips mended where a worked example in the code's comments and the code disagreed.
	/// </summary>
	[Collection("Engine")]
	public class Rules4Tests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		public Rules4Tests()
		{
			EngineHost.Reset();
		}

		static void Field(object _target, string _name, object _value)
		{
			System.Type type = _target.GetType();
			while (type.GetField(_name, Private) == null)
			{
				type = type.BaseType;
			}
			type.GetField(_name, Private).SetValue(_target, _value);
		}

		[Fact]
		public void Floating_enemy_rises_back_to_its_hover_height_without_passing_it()
		{
			// Ground at 0 and a hover offset of 25: the unit rises 10 a frame and stops at 25.
			UnitEnemyZakoFuwa enemy = new GameObject("fuwa").AddComponent<UnitEnemyZakoFuwa>();
			Field(enemy, "base_pos_y", 0f);
			Field(enemy, "m_basic_local_position_y", 25f);
			MethodInfo rise = typeof(UnitEnemyZakoFuwa).GetMethod("StmUpdateDownPost", Private);

			List<float> heights = new List<float>();
			for (int i = 0; i < 4; i++)
			{
				rise.Invoke(enemy, null);
				heights.Add(enemy.transform.localPosition.y);
			}
			Assert.Equal(new List<float> { 10f, 20f, 25f, 25f }, heights);
		}
	}
}
