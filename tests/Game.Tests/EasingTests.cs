/*
 * Checks that UICannonMode's private Move leaves its frame exactly on the target scale and
 * rotation when the elapsed time has run past the move's end, after setting its private fields
 * through Set.
 */
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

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

		[Fact]
		public void Cannon_panel_ends_its_move_exactly_on_the_target_when_the_last_frame_overshoots()
		{
			UICannonMode mode = new GameObject("cannon_ui").AddComponent<UICannonMode>();
			Transform frame = new GameObject("frame").transform;
			Set(mode, "m_frame", frame);
			Set(mode, "m_is_displayed", true);
			Set(mode, "m_start_scale", new Vector3(1.4f, 1.4f, 1.4f));
			Set(mode, "m_target_scale", Vector3.one);
			Set(mode, "m_start_rot", 0f);
			Set(mode, "m_target_rot", 60f);
			// The last frame lands past MOVE_EFFECT_TIME (0.8): 1.2 / 0.8 = 1.5.
			Set(mode, "m_elapsed_time", 1.2f);

			// Move is non-public, so it is found with the instance binding flags and invoked with
			// no arguments.
			typeof(UICannonMode).GetMethod("Move", Private).Invoke(mode, null);

			// Precision 4 compares to four decimal places, so the scale must land on 1 rather than
			// past it.
			Assert.Equal(1f, frame.localScale.x, 4);
			Assert.Equal(60f, frame.localEulerAngles.z, 2);
		}
	}
}
