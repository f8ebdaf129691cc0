using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Slips mended in the move-password popup, the hero's attack steps and the scripted enemy's
	/// target check.
	/// </summary>
	[Collection("Engine")]
	public class Slips3Tests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		public Slips3Tests()
		{
			EngineHost.Reset();
		}

		static T Field<T>(object _target, string _name, T _value)
		{
			System.Type type = _target.GetType();
			while (type.GetField(_name, Private) == null)
			{
				type = type.BaseType;
			}
			type.GetField(_name, Private).SetValue(_target, _value);
			return _value;
		}

		[Fact]
		public void Move_password_input_warns_of_a_mismatch_and_takes_no_close_while_it_sends()
		{
			// The request's user id comes from the account file; the server address is this machine.
			EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "slips3-tests");
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Constants.SERVER_NAME = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			new GameObject("SoundManager", typeof(SoundManager));
			GameObject global = new GameObject("Global", typeof(ServerTime));
			new GameObject("User", typeof(User)).transform.SetParent(global.transform);
			global.AddComponent<GlobalObject>().user.CreateAccountFile("guid-slips3");
			EngineHost.Step();

			GameObject go = new GameObject("PopupMoveUserPasswordInput", typeof(Animator));
			PopupMoveUserPasswordInput popup = go.AddComponent<PopupMoveUserPasswordInput>();
			UIButton export = Field(popup, "m_btn_export", new GameObject("export").AddComponent<UIButton>());
			UIInput pass = Field(popup, "m_input_label", new GameObject("pass").AddComponent<UIInput>());
			UIInput confirm = Field(popup, "m_input_confirm_label", new GameObject("confirm").AddComponent<UIInput>());
			GameObject default_label = Field(popup, "m_default_warning_label", new GameObject("default"));
			GameObject mismatch_label = Field(popup, "m_mismatch_warning_label", new GameObject("mismatch"));
			typeof(PopupMoveUserPasswordInput).GetMethod("Load", Private).Invoke(popup, null);

			pass.value = "password1";
			confirm.value = "password2";
			Assert.True(mismatch_label.activeSelf);
			Assert.False(default_label.activeSelf);
			Assert.False(export.isEnabled);

			confirm.value = "password1";
			Assert.False(mismatch_label.activeSelf);
			Assert.True(default_label.activeSelf);
			Assert.True(export.isEnabled);

			// While the password is being sent, the back button does not close the popup.
			popup.OnClickMovingPassInput();
			popup.OnClickClose();
			Assert.NotEqual(PopupController.eState.CLOSING, popup.state);
		}

		[Fact]
		public void Hero_steps_back_after_an_attack_it_had_to_step_in_for()
		{
			GameObject root = new GameObject("unit");
			GameObject image = new GameObject("UnitImage");
			image.transform.parent = root.transform;
			TelvaTixBase hero = root.AddComponent<TelvaTixBase>();
			Field(hero, "m_transform_unit_image", image.transform);
			Animator animator = Field(hero, "m_unit_animation", image.AddComponent<Animator>());
			hero.m_player_data = new GameClass.BattlePlayerUnit();

			// The enemy's body spans x 400 to 600; the hero stops 75 short of its front, at 325.
			UnitBase enemy = new GameObject("enemy").AddComponent<UnitEnemyZako>();
			CircleCollider2D body = new GameObject("body").AddComponent<CircleCollider2D>();
			body.radius = 100f;
			body.transform.position = new Vector3(500f, 0f, 0f);
			hero.attackTarget.SetParam(enemy, body);

			TelvaTixAttackController controller = new TelvaTixAttackController();
			controller.Init(hero, UnitBase.eStepType.STEP_IN_OUT, 1);

			// Runs the controller until the attack animation has ended, giving the animation that
			// plays next.
			System.Func<string> attack = () =>
			{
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

		// A unit whose left and right ends are one body of radius 50 at x.
		static T Unit<T>(float _x) where T : UnitBase
		{
			GameObject root = new GameObject("unit");
			new GameObject("UnitImage").transform.parent = root.transform;
			T unit = root.AddComponent<T>();
			CircleCollider2D body = new GameObject("body").AddComponent<CircleCollider2D>();
			body.radius = 50f;
			body.transform.position = new Vector3(_x, 0f, 0f);
			Field(unit, "m_checked_colliders", new CircleCollider2D[] { body, body, body, body, body });
			return unit;
		}

		[Fact]
		public void Scripted_enemy_stops_asking_for_a_back_step_once_its_target_is_far_enough()
		{
			// The enemy faces left and wants its target 200 to 500 away.
			UnitScriptedBase enemy = Unit<UnitScriptedBase>(0f);
			UnitScriptedBase.AttackTargetFilter filter = new UnitScriptedBase.AttackTargetFilter(500);
			filter.SetRange(200, 500);
			Field(enemy, "m_attack_filters", new List<UnitScriptedBase.AttackTargetFilter> { filter });
			TelvaTixBase hero = Unit<TelvaTixBase>(-150f);
			Field<IStateMachine>(hero, "m_fsm_unit", new StateMachine<TelvaTixBase.eState>(TelvaTixBase.eState.IDLE));
			UnitScriptedBase.AttackTarget target = new UnitScriptedBase.AttackTarget(1);
			target.target = hero;
			enemy.targets.Add(target);

			// 50 apart: 150 short of the least range.
			enemy.UpdateAttackTarget();
			Assert.Equal(150, enemy.NeedBackStep());

			// The hero is pushed back to 300 apart.
			hero.checkedColliders[0].transform.position = new Vector3(-400f, 0f, 0f);
			enemy.UpdateAttackTarget();
			Assert.Equal(0, enemy.NeedBackStep());
		}
	}
}
