using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	[Collection("Engine")]
	public class EasingTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		public EasingTests()
		{
			EngineHost.Reset();
		}

		static void Field(object _target, string _name, object _value)
		{
			typeof(UICannonMode).GetField(_name, Private).SetValue(_target, _value);
		}

		[Fact]
		public void Cannon_panel_ends_its_move_exactly_on_the_target_when_the_last_frame_overshoots()
		{
			UICannonMode mode = new GameObject("cannon_ui").AddComponent<UICannonMode>();
			Transform frame = new GameObject("frame").transform;
			Field(mode, "m_frame", frame);
			Field(mode, "m_is_displayed", true);
			Field(mode, "m_start_scale", new Vector3(1.4f, 1.4f, 1.4f));
			Field(mode, "m_target_scale", Vector3.one);
			Field(mode, "m_start_rot", 0f);
			Field(mode, "m_target_rot", 60f);
			// The last frame lands past MOVE_EFFECT_TIME (0.8): 1.2 / 0.8 = 1.5.
			Field(mode, "m_elapsed_time", 1.2f);

			typeof(UICannonMode).GetMethod("Move", Private).Invoke(mode, null);

			Assert.Equal(1f, frame.localScale.x, 4);
			Assert.Equal(60f, frame.localEulerAngles.z, 2);
		}
	}
}
