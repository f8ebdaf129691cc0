using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Slips mended where a worked example in the code's comments and the code disagreed.
	/// </summary>
	[Collection("Engine")]
	public class Rules2Tests
	{
		public Rules2Tests()
		{
			EngineHost.Reset();
		}

		[Fact]
		public void Killer_damage_number_grows_with_the_coefficient_up_to_three()
		{
			// Killer scale is 1 + (coef - 1) * 0.5, capped at 2, eased in by coef / 3 (at most 1).
			float[] coefs = { 1.5f, 2f, 3f, 5f };
			float[] scales = { 1.125f, 1f + 0.5f * 2f / 3f, 2f, 2f };
			for (int i = 0; i < coefs.Length; i++)
			{
				GameObject go = new GameObject("damage");
				BattleEffectDamage effect = go.AddComponent<BattleEffectDamage>();
				effect.m_lateral = new GameObject("lateral").AddComponent<TweenPosition>();
				effect.m_depth = new GameObject("depth").AddComponent<TweenPosition>();
				effect.m_vertical = new GameObject("vertical").AddComponent<TweenPosition>();
				effect.m_scaler = new GameObject("scaler").AddComponent<TweenScale>();

				UnitBase.DamageInfo info = new UnitBase.DamageInfo();
				info.ability_coef = coefs[i];
				info.damage_hp_detail.physics = 120f;
				effect.SetDamageValue(info, 1000f, UnitBase.eMoveDirection.RIGHT);

				Assert.Equal(scales[i], effect.m_scaler.to.x, 4);
			}
		}
	}
}
