/*
 * Checks soul skill rules: how the description text is put together from text records, and which
 * teams meet a skill's team condition. The description test swaps a private static text cache and
 * restores it afterwards. The condition tests go through a helper that puts a team into the static
 * battle data, initialises a SoulSkillManager with one condition and reads back its private enable
 * flag.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Skills: the soul skill description built from its text records, and the team condition that enables the skill.
	/// </summary>
	[Collection("Engine")]
	public class SkillRulesTests
	{
		public SkillRulesTests()
		{
			EngineHost.Reset();
		}

		[Fact]
		public void SoulSkillDescriptionStartsGeneralPhraseWithoutSeparatorWhenSlotOneIsAnotherGroup()
		{
			// The cache is static and shared by the whole process, so the test fills it with its
			// own three records and resets it in the finally block; otherwise later tests would
			// read these records.
			FieldInfo cache = typeof(SoulSkillTextLoader).GetField("mSoulSkillText", BindingFlags.NonPublic | BindingFlags.Static);
			s_soul_skill_text texts = ScriptableObject.CreateInstance<s_soul_skill_text>();
			texts.records.Add(new s_soul_skill_text.Record() { type = "Target", id = (int)SoulSkillManager.eSoulSkillTarget.ELEMENT_FIRE, text = "fire units" });
			texts.records.Add(new s_soul_skill_text.Record() { type = "TargetParam", id = (int)SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED, text = "damage taken" });
			texts.records.Add(new s_soul_skill_text.Record() { type = "TargetParam", id = (int)SoulSkillManager.eSoulSkillTargetParam.HP_VALUE, text = "HP" });
			cache.SetValue(null, texts);
			try
			{
				// The first target parameter (damage taken) and the second (HP) are looked up in
				// their own record groups. This case needs the HP phrase to appear without a
				// separator before it.
				string text = SoulSkillTextLoader.GetDescription(new GameClass.SoulSkillInfo() {
					target1 = SoulSkillManager.eSoulSkillTarget.ELEMENT_FIRE,
					target_param1 = SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED, target_param_rate1 = 0.2f,
					target_param2 = SoulSkillManager.eSoulSkillTargetParam.HP_VALUE, target_param_rate2 = 1.2f });

				Assert.Contains("HP", text);
				Assert.DoesNotContain("、", text);
			}
			finally
			{
				cache.SetValue(null, null);
			}
		}

		static bool SkillEnabled(GameClass.BattlePlayerUnit[] _units, GameClass.BattleHelperUnit _helper, SoulSkillManager.eSoulSkillConditions _conditions)
		{
			// The battle data is static, so each call replaces the previous team before Init reads
			// it.
			BattleManager.m_battle_data = new GameClass.BattleData() { playerUnits = _units, helperUnit = _helper };
			SoulSkillManager manager = new SoulSkillManager();
			manager.Init(new GameClass.SoulSkillInfo() { conditions = _conditions });
			return Host.Get<bool>(manager, "m_is_enable_skill");
		}

		[Fact]
		public void NoElementConditionIsMetByFourNoElementUnitsBesideAnElementalHelper()
		{
			GameClass.BattlePlayerUnit none = new GameClass.BattlePlayerUnit() { weapon_id = 1, atk_element_type = UnitBase.eUnitElementType.NONE };
			GameClass.BattleHelperUnit fire = new GameClass.BattleHelperUnit() { weapon_id = 9, atk_element_type = UnitBase.eUnitElementType.FIRE };

			// Four units without an element, plus a fire helper, still count as a team with no
			// element.
			Assert.True(SkillEnabled(new[] { none, none, none, none }, fire, SoulSkillManager.eSoulSkillConditions.NONE_ELEMENT_TEAM));
		}

		[Fact]
		public void OneElementConditionIsMetByAFireTeamSentOutWithNoHelper()
		{
			// No helper is chosen: its slot has no weapon and no element.
			GameClass.BattlePlayerUnit fire = new GameClass.BattlePlayerUnit() { weapon_id = 1, atk_element_type = UnitBase.eUnitElementType.FIRE };

			// The helper built with default values is the empty slot, and a fire-only team beside
			// it still meets the one-element condition.
			Assert.True(SkillEnabled(new[] { fire, fire }, new GameClass.BattleHelperUnit(), SoulSkillManager.eSoulSkillConditions.ELEMENT_1_ONLY_TEAM));
		}
	}
}
