using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Unit rules: damage, HP and ability effects worked out in UnitBase and its subclasses.
	/// </summary>
	[Collection("Engine")]
	public class UnitRulesTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		public UnitRulesTests()
		{
			EngineHost.Reset();
		}

		// An enemy that only adds up the damage it is dealt.
		class RecordingEnemy : UnitEnemyZako
		{
			public float taken;

			public override void Damaged(DamageInfo _damage_info)
			{
				taken += _damage_info.damage_hp;
			}

			public override void PostDamage()
			{
			}
		}

		[Fact]
		public void Counter_ability_returns_part_of_the_damage_to_the_attacker()
		{
			RecordingEnemy attacker = new GameObject("attacker").AddComponent<RecordingEnemy>();
			RecordingEnemy target = new GameObject("target").AddComponent<RecordingEnemy>();
			GameClass.SkillAbilityInfo counter = new GameClass.SkillAbilityInfo();
			counter.effect_type = (int)SkillManager.eAbilityType.COUNTER;
			counter.paramValue = 50f;
			typeof(UnitBase).GetField("m_skill_init", Private).SetValue(target, true);
			((System.Collections.Generic.List<GameClass.SkillAbilityInfo>)typeof(UnitBase).GetField("m_ability_skills", Private).GetValue(target)).Add(counter);

			// The target is hit for 100 and sends 50 back to the one who hit it.
			UnitBase.DamageInfo hit = new UnitBase.DamageInfo();
			hit.damage_hp_detail.physics = 100f;
			typeof(UnitBase).GetMethod("AbilityProc_FromDamage", Private).Invoke(target, new object[] { attacker, hit, UnitBase.eUnitElementType.NONE });

			Assert.Equal(50f, attacker.taken, 3);
			Assert.Equal(0f, target.taken, 3);
		}
	}
}
