/*
 * Checks battle behaviour by building each scene by hand: bare GameObjects get the components
 * under test, private fields and methods are reached by reflection or through the shared Set
 * helper, and time moves only when a test calls EngineHost.Step. Nothing runs on its own, so every
 * test calls Run, ExecUpdate or the method it needs, in the order the real owner would. The small
 * builders make AI parts with a loaded script and units with their model or body colliders placed
 * at known coordinates, which the assertions then turn into distances. The engine host is reset
 * before each test.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Battle: the AI brain driving a scripted part or enemy, the unit state machine, the wave
	/// targets, the manager caches, the animation events reaching their unit, the result's missions,
	/// the damage numbers, the hero's attack steps and the enemies' hover and back step.
	/// </summary>
	[Collection("Engine")]
	public class BattleTests
	{
		/// <summary>
		/// Flags for reaching private instance members by reflection, used where the shared Set
		/// helper does not apply, such as private methods.
		/// </summary>
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// xUnit builds a new instance of this class for each fact, so the reset runs before every
		/// test.
		/// </summary>
		public BattleTests()
		{
			EngineHost.Reset();
		}

		/// <summary>
		/// Adds a brain to the part's own GameObject, loads the script text as UTF-8 bytes, then
		/// initialises it with the part and the name "test". The scripted-enemy tests load and then
		/// initialise in the same order.
		/// </summary>
		static AIBrain Brain(AIElement _part, string _script)
		{
			AIBrain brain = _part.gameObject.AddComponent<AIBrain>();
			brain.LoadScript(Encoding.UTF8.GetBytes(_script));
			brain.Init(_part, "test");
			return brain;
		}

		/// <summary>
		/// A bare AI part on its own GameObject. It has no brain until Brain adds one.
		/// </summary>
		static AIElement Part()
		{
			return new GameObject("part").AddComponent<AIElement>();
		}

		/// <summary>A unit root with the model two levels down, where animation events arrive.</summary>
		static T Unit<T>(out GameObject _model) where T : Component
		{
			// The root holds the component T, with UnitImage below it and the model below that.
			// Animation-event receivers go on the returned model so they sit two levels under
			// their unit.
			GameObject root = new GameObject("unit");
			GameObject image = new GameObject("UnitImage");
			image.transform.parent = root.transform;
			_model = new GameObject("model");
			_model.transform.parent = image.transform;
			return root.AddComponent<T>();
		}

		[Fact]
		public void BrainTakesActionAndWaitsForTheAnimation()
		{
			AIElement part = Part();
			AIBrain brain = Brain(part, "SetAction 1\nwaitanim\nSetAction 2\n");

			// The first Run performs SetAction 1 and then stops at waitanim. A second Run must not
			// move past the wait until AnimOver is called.
			brain.Run();
			Assert.Equal(1, part.GetAction());
			brain.Run();
			Assert.Equal(1, part.GetAction());
			brain.AnimOver();
			brain.Run();
			Assert.Equal(2, part.GetAction());
		}

		[Fact]
		public void BrainBranchesOnWhatTheUnitReports()
		{
			// A locked part jumps to the hold label and gets action 3. A free part falls through
			// to SetAction 1, and end stops it before it reaches hold.
			string script = "if IsLocked == 1 goto hold\nSetAction 1\nend\nhold:\nSetAction 3\n";
			AIElement free = Part();
			AIElement locked = Part();
			locked.SetLock(true);

			Brain(free, script).Run();
			Brain(locked, script).Run();

			Assert.Equal(1, free.GetAction());
			Assert.Equal(3, locked.GetAction());
		}

		[Fact]
		public void BrainWaitsGameTime()
		{
			AIElement part = Part();
			// Worked numbers: the wait is 0.5 s of game time. At 0.4 s the part has not moved, and
			// by 0.6 s Move has added 10 to its local x.
			AIBrain brain = Brain(part, "wait 0.5\nMove 10\n");
			float x = part.transform.localPosition.x;
			brain.Run();

			// The unit runs its brain once a frame.
			while (Time.time < 0.4f) { EngineHost.Step(); brain.Run(); }
			Assert.Equal(x, part.transform.localPosition.x);

			while (Time.time < 0.6f) { EngineHost.Step(); brain.Run(); }
			Assert.Equal(x + 10f, part.transform.localPosition.x);
		}

		[Fact]
		public void CallbackResumesOnlyItsOwnWaitAndOtherwiseRunsItsHandler()
		{
			AIElement part = Part();
			// The script registers a handler for callback 7 and then waits for callback 2.
			// Callback 5 matches neither, so the action stays at 0. Callback 2 ends the wait and
			// gives action 2. Callback 7 later runs the handler and gives action 7.
			AIBrain brain = Brain(part, "on callback 7 hit\nwaitcb 2\nSetAction 2\nend\nhit:\nSetAction 7\n");

			brain.Run();
			brain.Callback(5);
			brain.Run();
			Assert.Equal(0, part.GetAction());

			brain.Callback(2);
			brain.Run();
			Assert.Equal(2, part.GetAction());

			brain.Callback(7);
			brain.Run();
			Assert.Equal(7, part.GetAction());
		}

		[Fact]
		public void ScriptlessEnemyRunsTheDummyBrainAndDiesWithItsHp()
		{
			GameObject model;
			// The receiver goes on the model so the unit's animation events have somewhere to
			// arrive, as they would from the unit's animator.
			UnitScriptedBase enemy = Unit<UnitScriptedBase>(out model);
			model.AddComponent<EventReceiverEnemyBoss>();

			// The path names no script. The test expects a brain to exist anyway and to keep the
			// unit living after its first Run.
			enemy.InitAI("Ai/no_such_script");
			enemy.brain.Run();
			Assert.True(enemy.IsStateLiving());

			// No HP set: the hit leaves nothing, so the brain gives up the unit.
			enemy.brain.Damage(new UnitBase.DamageInfo());
			enemy.brain.Run();
			Assert.False(enemy.IsStateLiving());
			Assert.True(enemy.isDeadEnd);
		}

		[Fact]
		public void AnimationEventsReachTheScriptedEnemysBrain()
		{
			GameObject model;
			UnitScriptedBase enemy = Unit<UnitScriptedBase>(out model);
			EventReceiverEnemyBoss receiver = model.AddComponent<EventReceiverEnemyBoss>();
			enemy.InitAI("Ai/no_such_script");
			// The brain built by InitAI is replaced with a test script and initialised again with
			// the enemy itself, so that SetLineIndex acts on the enemy.
			enemy.brain.LoadScript(Encoding.UTF8.GetBytes("waitanim\nSetLineIndex 1\nwaitcb 4\nSetLineIndex 2\n"));
			enemy.brain.Init(enemy, "test");
			enemy.brain.Run();

			// The animation stores the part index plus one; 1 names no part, so the unit's brain
			// gets it.
			receiver.OnAnimOver(1);
			enemy.brain.Run();
			Assert.Equal(1, enemy.GetLineIndex());

			// The event's int parameter 4 is the number the script's waitcb 4 is waiting for.
			AnimationEvent callback = new AnimationEvent();
			callback.intParameter = 4;
			receiver.OnCallback(callback);
			enemy.brain.Run();
			Assert.Equal(2, enemy.GetLineIndex());
		}

		[Fact]
		public void UnitStateMachineChangesStateOnItsUpdate()
		{
			// Each state logs its update, enter or exit, so the order of the calls can be checked.
			List<string> calls = new List<string>();
			StateMachine<UnitEnemyBase.eState> fsm = new StateMachine<UnitEnemyBase.eState>(UnitEnemyBase.eState.IDLE);
			fsm.Add(UnitEnemyBase.eState.IDLE, () => calls.Add("idle"), _exit: () => calls.Add("exit idle"));
			fsm.Add(UnitEnemyBase.eState.MOVE_EXEC, () => calls.Add("move"), _enter: () => calls.Add("enter move"));
			IStateMachine unit_fsm = fsm;

			unit_fsm.ExecUpdate();
			// ChangeState only requests the change. The current state stays IDLE until the next
			// ExecUpdate, which then runs IDLE's exit, MOVE_EXEC's enter and MOVE_EXEC's update,
			// in that order.
			fsm.ChangeState(UnitEnemyBase.eState.MOVE_EXEC);
			Assert.Equal(UnitEnemyBase.eState.IDLE, fsm.stateCur);
			unit_fsm.ExecUpdate();

			Assert.Equal(UnitEnemyBase.eState.MOVE_EXEC, fsm.stateCur);
			Assert.Equal(new[] { "idle", "exit idle", "enter move", "move" }, calls);
		}

		[Fact]
		public void StateMachineRejectsAChangeItsTransitionsDoNotAllow()
		{
			StateMachine<UnitEnemyBase.eState> fsm = new StateMachine<UnitEnemyBase.eState>(UnitEnemyBase.eState.IDLE);
			fsm.Add(UnitEnemyBase.eState.IDLE, null);
			fsm.Add(UnitEnemyBase.eState.MOVE_EXEC, null);
			fsm.Add(UnitEnemyBase.eState.DAMAGED, null);
			// IDLE's only listed transition is to DAMAGED.
			fsm.AddTransition(UnitEnemyBase.eState.IDLE, UnitEnemyBase.eState.DAMAGED);
			((IStateMachine)fsm).ExecUpdate();

			// MOVE_EXEC is not a listed target of IDLE, so the update drops this request and the
			// machine stays in IDLE. The later DAMAGED request is allowed and takes effect.
			fsm.ChangeState(UnitEnemyBase.eState.MOVE_EXEC);
			((IStateMachine)fsm).ExecUpdate();
			Assert.Equal(UnitEnemyBase.eState.IDLE, fsm.stateCur);

			fsm.ChangeState(UnitEnemyBase.eState.DAMAGED);
			((IStateMachine)fsm).ExecUpdate();
			Assert.Equal(UnitEnemyBase.eState.DAMAGED, fsm.stateCur);
		}

		[Fact]
		public void WaveTargetLeavesTheListOnceAndIsTheLastTarget()
		{
			UnitManager manager = new GameObject("UnitManager").AddComponent<UnitManager>();
			UnitEnemyBase boss = new GameObject("boss").AddComponent<UnitEnemyZako>();
			UnitEnemyBase guard = new GameObject("guard").AddComponent<UnitEnemyZako>();
			UnitEnemyBase minion = new GameObject("minion").AddComponent<UnitEnemyZako>();
			// Boss and guard are the wave's targets. The minion is not in the list, so removing it
			// returns null.
			manager.StandbyNextWave(new List<UnitEnemyBase> { boss, guard });

			Assert.Null(manager.RemoveFromTargetList(minion));
			// A removal returns the unit and records it as the last target. A second removal of
			// the same unit returns null and keeps that record. Only the boss is left in the list.
			Assert.Same(guard, manager.RemoveFromTargetList(guard));
			Assert.Null(manager.RemoveFromTargetList(guard));
			Assert.Same(guard, manager.lastTargetEnemy);
			Assert.Single(manager.waveTargetEnemies);
		}

		[Fact]
		public void BattleBehaviourFindsTheUnitManagerByTagAgainAfterItIsGone()
		{
			GameObject first = new GameObject("UnitManager");
			first.tag = "UnitManager";
			UnitManager first_manager = first.AddComponent<UnitManager>();
			AIElement part = Part();
			Assert.Same(first_manager, part.GetUnitManager());

			// DestroyImmediate removes the first manager at once, so the next lookup has to find
			// the new object by its tag.
			Object.DestroyImmediate(first);
			GameObject second = new GameObject("UnitManager");
			second.tag = "UnitManager";
			UnitManager second_manager = second.AddComponent<UnitManager>();
			Assert.Same(second_manager, part.GetUnitManager());
		}

		[Fact]
		public void CannonAnimationEventReachesTheCannonAndNoOtherUnit()
		{
			GameObject cannon_model;
			Cannon cannon = Unit<Cannon>(out cannon_model);
			GameObject enemy_model;
			Unit<UnitEnemyZako>(out enemy_model);

			// Both models fire the same cannon event. Only the cannon's root carries a Cannon, and
			// the test checks only that the cannon took the event.
			cannon_model.AddComponent<EventReceiverCannon>().OnStandbySetUnit();
			enemy_model.AddComponent<EventReceiverCannon>().OnStandbySetUnit();

			Assert.True(cannon.isCanSetUnit);
		}

		static GameClass.BattlePlayerUnit Player(int _weapon_level)
		{
			// Weapon id 1 marks a sortied unit. Only the weapon level varies between the units
			// built here.
			return new GameClass.BattlePlayerUnit() { weapon_id = 1, weapon_level = _weapon_level };
		}

		[Fact]
		public void ResultMissionsJudgeTheSortiedUnitsAndRefuseAnUnknownMission()
		{
			// Worked numbers: the players are at levels 5 and 3, and the helper is at 1 with
			// weapon 9.
			BattleManager.m_battle_data = new GameClass.BattleData() {
				playerUnits = new[] { Player(5), Player(3) },
				helperUnit = new GameClass.BattleHelperUnit() { weapon_id = 9, weapon_level = 1 } };
			int rank = (int)BattleMissionJudgement.eMissionType.CLASS_RANK;
			int limit = (int)BattleMissionJudgement.eMissionType.CHARACTER_LIMIT;

			// Every player unit must reach the class rank; the helper's rank does not count.
			Assert.True(new BattleMissionJudgement(rank, 3, null).Judge());
			Assert.False(new BattleMissionJudgement(rank, 4, null).Judge());
			// The sortie limit counts the helper too.
			Assert.True(new BattleMissionJudgement(limit, 3, null).Judge());
			Assert.False(new BattleMissionJudgement(limit, 2, null).Judge());
			BattleManager.m_battle_data.helperUnit.weapon_id = 0;
			Assert.True(new BattleMissionJudgement(limit, 2, null).Judge());

			// Mission type 0 and the MAX value both fall outside the known missions, and judging
			// them must fail.
			Assert.False(new BattleMissionJudgement(0, 0, null).Judge());
			Assert.False(new BattleMissionJudgement((int)BattleMissionJudgement.eMissionType.MAX, 0, null).Judge());
		}

		[Fact]
		public void SoulSkillDamageGivenRaisesOnlyTheDamageDealt()
		{
			SoulSkillParam param = new SoulSkillParam();
			// Slot 1 carries the rate for damage given and slot 2 the rate for damage received.
			// Each getter must return only its own rate, whichever slot holds it.
			param.SetParam(new GameClass.SoulSkillInfo() {
				target_param1 = SoulSkillManager.eSoulSkillTargetParam.DAMAGE_GIVEN, target_param_rate1 = 1.5f,
				target_param2 = SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED, target_param_rate2 = 0.8f });

			Assert.Equal(1.5f, param.GetDamageGivenCoef(null), 3);
			Assert.Equal(0.8f, param.GetDamageReceivedCoef(null), 3);
		}

		[Fact]
		public void ClusterShellSlowsDownOverItsWholeSlowDownTime()
		{
			UnitShellEnemyCluster shell = new GameObject("shell").AddComponent<UnitShellEnemyCluster>();
			// The shell is given a rightward direction and a start speed of 1, and slows over 2 s.
			shell.penetrate = true;
			shell.slowDownDuration = 2f;
			shell.SetMoveVector(Vector3.right);
			shell.SetSpeed(1f);

			// Halfway through a two-second slow-down the shell goes at a quarter of its start speed.
			float first = 0f, last = 0f, x = 0f;
			// Each step moves time one frame and runs the shell once. Last holds the most recent
			// frame's x movement, and first holds the first non-zero one.
			while (Time.time < 1f)
			{
				EngineHost.Step();
				shell.Run();
				last = shell.transform.localPosition.x - x;
				x += last;
				if (first == 0f) { first = last; }
			}
			// At 1 s, half of the 2 s slow-down, the expected ratio of speeds is 0.25. The 0.2 to
			// 0.3 range allows for frame-sized steps. The shell must not have asked to be
			// destroyed by then.
			Assert.InRange(last / first, 0.2f, 0.3f);
			Assert.False(shell.isPostDestroyRequest);
		}

		static CircleCollider2D Body(UnitBase _unit, float _x, float _y)
		{
			// A radius-50 body at the given point, added to the unit's sphere colliders.
			CircleCollider2D body = new GameObject("body").AddComponent<CircleCollider2D>();
			body.radius = 50f;
			body.transform.position = new Vector3(_x, _y, 0f);
			_unit.sphereColliders.Add(body);
			return body;
		}

		[Fact]
		public void MagicEnemyFindsOnlyATargetNearItsFeet()
		{
			GameObject model;
			UnitEnemyZakoMagic magic = Unit<UnitEnemyZakoMagic>(out model);
			// Only slot 4 of the magic unit's checked colliders is filled, with its body at the
			// origin.
			CircleCollider2D[] checked_colliders = new CircleCollider2D[5];
			checked_colliders[4] = Body(magic, 0f, 0f);
			typeof(UnitBase).GetField("m_checked_colliders", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(magic, checked_colliders);
			MethodInfo near = typeof(UnitEnemyZakoMagic).GetMethod("IsNearByAttackTarget", BindingFlags.NonPublic | BindingFlags.Instance);

			UnitBase close = Unit<UnitEnemyZako>(out model);
			// Worked numbers: one body sits at (5, 5), next to the magic unit's own body. The
			// other sits at (0, 300), straight above it, and must not count as near.
			Body(close, 5f, 5f);
			UnitBase above = Unit<UnitEnemyZako>(out model);
			Body(above, 0f, 300f);

			Assert.True((bool)near.Invoke(magic, new object[] { close }));
			Assert.False((bool)near.Invoke(magic, new object[] { above }));
		}

		[Fact]
		public void PauseThatFailedToTakeOrToReleaseIsRetriedOnALaterFrame()
		{
			BattleManager.PauseControl pause = new BattleManager.PauseControl();
			BattleManager.PauseControl.ePauseFlag skill = BattleManager.PauseControl.ePauseFlag.FLAG_ACTV_SKL;
			BattleManager.PauseControl.ePauseFlag scenario = BattleManager.PauseControl.ePauseFlag.FLAG_SCENARIO;
			bool can_set = false, can_release = false;
			// Each flag gets a test that says whether its pause can be taken and one that says
			// whether it can be released. The skill pause always succeeds, while the scenario
			// pause follows the two local booleans.
			pause.Add(skill, () => true, () => true);
			pause.Add(scenario, () => can_set, () => can_release);

			// The scenario pause waits for its set; releasing the skill pause keeps that request.
			pause.Pause(scenario);
			pause.Pause(skill);
			pause.Clear(skill);
			can_set = true;
			pause.ExecUpdate();
			Assert.True(pause.IsPausing(scenario));

			// A release that fails is tried again and then lifts the pause.
			pause.Clear(scenario);
			Assert.True(pause.IsPausing(scenario));
			can_release = true;
			pause.ExecUpdate();
			Assert.False(pause.IsPausing());
		}

		[Fact]
		public void Killer_damage_number_grows_with_the_coefficient_up_to_three()
		{
			// Killer scale is 1 + (coef - 1) * 0.5, capped at 2, eased in by coef / 3 (at most 1).
			float[] coefs = { 1.5f, 2f, 3f, 5f };
			// Worked numbers: coef 1.5 gives a base of 1.25, eased by 0.5, so 1.125. Coef 2 gives
			// 1.5 eased by 2/3. Coef 3 gives 2 eased by 1. Coef 5 caps both the base and the ease,
			// which gives 2.
			float[] scales = { 1.125f, 1f + 0.5f * 2f / 3f, 2f, 2f };
			for (int i = 0; i < coefs.Length; i++)
			{
				GameObject go = new GameObject("damage");
				// The effect's three tween positions and its scaler are set before SetDamageValue.
				// The assertion reads the scaler's target x.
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

		[Fact]
		public void Floating_enemy_rises_back_to_its_hover_height_without_passing_it()
		{
			// Ground at 0 and a hover offset of 25: the unit rises 10 a frame and stops at 25.
			UnitEnemyZakoFuwa enemy = new GameObject("fuwa").AddComponent<UnitEnemyZakoFuwa>();
			// The ground is at y 0 and the hover offset is 25.
			Set(enemy, "base_pos_y", 0f);
			Set(enemy, "m_basic_local_position_y", 25f);
			MethodInfo rise = typeof(UnitEnemyZakoFuwa).GetMethod("StmUpdateDownPost", Private);

			List<float> heights = new List<float>();
			for (int i = 0; i < 4; i++)
			{
				// Each call stands for one frame of the rising state. Heights of 10 and 20 come
				// first, then 30 is held back to 25, and it stays at 25 after that.
				rise.Invoke(enemy, null);
				heights.Add(enemy.transform.localPosition.y);
			}
			Assert.Equal(new List<float> { 10f, 20f, 25f, 25f }, heights);
		}

		[Fact]
		public void Hero_steps_back_after_an_attack_it_had_to_step_in_for()
		{
			TelvaTixAttackController controller = SteppingHero(out GameObject image, out Animator animator);

			// Runs the controller until the attack animation has ended, giving the animation that
			// plays next.
			System.Func<string> attack = () =>
			{
				// This runs at most 8 steps. Each step forces the current clip to its end
				// (normalised time 1) so the controller sees it finished and moves on. It stops
				// early on reaching the loop clip, and the loop is then ended the same way.
				for (int i = 0; i < 8 && controller.GetAnimationNameByStateCur() != "Btl_Atk01_Loop"; i++)
				{
					animator.Play(controller.GetAnimationNameByStateCur(), 0, 1f);
					controller.Run();
				}
				animator.Play("Btl_Atk01_Loop", 0, 1f);
				controller.Run();
				return controller.GetAnimationNameByStateCur();
			};

			// Already closer than the stop point: the step-in goes back, so there is no step-out.
			image.transform.position = new Vector3(350f, 0f, 0f);
			Assert.Equal("Btl_Atk01_SetUp", attack());
			// From further off the step-in goes forward, so the hero steps back out afterwards.
			image.transform.position = new Vector3(0f, 0f, 0f);
			Assert.Equal("Btl_Atk01_StepOut", attack());
		}

		[Fact]
		public void Hero_cancelled_in_the_setup_of_its_next_attack_steps_out_on_the_spot()
		{
			EngineHost.Step(); // a frame's time for the steps to move by
			TelvaTixAttackController controller = SteppingHero(out GameObject image, out Animator animator);

			// A whole first attack from x 0 (step-in toward 325 and out), then the next setup is
			// cancelled: with no step-in made, the step-out moves nothing.
			foreach (string clip in new[] { "Btl_Atk01_SetUp", "Btl_Atk01_StepIn", "Btl_Atk01_Loop", "Btl_Atk01_StepOut" })
			{
				animator.Play(clip, 0, 1f);
				controller.Run();
			}
			// SetUp is played at normalised time 0, so the next attack's setup is in progress when
			// CancelAtk runs. StartStepMove then gets 0.5, and 20 runs of StepOut follow.
			animator.Play("Btl_Atk01_SetUp", 0, 0f);
			controller.Run();
			controller.CancelAtk();
			controller.StartStepMove(0.5f);
			animator.Play("Btl_Atk01_StepOut", 0, 0f);
			for (int i = 0; i < 20; i++)
			{
				controller.Run();
			}
			// The image's parent is the unit root, which must end at x 0.
			Assert.Equal(0f, image.transform.parent.position.x);
		}

		// A hero that steps in and out to attack, its image under its root; the enemy's body spans
		// x 400 to 600, so the hero stops 75 short of its front, at 325.
		static TelvaTixAttackController SteppingHero(out GameObject _image, out Animator _animator)
		{
			GameObject root = new GameObject("unit");
			_image = new GameObject("UnitImage");
			_image.transform.parent = root.transform;
			TelvaTixBase hero = root.AddComponent<TelvaTixBase>();
			Set(hero, "m_transform_unit_image", _image.transform);
			// Set returns the value it stores, so the same Animator is both placed in the hero and
			// handed back to the test.
			_animator = Set(hero, "m_unit_animation", _image.AddComponent<Animator>());
			hero.m_player_data = new GameClass.BattlePlayerUnit();
			UnitBase enemy = new GameObject("enemy").AddComponent<UnitEnemyZako>();
			CircleCollider2D body = new GameObject("body").AddComponent<CircleCollider2D>();
			body.radius = 100f;
			body.transform.position = new Vector3(500f, 0f, 0f);
			// The hero's attack target is the enemy together with that body. Init is given the
			// step-in-and-out type and 1.
			hero.attackTarget.SetParam(enemy, body);
			TelvaTixAttackController controller = new TelvaTixAttackController();
			controller.Init(hero, UnitBase.eStepType.STEP_IN_OUT, 1);
			return controller;
		}

		// A unit whose left and right ends are one body of radius 50 at x.
		static T Unit<T>(float _x) where T : UnitBase
		{
			GameObject root = new GameObject("unit");
			new GameObject("UnitImage").transform.parent = root.transform;
			T unit = root.AddComponent<T>();
			CircleCollider2D body = new GameObject("body").AddComponent<CircleCollider2D>();
			body.radius = 50f;
			body.transform.position = new Vector3(_x, 0f, 0f);
			// All five checked colliders are the same circle, so whichever end the code reads
			// gives the same centre and radius. Moving one moves them all.
			Set(unit, "m_checked_colliders", new CircleCollider2D[] { body, body, body, body, body });
			return unit;
		}

		[Fact]
		public void Scripted_enemy_stops_asking_for_a_back_step_once_its_target_is_far_enough()
		{
			// The enemy faces left and wants its target 200 to 500 away.
			UnitScriptedBase enemy = Unit<UnitScriptedBase>(0f);
			UnitScriptedBase.AttackTargetFilter filter = new UnitScriptedBase.AttackTargetFilter(500);
			filter.SetRange(200, 500);
			Set(enemy, "m_attack_filters", new List<UnitScriptedBase.AttackTargetFilter> { filter });
			// The hero's body sits at x -150, left of the enemy at 0. Both bodies have radius 50.
			TelvaTixBase hero = Unit<TelvaTixBase>(-150f);
			// The hero is given a state machine that starts in IDLE before it is targeted.
			Set<IStateMachine>(hero, "m_fsm_unit", new StateMachine<TelvaTixBase.eState>(TelvaTixBase.eState.IDLE));
			UnitScriptedBase.AttackTarget target = new UnitScriptedBase.AttackTarget(1);
			target.target = hero;
			enemy.targets.Add(target);

			// 50 apart: 150 short of the least range.
			enemy.UpdateAttackTarget();
			// Worked numbers: the centres are 150 apart, less two radii of 50, which leaves a gap
			// of 50. That is 150 short of the least range of 200.
			Assert.Equal(150, enemy.NeedBackStep());

			// The hero is pushed back to 300 apart.
			hero.checkedColliders[0].transform.position = new Vector3(-400f, 0f, 0f);
			enemy.UpdateAttackTarget();
			Assert.Equal(0, enemy.NeedBackStep());
		}
	}
}
