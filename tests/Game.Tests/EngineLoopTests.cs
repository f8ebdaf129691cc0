using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The engine stand-in's frame loop driving first-commit behaviours: Awake when the component is added
	/// (TownShipController finds its Animator), Start before the first Update (TapEffect finds its camera,
	/// then taps spawn effects), Update every frame and a coroutine across frames (CaptureScreen).
	/// </summary>
	[Collection("Engine")]
	public class EngineLoopTests
	{
		[Fact]
		public void FrameLoopRunsAwakeStartUpdateAndCoroutines()
		{
			EngineHost.Reset();
			string dir = Path.Combine(Path.GetTempPath(), "engine-loop-tests");
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
			EngineHost.PersistentDataPath = dir;

			// Awake: the controller caches the Animator of its child; without it every phase would end at once.
			GameObject ship = new GameObject("Ship");
			new GameObject("Model", typeof(Animator)).transform.SetParent(ship.transform);
			TownShipController controller = ship.AddComponent<TownShipController>();
			controller.StartMove();
			Assert.False(controller.IsEndAnim());

			// Start, then Update in the same frame: the tap effect finds its camera and spawns an effect
			// where the screen was pressed; the effect is destroyed after its life time.
			GameObject cameraObject = new GameObject("TapCamera", typeof(Camera));
			cameraObject.GetComponent<Camera>().orthographic = true;
			TapEffect tap = new GameObject("TapEffect").AddComponent<TapEffect>();
			tap.transform.SetParent(cameraObject.transform);
			GameObject prefab = new GameObject("Tap");
			prefab.SetActive(false);
			typeof(TapEffect).GetField("m_effect_prefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tap, prefab);
			EngineHost.SetMouse(new Vector3(Screen.width / 2, Screen.height / 2, 0f), 0, true);
			EngineHost.Step();
			Assert.Equal(1, tap.transform.childCount);
			GameObject effect = tap.transform.GetChild(0).gameObject;
			Assert.Equal("Tap(Clone)", effect.name);
			Assert.True(effect.activeSelf);
			EngineHost.Step();
			Assert.Equal(1, tap.transform.childCount);

			// A coroutine: the screenshot waits for the end of the frame, then for its file, then half a second.
			int captured = 0, ended = 0;
			ship.AddComponent<CaptureScreen>().ScreenShot("shots/town.png", new EventDelegate(() => captured++), new EventDelegate(() => ended++));
			Assert.False(File.Exists(Path.Combine(dir, "town.png")));
			EngineHost.Step();
			Assert.True(File.Exists(Path.Combine(dir, "town.png")));
			Assert.Equal(0, captured);
			EngineHost.Step();
			Assert.Equal(1, captured);
			Assert.Equal(0, ended);
			Assert.True(effect != null);
			EngineHost.RunFor(0.6f);
			Assert.Equal(1, ended);
			Assert.True(effect == null);
			Assert.Equal(0, tap.transform.childCount);

			// Update: each phase of the ship lasts until its animation state has played once (one second here).
			Assert.False(controller.isPhaseEnd);
			Assert.True(EngineHost.RunUntil(() => controller.isPhaseEnd, 90));
			Assert.True(ship.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Loop_Sailing"));
		}
	}
}
