using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Battle rules: units, shells, blasts, energy, status changes, enemy entry and the result screen.
	/// </summary>
	[Collection("Engine")]
	public class BattleRulesTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		public BattleRulesTests()
		{
			EngineHost.Reset();
		}

		// A unit whose five checked colliders are one body of radius 50 at x.
		static T Unit<T>(float _x) where T : UnitBase
		{
			GameObject root = new GameObject("unit");
			new GameObject("UnitImage").transform.parent = root.transform;
			T unit = root.AddComponent<T>();
			CircleCollider2D body = new GameObject("body").AddComponent<CircleCollider2D>();
			body.radius = 50f;
			body.transform.position = new Vector3(_x, 0f, 0f);
			typeof(UnitBase).GetField("m_checked_colliders", Private).SetValue(unit, new CircleCollider2D[] { body, body, body, body, body });
			return unit;
		}

		[Fact]
		public void Flipped_projectile_keeps_its_offset_on_the_same_side_for_every_retarget()
		{
			// A projectile thrown leftward aims 50 short of its target at x 500. Its clusters retarget
			// it once each, and every one must aim at the same side.
			UnitShellProjectile shell = new GameObject("shell").AddComponent<UnitShellProjectile>();
			shell.SetParent(Unit<UnitEnemyZako>(0f));
			shell.flipped = true;
			shell.targetOffset = new Vector3(50f, 0f, 0f);
			UnitBase target = Unit<UnitEnemyZako>(500f);
			FieldInfo target_pos = typeof(UnitShellProjectile).GetField("m_targetPos", Private);

			for (int i = 0; i < 3; i++)
			{
				shell.SetTarget(target);
				Assert.Equal(450f, ((Vector2)target_pos.GetValue(shell)).x, 3);
			}
			shell.SetTarget(new Vector3(300f, 0f, 0f));
			Assert.Equal(250f, ((Vector2)target_pos.GetValue(shell)).x, 3);
		}

		// An enemy that only counts the hits it is dealt.
		class CountingEnemy : UnitEnemyZako
		{
			public int hits;

			public override void Damaged(DamageInfo _damage_info)
			{
				hits++;
			}
		}

		[Fact]
		public void Penetrating_instant_shot_hits_no_more_enemies_than_its_hit_max()
		{
			GameObject scene_root = new GameObject("root");
			scene_root.tag = "SceneRoot";
			scene_root.AddComponent<BattleManager>();

			// Four enemies stand in a row ahead of the shot; the shot may pierce two of them.
			List<CountingEnemy> enemies = new List<CountingEnemy>();
			for (int i = 1; i <= 4; i++)
			{
				CountingEnemy enemy = Unit<CountingEnemy>(i * 100f);
				enemy.isCoreUnit = true;
				typeof(UnitBase).GetField("m_hpcur", Private).SetValue(enemy, 100f);
				CircleCollider2D hit_area = new GameObject("DmgCannonBullet").AddComponent<CircleCollider2D>();
				hit_area.radius = 20f;
				hit_area.transform.parent = enemy.transform;
				hit_area.transform.position = new Vector3(i * 100f, 0f, 0f);
				enemies.Add(enemy);
			}

			UnitShellPlayerInstant shell = new GameObject("shot").AddComponent<UnitShellPlayerInstant>();
			shell.SetParentUnit(Unit<TelvaTixBase>(-500f));
			shell.SetMoveVector(Vector3.right);
			GameClass.UnitAttackCollision collision = new GameClass.UnitAttackCollision();
			collision.hit_max = 2;
			collision.hit_type = UnitBase.eHitType.PENETRATE;
			shell.Init(collision, false);
			shell.Start();

			Assert.Equal(new[] { 1, 1, 0, 0 }, enemies.ConvertAll(e => e.hits).ToArray());
		}

		[Fact]
		public void Thrown_or_rod_shot_with_no_enemy_on_the_field_spawns_no_shell()
		{
			// The battle is under way, and no enemy is left on the field.
			GameObject scene_root = new GameObject("root");
			scene_root.tag = "SceneRoot";
			scene_root.AddComponent<Preloader>();
			StateMachine<BattleManager.eState> battle = new StateMachine<BattleManager.eState>(BattleManager.eState.BATTLE);
			battle.Add(BattleManager.eState.BATTLE);
			battle.ChangeStateImmediate(BattleManager.eState.BATTLE);
			Set(scene_root.AddComponent<BattleManager>(), "m_fsm_btlm", battle);
			GameObject units = new GameObject("UnitManager");
			units.tag = "UnitManager";
			units.AddComponent<UnitManager>();
			GameObject shells = new GameObject("BattleShells");
			shells.tag = "BattleShells";
			shells.AddComponent<UnitShellManager>();
			BattleJobsTests.Prefab<UnitShellPlayerInstant>("Units/Thrower/Eff/Btl_Atk01/Eff_Btl_Shell01");

			// A thrower's and a rod's attack events come with nothing to aim at.
			TelvaTixBase hero = Unit<TelvaTixBase>(0f);
			Set(hero, "m_transform_unit_image", Child<EventReceiverPlayer>(hero.gameObject, "UnitImage").transform);
			hero.m_player_data = new GameClass.BattlePlayerUnit();
			Set(hero, "m_shell_path", "Units/Thrower");
			Set(hero, "m_atk_motion_number", 1);
			Set(hero, "m_atk_normal_collisions", new List<GameClass.UnitAttackCollision> { new GameClass.UnitAttackCollision() });
			TelvaTixAttackController controller = Set(hero, "m_atk_controller", new TelvaTixAttackController());
			Set(controller, "m_attack_setting", hero.gameObject.AddComponent<UnitAttackSetting>());

			typeof(TelvaTixBase).GetMethod("SimpleLongAttack", Private).Invoke(hero, new object[] { hero, 0 });
			BattleJobsTests.Prefab<UnitShellPlayerInstant>("Eff/Eff_Magic/Magic_Btl_Atk_Rod/Btl_Atk_Fire/Eff_Btl_Shell01");
			hero.atkNormalCollisions[0].atk_element = UnitBase.eUnitElementType.FIRE;
			typeof(TelvaTixBase).GetMethod("MagicAttackShot", Private).Invoke(hero, new object[] { hero, 0 });

			Assert.Equal(0, shells.transform.childCount);
		}

		[Fact]
		public void Sex_and_class_missions_are_cleared_by_a_sortie_that_meets_them_with_no_helper()
		{
			// Two attackers of sex 2 go out and no helper is chosen (its slot has no weapon).
			BattleManager.m_battle_data = new GameClass.BattleData() {
				playerUnits = new[] { new GameClass.BattlePlayerUnit() { weapon_id = 1, gender = 2, job_type = GameClass.WeaponParams.eJobType.ATTACKER }, new GameClass.BattlePlayerUnit() { weapon_id = 2, gender = 2, job_type = GameClass.WeaponParams.eJobType.ATTACKER } },
				helperUnit = new GameClass.BattleHelperUnit() };

			Assert.True(new BattleMissionJudgement((int)BattleMissionJudgement.eMissionType.CHARACTER_SEX, 2, null).Judge());
			Assert.True(new BattleMissionJudgement((int)BattleMissionJudgement.eMissionType.CLASS_LIMIT, (int)GameClass.WeaponParams.eJobType.ATTACKER, null).Judge());
		}
	}
}
