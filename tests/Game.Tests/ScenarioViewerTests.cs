/*
 * Builds a ScenarioViewer on a bare object and fills by reflection the private lists, buttons and
 * background controller that its update touches. It then checks that a forced skip clears a 5
 * second wait in one update call. The constructor creates the SoundManager and GlobalObject before
 * any viewer exists.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// The scenario viewer's own rules, run through its class.
	/// </summary>
	[Collection("Engine")]
	public class ScenarioViewerTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		public ScenarioViewerTests()
		{
			EngineHost.Reset();
			new GameObject("SoundManager").AddComponent<SoundManager>();
			new GameObject("Global").AddComponent<GlobalObject>();
		}

		[Fact]
		public void Skip_button_finishes_a_scenario_wait_in_one_frame()
		{
			GameObject root = new GameObject("Scenario");
			// The back-log title label and the mask panel are made at these paths under the root
			// before the viewer is added.
			Child(root, "Camera(10)UI/Panel(02)UI/BackLog/ScrollView/Lbl1_Title").AddComponent<UILabel>();
			Child(root, "Camera(10)UI/Panel(60)Mask");
			ScenarioViewer viewer = root.AddComponent<ScenarioViewer>();
			Set(viewer, "m_character_list", new List<ScenarioCharaController>());
			Set(viewer, "m_remove_character_list", new List<ScenarioCharaController>());
			Set(viewer, "m_select_buttons", new List<ScenarioSelectButton>());
			Set(viewer, "m_bg_controller", new GameObject("BG").AddComponent<ScenarioBGController>());
			foreach (string name in new[] { "m_fast_button", "m_play_button", "m_auto_button", "m_backlog_button" })
			{
				Set(viewer, name, new GameObject(name).AddComponent<UIButton>());
			}
			// An uncovered mask: its one tile has shrunk to nothing.
			GameObject tile = new GameObject("Tile");
			tile.transform.localScale = Vector3.zero;
			ScreenMask mask = (ScreenMask)typeof(ScenarioViewer).GetField("mask", Private).GetValue(viewer);
			typeof(ScreenMask).GetField("objs", Private).SetValue(mask, new List<GameObject>() { tile });

			// A 5 second wait, far longer than the single update below.
			viewer.SetWait(new ScenarioInfo(0f, Vector3.zero, ScenarioInfo.eCommand.WAIT_TIME, null, false, 0, 5f));
			viewer.ForceSkip();
			// One update with a 0.02 s step. A plain countdown would leave 4.98 s of the wait, so
			// reaching 0 shows that the skip finished it.
			typeof(ScenarioViewer).GetMethod("UpdateExec", Private).Invoke(viewer, new object[] { 0.02f });

			Assert.Equal(0f, (float)typeof(ScenarioViewer).GetField("m_wait", Private).GetValue(viewer));
		}
	}
}
